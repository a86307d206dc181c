/*
 * Drives the real MainForm on the shared UI thread against two simulated units, and checks both
 * what the forms show and what ends up in the simulator's registers. UnitsFixture is made once for
 * the class and kept by every test, so writes from one test stay in the units for the next. Scan
 * clicks btScan only while the unit list is empty, and each test calls Select to open a connection
 * to its unit before using the form. Dialogs that open modally are started with Ui.Begin and found
 * by their title with Ui.WaitFor.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceSim;
using Modbus;
using Xunit;

namespace ModbusMonitor.Tests
{
    /// <summary>
    /// The two example units in DeviceSim on 127.0.0.2 and 127.0.0.3, and one MainForm shown on
    /// the UI thread with the example settings.
    /// </summary>
    public class UnitsFixture : IDisposable
    {
        public Simulator Sim;
        public MainForm Form;

        public UnitsFixture()
        {
            // Runs before the form is made, so that Configuration loads the example settings
            // copied from the working folder.
            Ui.UseSettings("ModbusMonitor.conf");
            Sim = new Simulator(new[] { "unit-8721.txt", "unit-4711.txt" });
            // The form is made and shown on the UI thread, so that the program's Invoke calls
            // reach a running message loop.
            Form = Ui.Do(() =>
            {
                MainForm form = new MainForm();
                form.Show();
                return form;
            });
        }

        public Unit Unit(int index)
        {
            return Sim.Units[index];
        }

        /// <summary>
        /// Scans on the loopback adapter once, and waits until every row shows IV and RS.
        /// </summary>
        public ModbusUnitPanel[] Scan()
        {
            Panel units = Ui.Find<Panel>(Form, "pnUnits");
            // Only the first call clicks btScan; later calls reuse the rows already listed.
            if (Ui.Do(() => units.Controls.Count) == 0)
            {
                Ui.Do(() =>
                {
                    ComboBox adapters = Ui.Find<ComboBox>(Form, "cbAdapters");
                    // Picks the first loopback adapter, where the simulated units listen.
                    adapters.SelectedItem = adapters.Items.Cast<object>().First(a => a.ToString().StartsWith("127."));
                    Ui.Find<Button>(Form, "btScan").PerformClick();
                });
            }
            return Ui.WaitFor(() =>
            {
                ModbusUnitPanel[] rows = units.Controls.OfType<ModbusUnitPanel>().ToArray();
                // A row is done once lbRS shows more than the bare "RS=", so the serial number has
                // been read.
                return rows.Length == 2 && rows.All(r => Ui.Find<Label>(r, "lbRS").Text != "RS=") ? rows : null;
            });
        }

        /// <summary>
        /// Clicks the address of the unit at index in the list and returns the connection it opened.
        /// </summary>
        public ModbusConnection Select(int index)
        {
            ModbusUnitPanel row = Scan()[index];
            // OnClick is protected, so it is called through reflection to raise Click on the
            // address link.
            Ui.Do(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Ui.Find<LinkLabel>(row, "llbIPAddress"), new object[] { EventArgs.Empty }));
            // The connection is read from the form's private modbus field.
            return (ModbusConnection)Ui.Do(() => Ui.Field(Form, "modbus"));
        }

        public T Find<T>(string name) where T : Control
        {
            return Ui.Find<T>(Form, name);
        }

        public void Dispose()
        {
            // The form is closed on the UI thread before the simulator stops.
            Ui.Do(Form.Close);
            Sim.Dispose();
        }
    }

    public class UnitTests : IClassFixture<UnitsFixture>
    {
        readonly UnitsFixture units;

        public UnitTests(UnitsFixture units)
        {
            this.units = units;
        }

        static int Value(Unit unit, int reg)
        {
            // Joins two registers high word first, for example 0x0000 and 0x0258 give 600.
            return (unit.Get(reg).Value << 16) | unit.Get(reg + 1).Value;
        }

        [Fact]
        public void ScanListsBothUnitsWithIvAndRs()
        {
            ModbusUnitPanel[] rows = units.Scan();
            // Takes a row's last four controls in reverse order, giving address, ID, IV and RS.
            string[] texts = Ui.Do(() => rows.Select(r => string.Join(" ", r.Controls.Cast<Control>().Reverse().Take(4).Select(c => c.Text))).ToArray());
            Assert.Equal(new[] { "127.0.0.2 ID=8721 IV=2.12 RS=00123456", "127.0.0.3 ID=4711 IV=1.03 RS=00054321" }, texts);
            Assert.Contains("resp:04[00012187]-127.0.0.2:502", Ui.Do(() => units.Find<ListBox>("lbLog").Items.Cast<string>().ToArray()));
        }

        [Fact]
        public void SelectOpensAConnectionToTheUnit()
        {
            ModbusConnection modbus = units.Select(0);
            Assert.Equal("ModbusMonitor - 127.0.0.2:8721", Ui.Do(() => units.Form.Text));
            Assert.True(Ui.Do(() => units.Find<Button>("btSetpoints").Enabled));
            // The pair at 0x2000 holds the capacity, 3000.
            Assert.Equal(3000, modbus.ReadRegisters(0x2000, 2).GetInteger());
            Assert.False(modbus.WriteSingleRegister(0x2013, 0x55).Error);
            Assert.Equal(0x55, modbus.ReadRegisters(0x2013, 1).GetInteger());
            // The written value is checked on the connection and also in the unit itself.
            Assert.Equal(0x55, (int)units.Unit(0).Get(0x2013));
        }

        [Fact]
        public void ParameterPageReadsAndSetsItsRows()
        {
            units.Select(0);
            TabControl tabs = units.Find<TabControl>("tabControl1");
            ParameterPage scale = Ui.Do(() => (ParameterPage)tabs.TabPages[0]);
            Ui.Do(() =>
            {
                tabs.SelectedTab = scale;
                Ui.Find<Button>(scale, "btRead").PerformClick();
            });
            // Each ParameterItem prints as name, dash and value.
            Assert.Equal(new[] { "Capacity-3000", "Resolution-5", "Filter-3", "Cal. Factor-1.5" }, Ui.Do(() => scale.Select(i => i.ToString()).ToArray()));

            Ui.Do(() =>
            {
                ParameterItem filter = scale.ElementAt(2);
                filter.Value = "9";
                // btSet_Click is called directly, so no button has to be found.
                filter.btSet_Click(null, EventArgs.Empty);
                ParameterItem factor = scale.ElementAt(3);
                factor.Value = "2.5";
                factor.btSet_Click(null, EventArgs.Empty);
            });
            Assert.Equal(9, (int)units.Unit(0).Get(0x2003));
            // The float goes to 0x2004 as its IEEE 754 bit pattern over two registers.
            Assert.Equal(BitConverter.ToInt32(BitConverter.GetBytes(2.5f), 0), Value(units.Unit(0), 0x2004));
            Assert.Contains("Filter-9", Ui.Do(() => units.Find<ListBox>("lbLog").Items.Cast<string>().ToArray()));

            // Unit 0x8721 has no register 0x2034: its row keeps what it showed.
            ParameterPage info = Ui.Do(() => (ParameterPage)tabs.TabPages[1]);
            Ui.Do(() =>
            {
                tabs.SelectedTab = info;
                // The value is set before the read, so "none" can only stay if the read leaves the
                // row alone.
                info.ElementAt(1).Value = "none";
                Ui.Find<Button>(info, "btRead").PerformClick();
            });
            Assert.Equal(new[] { "Status-17", "Serial Number-none" }, Ui.Do(() => info.Select(i => i.ToString()).ToArray()));
        }

        [Fact]
        public void FunctionButtonsWriteTheirPatternAndLogReplies()
        {
            units.Select(1);
            Ui.Do(() =>
            {
                units.Find<TabControl>("tabControl1").SelectedTab = units.Find<TabPage>("tpFunctions");
                units.Find<Button>("FButton1").PerformClick();
                units.Find<Button>("FButton10").PerformClick();
            });
            // FButton1 writes its pattern, 2, to 0x2010 of unit 4711.
            Assert.Equal(2, (int)units.Unit(1).Get(0x2010));
            string[] log = Ui.Do(() => units.Find<ListBox>("lbLog").Items.Cast<string>().ToArray());
            // FButton10 logs its command and the register it reads, and its reply comes last.
            Assert.Equal("[10]:Status,2020,2 get:2020:02", log[log.Length - 2]);
            Assert.Equal("resp:04[00000042]", log[log.Length - 1]);
        }

        [Fact]
        public void LdmScanShowsTheRecordsOfTheUnit()
        {
            units.Select(0);
            LdmScanPanel ldm = units.Find<LdmScanPanel>("ldmScanPanel1");
            Ui.Do(() => units.Find<TabControl>("tabControl1").SelectedTab = ldm);
            // Record 15 is the last one shown; once it has a net weight, the records have been
            // filled.
            Ui.WaitFor(() => ldm[15].NetWeight != "" ? ldm : null);
            Assert.Equal(new[] { "97.5", "0100", "251.25", "010F" }, Ui.Do(() => new[] { ldm[0].NetWeight, ldm[0].Qualifier, ldm[15].NetWeight, ldm[15].Qualifier }));
            Assert.StartsWith("97.5,97.5,", Ui.Do(() => ((ToolTip)Ui.Field(units.Form, "toolTip1")).GetToolTip(ldm[0])));
        }

        [Fact]
        public void SetpointsAreLoadedReReadAndOnlyEditsWritten()
        {
            ModbusConnection modbus = units.Select(0);
            // Begin is used because the click opens a modal dialog, and Do would wait until it
            // closed.
            Ui.Begin(() => units.Find<Button>("btSetpoints").PerformClick());
            Form dialog = Ui.WaitFor(() => Ui.OpenForm("Setpoint Settings"));
            Func<int, string[]> row = i => Ui.Do(() =>
            {
                EditFormSetpointItem item = Ui.Find<EditFormSetpointItem>(dialog, "editFormSetpointItem" + i);
                return new[] { item.tbSet.Text, item.tbHyst.Text, item.tbAction.Text };
            });
            Assert.Equal(new[] { "1000", "100", "0" }, row(0));
            Assert.Equal(new[] { "2000", "-50", "1" }, row(1));

            Ui.Do(() =>
            {
                // Row 2's set value is edited, then bt2 reads the row again from the unit and
                // replaces the edit.
                Ui.Find<EditFormSetpointItem>(dialog, "editFormSetpointItem2").tbSet.Text = "1";
                Ui.Find<Button>(dialog, "bt2").PerformClick();
            });
            Assert.Equal(new[] { "3000", "10", "0" }, row(2));

            // The unit's set value changes while the dialog is open; OK must not write it back.
            Ui.Do(() =>
            {
                // These registers change on the unit behind the dialog, while it still shows the
                // values it loaded.
                modbus.WriteSingleRegister(0x2067, 1);
                modbus.WriteRegisters(0x206c, 2222);
                Ui.Find<EditFormSetpointItem>(dialog, "editFormSetpointItem1").tbHyst.Text = "-60";
                Ui.Find<Button>(dialog, "btOK").PerformClick();
            });
            // Waits until the dialog has closed; dialog is returned only as a value other than
            // null.
            Ui.WaitFor(() => Ui.OpenForm("Setpoint Settings") == null ? dialog : null);
            // Only the edited hysteresis of row 1 is written on OK, while 0x2067 and 0x206c keep
            // the values set behind the dialog.
            Assert.Equal(1, (int)units.Unit(0).Get(0x2067));
            Assert.Equal(-60, Value(units.Unit(0), 0x206a));
            Assert.Equal(2222, Value(units.Unit(0), 0x206c));
        }

        static string[] Rows(Control panel)
        {
            // Sorted by ParamNo, each row prints as P, number, colon and value.
            return Ui.Do(() => panel.Controls.OfType<ExtParamItem>().OrderBy(i => i.ParamNo).Select(i => i.ToString()).ToArray());
        }

        Form OpenBoards(int unit)
        {
            units.Select(unit);
            Ui.Begin(() => units.Find<Button>("btExtBoards").PerformClick());
            // The title is matched exactly as the program spells it.
            return Ui.WaitFor(() => Ui.OpenForm("Extention Board Parameters"));
        }

        static Control ShowBoard(Form dialog, int index)
        {
            return Ui.Do(() =>
            {
                TreeView tree = Ui.Find<TreeView>(dialog, "treeView1");
                // The boards are children of the first root node, and each node's Tag holds the
                // panel for that board.
                tree.SelectedNode = tree.Nodes[0].Nodes[index];
                return (Control)tree.SelectedNode.Tag;
            });
        }

        [Fact]
        public void ExtBoardsAreListedReadAndSet()
        {
            Form dialog = OpenBoards(0);
            Assert.Equal(new[] { "ExtCanDevice", "ExtEthDevice" }, Ui.Do(() => Ui.Find<TreeView>(dialog, "treeView1").Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray()));
            Control can = ShowBoard(dialog, 0);
            Assert.Equal(new[] { "P0:131", "P1:1000", "P2:5", "P3:500", "P4:0", "P5:3", "P6:" }, Rows(can));
            Assert.Equal(new[] { "P0:132", "P1:", "P2:192.0.2.10", "P3:1234", "P4:12345678" }, Rows(ShowBoard(dialog, 1)));

            // Brings the CAN board back, since the last call selected the Ethernet board.
            ShowBoard(dialog, 0);
            Ui.Do(() =>
            {
                Ui.Find<ExtParamItem>(can, "extParamItem3").Value = "600";
                Ui.Find<Button>(Ui.Find<ExtParamItem>(can, "extParamItem3"), "btSet").PerformClick();
            });
            // Setting P3 puts 3 into 0x2073 and the value into the pair at 0x207a.
            Assert.Equal(3, (int)units.Unit(0).Get(0x2073));
            Assert.Equal(600, Value(units.Unit(0), 0x207a));

            // The unit holds no TPDO Decimator: it refuses the write with exception code 2.
            Ui.Begin(() =>
            {
                Ui.Find<ExtParamItem>(can, "extParamItem6").Value = "9";
                Ui.Find<Button>(Ui.Find<ExtParamItem>(can, "extParamItem6"), "btSet").PerformClick();
            });
            Form box = Ui.WaitFor(() => Ui.OpenForm("Set Parameter"));
            // The int is added to the string in decimal, so the text expected is "Code 36866".
            Assert.Equal("Code " + 0x9002, Ui.Do(() => Ui.Field(box, "msgbox_text")));
            Ui.Do(box.Close);
            Ui.Do(() => Ui.Find<Button>(dialog, "btOK").PerformClick());
            // Waits until the boards dialog has closed; box is only a value other than null.
            Ui.WaitFor(() => Ui.OpenForm("Extention Board Parameters") == null ? box : null);

            // The second unit's boards are listed afresh from a new dialog.
            dialog = OpenBoards(1);
            Assert.Equal(new[] { "P0:133", "P1:7", "P2:12" }, Rows(ShowBoard(dialog, 0)));
            Assert.Equal(new[] { "P0:134", "P1:9600", "P2:1", "P3:2051", "P4:2" }, Rows(ShowBoard(dialog, 1)));
            Assert.Equal(new[] { "P0:137" }, Rows(ShowBoard(dialog, 2)));
            Ui.Do(() => Ui.Find<Button>(dialog, "btOK").PerformClick());
        }
    }
}
