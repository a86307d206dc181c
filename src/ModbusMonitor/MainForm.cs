namespace ModbusMonitor
{
    using Modbus;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Main window: finds units by UDP broadcast on the chosen adapter, lists them, and works on
    /// the selected one through the parameter pages, the LDM scan, the function buttons and the
    /// setpoint and extension board dialogs.
    /// </summary>
    public class MainForm : Form
    {
        private IContainer components;
        private ComboBox cbAdapters;
        private Button btScan;
        private Button btSetpoints;
        private Button btExtBoards;
        private Panel pnUnits;
        private TabControl tabControl1;
        private LdmScanPanel ldmScanPanel1;
        private TabPage tpFunctions;
        private FunctionButtonPanel functionButtonPanel1;
        private ListBox lbLog;
        private ToolTip toolTip1;
        private Timer timer1;
        private List<DeviceInfo> shownUnits = new List<DeviceInfo>();
        private MaxMin[] maxMin = new MaxMin[16];
        private DeviceInfo device;
        private ModbusConnection modbus;

        public MainForm()
        {
            this.InitializeComponent();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    this.cbAdapters.Items.Add(new ModbusNetworkConn(adapter));
                }
                catch (NullReferenceException)
                {
                    // The adapter has no IPv4 address and mask.
                }
            }
            // Parameter pages are added in configuration order, before the LDM Scan and Functions
            // tabs, so tab index 0 is the first ParameterPage.
            foreach (XmlNode node in Configuration.RootNode)
            {
                if (node.Name.Equals("ParameterPage"))
                {
                    ParameterPage page = new ParameterPage();
                    page.Text = Configuration.CheckConf(node, "Name").InnerText;
                    page.ConfigureParameterPage(node);
                    page.RefreshClick += new EventHandler(this.parameterPage_RefreshClick);
                    page.Click += new ParameterItem.ParameterEventHandler(this.parameterPage_Click);
                    this.tabControl1.TabPages.Add(page);
                }
            }
            this.tabControl1.TabPages.Add(this.ldmScanPanel1);
            this.tabControl1.TabPages.Add(this.tpFunctions);
            this.functionButtonPanel1.Add(this.toolTip1, Configuration.CheckConf("FunctionButtons"));
            // There is one MaxMin per LDM channel; timer1_Tick fills at most 16 channels, matching
            // this array.
            for (int i = 0; i < 16; i++)
            {
                this.maxMin[i] = new MaxMin();
            }
        }

        private void Log(string text)
        {
            this.lbLog.Items.Add(text);
            this.lbLog.TopIndex = this.lbLog.Items.Count - 1;
        }

        private void btScan_Click(object sender, EventArgs e)
        {
            ModbusNetworkConn conn = (ModbusNetworkConn) this.cbAdapters.SelectedItem;
            if (conn == null)
            {
                return;
            }
            // FC04 of input registers 0 and 1 with unit id 0xFF; every unit answers it.
            CModbusFrame request = CModbusFrame.CreateModBusRequest(0, 0xFF, 0, 2);
            byte[] data = new byte[2048];
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.EnableBroadcast = true;
                s.SendTo(request.ToByteArray(), new IPEndPoint(conn.BroadCastAddr, 502));
                // Replies are collected for one second after the broadcast. Poll takes
                // microseconds, so the remaining milliseconds are multiplied by 1000. The loop
                // also ends when no datagram arrives within the remaining time.
                DateTime end = DateTime.Now.AddSeconds(1);
                while ((DateTime.Now < end) && s.Poll((int) (end - DateTime.Now).TotalMilliseconds * 1000, SelectMode.SelectRead))
                {
                    EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                    int numBytes = s.ReceiveFrom(data, ref ep);
                    // The receive buffer is reused, so each datagram is copied to an array of its
                    // exact length; otherwise a short reply would be parsed with bytes left from
                    // an earlier, longer one.
                    byte[] rx = new byte[numBytes];
                    Array.Copy(data, rx, numBytes);
                    CModbusFrame frame = CModbusFrame.CreateModbusFrame(rx);
                    // CreateModbusFrame gives null for a header alone, and a frame with null Data
                    // when fewer bytes arrive than announced. Only replies with at least two
                    // registers are logged and added.
                    if ((frame != null) && (frame.Data != null) && (frame.Data.Length > 1))
                    {
                        RxFrame rf = new RxFrame(frame, ep);
                        this.Log(rf.ToString());
                        DeviceInfo.Add(rf);
                    }
                }
            }
            // The device list can hold units from earlier scans. A unit already in shownUnits gets
            // no second row, so a rescan only appends new rows, 17 pixels apart.
            foreach (DeviceInfo devInfo in DeviceInfo.GetDevList())
            {
                if (!this.shownUnits.Contains(devInfo))
                {
                    ModbusUnitPanel unit = new ModbusUnitPanel(devInfo);
                    unit.Location = new Point(3, this.shownUnits.Count * 17 + 3);
                    unit.Name = "modbusUnitPanel" + this.shownUnits.Count.ToString();
                    unit.ModbusUnitSelected += new ModbusUnitPanel.ModbusUnitPanelClicked(this.unit_ModbusUnitSelected);
                    this.pnUnits.Controls.Add(unit);
                    this.shownUnits.Add(devInfo);
                }
            }
        }

        private void unit_ModbusUnitSelected(ModbusUnitPanel sender, DeviceInfo devInfo)
        {
            // Only one connection is open at a time. If the new one fails, modbus stays null, and
            // the parameter pages and the LDM scan do nothing until another unit is selected.
            if (this.modbus != null)
            {
                this.modbus.Shutdown();
                this.modbus = null;
            }
            try
            {
                this.modbus = new ModbusConnection(devInfo.IPAddress);
            }
            catch (SocketException ex)
            {
                this.Log(devInfo.ToString() + ": " + ex.Message);
                return;
            }
            this.device = devInfo;
            this.Text = "ModbusMonitor - " + devInfo.ToString();
            this.btSetpoints.Enabled = true;
            this.btExtBoards.Enabled = true;
        }

        private void parameterPage_RefreshClick(object sender, EventArgs e)
        {
            if (this.modbus == null)
            {
                return;
            }
            foreach (ParameterItem item in (ParameterPage) sender)
            {
                MbCmdParam param = new MbCmdParam(item.Config);
                // A Select of 0xffff means none; SubAddr then keeps whatever an earlier row set.
                if (param.Select != 0xffff)
                {
                    this.modbus.SubAddr = param.Select;
                }
                CModbusFrame frame = this.modbus.ReadRegisters(param.Index, param.Count);
                // On an error reply the row keeps the value it showed.
                if (!frame.Error)
                {
                    // _fval reads the bits of _ival, so a float parameter shows the register pair
                    // as a single, e.g. 0x3FC00000 as 1.5.
                    UValue u = new UValue();
                    u._ival = frame.GetInteger();
                    item.Value = param.Type.Equals("float") ? u._fval.ToString() : u._ival.ToString();
                }
                item.ValueEnabled = param.Access.Contains("W");
            }
        }

        private void parameterPage_Click(ParameterItem sender, ParameterItem.ParameterEventArgs e)
        {
            if (this.modbus == null)
            {
                return;
            }
            MbCmdParam param = new MbCmdParam(e.Config);
            if (param.Select != 0xffff)
            {
                this.modbus.SubAddr = param.Select;
            }
            this.Log(sender.ToString());
            try
            {
                UValue u = new UValue();
                if (param.Type.Equals("float"))
                {
                    u._fval = float.Parse(sender.Value);
                }
                else
                {
                    u._ival = int.Parse(sender.Value);
                }
                // A count of 1 uses a single-register write; any other count writes the 32-bit
                // value, first word high.
                if (param.Count == 1)
                {
                    this.modbus.WriteSingleRegister(param.Index, u._ival);
                }
                else
                {
                    this.modbus.WriteRegisters(param.Index, u._ival);
                }
            }
            catch (FormatException ex)
            {
                this.Log(ex.Message);
            }
        }

        private void functionButtonPanel1_FunctionClicked(object sender, EventArgs e)
        {
            if (this.device == null)
            {
                return;
            }
            MbCmdParam param = new MbCmdParam((XmlNode) ((Button) sender).Tag);
            CModbusFrame request;
            // For writes, Select is the unit id and DataPattern the data. With count 1 it is cast
            // to short and sent as one register (-2 becomes 0xFFFE); otherwise it goes as two.
            // Reads send FC04 for Count registers.
            if (param.Access.Contains("W"))
            {
                if (param.Count == 1)
                {
                    request = CModbusFrame.CreateModbusFrame(0, param.Select, param.Index, (short) param.DataPattern);
                }
                else
                {
                    request = CModbusFrame.CreateModbusFrame(0, param.Select, param.Index, param.DataPattern);
                }
            }
            else
            {
                request = CModbusFrame.CreateModBusRequest(0, param.Select, param.Index, (short) param.Count);
            }
            this.Log(param.ToString() + " " + request.ToString());
            try
            {
                // This uses device.WriteRead and does not depend on modbus.
                this.Log(this.device.WriteRead(request).ToString());
            }
            catch (SocketException ex)
            {
                this.Log(ex.Message);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if ((this.modbus == null) || (this.tabControl1.SelectedTab != this.ldmScanPanel1))
            {
                return;
            }
            // A timeout leaves the panel as it was; the next tick tries again.
            try
            {
                // The 80 registers are 160 bytes, which GetScanData splits into 16 records of 10
                // bytes: gross float, net float and a 16-bit qualifier.
                CModbusFrame frame = this.modbus.ReadRegisters(0x3300, 80);
                if (!frame.Error)
                {
                    CModbusFrame.ScanData[] scan = frame.GetScanData();
                    for (int i = 0; (i < scan.Length) && (i < 16); i++)
                    {
                        this.ldmScanPanel1[i].NetWeight = scan[i].NetF.ToString();
                        this.ldmScanPanel1[i].Qualifier = scan[i].Qualifier.ToString("X4");
                        this.maxMin[i].Add(scan[i].NetF);
                        this.toolTip1.SetToolTip(this.ldmScanPanel1[i], this.maxMin[i].ToString());
                    }
                }
            }
            catch (TimeoutException)
            {
            }
        }

        private void btSetpoints_Click(object sender, EventArgs e)
        {
            new EditFormSetpoint(this.modbus).ShowDialog();
        }

        private void btExtBoards_Click(object sender, EventArgs e)
        {
            new EditFormExtParams(this.modbus).ShowDialog();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.modbus != null)
            {
                this.modbus.Shutdown();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btSetpoints and btExtBoards start disabled until a unit is selected; timer1 runs from
        /// the start, ticking every 1000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.cbAdapters = new ComboBox();
            this.btScan = new Button();
            this.btSetpoints = new Button();
            this.btExtBoards = new Button();
            this.pnUnits = new Panel();
            this.tabControl1 = new TabControl();
            this.ldmScanPanel1 = new LdmScanPanel();
            this.tpFunctions = new TabPage();
            this.functionButtonPanel1 = new FunctionButtonPanel();
            this.lbLog = new ListBox();
            this.toolTip1 = new ToolTip(this.components);
            this.timer1 = new Timer(this.components);
            base.SuspendLayout();
            this.cbAdapters.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbAdapters.Location = new Point(12, 12);
            this.cbAdapters.Name = "cbAdapters";
            this.cbAdapters.Size = new Size(200, 21);
            this.cbAdapters.TabIndex = 0;
            this.toolTip1.SetToolTip(this.cbAdapters, "The adapter to scan on");
            this.btScan.Location = new Point(218, 11);
            this.btScan.Name = "btScan";
            this.btScan.Size = new Size(75, 23);
            this.btScan.TabIndex = 1;
            this.btScan.Text = "Scan";
            this.btScan.UseVisualStyleBackColor = true;
            this.btScan.Click += new EventHandler(this.btScan_Click);
            this.btSetpoints.Enabled = false;
            this.btSetpoints.Location = new Point(299, 11);
            this.btSetpoints.Name = "btSetpoints";
            this.btSetpoints.Size = new Size(75, 23);
            this.btSetpoints.TabIndex = 2;
            this.btSetpoints.Text = "Setpoints";
            this.btSetpoints.UseVisualStyleBackColor = true;
            this.btSetpoints.Click += new EventHandler(this.btSetpoints_Click);
            this.btExtBoards.Enabled = false;
            this.btExtBoards.Location = new Point(380, 11);
            this.btExtBoards.Name = "btExtBoards";
            this.btExtBoards.Size = new Size(75, 23);
            this.btExtBoards.TabIndex = 3;
            this.btExtBoards.Text = "Ext. Boards";
            this.btExtBoards.UseVisualStyleBackColor = true;
            this.btExtBoards.Click += new EventHandler(this.btExtBoards_Click);
            this.pnUnits.AutoScroll = true;
            this.pnUnits.BorderStyle = BorderStyle.FixedSingle;
            this.pnUnits.Location = new Point(12, 40);
            this.pnUnits.Name = "pnUnits";
            this.pnUnits.Size = new Size(620, 90);
            this.pnUnits.TabIndex = 4;
            this.tabControl1.Location = new Point(12, 136);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new Size(620, 300);
            this.tabControl1.TabIndex = 5;
            this.ldmScanPanel1.Name = "ldmScanPanel1";
            this.ldmScanPanel1.Text = "LDM Scan";
            this.tpFunctions.Controls.Add(this.functionButtonPanel1);
            this.tpFunctions.Name = "tpFunctions";
            this.tpFunctions.Text = "Functions";
            this.functionButtonPanel1.Dock = DockStyle.Fill;
            this.functionButtonPanel1.Name = "functionButtonPanel1";
            this.functionButtonPanel1.FunctionClicked += new EventHandler(this.functionButtonPanel1_FunctionClicked);
            this.lbLog.HorizontalScrollbar = true;
            this.lbLog.Location = new Point(12, 442);
            this.lbLog.Name = "lbLog";
            this.lbLog.Size = new Size(620, 108);
            this.lbLog.TabIndex = 6;
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(644, 562);
            base.Controls.Add(this.lbLog);
            base.Controls.Add(this.tabControl1);
            base.Controls.Add(this.pnUnits);
            base.Controls.Add(this.btExtBoards);
            base.Controls.Add(this.btSetpoints);
            base.Controls.Add(this.btScan);
            base.Controls.Add(this.cbAdapters);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = Properties.Resources.H_B;
            base.Name = "MainForm";
            this.Text = "ModbusMonitor";
            base.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            base.ResumeLayout(false);
        }
    }
}
