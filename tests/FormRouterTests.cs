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
using ZaldaNo.Utils;

// Starts the router server stand-in once, on a copy of its sample routers, at the port of ZaldaNo.ini.
public class RouterServerFixture
{
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "routers-" + Guid.NewGuid().ToString("N"));

    public RouterServerFixture()
    {
        Directory.CreateDirectory(DataDir);
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
            File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
        new Thread(() => RouterServer.Program.Main(new[] { DataDir, ConfigUtil.INI_VALUE_SERVER_PORT })) { IsBackground = true }.Start();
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
        public override string ReadLine() { return lines.Take(); }
    }

    readonly RouterServerFixture server;
    readonly ScannerInput scanner = new ScannerInput();
    readonly FormRouter form;

    public FormRouterTests(RouterServerFixture server)
    {
        this.server = server;
        Console.SetIn(scanner);
        form = new FormRouter();
        Control<MenuItem>(form, "mnuItemConnect").PerformClick();
        form.Show();
    }

    static T Control<T>(Form form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    string Text(string name) { return Control<TextBox>(form, name).Text; }

    string[] Rows()
    {
        return Control<ListView>(form, "listView").Items.Cast<ListViewItem>()
            .Select(i => i.SubItems[1].Text + " " + i.SubItems[2].Text + " " + i.SubItems[3].Text).ToArray();
    }

    static void Pump(Func<bool> done)
    {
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

    // Taps a row; the location editor that opens is answered by the given action.
    void Tap(int row, Action<FormRouterEditLoc> answer)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += delegate
        {
            FormRouterEditLoc editor = Application.OpenForms.OfType<FormRouterEditLoc>().FirstOrDefault();
            if (editor != null)
            {
                timer.Stop();
                answer(editor);
            }
        };
        timer.Start();
        Control<ListView>(form, "listView").Items[row].Selected = true;
        timer.Dispose();
    }

    static void Click(Form form, string button) { Control<Button>(form, button).PerformClick(); }

    [Fact]
    public void ScanShowsTheRouterAndDisconnectCloses()
    {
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
        Tap(0, editor => { editor.txtLoc.Text = "Z-01"; editor.txtQty.Text = "9"; Click(editor, "btSave"); });
        Tap(1, editor => Click(editor, "btDelete"));
        Click(form, "btAddLoc");
        Control<TextBox>(form, "txtQtyOnHand").Text = "16";
        Click(form, "btAdjust");

        XmlDocument stored = new XmlDocument();
        stored.Load(Path.Combine(server.DataDir, "R1001.xml"));
        Assert.Equal("16", stored.SelectSingleNode("/ROUTER/ROUTERHEADER/QUANTITY").InnerText);
        Assert.Equal(new[] { "1", "Z-01", "BIN7", "9" }, stored.SelectNodes("//ROUTERLOC[1]/*").Cast<XmlNode>().Select(n => n.InnerText));
        Assert.Equal(2, stored.SelectNodes("//ROUTERLOC").Count);
        Assert.NotEqual("", stored.SelectSingleNode("//ROUTERLOC[2]/ID").InnerText);
        Assert.Equal(new[] { "Z-01 BIN7 9", "1 2 3" }, Rows());
        Assert.Equal("Adjust", Control<Button>(form, "btAdjust").Text);
    }

    [Fact]
    public void CancelBringsBackTheStoredRouter()
    {
        ScanAndWait("R1003");
        Click(form, "btAdjust");
        Click(form, "btAddLoc");
        Control<TextBox>(form, "txtQtyOnHand").Text = "7";
        Click(form, "btCancel");

        Assert.Equal("0", Text("txtQtyOnHand"));
        Assert.Empty(Rows());
        Assert.Equal("Adjust", Control<Button>(form, "btAdjust").Text);
    }

    [Fact]
    public void SendAndReceiveGivesEmptyWithoutAServer()
    {
        Socket socket = null;
        Assert.Equal("", NetUtil.SendAndReceive(null, ref socket, "R1001;CODE39\u0004"));
        Assert.Equal("", NetUtil.SendAndReceive(IPAddress.Parse("127.0.0.2"), ref socket, "R1001;CODE39\u0004"));
    }
}
