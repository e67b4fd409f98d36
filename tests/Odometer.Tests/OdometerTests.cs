using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LfsHost;
using Odometer.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Odometer.Tests;

// Drives Form1, shown as Program.Main shows it, against LfsHost on a free loopback port.
public class OdometerTests : IDisposable
{
    const int Metre = 65536;
    readonly Host host = new(0);
    Form1 form;

    public OdometerTests()
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Settings.Default.setIP = "127.0.0.1";
        Settings.Default.setPort = host.Port.ToString();
        Settings.Default.setMetric = true;
        Settings.Default.setAuto = false;
        Settings.Default.setT = 5;
        Settings.Default.setL = 90;
        Settings.Default.setW = 20;
        Settings.Default.setH = 6;
        Settings.Default.setID = 1;
    }

    public void Dispose() => form.Dispose();

    void Start()
    {
        form = new Form1();
        form.Show();
    }

    Control Find(string name) => form.Controls[name];

    bool Logged(string text) => ((ListBox)Find("lbOutput")).Items.Cast<string>().Any(line => line.EndsWith("> " + text));

    bool Got(string line) => host.Received.Contains(line);

    bool Button(string text) => host.Received.Any(line => line.StartsWith("IS_BTN ClickID=1 L=90 T=5 W=20 H=6 BStyle=168 Text=" + text));

    void WaitFor(Func<bool> done)
    {
        var end = DateTime.Now.AddSeconds(5);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    void Click(string name) => ((Button)Find(name)).PerformClick();

    void Connect()
    {
        Start();
        Click("btnConnect");
        WaitFor(() => Got("IS_TINY SubT=14"));
    }

    // Joins a local driver and drives it the given metres along X from the origin.
    void Drive(int metres)
    {
        host.Command("npl 3 0 0");
        WaitFor(() => Button("0.000"));
        host.Command("mci 3 0 0 0 100");
        host.Command($"mci 3 {metres * Metre} 0 0 100");
        WaitFor(() => Find("lblDistanceTotal").Text != "0.000");
    }

    [Fact]
    public void StartShowsSavedValuesAndAutoConnects()
    {
        Settings.Default.setIP = "localhost";
        Settings.Default.setMetric = false;
        Settings.Default.setAuto = true;
        Start();
        Assert.Equal("localhost", Find("tbIP").Text);
        Assert.Equal(host.Port.ToString(), Find("tbPort").Text);
        Assert.Equal("m", Find("cbUnit").Text);
        Assert.True(Logged("Not connected"));
        Assert.True(Logged($"Connected to {host.Port} @ localhost"));
        WaitFor(() => Got("IS_ISI Admin= Flags=36 Interval=100"));
    }

    [Fact]
    public void ConnectDisconnectAndConnectAgain()
    {
        Start();
        Find("tbPassword").Text = "secret";
        Click("btnConnect");
        Assert.True(Logged($"Connected to {host.Port} @ 127.0.0.1"));
        Assert.False(Find("tbIP").Enabled || Find("tbPort").Enabled || Find("tbPassword").Enabled);
        WaitFor(() => Got("IS_ISI Admin=secret Flags=36 Interval=100") && Got("IS_TINY SubT=7") && Got("IS_TINY SubT=14"));
        Drive(10);

        Click("btnConnect");
        Assert.True(Logged("Disconnected"));
        Assert.Equal(0, form.distance);
        Assert.Equal("Connect", Find("btnConnect").Text);
        WaitFor(() => Got("IS_TINY SubT=2"));

        Click("btnConnect");
        WaitFor(() => host.Received.Count(line => line.StartsWith("IS_ISI")) == 2);
        Assert.Equal("Disconnect", Find("btnConnect").Text);
    }

    [Theory]
    [InlineData("port")]
    [InlineData("closed")]
    public void ConnectFailsOnABadOrClosedPort(string port)
    {
        if (port == "closed")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
        }
        Settings.Default.setPort = port;
        Start();
        Click("btnConnect");
        Assert.True(Logged("Failed to connect"));
        Assert.Equal("Connect", Find("btnConnect").Text);
    }

    [Fact]
    public void FollowsOnlyALocalHumanDriver()
    {
        Connect();
        host.Command("npl 4 1 4");
        host.Command("npl 5 0 2");
        Drive(10);
        WaitFor(() => Button("0.010"));
        Assert.Single(host.Received, line => line.EndsWith("Text=0.000"));
    }

    [Fact]
    public void CountsTheStraight3DStep()
    {
        Connect();
        host.Command("npl 3 0 0");
        host.Command("mci 3 0 0 0 100");
        host.Command($"mci 3 {3 * Metre} {4 * Metre} {12 * Metre} 100");
        WaitFor(() => Button("0.013"));
        Assert.Equal("0.013", Find("lblDistanceTotal").Text);
    }

    [Fact]
    public void SkipsTheFirstPositionAfterAJoinAndCarsAtRest()
    {
        Connect();
        Drive(10);
        host.Command("plp 3");
        host.Command("npl 3 0 0");
        host.Command($"mci 3 {500 * Metre} 0 0 100");
        host.Command($"mci 3 {510 * Metre} 0 0 0");
        host.Command($"mci 3 {520 * Metre} 0 0 100");
        WaitFor(() => Find("lblDistanceTotal").Text != "0.010");
        Assert.Equal("0.020", Find("lblDistanceTotal").Text);
    }

    [Fact]
    public void LogsTheLapLength()
    {
        Connect();
        Drive(3218);
        host.Command("lap 3");
        WaitFor(() => Logged("Lap 3.218km"));
        host.Command($"mci 3 {4218 * Metre} 0 0 100");
        host.Command("lap 3");
        WaitFor(() => Logged("Lap 1.000km"));
        Assert.Equal("1.000km", Find("lblDistanceLap").Text);
    }

    [Fact]
    public void LapsInMilesUnderTheMUnit()
    {
        Settings.Default.setMetric = false;
        Connect();
        Drive(3218);
        Assert.Equal("2.000", Find("lblDistanceTotal").Text);
        host.Command("lap 3");
        WaitFor(() => Logged("Lap 2.000m"));
    }

    [Theory]
    [InlineData("pll")]
    [InlineData("plp")]
    public void LeavingOrPittingDropsTheTarget(string command)
    {
        Connect();
        Drive(10);
        host.Command(command + " 3");
        WaitFor(() => Got("IS_BFN SubT=1"));
        Assert.Equal(0, form.targetPLID);
    }

    [Fact]
    public void OtherPlayersEventsChangeNothing()
    {
        Connect();
        Drive(10);
        host.Command("lap 4");
        host.Command("plp 4");
        host.Command("pll 4");
        host.Command($"mci 3 {20 * Metre} 0 0 100");
        WaitFor(() => Button("0.020"));
        Assert.False(Got("IS_BFN SubT=1"));
        Assert.False(Logged("Lap 0.010km"));
    }

    [Theory]
    [InlineData("reset button")]
    [InlineData("in-game button")]
    public void ResetZeroesTheTotals(string how)
    {
        Connect();
        Drive(10);
        host.Command("lap 3");
        WaitFor(() => Logged("Lap 0.010km"));
        if (how == "reset button")
        {
            Click("btnReset");
        }
        else
        {
            host.Command("btc 1");
        }
        WaitFor(() => Logged("Reset @ 0.010km"));
        Assert.Equal("0.000", Find("lblDistanceTotal").Text);
        Assert.Equal("0.000", Find("lblDistanceLap").Text);
        Assert.Equal(0, form.lastlapdistance);
        Assert.EndsWith("Text=0.000", host.Received.Last());
    }

    [Fact]
    public void UnitChangeRedrawsAndSaves()
    {
        Connect();
        Drive(3218);
        host.Command("lap 3");
        WaitFor(() => Logged("Lap 3.218km"));
        ((ComboBox)Find("cbUnit")).SelectedItem = "m";
        Assert.True(Logged("Unit change - last lap: 2.000m"));
        Assert.Equal("2.000", Find("lblDistanceTotal").Text);
        Assert.Equal("2.000", Find("lblDistanceLap").Text);
        Assert.False(Settings.Default.setMetric);
        WaitFor(() => Button("2.000"));
    }

    [Fact]
    public void SettingsWindowSavesAndRedrawsTheButton()
    {
        Connect();
        Drive(10);
        Click("btnSettings");
        var window = Application.OpenForms.OfType<settings>().Single();
        ((NumericUpDown)window.Controls["nudT"]).Value = 20;
        ((NumericUpDown)window.Controls["nudL"]).Value = 10;
        ((NumericUpDown)window.Controls["nudW"]).Value = 30;
        ((NumericUpDown)window.Controls["nudH"]).Value = 8;
        ((NumericUpDown)window.Controls["nudID"]).Value = 7;
        ((CheckBox)window.Controls["cbAuto"]).Checked = true;
        ((Button)window.Controls["btnSave"]).PerformClick();
        WaitFor(() => Got("IS_BTN ClickID=7 L=10 T=20 W=30 H=8 BStyle=168 Text=0.010"));
        Assert.Equal(new byte[] { 20, 10, 30, 8, 7 }, new[] { Settings.Default.setT, Settings.Default.setL, Settings.Default.setW, Settings.Default.setH, Settings.Default.setID });
        Assert.True(Settings.Default.setAuto);
        Assert.False(window.Visible);
    }
}
