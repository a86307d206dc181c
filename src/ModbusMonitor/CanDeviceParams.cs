/*
 * A docked panel that shows a CanOpen board's settings in seven parameter rows. UpdateParams puts
 * a fixed device-type value in row 0 and lets ExtParamItem.ReadParams fill rows 1 to 6 over the
 * Modbus connection. Pressing a row's Set button raises ParamChanged with that row. Refreshing
 * needs the constructor that takes a board number and connection, because the parameterless one
 * never assigns modbus.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace ModbusMonitor
{
	public partial class CanDeviceParams : System.Windows.Forms.Control, IDeviceParams
	{
		private int extBoardNo;
		private Modbus.ModbusConnection modbus;
		private System.Windows.Forms.Label label1;
		private ExtParamItem[] extParamItems;

		public CanDeviceParams()
		{
			InitializeComponent();
			for (int i = 0; i < 7; i++)
			{
				extParamItems[i].Clear();
			}
			extParamItems[0].Writeable = false;
		}

		public CanDeviceParams(int ExtBoardNo, Modbus.ModbusConnection mb)
		{
			extBoardNo = ExtBoardNo;
			modbus = mb;

			InitializeComponent();
			for (int i = 0; i < 7; i++)
			{
				extParamItems[i].Clear();
			}
			extParamItems[0].Writeable = false;
		}

		public event EventHandler ParamChanged;

		private void CanDeviceParams_Click(object sender, EventArgs e)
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
			// Assigning Value fires the row's TextChanged handler, which enables its Set button.
			// ReadParams disables it again only when selecting the board succeeds.
			extParamItems[0].Value = "131";
			ExtParamItem.ReadParams(modbus, extBoardNo, extParamItems);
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
			this.extParamItems = new ModbusMonitor.ExtParamItem[7];
			for (int i = 0; i < 7; i++)
			{
				this.extParamItems[i] = new ModbusMonitor.ExtParamItem();
				this.extParamItems[i].Location = new System.Drawing.Point(4, 50 + i * 27);
				this.extParamItems[i].Name = "extParamItem" + i.ToString();
				this.extParamItems[i].Size = new System.Drawing.Size(370, 25);
				this.extParamItems[i].TabIndex = i;
				this.extParamItems[i].Click += new EventHandler(CanDeviceParams_Click);
				this.extParamItems[i].ParamNo = i;
			}
			this.extParamItems[6].Text = "TPDO Decimator";
			this.extParamItems[6].Writeable = true;
			this.extParamItems[5].Text = "Lifetime";
			this.extParamItems[5].Writeable = true;
			this.extParamItems[4].Text = "Nodeguard";
			this.extParamItems[4].Writeable = true;
			this.extParamItems[3].Text = "Heartbeat";
			this.extParamItems[3].Writeable = true;
			this.extParamItems[2].Text = "Can Address";
			this.extParamItems[2].Writeable = true;
			this.extParamItems[1].Text = "Can Speed";
			this.extParamItems[1].Writeable = true;
			this.extParamItems[0].Text = "Device Type";
			this.extParamItems[0].Writeable = false;

			this.label1.Font = new System.Drawing.Font("Arial Rounded MT Bold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(6, 17);
			this.label1.Name = "lbCanOpen";
			this.label1.Size = new System.Drawing.Size(365, 20);
			this.label1.TabIndex = 8;
			this.label1.Text = "CanOpen Device";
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
