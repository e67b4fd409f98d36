using System;
using System.Drawing;
using System.Windows.Forms;

namespace Odometer;

/// <summary>
/// Settings window: the in-game button's layout and ClickID, and auto-connect
/// </summary>
public class settings : Form
{
    private Label lblT;
    private Label lblL;
    private Label lblW;
    private Label lblH;
    private Label lblID;
    private NumericUpDown nudT;
    private NumericUpDown nudL;
    private NumericUpDown nudW;
    private NumericUpDown nudH;
    private NumericUpDown nudID;
    private CheckBox cbAuto;
    private Button btnSave;

    private void InitializeComponent()
    {
            lblT = new Label();
            lblL = new Label();
            lblW = new Label();
            lblH = new Label();
            lblID = new Label();
            nudT = new NumericUpDown();
            nudL = new NumericUpDown();
            nudW = new NumericUpDown();
            nudH = new NumericUpDown();
            nudID = new NumericUpDown();
            cbAuto = new CheckBox();
            btnSave = new Button();
            SuspendLayout();
            // 
            // lblT
            // 
            lblT.Location = new Point(5, 5);
            lblT.Name = "lblT";
            lblT.Size = new Size(60, 23);
            lblT.Text = "Top:";
            // 
            // lblL
            // 
            lblL.Location = new Point(5, 33);
            lblL.Name = "lblL";
            lblL.Size = new Size(60, 23);
            lblL.Text = "Left:";
            // 
            // lblW
            // 
            lblW.Location = new Point(5, 61);
            lblW.Name = "lblW";
            lblW.Size = new Size(60, 23);
            lblW.Text = "Width:";
            // 
            // lblH
            // 
            lblH.Location = new Point(5, 89);
            lblH.Name = "lblH";
            lblH.Size = new Size(60, 23);
            lblH.Text = "Height:";
            // 
            // lblID
            // 
            lblID.Location = new Point(5, 117);
            lblID.Name = "lblID";
            lblID.Size = new Size(60, 23);
            lblID.Text = "ClickID:";
            // 
            // nudT
            // 
            nudT.Location = new Point(70, 3);
            nudT.Maximum = 200;
            nudT.Name = "nudT";
            nudT.Size = new Size(60, 23);
            // 
            // nudL
            // 
            nudL.Location = new Point(70, 31);
            nudL.Maximum = 200;
            nudL.Name = "nudL";
            nudL.Size = new Size(60, 23);
            // 
            // nudW
            // 
            nudW.Location = new Point(70, 59);
            nudW.Maximum = 200;
            nudW.Name = "nudW";
            nudW.Size = new Size(60, 23);
            // 
            // nudH
            // 
            nudH.Location = new Point(70, 87);
            nudH.Maximum = 200;
            nudH.Name = "nudH";
            nudH.Size = new Size(60, 23);
            // 
            // nudID
            // 
            nudID.Location = new Point(70, 115);
            nudID.Maximum = 239;
            nudID.Name = "nudID";
            nudID.Size = new Size(60, 23);
            // 
            // cbAuto
            // 
            cbAuto.Location = new Point(5, 143);
            cbAuto.Name = "cbAuto";
            cbAuto.Size = new Size(125, 23);
            cbAuto.Text = "Auto-connect";
            // 
            // btnSave
            // 
            btnSave.Location = new Point(5, 171);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(125, 23);
            btnSave.Text = "Save";
            btnSave.Click += btnSave_Click;
            // 
            // settings
            // 
            ClientSize = new Size(135, 199);
            Controls.Add(lblT);
            Controls.Add(lblL);
            Controls.Add(lblW);
            Controls.Add(lblH);
            Controls.Add(lblID);
            Controls.Add(nudT);
            Controls.Add(nudL);
            Controls.Add(nudW);
            Controls.Add(nudH);
            Controls.Add(nudID);
            Controls.Add(cbAuto);
            Controls.Add(btnSave);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "settings";
            Text = "Settings";
            ResumeLayout(false);
        }
    public Form1 parent;
    public settings(byte T, byte L, byte W, byte H, byte ID, bool Auto)
    {
        InitializeComponent();
        nudT.Value = T;
        nudL.Value = L;
        nudW.Value = W;
        nudH.Value = H;
        nudID.Value = ID;
        cbAuto.Checked = Auto;
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
        parent.savesettings((byte)nudT.Value, (byte)nudL.Value, (byte)nudW.Value, (byte)nudH.Value, (byte)nudID.Value, cbAuto.Checked);
        Close();
    }
}
