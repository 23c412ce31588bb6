/*
 * Shows one router record on a handheld scanner form. A scan is sent over a TCP socket, the
 * server's XML reply is stored in the temp XML file, and loadXMLdata reads that file through a
 * DataSet into the header text boxes and the location list. Adjust switches to edit mode, where
 * list rows can be added, edited or deleted through FormRouterEditLoc. Update writes the text
 * boxes and list back into the file, drops deleted rows, sends the whole XML to the server and
 * reloads from its reply. The temp file is the state these steps share, and Connect sets up the
 * socket and server address that the scan and update handlers pass to NetUtil.SendAndReceive.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZaldaNo.Utils;
using ZaldaNo.Constants;
using System.Net;
using System.Net.Sockets;
using Symbol.Barcode;

namespace ZaldaNo
{
	public class FormRouter : Form
	{
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPartNumber;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtRev;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtQtyOnHand;
        private System.Windows.Forms.Button btAdjust;
        private System.Windows.Forms.ColumnHeader hdID;
        private System.Windows.Forms.ColumnHeader hdLocation;
        private System.Windows.Forms.ColumnHeader hdContainer;
        private System.Windows.Forms.ColumnHeader hdQty;
        private System.Windows.Forms.ListView listView;
        private Button btClose;
        private Label label4;
        private TextBox txtRouterNumber;
        private Barcode barcode1;
        private Socket socket;
        private IPAddress serverIP;
        private MenuItem mnuItemConnect;
        private Button button2;
        private Button btCancel;
        /// <summary>
        /// Set to true by the first Adjust press and back to false by setButtonsStatusReadOnly.
        /// </summary>
        private bool isEditMode;
        private Button btAddLoc;
        private ImageList imageList1;

        const bool DEBUG = false;
        const int BUFFER_SIZE = 50;
        /// <summary>
        /// STR_ADJUST and STR_UPDATE are both the caption of btAdjust and its mode flag:
        /// btAdjust_Click compares the caption to decide whether to enter edit mode or send the
        /// update.
        /// </summary>
        const string STR_UPDATE = "Update";
        const string STR_ADJUST = "Adjust";
        /// <summary>
        /// ID given to rows added with Add +. No ROUTERLOC row has it, so Update appends such rows
        /// with an empty ID, and deleting one records nothing in deletedIDs.
        /// </summary>
        const string ID_NEW = "NEWID";

        /// <summary>
        /// Index of the last used slot in deletedIDs, or -1 when none is used. deletedIDs holds the
        /// IDs of list rows deleted since the last load, and Update removes the matching ROUTERLOC
        /// rows; unused slots stay null and match no row.
        /// </summary>
        private int    deletedIDsIndex = -1;
        private string[] deletedIDs    = new string[BUFFER_SIZE];

        private System.Random rand = new Random();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public FormRouter()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            listView.SmallImageList = this.imageList1;
            // The form starts read-only, and the list stays empty until a scan or the hidden test
            // button calls loadXMLdata.
            setButtonsStatusReadOnly();
		}

        private void loadXMLdata()
        { 
            // Clear removes the columns as well as the items, so the four columns are rebuilt on
            // every load.
            listView.Clear();
            // Deletes recorded so far were made in the list that is cleared here.
            deletedIDsIndex = -1;
            deletedIDs      = new string[BUFFER_SIZE];

            hdID           = new ColumnHeader();
            hdID.Text      = "ID";
            // Width 0 hides the ID column while keeping the ID in SubItems[0], where Update and
            // the edit dialog read it.
            hdID.Width     = 0;
            this.listView.Columns.Add(hdID);

            hdLocation      = new ColumnHeader();
            hdLocation.Text = "Location";
            hdLocation.Width = 95;
            this.listView.Columns.Add(hdLocation);

            hdContainer = new ColumnHeader();
            hdContainer.Text = "Container";
            hdContainer.Width = 80;
            this.listView.Columns.Add(hdContainer);

            hdQty = new ColumnHeader();
            hdQty.Text = "Qty";
            hdQty.Width = 50;
            this.listView.Columns.Add(hdQty);

            System.Data.DataTable routerHeader = null;
            System.Data.DataTable routerLocs;
            string xmlStr;
            try
            {
                // Any failure from here on lands in the catch block, such as a missing file, or a
                // missing ROUTERHEADER or ROUTERLOC table, where the DataSet indexer returns null
                // and the foreach throws.
                routerHeader = GetRouterHeader();
                // If the header table has several rows, the last one is what the text boxes show.
                foreach (System.Data.DataRow row in routerHeader.Rows)
                {
                    txtRouterNumber.Text = row["ROUT_NO"].ToString();
                    txtPartNumber.Text   = row["PART_NO"].ToString();

                    // An empty or whitespace-only REV_NO is shown as a single space, and any other
                    // value is trimmed.
                    if ((row["REV_NO"] == null) || (row["REV_NO"].ToString().Trim().Length == 0))
                    {
                        txtRev.Text = " ";
                    }
                    else
                    {
                        txtRev.Text = row["REV_NO"].ToString().Trim();
                    }

                    txtQtyOnHand.Text = row["QUANTITY"].ToString();
                }

                listView.BeginUpdate();

                routerLocs = GetRouterLocs();
                foreach (System.Data.DataRow row in routerLocs.Rows)
                {
                    // The DEFAULT_ID row only gives the file a ROUTERLOCS section, so it is never
                    // listed.
                    if (row["ID"].ToString() != "DEFAULT_ID")
                        addListItem(row["ID"].ToString(),
                            row["LOCATION"].ToString(),
                            row["CONTAINER"].ToString(),
                            row["QUANTITY"].ToString());
                }
            }
            catch (Exception ane)
            {
                // The fallback rewrites the temp file so that each ROUTER element ends with a
                // ROUTERLOCS section holding one DEFAULT_ID row with location A, container A and
                // quantity 0. The list stays empty for this call, and a later load finds the
                // section and hides that row.
                xmlStr = FileUtil.ReadTextFile(CSResources.FILE_XML_TEMP);

                xmlStr = xmlStr.Replace("</ROUTER>",
                    "<ROUTERLOCS>" +
                    "   	<ROUTERLOC>" +
                    "          <ID>DEFAULT_ID</ID>" +
                    "          <LOCATION>A</LOCATION>" +
                    "          <CONTAINER>A</CONTAINER>" +
                    "          <QUANTITY>0</QUANTITY>" +
                    "   	</ROUTERLOC>" +
                    "   </ROUTERLOCS>" +
                    "   	</ROUTER>");

                FileUtil.WriteTextFile(CSResources.FILE_XML_TEMP, xmlStr);

            }
            listView.EndUpdate();

            // Adjust is enabled when a header was read, even when the locations failed to load,
            // since Update writes the text boxes into that header.
            btAdjust.Enabled = (routerHeader != null);
        }

		private void FormRouter_Load(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}

        /// <summary>
        /// Adds one row whose first column, the hidden ID, is s0, followed by location, container
        /// and quantity.
        /// </summary>
        private void addListItem(string s0, string s1, string s2, string s3)
        {
            ListViewItem lvItem = new ListViewItem(s0);
            lvItem.SubItems.Add(s1);
            lvItem.SubItems.Add(s2);
            lvItem.SubItems.Add(s3);
            listView.Items.Add(lvItem);
        }

        /// <summary>
        /// Overwrites the temp XML file with a five-line skeleton: an XML declaration, a NewDataSet
        /// root and an empty Router element.
        /// </summary>
        private void createXMLfile()
        {
            System.IO.TextWriter tw = new System.IO.StreamWriter(CSResources.FILE_XML_TEMP);

		    String[] xmlStr = new String[]{
			    "<?xml version=\"1.0\" standalone=\"yes\"?>",
			    "<NewDataSet>",
			    "  <Router>",
			    "  </Router>",
			    "</NewDataSet>"};

            for (int i = 0; i < xmlStr.Length; i++)
            {
                tw.WriteLine(xmlStr[i]);
            }

            tw.Close();
        }

        #region DOT Net EDP TEST

        /// <summary>
        /// Each call reads the whole temp file into a fresh DataSet and returns the named table, or
        /// null when the DataSet has no table of that name.
        /// </summary>
        public static System.Data.DataTable GetRouterHeader()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.ReadXml(CSResources.FILE_XML_TEMP);

            return ds.Tables["ROUTERHEADER"];
        }

        public static System.Data.DataTable GetRouterLocs()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            ds.ReadXml(CSResources.FILE_XML_TEMP);

            return ds.Tables["ROUTERLOC"];
        }

        #endregion
       
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The socket is closed only on an explicit dispose, together with the designer
			// components.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if (socket != null)
					socket.Close();
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuItemConnect = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.txtPartNumber = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtRev = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtQtyOnHand = new System.Windows.Forms.TextBox();
            this.btAdjust = new System.Windows.Forms.Button();
            this.listView = new System.Windows.Forms.ListView();
            this.btClose = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.txtRouterNumber = new System.Windows.Forms.TextBox();
            this.barcode1 = new Barcode();
            this.button2 = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btAddLoc = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuItemConnect);
            // 
            // mnuItemConnect
            // 
            this.mnuItemConnect.Text = "Connect";
            this.mnuItemConnect.Click += new System.EventHandler(this.mnuItemConnect_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 20);
            this.label1.Text = "P/N#";
            // 
            // txtPartNumber
            // 
            this.txtPartNumber.BackColor = System.Drawing.SystemColors.HighlightText;
            this.txtPartNumber.Location = new System.Drawing.Point(37, 36);
            this.txtPartNumber.Name = "txtPartNumber";
            this.txtPartNumber.ReadOnly = true;
            this.txtPartNumber.Size = new System.Drawing.Size(112, 21);
            this.txtPartNumber.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(164, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 20);
            this.label2.Text = "Rev";
            // 
            // txtRev
            // 
            this.txtRev.BackColor = System.Drawing.SystemColors.HighlightText;
            this.txtRev.Location = new System.Drawing.Point(196, 4);
            this.txtRev.Name = "txtRev";
            this.txtRev.ReadOnly = true;
            this.txtRev.Size = new System.Drawing.Size(41, 21);
            this.txtRev.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(152, 36);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 20);
            this.label3.Text = "QtyOH";
            // 
            // txtQtyOnHand
            // 
            this.txtQtyOnHand.BackColor = System.Drawing.SystemColors.HighlightText;
            this.txtQtyOnHand.Location = new System.Drawing.Point(195, 36);
            this.txtQtyOnHand.Name = "txtQtyOnHand";
            this.txtQtyOnHand.ReadOnly = true;
            this.txtQtyOnHand.Size = new System.Drawing.Size(42, 21);
            this.txtQtyOnHand.TabIndex = 7;
            // 
            // btAdjust
            // 
            this.btAdjust.Enabled = false;
            this.btAdjust.Location = new System.Drawing.Point(4, 233);
            this.btAdjust.Name = "btAdjust";
            this.btAdjust.Size = new System.Drawing.Size(72, 25);
            this.btAdjust.TabIndex = 8;
            this.btAdjust.Text = STR_ADJUST;
            this.btAdjust.Click += new System.EventHandler(this.btAdjust_Click);
            // 
            // listView
            // 
            this.listView.Enabled = false;
            this.listView.FullRowSelect = true;
            this.listView.Location = new System.Drawing.Point(4, 66);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(230, 161);
            this.listView.TabIndex = 12;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(162, 233);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(72, 25);
            this.btClose.TabIndex = 13;
            this.btClose.Text = "Close";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(4, 4);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 20);
            this.label4.Text = "Rt/N";
            // 
            // txtRouterNumber
            // 
            this.txtRouterNumber.BackColor = System.Drawing.SystemColors.HighlightText;
            this.txtRouterNumber.Location = new System.Drawing.Point(37, 4);
            this.txtRouterNumber.Name = "txtRouterNumber";
            this.txtRouterNumber.ReadOnly = true;
            this.txtRouterNumber.Size = new System.Drawing.Size(112, 21);
            this.txtRouterNumber.TabIndex = 19;
            // 
            // barcode1
            // 
            this.barcode1.DecoderParameters.CODABAR = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.CODE128 = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.CODE39 = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.CODE39Params.Code32Prefix = false;
            this.barcode1.DecoderParameters.CODE39Params.Concatenation = false;
            this.barcode1.DecoderParameters.CODE39Params.ConvertToCode32 = false;
            this.barcode1.DecoderParameters.CODE39Params.FullAscii = false;
            this.barcode1.DecoderParameters.CODE39Params.Redundancy = false;
            this.barcode1.DecoderParameters.CODE39Params.ReportCheckDigit = false;
            this.barcode1.DecoderParameters.CODE39Params.VerifyCheckDigit = false;
            this.barcode1.DecoderParameters.D2OF5 = DisabledEnabled.Disabled;
            this.barcode1.DecoderParameters.EAN13 = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.EAN8 = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.I2OF5 = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.KOREAN_3OF5 = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.MSI = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.UPCA = DisabledEnabled.Enabled;
            this.barcode1.DecoderParameters.UPCE0 = DisabledEnabled.Enabled;
            this.barcode1.EnableScanner = true;
            this.barcode1.ScanParameters.BeepFrequency = 2670;
            this.barcode1.ScanParameters.BeepTime = 200;
            this.barcode1.ScanParameters.CodeIdType = CodeIdTypes.None;
            this.barcode1.ScanParameters.LedTime = 3000;
            this.barcode1.ScanParameters.ScanType = ScanTypes.Foreground;
            this.barcode1.ScanParameters.WaveFile = "";
            this.barcode1.OnRead += new Barcode.ScannerReadEventHandler(this.barcode1_OnRead);
            this.barcode1.OnStatus += new Barcode.ScannerStatusEventHandler(this.barcode1_OnStatus);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(198, 207);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(36, 20);
            this.button2.TabIndex = 24;
            this.button2.Text = "test";
            this.button2.Visible = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(82, 233);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(72, 25);
            this.btCancel.TabIndex = 29;
            this.btCancel.Text = "Cancel";
            this.btCancel.Visible = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btAddLoc
            // 
            this.btAddLoc.Location = new System.Drawing.Point(4, 207);
            this.btAddLoc.Name = "btAddLoc";
            this.btAddLoc.Size = new System.Drawing.Size(72, 20);
            this.btAddLoc.TabIndex = 34;
            this.btAddLoc.Text = "Add +";
            this.btAddLoc.Click += new System.EventHandler(this.btAddLoc_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(1, 25);
            // 
            // FormRouter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.btAddLoc);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.txtRouterNumber);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.btAdjust);
            this.Controls.Add(this.txtQtyOnHand);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtRev);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPartNumber);
            this.Controls.Add(this.label1);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "FormRouter";
            this.Text = "Router";
            this.Load += new System.EventHandler(this.FormRouter_Load);
            this.ResumeLayout(false);
        }

		#endregion

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }   // btClose_Click

        #region Send Scanned Data

        private void mnuItemConnect_Click(object sender, EventArgs e)
        {
            // The menu caption doubles as the connection state. Connect opens a TCP connection to
            // the server address and port from ConfigUtil and relabels itself Disconnect;
            // Disconnect turns the scanner off and closes the form.
            if (mnuItemConnect.Text == "Connect")
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    serverIP = System.Net.IPAddress.Parse(ConfigUtil.INI_VALUE_SERVER_IP);
                    socket.Connect(new IPEndPoint(serverIP, Convert.ToInt32(ConfigUtil.INI_VALUE_SERVER_PORT)));

                    mnuItemConnect.Text = "Disconnect";
                }
                catch (SocketException ex)
                {
                    // A failed connect closes the new socket and leaves the caption as Connect, so
                    // the user can try again.
                    socket.Close();
                    MessageBox.Show("Cannot connect! " + ex.ToString(), "Error");
                }
            }
            else
            {
                this.barcode1.EnableScanner = false;
                this.Close();
            }
        }   // mnuItemConnect_Click()

        private void barcode1_OnRead(object sender, Symbol.Barcode.ReaderData readerData)
        {
            // Only successful reads are sent, and other results are ignored.
            if (readerData.Result == Symbol.Results.SUCCESS)
            {
                // The message is the scanned text and its type separated by ';' and ended by the
                // U+0004 end-of-transmission character; for example, text ABC123 of type T is sent
                // as "ABC123;T" followed by that character.
                string toSendStr = readerData.Text + ";" + readerData.Type.ToString() + '\u0004';
                string xmlStr = NetUtil.SendAndReceive(serverIP, ref socket, toSendStr);
                // An empty or whitespace-only reply leaves the file and the form unchanged.
                if (xmlStr.Trim().Equals(""))
                {
                    MessageBox.Show("Failed to SendAndReceive data! \nPlease try again...", "Error");
                }
                else
                {
                    // The reply replaces the temp file and is then loaded, which also rebuilds the
                    // list and clears recorded deletions.
                    FileUtil.WriteTextFile(CSResources.FILE_XML_TEMP, xmlStr);

                    loadXMLdata();
                }
            }
        }   // barcode1_OnRead()

        #endregion

        /// <summary>
        /// Hidden test button that reloads the form from the current temp file.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            loadXMLdata();
        }   // button2_Click()

        /// <summary>
        /// Leaves edit mode: the quantity box and the list are locked, Add + and Cancel are hidden,
        /// and btAdjust gets back its Adjust caption. Whether btAdjust is enabled is decided
        /// separately by loadXMLdata.
        /// </summary>
        private void setButtonsStatusReadOnly()
        {
            isEditMode = false;
            txtQtyOnHand.ReadOnly = true;
            listView.Enabled = false;
            btAdjust.Text                 = STR_ADJUST;
            btCancel.Visible = false;
            btAddLoc.Visible = false;
        }

        private void btAdjust_Click(object sender, EventArgs e)
        {
            // The first press enters edit mode. The second press, now captioned Update, builds the
            // updated XML and sends it.
            if (btAdjust.Text == STR_ADJUST)
            {
                isEditMode                    = true;
                btAdjust.Text                 = STR_UPDATE;
                btCancel.Visible              = true;
                btAddLoc.Visible              = true;
                txtQtyOnHand.ReadOnly = false;
                listView.Enabled              = true;
            }
            else
            {
                // The file content from before any change is kept so it can be written back if the
                // server gives no reply.
                string oldXmlStr = FileUtil.ReadTextFile(CSResources.FILE_XML_TEMP);
                System.Data.DataSet routerDs = new System.Data.DataSet();
                routerDs.ReadXml(CSResources.FILE_XML_TEMP);

                System.Data.DataTable routerHeader = routerDs.Tables["ROUTERHEADER"];
                foreach (System.Data.DataRow row in routerHeader.Rows)
                {
                    row["ROUT_NO"]    = txtRouterNumber.Text;
                    row["PART_NO"]    = txtPartNumber.Text;
                    row["REV_NO"]     = txtRev.Text;
                    row["QUANTITY"]   = txtQtyOnHand.Text;
                }

                System.Data.DataTable routerLocs = routerDs.Tables["ROUTERLOC"];

                bool isNew;
                // Each list row is matched to a ROUTERLOC row by ID: a match is overwritten in
                // place, and a row with no match, such as ID_NEW, is appended with an empty ID.
                // With three list rows, one of them ID_NEW, and two file rows matching the other
                // two, the table ends with three rows.
                foreach (ListViewItem lvi in listView.Items)
                {
                    isNew = true;
                    foreach (System.Data.DataRow row in routerLocs.Rows)
                    {
                        if (row["ID"].ToString() == lvi.SubItems[0].Text)
                        {
                            row["ID"]         = lvi.SubItems[0].Text;
                            row["LOCATION"]   = lvi.SubItems[1].Text;
                            row["CONTAINER"]  = lvi.SubItems[2].Text;
                            row["QUANTITY"]   = lvi.SubItems[3].Text;
                            isNew             = false;
                            break;
                        }
                    }

                    if (isNew)
                    {
                        System.Data.DataRow newRow = routerLocs.NewRow();
                        newRow["ID"]        = "";
                        newRow["LOCATION"]  = lvi.SubItems[1].Text;
                        newRow["CONTAINER"] = lvi.SubItems[2].Text;
                        newRow["QUANTITY"]  = lvi.SubItems[3].Text;
                        routerLocs.Rows.Add(newRow);
                    }

                    routerDs.AcceptChanges();
                }   // foreach ListViewItem

                // Going backwards keeps the indices of rows not yet visited valid while rows are
                // removed. A row is removed if its ID is in deletedIDs or is DEFAULT_ID, so the
                // DEFAULT_ID row is never sent to the server.
                for (int i= routerLocs.Rows.Count-1; i >= 0; i--)
                {
                    System.Data.DataRow row = routerLocs.Rows[i];

                    foreach (String id in deletedIDs)
                    {
                        if (row["ID"].ToString() == id || row["ID"].ToString() == "DEFAULT_ID")
                        {
                            routerLocs.Rows.Remove(row);
                            break;
                        }
                    }
                }

                routerDs.AcceptChanges();

                // The edited DataSet is written to the temp file so that its text can be
                // post-processed below.
                routerDs.WriteXml(CSResources.FILE_XML_TEMP);

                string xmlStr = FileUtil.ReadTextFile(CSResources.FILE_XML_TEMP);
                // With newlines turned into spaces, the tag patterns below can be matched across
                // what were separate lines.
                xmlStr = xmlStr.Replace("\n", " ");
                // A self-closing <ROUTERLOCS /> is turned into an opening tag, and a closing tag
                // is put right before </ROUTER>.
                if (xmlStr.IndexOf("<ROUTERLOCS />") > 0)
                {
                    xmlStr = xmlStr.Replace("<ROUTERLOCS />", "<ROUTERLOCS>");
                    xmlStr = xmlStr.Replace("<ROUTERLOCS>  <ROUTERLOCS>", "<ROUTERLOCS>");
                    xmlStr = xmlStr.Replace("</ROUTER>", "</ROUTERLOCS></ROUTER>");
                }
                // Every </ROUTERLOCS> is then removed and one is put back just before each
                // </ROUTER>, so the locations section closes last inside ROUTER; for example,
                // "<ROUTERLOCS>...</ROUTERLOCS> <X/></ROUTER>" becomes "<ROUTERLOCS>...
                // <X/></ROUTERLOCS></ROUTER>".
                if (xmlStr.IndexOf("</ROUTERLOCS>") > 0)
                {
                    xmlStr = xmlStr.Replace("</ROUTERLOCS>", "");
                    xmlStr = xmlStr.Replace("</ROUTER>", "</ROUTERLOCS></ROUTER>");
                }

                FileUtil.WriteTextFile(CSResources.FILE_XML_TEMP, xmlStr);

                // The full XML is sent with the same U+0004 terminator as a scan.
                string toSendStr = xmlStr + '\u0004';
                string retMsg = NetUtil.SendAndReceive(serverIP, ref socket, toSendStr);

                // An empty reply puts the record back as it was before this update and stays in edit
                // mode, so that the same update can be sent again.
                if (retMsg.Trim().Equals(""))
                {
                    FileUtil.WriteTextFile(CSResources.FILE_XML_TEMP, oldXmlStr);
                    MessageBox.Show("Failed to SendAndReceive data! \nPlease try again...", "Error");
                    return;
                }
                // An unreadable reply ends in the catch block of loadXMLdata.
                FileUtil.WriteTextFile(CSResources.FILE_XML_TEMP, retMsg);

                // Reloading from the reply rebuilds the list and clears deletedIDs, and only after
                // that is edit mode left.
                loadXMLdata();
                setButtonsStatusReadOnly();
            }
        }   // btAdjust_Click()

        /// <summary>
        /// Discards list and quantity edits by reloading from the temp file, which also resets
        /// deletedIDs.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            loadXMLdata();
            setButtonsStatusReadOnly();
        }   // btCancel_Click()

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            FormRouterEditLoc routerLocForm = new FormRouterEditLoc();

            // scale down all the controls on the child form 
            UIUtil.ScaleDown(routerLocForm);

            ListView.SelectedIndexCollection selectedIndices;

            selectedIndices= listView.SelectedIndices;
            // The handler also runs when a selection is cleared, including the deselect at the end
            // of this method; with nothing selected, it returns without showing the dialog.
            if (selectedIndices.Count == 0)
            {
                routerLocForm.Dispose();
                return;
            }

            int  tempIndex    = -1;
            // If several rows are selected, the dialog shows the last one. Selecting the
            // DEFAULT_ID row shows no dialog.
            foreach (int index in selectedIndices)
            {
                if (listView.Items[index].SubItems[0].Text == "DEFAULT_ID")
                {
                    routerLocForm.Dispose();
                    return;
                }

                routerLocForm.txtID.Text        = listView.Items[index].SubItems[0].Text;
                routerLocForm.txtID.Enabled     = false;
                routerLocForm.txtLoc.Text       = listView.Items[index].SubItems[1].Text;
                routerLocForm.txtContainer.Text = listView.Items[index].SubItems[2].Text;
                routerLocForm.txtQty.Text       = listView.Items[index].SubItems[3].Text;
                tempIndex = index;
            }

            // activate the child form 
            routerLocForm.Activate();

            //show the child form 
            if (routerLocForm.ShowDialog() == DialogResult.OK)
            {
                // Save copies the dialog values into every selected row. The ID box is disabled,
                // so the ID goes back unchanged.
                if (routerLocForm.iAction == FormRouterEditLoc.ACTION_SAVE)
                {
                    foreach (int index in selectedIndices)
                    {
                        listView.Items[index].SubItems[0].Text = routerLocForm.txtID.Text;
                        listView.Items[index].SubItems[1].Text = routerLocForm.txtLoc.Text;
                        listView.Items[index].SubItems[2].Text = routerLocForm.txtContainer.Text;
                        listView.Items[index].SubItems[3].Text = routerLocForm.txtQty.Text;
                    }
                }
                else if (routerLocForm.iAction == FormRouterEditLoc.ACTION_DELETE)
                {
                    // Delete removes only the first selected row. Its ID is recorded unless it is
                    // ID_NEW, which has no ROUTERLOC row to remove.
                    foreach (int index in selectedIndices)
                    {
                        if (listView.Items[index].SubItems[0].Text != ID_NEW)
                        {
                            // deletedIDs grows by BUFFER_SIZE (50) slots when it is full.
                            if (deletedIDsIndex == deletedIDs.Length - 1)
                                Array.Resize(ref deletedIDs, deletedIDs.Length + BUFFER_SIZE);
                            deletedIDsIndex++;
                            deletedIDs[deletedIDsIndex] = listView.Items[index].SubItems[0].Text;
                        }

                        // tempIndex is cleared because, after the removal, that index may point at
                        // another row or past the end.
                        tempIndex = -1;

                        listView.Items.RemoveAt(index);
                        break;
                    }   // foreach
                }   // else if
            }   // if

            // Deselecting the row lets a later tap on it change the selection again and reopen the
            // dialog.
            if (tempIndex >= 0)
                listView.Items[tempIndex].Selected = false;

            routerLocForm.Dispose();

        }   // listView_SelectedIndexChanged()

        /// <summary>
        /// Adds a row with ID_NEW and the texts 1, 2 and 3 for location, container and quantity.
        /// The user edits it through the dialog, and Update sends it as a new location.
        /// </summary>
        private void btAddLoc_Click(object sender, EventArgs e)
        { 
            addListItem(ID_NEW, "1", "2", "3");
        }

        private void barcode1_OnStatus(object sender, BarcodeStatus barcodeStatus)
        {
        }
	}
}
