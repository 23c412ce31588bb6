/*
 * Drives FormRouter end to end against the router server in RouterServer.Program, which the
 * fixture starts once on a copy of the sample routers. Each test makes a new form whose scanner
 * reads lines from ScannerInput, so a Scan becomes a barcode read once the message loop is pumped.
 * Private controls are reached by reflection and modal dialogs are answered by a timer. Results
 * are checked on screen and in the XML files the server stores.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using ZaldaNo;
using ZaldaNo.Constants;
using ZaldaNo.Utils;

// Starts the router server stand-in once, on a copy of its sample routers, at the port of ZaldaNo.ini.
public class RouterServerFixture
{
    /// <summary>
    /// A fresh folder for each run, so routers stored by earlier runs are not seen.
    /// </summary>
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "routers-" + Guid.NewGuid().ToString("N"));

    public RouterServerFixture()
    {
        Directory.CreateDirectory(DataDir);
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
            File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
        // Main never returns, so it runs on a background thread that ends with the test process.
        new Thread(() => RouterServer.Program.Main(new[] { DataDir, ConfigUtil.INI_VALUE_SERVER_PORT })) { IsBackground = true }.Start();
        // Polls until the listener accepts a connection: 100 failures are retried 50 ms apart, and
        // the 101st propagates.
        for (int tries = 0; ; tries++)
        {
            try
            {
                new TcpClient(ConfigUtil.INI_VALUE_SERVER_IP, Convert.ToInt32(ConfigUtil.INI_VALUE_SERVER_PORT)).Close();
                return;
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(50);
            }
        }
    }
}

public class FormRouterTests : IClassFixture<RouterServerFixture>
{
    // Standard input of the scanner stand-in: each Scan is one line typed.
    class ScannerInput : TextReader
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public void Scan(string label) { lines.Add(label); }
        /// <summary>
        /// Take blocks the scanner's reading thread until a test calls Scan.
        /// </summary>
        public override string ReadLine() { return lines.Take(); }
    }

    readonly RouterServerFixture server;
    readonly ScannerInput scanner = new ScannerInput();
    readonly FormRouter form;

    public FormRouterTests(RouterServerFixture server)
    {
        this.server = server;
        // Set before the form is created, so the scanner's reading thread blocks on this reader
        // instead of real standard input.
        Console.SetIn(scanner);
        form = new FormRouter();
        // Clicked once here; the same item clicked again disposes the form, as
        // ScanShowsTheRouterAndDisconnectCloses checks.
        Control<MenuItem>(form, "mnuItemConnect").PerformClick();
        form.Show();
    }

    static T Control<T>(Form form, string name)
    {
        // Reads a private instance field by name; a wrong name makes GetField return null and the
        // cast or call throw.
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    string Text(string name) { return Control<TextBox>(form, name).Text; }

    string[] Rows()
    {
        // Joins columns 1 to 3 with spaces, as in "C-02-04 BOX1 15"; column 0 is left out.
        return Control<ListView>(form, "listView").Items.Cast<ListViewItem>()
            .Select(i => i.SubItems[1].Text + " " + i.SubItems[2].Text + " " + i.SubItems[3].Text).ToArray();
    }

    static void Pump(Func<bool> done)
    {
        // Scanner reads arrive through BeginInvoke, so they run only while DoEvents pumps
        // messages; this waits up to 250 × 20 ms, about 5 s, then asserts.
        for (int i = 0; i < 250 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    void ScanAndWait(string label)
    {
        scanner.Scan(label);
        Pump(() => Text("txtRouterNumber") == label);
    }

    // Runs the action while the first modal form with the given title that it opens is answered.
    static void Answering(string title, Action<Form> answer, Action action)
    {
        // A Windows Forms timer ticks inside the modal dialog's own message loop, so it can answer
        // the dialog while action waits for it to close.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += delegate
        {
            Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
            if (modal != null)
            {
                timer.Stop();
                answer(modal);
            }
        };
        timer.Start();
        action();
        timer.Dispose();
    }

    // Taps a row; the location editor that opens is answered by the given action.
    void Tap(int row, Action<FormRouterEditLoc> answer)
    {
        // The editor is found by the title "Location" that FormRouterEditLoc sets.
        Answering("Location", editor => answer((FormRouterEditLoc)editor), () => Control<ListView>(form, "listView").Items[row].Selected = true);
    }

    // Stores a router with the given count of locations, IDs from 1, at the server.
    void StoreRouter(string label, int locations)
    {
        string locs = "";
        for (int i = 1; i <= locations; i++)
            locs += "<ROUTERLOC><ID>" + i + "</ID><LOCATION>L" + i + "</LOCATION><CONTAINER>C</CONTAINER><QUANTITY>1</QUANTITY></ROUTERLOC>";
        // Written straight into the server's folder; the server's Find reads the file on each
        // scan, so the next scan sees it.
        File.WriteAllText(Path.Combine(server.DataDir, label + ".xml"), "<ROUTER><ROUTERHEADER><ROUT_NO>" + label
            + "</ROUT_NO><PART_NO>P</PART_NO><REV_NO>A</REV_NO><QUANTITY>1</QUANTITY></ROUTERHEADER><ROUTERLOCS>" + locs + "</ROUTERLOCS></ROUTER>");
    }

    XmlDocument Stored(string label)
    {
        XmlDocument stored = new XmlDocument();
        stored.Load(Path.Combine(server.DataDir, label + ".xml"));
        return stored;
    }

    static void Click(Form form, string button) { Control<Button>(form, button).PerformClick(); }

    [Fact]
    public void ScanShowsTheRouterAndDisconnectCloses()
    {
        // R1002 comes from the sample routers the fixture copied; its revision is a single space.
        ScanAndWait("R1002");

        Assert.Equal(new[] { "SHF-118", " ", "15" }, new[] { Text("txtPartNumber"), Text("txtRev"), Text("txtQtyOnHand") });
        Assert.Equal(new[] { "C-02-04 BOX1 15" }, Rows());
        Control<MenuItem>(form, "mnuItemConnect").PerformClick();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void UpdateSendsEditedAddedAndDeletedLocations()
    {
        ScanAndWait("R1001");
        Click(form, "btAdjust");
        // Row 0 keeps its ID 1 and container BIN7; row 1 is deleted and a new row is added, so two
        // locations remain.
        Tap(0, editor => { editor.txtLoc.Text = "Z-01"; editor.txtQty.Text = "9"; Click(editor, "btSave"); });
        Tap(1, editor => Click(editor, "btDelete"));
        Click(form, "btAddLoc");
        Control<TextBox>(form, "txtQtyOnHand").Text = "16";
        Click(form, "btAdjust");

        XmlDocument stored = Stored("R1001");
        Assert.Equal("16", stored.SelectSingleNode("/ROUTER/ROUTERHEADER/QUANTITY").InnerText);
        Assert.Equal(new[] { "1", "Z-01", "BIN7", "9" }, stored.SelectNodes("//ROUTERLOC[1]/*").Cast<XmlNode>().Select(n => n.InnerText));
        Assert.Equal(2, stored.SelectNodes("//ROUTERLOC").Count);
        // The server gives an empty ID a new GUID on store, so only a non-empty ID is checked.
        Assert.NotEqual("", stored.SelectSingleNode("//ROUTERLOC[2]/ID").InnerText);
        Assert.Equal(new[] { "Z-01 BIN7 9", "1 2 3" }, Rows());
        Assert.Equal("Adjust", Control<Button>(form, "btAdjust").Text);
    }

    [Fact]
    public void MoreThanFiftyDeletesAreAllSent()
    {
        StoreRouter("R2051", 51);
        ScanAndWait("R2051");
        Click(form, "btAdjust");
        for (int i = 0; i < 51; i++)
            Tap(0, editor => Click(editor, "btDelete"));
        Click(form, "btAdjust");

        Assert.Equal(0, Stored("R2051").SelectNodes("//ROUTERLOC").Count);
    }

    [Fact]
    public void AFailedUpdateKeepsTheEditsToSendAgain()
    {
        StoreRouter("R2005", 1);
        ScanAndWait("R2005");
        Click(form, "btAdjust");
        Click(form, "btAddLoc");
        Control<TextBox>(form, "txtQtyOnHand").Text = "5";
        FieldInfo serverIP = typeof(FormRouter).GetField("serverIP", BindingFlags.NonPublic | BindingFlags.Instance);
        serverIP.SetValue(form, IPAddress.Parse("127.0.0.2"));
        // SendAndReceive reuses a connected socket whatever the IP, so closing it forces a new
        // connection to the bad address; that connection throws, the error is caught, and the call
        // gives "".
        Control<Socket>(form, "socket").Close();
        Answering("Error", error => error.Close(), () => Click(form, "btAdjust"));

        // Still in edit mode with the added row kept, so the next Adjust sends the edits again.
        Assert.Equal("Update", Control<Button>(form, "btAdjust").Text);
        Assert.Equal(new[] { "L1 C 1", "1 2 3" }, Rows());
        serverIP.SetValue(form, IPAddress.Parse(ConfigUtil.INI_VALUE_SERVER_IP));
        Click(form, "btAdjust");
        Assert.Equal("5", Stored("R2005").SelectSingleNode("/ROUTER/ROUTERHEADER/QUANTITY").InnerText);
        Assert.Equal(2, Stored("R2005").SelectNodes("//ROUTERLOC").Count);
    }

    [Fact]
    public void AReplyWithoutAHeaderLeavesAdjustOff()
    {
        File.WriteAllText(Path.Combine(server.DataDir, "R2000.xml"),
            "<ROUTER><ROUTERLOCS><ROUTERLOC><ID>1</ID><LOCATION>X-20</LOCATION><CONTAINER>C</CONTAINER><QUANTITY>1</QUANTITY></ROUTERLOC></ROUTERLOCS></ROUTER>");
        scanner.Scan("R2000");
        // Waits on the reply saved to FILE_XML_TEMP, not on the router number box, to know that
        // the scan was handled.
        Pump(() => File.ReadAllText(CSResources.FILE_XML_TEMP).Contains("X-20"));

        Assert.False(Control<Button>(form, "btAdjust").Enabled);
    }

    [Fact]
    public void CancelBringsBackTheStoredRouter()
    {
        ScanAndWait("R1003");
        Click(form, "btAdjust");
        Click(form, "btAddLoc");
        Control<TextBox>(form, "txtQtyOnHand").Text = "7";
        Click(form, "btCancel");

        // R1003 as stored has quantity 0 and no locations, so these show that the cancel discarded
        // the edits.
        Assert.Equal("0", Text("txtQtyOnHand"));
        Assert.Empty(Rows());
        Assert.Equal("Adjust", Control<Button>(form, "btAdjust").Text);

        // A delete that was cancelled is not sent with a later update.
        StoreRouter("R2002", 2);
        ScanAndWait("R2002");
        Click(form, "btAdjust");
        Tap(1, editor => Click(editor, "btDelete"));
        Click(form, "btCancel");
        // Pressing Adjust twice enters edit mode and sends at once, with no edits.
        Click(form, "btAdjust");
        Click(form, "btAdjust");
        Assert.Equal(2, Stored("R2002").SelectNodes("//ROUTERLOC").Count);
    }

    [Fact]
    public void SendAndReceiveGivesEmptyWithoutAServer()
    {
        Socket socket = null;
        // A null IP gives "" before the socket is touched; a refused connection is caught and also
        // gives "".
        Assert.Equal("", NetUtil.SendAndReceive(null, ref socket, "R1001;CODE39\u0004"));
        Assert.Equal("", NetUtil.SendAndReceive(IPAddress.Parse("127.0.0.2"), ref socket, "R1001;CODE39\u0004"));
    }
}
