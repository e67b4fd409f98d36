/*
 * Turns InSim telemetry into an odometer for the local human driver's car. The constructor loads
 * saved settings, binds the packet handlers and can connect at once. Handlers for players joining
 * and leaving pick or drop the tracked player ID. Each car-position update for that player adds
 * the straight-line step since the previous sample to a running metre total. Lap packets turn that
 * total into a per-lap figure. Both figures appear in the form labels and in an in-game button
 * whose position, size and click ID come from the saved settings.
 */
using InSimDotNet;
using InSimDotNet.Packets;
using Odometer.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Odometer;

/// <summary>
/// Main Program
/// </summary>
public class Form1 : Form
{
    private System.ComponentModel.IContainer components;
    private Label lblIP;
    private Label lblPort;
    private Label lblPassword;
    private TextBox tbIP;
    private TextBox tbPort;
    private TextBox tbPassword;
    private Button btnConnect;
    private ListBox lbOutput;
    private Label lblDistanceTotal;
    private Label lblDistanceLap;
    private Label lblLastLap;
    private Button btnReset;
    private ComboBox cbUnit;
    private Button btnSettings;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            lblIP = new Label();
            lblPort = new Label();
            lblPassword = new Label();
            tbIP = new TextBox();
            tbPort = new TextBox();
            tbPassword = new TextBox();
            btnConnect = new Button();
            lbOutput = new ListBox();
            lblDistanceTotal = new Label();
            lblDistanceLap = new Label();
            lblLastLap = new Label();
            btnReset = new Button();
            cbUnit = new ComboBox();
            btnSettings = new Button();
            SuspendLayout();
            // 
            // lblIP
            // 
            lblIP.AutoSize = true;
            lblIP.Location = new Point(0, 5);
            lblIP.Name = "lblIP";
            lblIP.Size = new Size(20, 15);
            lblIP.TabIndex = 0;
            lblIP.Text = "IP:";
            // 
            // lblPort
            // 
            lblPort.AutoSize = true;
            lblPort.Location = new Point(113, 5);
            lblPort.Name = "lblPort";
            lblPort.Size = new Size(32, 15);
            lblPort.TabIndex = 1;
            lblPort.Text = "Port:";
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Location = new Point(193, 5);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(60, 15);
            lblPassword.TabIndex = 2;
            lblPassword.Text = "Password:";
            // 
            // tbIP
            // 
            tbIP.Location = new Point(18, 2);
            tbIP.Name = "tbIP";
            tbIP.Size = new Size(92, 23);
            tbIP.TabIndex = 3;
            tbIP.Text = "127.0.0.1";
            // 
            // tbPort
            // 
            tbPort.Location = new Point(144, 2);
            tbPort.Name = "tbPort";
            tbPort.Size = new Size(46, 23);
            tbPort.TabIndex = 4;
            tbPort.Text = "30001";
            // 
            // tbPassword
            // 
            tbPassword.Location = new Point(252, 2);
            tbPassword.Name = "tbPassword";
            tbPassword.PasswordChar = '*';
            tbPassword.Size = new Size(75, 23);
            tbPassword.TabIndex = 5;
            // 
            // btnConnect
            // 
            btnConnect.Location = new Point(329, 2);
            btnConnect.Name = "btnConnect";
            btnConnect.Size = new Size(75, 23);
            btnConnect.TabIndex = 6;
            btnConnect.Text = "Connect";
            btnConnect.UseVisualStyleBackColor = true;
            btnConnect.Click += btnConnect_Click;
            // 
            // lbOutput
            // 
            lbOutput.FormattingEnabled = true;
            lbOutput.ItemHeight = 15;
            lbOutput.Location = new Point(1, 57);
            lbOutput.Name = "lbOutput";
            lbOutput.Size = new Size(404, 64);
            lbOutput.TabIndex = 7;
            // 
            // lblDistanceTotal
            // 
            lblDistanceTotal.AutoSize = true;
            lblDistanceTotal.Font = new Font("Univia Pro Medium", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblDistanceTotal.Location = new Point(5, 27);
            lblDistanceTotal.Name = "lblDistanceTotal";
            lblDistanceTotal.Size = new Size(142, 29);
            lblDistanceTotal.TabIndex = 8;
            lblDistanceTotal.Text = "99999.999";
            // 
            // lblDistanceLap
            // 
            lblDistanceLap.AutoSize = true;
            lblDistanceLap.Font = new Font("Univia Pro Medium", 10F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblDistanceLap.Location = new Point(214, 32);
            lblDistanceLap.Name = "lblDistanceLap";
            lblDistanceLap.Size = new Size(68, 17);
            lblDistanceLap.TabIndex = 9;
            lblDistanceLap.Text = "999.999";
            // 
            // lblLastLap
            // 
            lblLastLap.AutoSize = true;
            lblLastLap.Location = new Point(165, 33);
            lblLastLap.Name = "lblLastLap";
            lblLastLap.Size = new Size(53, 15);
            lblLastLap.TabIndex = 11;
            lblLastLap.Text = "Last Lap:";
            // 
            // btnReset
            // 
            btnReset.Location = new Point(353, 29);
            btnReset.Name = "btnReset";
            btnReset.Size = new Size(51, 23);
            btnReset.TabIndex = 12;
            btnReset.Text = "Reset";
            btnReset.UseVisualStyleBackColor = true;
            btnReset.Click += btnReset_Click;
            // 
            // cbUnit
            // 
            cbUnit.FormattingEnabled = true;
            cbUnit.Items.AddRange(new object[] { "km", "m" });
            cbUnit.Location = new Point(291, 29);
            cbUnit.MaxDropDownItems = 2;
            cbUnit.Name = "cbUnit";
            cbUnit.Size = new Size(40, 23);
            cbUnit.TabIndex = 13;
            cbUnit.Text = "km";
            cbUnit.SelectedIndexChanged += cbUnit_SelectedIndexChanged;
            // 
            // btnSettings
            // 
            btnSettings.Location = new Point(334, 29);
            btnSettings.Name = "btnSettings";
            btnSettings.Size = new Size(17, 23);
            btnSettings.TabIndex = 14;
            btnSettings.Text = "?";
            btnSettings.UseVisualStyleBackColor = true;
            btnSettings.Click += btnSettings_Click;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(407, 123);
            Controls.Add(btnSettings);
            Controls.Add(cbUnit);
            Controls.Add(btnReset);
            Controls.Add(lblLastLap);
            Controls.Add(lblDistanceLap);
            Controls.Add(lblDistanceTotal);
            Controls.Add(lbOutput);
            Controls.Add(btnConnect);
            Controls.Add(tbPassword);
            Controls.Add(tbPort);
            Controls.Add(tbIP);
            Controls.Add(lblPassword);
            Controls.Add(lblPort);
            Controls.Add(lblIP);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MaximumSize = new Size(423, 162);
            MinimumSize = new Size(423, 162);
            Name = "Form1";
            Text = "AlriDex Odometer v3";
            ResumeLayout(false);
            PerformLayout();
        }
    /// <summary>
    /// True only while the constructor applies the saved unit, so the combo box's change handler
    /// skips its log line.
    /// </summary>
    public bool loadingUnit;
    public byte clickID;
    public byte btnT;
    public byte btnL;
    public byte btnW;
    public byte btnH;

    public int targetPLID;
    public int targetUCID;
    public bool ontrack;
    public bool skipdist;
    /// <summary>
    /// Running distance in metres, accumulated from position samples.
    /// </summary>
    public float distance;
    /// <summary>
    /// Value of distance when the last lap ended, so a lap's length is the difference from this.
    /// </summary>
    public float lastlapdistance;
    /// <summary>
    /// Last lap length in kilometres, kept unconverted so a unit change can redisplay it.
    /// </summary>
    public float lastlapdisplay;
    public bool metric = true;
    public bool autoconnect;
    public bool connected;
    public InSim insim;
    /// <summary>
    /// Previous position sample of the tracked car, used as the start point of the next distance
    /// step.
    /// </summary>
    public CompCar? lastCC;
    /// <summary>
    /// Reads saved settings before any packet handler can run, so button layout and units are in
    /// place when the first packets arrive.
    /// </summary>
    public Form1()
    {
        InitializeComponent();
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);


        btnT = Settings.Default.setT;
        btnL = Settings.Default.setL;
        btnW = Settings.Default.setW;
        btnH = Settings.Default.setH;
        clickID = Settings.Default.setID;
        autoconnect = Settings.Default.setAuto;
        tbIP.Text = Settings.Default.setIP;
        tbPort.Text = Settings.Default.setPort;
        // loadingUnit suppresses the unit-change log line while the saved unit is put into the
        // combo box, which fires its change handler.
        loadingUnit = true;
        if (Settings.Default.setMetric)
        {
            cbUnit.SelectedItem = "km";
        }
        else
        {
            cbUnit.SelectedItem = "m";
        }
        loadingUnit = false;


        textLog("Not connected");
        insim = new InSim();
        insim.Bind<IS_NPL>(inNPL);
        insim.Bind<IS_PLL>(inPLL);
        insim.Bind<IS_PLP>(inPLP);
        insim.Bind<IS_MCI>(inMCI);
        insim.Bind<IS_LAP>(inLAP);
        insim.Bind<IS_BTC>(inBTC);
        if (autoconnect)
        {
            connect();
        }
    }
    public void connect()
    {
        string host = tbIP.Text;
        // A non-numeric port aborts before any connection attempt and leaves the inputs enabled.
        if (!int.TryParse(tbPort.Text, out int port))
        {
            textLog("Failed to connect");
            return;
        }
        string password = tbPassword.Text;
        if (password.Length < 1)
        {
            password = string.Empty;
        }
        try
        {
            // ISF_MCI asks for car position packets, sent every 100 ms by Interval, and ISF_LOCAL
            // marks the buttons as local ones.
            insim.Initialize(new InSimSettings
            {
                Host = host,
                Port = port,
                Admin = password,
                Flags = InSimFlags.ISF_MCI | InSimFlags.ISF_LOCAL,
                Interval = 100
            });
            connected = true;
            btnConnect.Text = "Disconnect";
            tbIP.Enabled = false;
            tbPort.Enabled = false;
            tbPassword.Enabled = false;
            textLog("Connected to " + port + " @ " + host);
            // The host and port are saved only after Initialize succeeds, so a failed attempt does
            // not overwrite the stored values.
            saveport(tbIP.Text, tbPort.Text);

            // Requesting the player list makes the game send an IS_NPL for drivers already on
            // track, so inNPL can pick the target without waiting for a new join.
            insim.Send(
            new IS_TINY { ReqI = 1, SubT = TinyType.TINY_SST },
            new IS_TINY { ReqI = 1, SubT = TinyType.TINY_NPL }
            );

            lblDistanceLap.Text = 0f.ToString("##0.000");
            lblDistanceTotal.Text = 0f.ToString("####0.000");
        }
        catch
        {
            textLog("Failed to connect");
        }
    }
    public void disconnect()
    {
        // Clears the distance counters, so a later connection starts at zero.
        connected = false;
        insim.Disconnect();
        distance = 0;
        lastlapdistance = 0;
        lastlapdisplay = 0;
        btnConnect.Text = "Connect";
        tbIP.Enabled = true;
        tbPort.Enabled = true;
        tbPassword.Enabled = true;
        textLog("Disconnected");
    }
    /// <summary>
    /// Fires when the in-game button is clicked, since setbutton creates it with ISB_CLICK, so
    /// clicking it resets the odometer.
    /// </summary>
    private void inBTC(InSim insim, IS_BTC btc)
    {
        reset();
    }
    /// <summary>
    /// Any joining player that is neither remote nor AI becomes the target. skipdist makes the
    /// first position sample only seed lastCC, so the jump from the old position is not counted.
    /// </summary>
    public void inNPL(InSim insim, IS_NPL npl)
    {
        bool isRemote = (npl.PType & PlayerTypes.PLT_REMOTE) == PlayerTypes.PLT_REMOTE;
        bool isAI = (npl.PType & PlayerTypes.PLT_AI) == PlayerTypes.PLT_AI;
        if (!isRemote && !isAI)
        {
            targetPLID = npl.PLID;
            targetUCID = npl.UCID;
            ontrack = true;
            skipdist = true;
            setbutton("0.000");
        }
    }
    public void inPLL(InSim insim, IS_PLL pll)
    {
        // Setting targetPLID to 0 stops any car from matching in inMCI until a new local player
        // joins.
        if(pll.PLID == targetPLID)
        {
            ontrack = false;
            skipdist = true;
            targetPLID = 0;
            targetUCID = 0;
            delbutton();
        }
    }
    public void inPLP(InSim insim, IS_PLP plp)
    {
        if (plp.PLID == targetPLID)
        {
            ontrack = false;
            skipdist = true;
            targetPLID = 0;
            targetUCID = 0;
            delbutton();
        }
    }
    /// <summary>
    /// MCI coordinates are in units of 1/65536 m, so dividing the 3D step by 65536 gives metres.
    /// Example: dx = 196608 and dy = 262144 give d = 327680, which adds 5 m. Samples at zero speed
    /// are not counted, though lastCC still moves.
    /// </summary>
    public void inMCI(InSim insim, IS_MCI mci)
    {
        if(mci.NumC < 1)
        {
            return;
        }
        foreach (var car in mci.Info)
        {
            if (car.PLID == targetPLID)
            {
                if(lastCC != null && !skipdist && car.Speed > 0)
                {
                    float dx = MathF.Abs(car.X - lastCC.X);
                    float dy = MathF.Abs(car.Y - lastCC.Y);
                    float dz = MathF.Abs(car.Z - lastCC.Z);
                    float d = MathF.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
                    distance += d / 65536f;
                    updateTotal();
                }
                skipdist = false;
                lastCC = car;
                // Only the first entry for the target player is used per packet.
                break;
            }
        }
    }
    /// <summary>
    /// Example: distance 5200 and lastlapdistance 1000 give 4.2 km. In the "m" unit this is divided
    /// by 1.609, which shows 2.610 in miles.
    /// </summary>
    public void inLAP(InSim insim, IS_LAP lap)
    {
        if (lap.PLID == targetPLID)
        {
            float value = (distance - lastlapdistance) / 1000;
            lastlapdisplay = value;
            lastlapdistance = distance;
            if (!metric)
            {
                value = value / 1.609f;
            }
            string output = value.ToString("##0.000");
            if (metric)
            {
                output = output + "km";
            }
            else
            {
                output = output + "m";
            }
            textLog("Lap " + output);
            lblDistanceLap.Text = output;
        }
    }
    public void textLog(string msg)
    {
        string now = DateTime.Now.ToString("HH:mm:ss");
        lbOutput.Items.Add(now + "> " + msg);
        // Scrolls so the newest line stays visible.
        lbOutput.TopIndex = lbOutput.Items.Count - 1;
    }

    private void btnConnect_Click(object sender, EventArgs e)
    {
        if (connected)
        {
            disconnect();
            return;
        }
        connect();
    }

    private void btnReset_Click(object sender, EventArgs e)
    {
        reset();
    }
    /// <summary>
    /// Logs the total before zeroing it. Resetting lastlapdistance makes the next lap measure from
    /// this point, while lastlapdisplay keeps the old lap for unit changes.
    /// </summary>
    private void reset()
    {
        float display = distance / 1000;
        if (!metric)
        {
            display = display / 1.609f;
        }
        string dist = display.ToString("####0.000");
        string m = "";
        if (metric)
        {
            m = m + "km";
        }
        else
        {
            m = m + "m";
        }
        textLog("Reset @ " + dist + m);
        distance = 0;
        updateTotal();
        lastlapdistance = 0;
        lblDistanceLap.Text = 0f.ToString("##0.000");
        setbutton(0f.ToString("####0.000"));
    }
    /// <summary>
    /// Runs after every counted position sample, so the label and the in-game button are refreshed
    /// at the MCI rate.
    /// </summary>
    private void updateTotal()
    {
        float display = distance / 1000;
        if (!metric)
        {
            display = display / 1.609f;
        }
        lblDistanceTotal.Text = display.ToString("####0.000");
        setbutton(display.ToString("####0.000"));
    }
    /// <summary>
    /// UCID 0 addresses the local client. Sending with the same ClickID again replaces the existing
    /// button's text rather than adding a new one.
    /// </summary>
    private void setbutton(string msg)
    {
        if(insim == null || !insim.IsConnected)
        {
            return;
        }
        var packet = new IS_BTN
        {
            ReqI = 1,
            UCID = 0,
            ClickID = clickID,
            BStyle = ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK | ButtonStyles.ISB_RIGHT,
            T = btnT,
            L = btnL,
            W = btnW,
            H = btnH,
            Text = msg
        };
        insim.Send(packet);
    }
    /// <summary>
    /// BFN_CLEAR removes all buttons this connection has made on the local client.
    /// </summary>
    private void delbutton()
    {
        if (!insim.IsConnected)
        {
            return;
        }
        var packet = new IS_BFN
        {
            ReqI = 1,
            SubT = ButtonFunction.BFN_CLEAR,
            UCID = 0
        };
        insim.Send(packet);
    }

    /// <summary>
    /// Also fires from the constructor while the saved unit loads, which saves the same value
    /// again. Both displays are recomputed from metres or kilometres, so switching units never
    /// converts an already converted number.
    /// </summary>
    private void cbUnit_SelectedIndexChanged(object sender, EventArgs e)
    {
        string val = cbUnit.SelectedItem.ToString();
        if(val == "m") {
            metric = false;
        }
        else
        {
            metric = true;
        }
        savemetric(metric);
        updateTotal();
        float display = lastlapdisplay;
        if (!metric)
        {
            display = display / 1.609f;
        }
        string dist = display.ToString("####0.000");
        string m = "";
        if (metric)
        {
            m = m + "km";
        }
        else
        {
            m = m + "m";
        }
        lblDistanceLap.Text = dist;
        if (!loadingUnit)
        {
            textLog("Unit change - last lap: " + dist + m);
        }
    }

    private void btnSettings_Click(object sender, EventArgs e)
    {
        
        // Passes the current button layout and autoconnect flag so the settings form opens with
        // them filled in.
        var sf = new settings(btnT, btnL, btnW, btnH, clickID, autoconnect);
        sf.parent = this;
        sf.Show();
    }
    public void savemetric(bool Metric)
    {
        Settings.Default.setMetric = Metric;
        Settings.Default.Save();
    }
    public void saveport(string IP, string Port)
    {
        Settings.Default.setIP = IP;
        Settings.Default.setPort = Port;
        Settings.Default.Save();
    }
    public void savesettings(byte T, byte L, byte W, byte H, byte ID, bool Auto)
    {
        btnT = T;
        btnL = L;
        btnW = W;
        btnH = H;
        clickID = ID;
        autoconnect = Auto;
        // Resends the button at once, so a new position or size shows without waiting for the next
        // position sample.
        updateTotal();
        Settings.Default.setT = btnT;
        Settings.Default.setL = btnL;
        Settings.Default.setW = btnW;
        Settings.Default.setH = btnH;
        Settings.Default.setID = clickID;
        Settings.Default.setAuto = Auto;
        Settings.Default.Save();
    }
}
