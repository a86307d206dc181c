/*
 * A panel for a digital IO board with one read-only device-type row. No Modbus traffic happens
 * here, so the board number and connection only back ExtBoardNo. ParamChanged is raised when that
 * row's Set button is pressed.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace ModbusMonitor
{
	public class DigitalDeviceParams : System.Windows.Forms.Control, IDeviceParams
	{
		private int extBoardNo;
		private Modbus.ModbusConnection modbus;
		private System.Windows.Forms.Label label1;
		private ExtParamItem[] extParamItems;

		public DigitalDeviceParams()
		{
			InitializeComponent();
			extParamItems[0].Clear();
			extParamItems[0].Writeable = false;
		}

		public DigitalDeviceParams(int ExtBoardNo, Modbus.ModbusConnection mb)
		{
			extBoardNo = ExtBoardNo;
			modbus = mb;

			InitializeComponent();
			extParamItems[0].Clear();
			extParamItems[0].Writeable = false;
		}

		public event EventHandler ParamChanged;

		private void DigitalDeviceParams_Click(object sender, EventArgs e)
		{
			if (sender is ExtParamItem)
			{
				ExtParamItem par = (ExtParamItem)sender;
				if (ParamChanged != null)
					ParamChanged(this, new ParamChangedEventArgs(par));
			}
		}

		#region IDeviceParams Members


		public void UpdateParams()
		{
			// Writing Value enables the row's Set button through TextChanged, so the following
			// Clear is needed to turn it back off.
			extParamItems[0].Value = "137";
			extParamItems[0].Clear();
		}

		public int ExtBoardNo
		{
			get { return extBoardNo; }
		}

		#endregion

		#region Component Designer generated code
		public void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.extParamItems = new ModbusMonitor.ExtParamItem[1];
			for (int i = 0; i < 1; i++)
			{
				this.extParamItems[i] = new ModbusMonitor.ExtParamItem();
				this.extParamItems[i].Location = new System.Drawing.Point(4, 50 + i * 27);
				this.extParamItems[i].Name = "extParamItem" + i.ToString();
				this.extParamItems[i].Size = new System.Drawing.Size(370, 25);
				this.extParamItems[i].TabIndex = i;
				this.extParamItems[i].Click += new EventHandler(DigitalDeviceParams_Click);
				this.extParamItems[i].ParamNo = i;
			}
			this.extParamItems[0].Text = "Device Type";
			this.extParamItems[0].Writeable = false;

			this.label1.Font = new System.Drawing.Font("Arial Rounded MT Bold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(6, 17);
			this.label1.Name = "lbDigital";
			this.label1.Size = new System.Drawing.Size(365, 20);
			this.label1.TabIndex = 8;
			this.label1.Text = "Digital IO Device";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Controls
			// 
			this.Controls.Add(this.label1);
			this.Controls.AddRange(this.extParamItems);
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Location = new System.Drawing.Point(0, 0);
			this.Size = new System.Drawing.Size(393, 382);

		}
		#endregion

	}
}
