/*
 * Shows a dialog for editing the parameters of up to three extension boards over a Modbus
 * connection. ShowDialog probes board slots 0 to 2 through the same three-step register exchange
 * the handlers use: write the board number to 0x2072, write a parameter number to 0x2073, then
 * read or write a two-register value at 0x207a. Each detected board gets a tree node, and most
 * also get a docked parameter panel whose Tag link lets AfterSelect bring it forward. The
 * ParamChanged handlers push single edited values back to the device with the same exchange. The
 * dialog result stays Abort unless the Close button is clicked.
 */
namespace ModbusMonitor
{
    using Modbus;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.Windows.Forms;

    public class EditFormExtParams : Form
    {
        /// <summary>
        /// Holds the value returned by ShowDialog; the Modbus constructor sets it to Abort and only
        /// btOK_Click changes it to OK.
        /// </summary>
        private DialogResult result;
        private ModbusConnection modbus;
        private IContainer components;
        private SplitContainer splitContainer1;
        private Button btOK;
        private SplitContainer splitContainer2;
        private TreeView treeView1;

        /// <summary>
        /// Builds the layout only: modbus stays null and result stays None, so ShowDialog needs the
        /// constructor that takes a connection.
        /// </summary>
        public EditFormExtParams()
        {
            this.InitializeComponent();
        }

        public EditFormExtParams(ModbusConnection Modbus)
        {
            this.modbus = Modbus;
            this.result = DialogResult.Abort;
            this.InitializeComponent();
        }

        /// <summary>
        /// Hides Form.ShowDialog, so the device probe runs only when called through an
        /// EditFormExtParams reference; it returns the result field rather than what
        /// base.ShowDialog reports.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            // The designer already added an "ExtBoards" root, so the tree is cleared first to
            // avoid a second root.
            this.treeView1.Nodes.Clear();
            this.treeView1.Nodes.Add("ExtBoards");
            for (int i = 0; i < 3; i++)
            {
                // Selecting the board slot and then parameter 0 must happen in this order before
                // 0x207a is read; a failed frame at any step skips that slot and adds no node.
                CModbusFrame frame = this.modbus.WriteSingleRegister(0x2072, i);
                if (!frame.Error)
                {
                    frame = this.modbus.WriteSingleRegister(0x2073, 0);
                    if (!frame.Error)
                    {
                        frame = this.modbus.ReadRegisters(0x207a, 2);
                        if (!frame.Error)
                        {
                            TreeNode node = null;
                            // The read value picks the node and panel type. The continue in each
                            // case moves on to the next slot, so only an unmatched value reaches
                            // the "Unknown" node below. For example, 0x84 in slot 1 adds
                            // "ExtEthDevice" with an EthDeviceParams panel for board 1, and 0 adds
                            // nothing.
                            switch (frame.GetInteger())
                            {
                                case 0:
                                {
                                    continue;
                                }
                                case 0x83:
                                {
                                    node = new TreeNode("ExtCanDevice");
                                    CanDeviceParams canParams = new CanDeviceParams(i, this.modbus);
                                    canParams.ParamChanged += new EventHandler(this.canParams_ParamChanged);
                                    canParams.Dock = DockStyle.Fill;
                                    canParams.Location = new Point(0, 0);
                                    canParams.Name = "canDeviceParams1";
                                    canParams.Size = new Size(393, 382);
                                    canParams.TabIndex = 0;
                                    // All panels are docked Fill in the same pane and stack on top
                                    // of each other; treeView1_AfterSelect finds the panel through
                                    // node.Tag and brings it to the front.
                                    this.splitContainer2.Panel2.Controls.Add(canParams);
                                    node.Tag = canParams;
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                                case 0x84:
                                {
                                    node = new TreeNode("ExtEthDevice");
                                    EthDeviceParams ethParams = new EthDeviceParams(i, this.modbus);
                                    ethParams.ParamChanged += new EventHandler(this.ethParams_ParamChanged);
                                    ethParams.Dock = DockStyle.Fill;
                                    ethParams.Location = new Point(0, 0);
                                    ethParams.Name = "ethDeviceParams1";
                                    ethParams.Size = new Size(393, 382);
                                    ethParams.TabIndex = 1;
                                    this.splitContainer2.Panel2.Controls.Add(ethParams);
                                    node.Tag = ethParams;
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                                case 0x85:
                                {
                                    node = new TreeNode("ExtProfiDevice");
                                    ProfiDeviceParams profiParams = new ProfiDeviceParams(i, this.modbus);
                                    profiParams.ParamChanged += new EventHandler(this.profiParams_ParamChanged);
                                    profiParams.Dock = DockStyle.Fill;
                                    profiParams.Location = new Point(0, 0);
                                    profiParams.Name = "profiDeviceParams1";
                                    profiParams.Size = new Size(393, 382);
                                    profiParams.TabIndex = 2;
                                    this.splitContainer2.Panel2.Controls.Add(profiParams);
                                    node.Tag = profiParams;
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                                case 0x86:
                                {
                                    node = new TreeNode("ExtSerialDevice");
                                    SerialDeviceParams serialParams = new SerialDeviceParams(i, this.modbus);
                                    serialParams.ParamChanged += new EventHandler(this.serialParams_ParamChanged);
                                    serialParams.Dock = DockStyle.Fill;
                                    serialParams.Location = new Point(0, 0);
                                    serialParams.Name = "serialDeviceParams1";
                                    serialParams.Size = new Size(393, 382);
                                    serialParams.TabIndex = 3;
                                    this.splitContainer2.Panel2.Controls.Add(serialParams);
                                    node.Tag = serialParams;
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                                case 0x87:
                                {
                                    // Analog nodes get no Tag, so selecting them leaves the
                                    // previously shown panel visible.
                                    node = new TreeNode("ExtAnalogDevice");
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                                case 0x88:
                                {
                                    node = new TreeNode("ExtAnalogDeviceEC");
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                                case 0x89:
                                {
                                    node = new TreeNode("ExtDigitalDevice");
                                    // No ParamChanged handler is attached here, so edits in this
                                    // panel are not written by this form.
                                    DigitalDeviceParams digitalParams = new DigitalDeviceParams(i, this.modbus);
                                    digitalParams.Dock = DockStyle.Fill;
                                    digitalParams.Location = new Point(0, 0);
                                    digitalParams.Name = "digitalDeviceParams1";
                                    digitalParams.Size = new Size(393, 382);
                                    digitalParams.TabIndex = 6;
                                    this.splitContainer2.Panel2.Controls.Add(digitalParams);
                                    node.Tag = digitalParams;
                                    this.treeView1.Nodes[0].Nodes.Add(node);
                                    continue;
                                }
                            }
                            node = new TreeNode("Unknown");
                            this.treeView1.Nodes[0].Nodes.Add(node);
                        }
                    }
                }
            }
            // The root was added above, so this test always passes. FirstNode is null when no
            // board was found, which leaves nothing selected; otherwise the first board is
            // selected, so AfterSelect shows its panel.
            if (this.treeView1.Nodes.Count > 0)
            {
                this.treeView1.Nodes[0].Expand();
                this.treeView1.SelectedNode = this.treeView1.Nodes[0].FirstNode;
            }
            base.ShowDialog();
            return this.result;
        }

        /// <summary>
        /// Handles CAN parameters 1 to 6 only. Each one is written with the same select-board,
        /// select-parameter, write-value sequence. A non-numeric value throws FormatException from
        /// int.Parse out of the handler. Only a failed final write shows the device's error code.
        /// </summary>
        private void canParams_ParamChanged(object sender, EventArgs e)
        {
            CanDeviceParams device = (CanDeviceParams) sender;
            ExtParamItem extParamItem = ((ParamChangedEventArgs) e).ExtParamItem;
            if ((extParamItem.ParamNo >= 1) && (extParamItem.ParamNo <= 6))
            {
                CModbusFrame frame = this.modbus.WriteSingleRegister(0x2072, device.ExtBoardNo);
                if (!frame.Error)
                {
                    frame = this.modbus.WriteSingleRegister(0x2073, extParamItem.ParamNo);
                    if (!frame.Error)
                    {
                        frame = this.modbus.WriteRegisters(0x207a, int.Parse(extParamItem.Value));
                        if (frame.Error)
                        {
                            MessageBox.Show("Code " + frame.GetInteger().ToString(), "Set Parameter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles only parameter 2, an IP address, which goes to the device as one int built from
        /// the address bytes.
        /// </summary>
        private void ethParams_ParamChanged(object sender, EventArgs e)
        {
            EthDeviceParams device = (EthDeviceParams) sender;
            ExtParamItem extParamItem = ((ParamChangedEventArgs) e).ExtParamItem;
            switch (extParamItem.ParamNo)
            {
                case 2:
                {
                    CModbusFrame frame = this.modbus.WriteSingleRegister(0x2072, device.ExtBoardNo);
                    if (!frame.Error)
                    {
                        frame = this.modbus.WriteSingleRegister(0x2073, 2);
                        if (!frame.Error)
                        {
                            byte[] addressBytes = IPAddress.Parse(extParamItem.Value).GetAddressBytes();
                            int address = addressBytes[3] * 0x1000000;
                            address += addressBytes[2] * 0x10000;
                            address += addressBytes[1] * 0x100;
                            address += addressBytes[0];
                            frame = this.modbus.WriteRegisters(0x207a, address);
                            if (frame.Error)
                            {
                                MessageBox.Show("Code " + frame.GetInteger().ToString(), "Set IP Address", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Handles only parameter 2, written through the same board and parameter selection as the
        /// other handlers.
        /// </summary>
        private void profiParams_ParamChanged(object sender, EventArgs e)
        {
            ProfiDeviceParams device = (ProfiDeviceParams) sender;
            ExtParamItem extParamItem = ((ParamChangedEventArgs) e).ExtParamItem;
            if (extParamItem.ParamNo == 2)
            {
                CModbusFrame frame = this.modbus.WriteSingleRegister(0x2072, device.ExtBoardNo);
                if (!frame.Error)
                {
                    frame = this.modbus.WriteSingleRegister(0x2073, 2);
                    if (!frame.Error)
                    {
                        frame = this.modbus.WriteRegisters(0x207a, int.Parse(extParamItem.Value));
                        if (frame.Error)
                        {
                            MessageBox.Show("Code " + frame.GetInteger().ToString(), "Set P2", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles serial parameters 1 to 4, using the same sequence and error reporting as
        /// canParams_ParamChanged.
        /// </summary>
        private void serialParams_ParamChanged(object sender, EventArgs e)
        {
            SerialDeviceParams device = (SerialDeviceParams) sender;
            ExtParamItem extParamItem = ((ParamChangedEventArgs) e).ExtParamItem;
            if ((extParamItem.ParamNo >= 1) && (extParamItem.ParamNo <= 4))
            {
                CModbusFrame frame = this.modbus.WriteSingleRegister(0x2072, device.ExtBoardNo);
                if (!frame.Error)
                {
                    frame = this.modbus.WriteSingleRegister(0x2073, extParamItem.ParamNo);
                    if (!frame.Error)
                    {
                        frame = this.modbus.WriteRegisters(0x207a, int.Parse(extParamItem.Value));
                        if (frame.Error)
                        {
                            MessageBox.Show("Code " + frame.GetInteger().ToString(), "Set Parameter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The root, analog and unknown nodes have no Control tag and are ignored. A tagged panel
        /// is raised above its siblings and, if it implements IDeviceParams, asked to refresh its
        /// values each time it is selected.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag is Control)
            {
                ((Control) e.Node.Tag).BringToFront();
                if (e.Node.Tag is IDeviceParams)
                {
                    ((IDeviceParams) e.Node.Tag).UpdateParams();
                }
            }
        }

        private void splitContainer1_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the bottom pane 35 pixels high for the Close button. For example, a height of
            // 421 gives a splitter distance of 386.
            this.splitContainer1.SplitterDistance = this.splitContainer1.Size.Height - 35;
        }

        /// <summary>
        /// This is the only path that sets the result to OK; ControlBox is off, so the form has no
        /// title-bar close box.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            this.result = DialogResult.OK;
            base.Close();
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
        /// Lays out a horizontal split, with the tree and device-panel pane on top and the Close
        /// button in a 35-pixel bottom strip. The designer's "ExtBoards" node is replaced when
        /// ShowDialog runs.
        /// </summary>
        private void InitializeComponent()
        {
            TreeNode node = new TreeNode("ExtBoards");
            this.splitContainer1 = new SplitContainer();
            this.splitContainer2 = new SplitContainer();
            this.treeView1 = new TreeView();
            this.btOK = new Button();
            ((ISupportInitialize) this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize) this.splitContainer2).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            base.SuspendLayout();
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.Controls.Add(this.btOK);
            this.splitContainer1.Size = new Size(549, 421);
            this.splitContainer1.SplitterDistance = 382;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.SizeChanged += new EventHandler(this.splitContainer1_SizeChanged);
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.treeView1);
            this.splitContainer2.Size = new Size(549, 382);
            this.splitContainer2.SplitterDistance = 152;
            this.splitContainer2.TabIndex = 0;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            node.Name = "ExtBoardsNode";
            node.Text = "ExtBoards";
            this.treeView1.Nodes.AddRange(new TreeNode[] { node });
            this.treeView1.Size = new Size(152, 382);
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
            this.btOK.Location = new Point(453, 3);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(75, 23);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "Close";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            base.AcceptButton = this.btOK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(549, 421);
            base.ControlBox = false;
            base.Controls.Add(this.splitContainer1);
            base.Name = "EditFormExtParams";
            this.Text = "Extention Board Parameters";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize) this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            ((ISupportInitialize) this.splitContainer2).EndInit();
            this.splitContainer2.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
