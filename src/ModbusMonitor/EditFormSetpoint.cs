/*
 * Edits four device setpoints, each with three two-register values, over a Modbus connection.
 * Writing a setpoint index to 0x2067 selects it, and 0x206c, 0x206a and 0x2068 are then read or
 * written for that index, so the selection must always come first. ShowDialog loads all four rows,
 * the numbered buttons reload one row, and OK writes back only the values marked as changed. The
 * returned result is OK or Cancel from the buttons, or Abort otherwise.
 */
namespace ModbusMonitor
{
    using Modbus;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class EditFormSetpoint : Form
    {
        private IContainer components;
        private Button bt0;
        private ToolTip toolTip1;
        private Button bt1;
        private Button bt2;
        private Button bt3;
        /// <summary>
        /// The three header buttons have no Click handler; they act as column labels that carry
        /// tooltips.
        /// </summary>
        private Button btSetpoint;
        private Button btHyst;
        private Button btAction;
        private Button btOK;
        private Button btCancel;
        private EditFormSetpointItem editFormSetpointItem0;
        private EditFormSetpointItem editFormSetpointItem1;
        private EditFormSetpointItem editFormSetpointItem2;
        private EditFormSetpointItem editFormSetpointItem3;
        private DialogResult result;
        private ModbusConnection modbus;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.bt0 = new Button();
            this.bt1 = new Button();
            this.bt2 = new Button();
            this.bt3 = new Button();
            this.btSetpoint = new Button();
            this.btHyst = new Button();
            this.btAction = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.btOK = new Button();
            this.btCancel = new Button();
            this.editFormSetpointItem0 = new EditFormSetpointItem();
            this.editFormSetpointItem1 = new EditFormSetpointItem();
            this.editFormSetpointItem2 = new EditFormSetpointItem();
            this.editFormSetpointItem3 = new EditFormSetpointItem();
            base.SuspendLayout();
            this.bt0.Location = new Point(1, 24);
            this.bt0.Name = "bt0";
            this.bt0.Size = new Size(32, 23);
            this.bt0.TabIndex = 1;
            this.bt0.Text = "0";
            this.toolTip1.SetToolTip(this.bt0, "Re-Read Setpoint 0");
            this.bt0.UseVisualStyleBackColor = true;
            this.bt0.Click += new EventHandler(this.btReRead_Click);
            this.bt1.Location = new Point(1, 47);
            this.bt1.Name = "bt1";
            this.bt1.Size = new Size(32, 23);
            this.bt1.TabIndex = 2;
            this.bt1.Text = "1";
            this.toolTip1.SetToolTip(this.bt1, "Re-Read Setpoint 1");
            this.bt1.UseVisualStyleBackColor = true;
            this.bt1.Click += new EventHandler(this.btReRead_Click);
            this.bt2.Location = new Point(1, 70);
            this.bt2.Name = "bt2";
            this.bt2.Size = new Size(32, 23);
            this.bt2.TabIndex = 3;
            this.bt2.Text = "2";
            this.toolTip1.SetToolTip(this.bt2, "Re-Read Setpoint 2");
            this.bt2.UseVisualStyleBackColor = true;
            this.bt2.Click += new EventHandler(this.btReRead_Click);
            this.bt3.Location = new Point(1, 93);
            this.bt3.Name = "bt3";
            this.bt3.Size = new Size(32, 23);
            this.bt3.TabIndex = 4;
            this.bt3.Text = "3";
            this.toolTip1.SetToolTip(this.bt3, "Re-Read Setpoint 3");
            this.bt3.UseVisualStyleBackColor = true;
            this.bt3.Click += new EventHandler(this.btReRead_Click);
            this.btSetpoint.Location = new Point(39, 1);
            this.btSetpoint.Name = "btSetpoint";
            this.btSetpoint.Size = new Size(68, 23);
            this.btSetpoint.TabIndex = 17;
            this.btSetpoint.Text = "SetPoint";
            this.toolTip1.SetToolTip(this.btSetpoint, "The Setpoint value in increments");
            this.btSetpoint.UseVisualStyleBackColor = true;
            this.btHyst.Location = new Point(113, 1);
            this.btHyst.Name = "btHyst";
            this.btHyst.Size = new Size(68, 23);
            this.btHyst.TabIndex = 18;
            this.btHyst.Text = "Hyst.";
            this.toolTip1.SetToolTip(this.btHyst, "The Hysteresis (negative reverses output)");
            this.btHyst.UseVisualStyleBackColor = true;
            this.btAction.Location = new Point(187, 1);
            this.btAction.Name = "btAction";
            this.btAction.Size = new Size(68, 23);
            this.btAction.TabIndex = 19;
            this.btAction.Text = "Action";
            this.toolTip1.SetToolTip(this.btAction, "The Setpoint Source: 0=Gross, 1=Net");
            this.btAction.UseVisualStyleBackColor = true;
            this.btOK.Location = new Point(180, 126);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(75, 23);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "OK";
            this.toolTip1.SetToolTip(this.btOK, "Save All and close");
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(12, 126);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(75, 23);
            this.btCancel.TabIndex = 21;
            this.btCancel.Text = "Cancel";
            this.toolTip1.SetToolTip(this.btCancel, "Close without saving changes");
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            this.editFormSetpointItem0.Location = new Point(39, 24);
            this.editFormSetpointItem0.Name = "editFormSetpointItem0";
            this.editFormSetpointItem0.Size = new Size(216, 23);
            this.editFormSetpointItem0.TabIndex = 22;
            this.editFormSetpointItem0.Text = "0";
            this.editFormSetpointItem1.Location = new Point(39, 47);
            this.editFormSetpointItem1.Name = "editFormSetpointItem1";
            this.editFormSetpointItem1.Size = new Size(216, 23);
            this.editFormSetpointItem1.TabIndex = 23;
            this.editFormSetpointItem1.Text = "editFormSetpointItem1";
            this.editFormSetpointItem2.Location = new Point(39, 70);
            this.editFormSetpointItem2.Name = "editFormSetpointItem2";
            this.editFormSetpointItem2.Size = new Size(216, 23);
            this.editFormSetpointItem2.TabIndex = 24;
            this.editFormSetpointItem2.Text = "editFormSetpointItem2";
            this.editFormSetpointItem3.Location = new Point(39, 93);
            this.editFormSetpointItem3.Name = "editFormSetpointItem3";
            this.editFormSetpointItem3.Size = new Size(216, 23);
            this.editFormSetpointItem3.TabIndex = 25;
            this.editFormSetpointItem3.Text = "editFormSetpointItem3";
            base.AcceptButton = this.btOK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.btCancel;
            base.ClientSize = new Size(267, 161);
            base.ControlBox = false;
            base.Controls.Add(this.editFormSetpointItem3);
            base.Controls.Add(this.editFormSetpointItem2);
            base.Controls.Add(this.editFormSetpointItem1);
            base.Controls.Add(this.editFormSetpointItem0);
            base.Controls.Add(this.btCancel);
            base.Controls.Add(this.btOK);
            base.Controls.Add(this.btAction);
            base.Controls.Add(this.btHyst);
            base.Controls.Add(this.btSetpoint);
            base.Controls.Add(this.bt3);
            base.Controls.Add(this.bt2);
            base.Controls.Add(this.bt1);
            base.Controls.Add(this.bt0);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Name = "EditFormSetpoint";
            this.Text = "Setpoint Settings";
            base.ResumeLayout(false);
        }

        public EditFormSetpoint()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets result to Abort, which ShowDialog returns if neither OK nor Cancel closes the form.
        /// </summary>
        public EditFormSetpoint(ModbusConnection Modbus)
        {
            this.modbus = Modbus;
            this.result = DialogResult.Abort;
            this.InitializeComponent();
        }

        /// <summary>
        /// Hides Form.ShowDialog; the four rows are read only when called through an
        /// EditFormSetpoint reference.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            for (int i = 0; i < 4; i++)
            {
                this.ReadSetpoint(i);
            }
            base.ShowDialog();
            return this.result;
        }

        /// <summary>
        /// Fills row i (0 to 3; any other index leaves item null) from the device. If selecting the
        /// index fails, the row is left as it was. A single failed read shows "-" in that box only.
        /// </summary>
        private void ReadSetpoint(int i)
        {
            CModbusFrame frame = this.modbus.WriteSingleRegister(0x2067, i);
            if (!frame.Error)
            {
                EditFormSetpointItem item = null;
                switch (i)
                {
                    case 0:
                        item = this.editFormSetpointItem0;
                        break;

                    case 1:
                        item = this.editFormSetpointItem1;
                        break;

                    case 2:
                        item = this.editFormSetpointItem2;
                        break;

                    case 3:
                        item = this.editFormSetpointItem3;
                        break;
                }
                frame = this.modbus.ReadRegisters(0x206c, 2);
                if (!frame.Error)
                {
                    item.tbSet.Text = frame.GetInteger().ToString();
                }
                else
                {
                    item.tbSet.Text = "-";
                }
                frame = this.modbus.ReadRegisters(0x206a, 2);
                if (!frame.Error)
                {
                    item.tbHyst.Text = frame.GetInteger().ToString();
                }
                else
                {
                    item.tbHyst.Text = "-";
                }
                frame = this.modbus.ReadRegisters(0x2068, 2);
                if (!frame.Error)
                {
                    item.tbAction.Text = frame.GetInteger().ToString();
                }
                else
                {
                    item.tbAction.Text = "-";
                }
                // Resets the row's change flags after the programmatic fill, so loaded values are
                // not later written back by btOK_Click as if edited.
                item.ClearChanged();
            }
        }

        private void btReRead_Click(object sender, EventArgs e)
        {
            // Each row button is captioned with its setpoint number.
            this.ReadSetpoint(int.Parse(((Button) sender).Text));
        }

        /// <summary>
        /// Writes the changed fields in the order action, hysteresis, setpoint, after selecting
        /// index i. Text that does not parse, including "-", is skipped silently by the empty
        /// catch. The frames returned by these writes are not inspected.
        /// </summary>
        private void UpdateSetpointData(EditFormSetpointItem ei, int i)
        {
            CModbusFrame frame = this.modbus.WriteSingleRegister(0x2067, i);
            if (!frame.Error)
            {
                if (ei.tbActionChanged)
                {
                    try
                    {
                        this.modbus.WriteRegisters(0x2068, int.Parse(ei.tbAction.Text));
                    }
                    catch
                    {
                    }
                }
                if (ei.tbHystChanged)
                {
                    try
                    {
                        this.modbus.WriteRegisters(0x206a, int.Parse(ei.tbHyst.Text));
                    }
                    catch
                    {
                    }
                }
                if (ei.tbSetChanged)
                {
                    try
                    {
                        this.modbus.WriteRegisters(0x206c, int.Parse(ei.tbSet.Text));
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Only rows whose Changed flag is set are written. The result becomes OK whether or not
        /// the writes succeeded.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            if (this.editFormSetpointItem0.Changed)
            {
                this.UpdateSetpointData(this.editFormSetpointItem0, 0);
            }
            if (this.editFormSetpointItem1.Changed)
            {
                this.UpdateSetpointData(this.editFormSetpointItem1, 1);
            }
            if (this.editFormSetpointItem2.Changed)
            {
                this.UpdateSetpointData(this.editFormSetpointItem2, 2);
            }
            if (this.editFormSetpointItem3.Changed)
            {
                this.UpdateSetpointData(this.editFormSetpointItem3, 3);
            }
            this.result = DialogResult.OK;
            base.Close();
        }

        /// <summary>
        /// Also reached through CancelButton and Escape; no values are written.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            this.result = DialogResult.Cancel;
            base.Close();
        }
    }
}
