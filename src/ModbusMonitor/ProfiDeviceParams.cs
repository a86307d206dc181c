/*
 * A panel for a Profibus board with three rows. UpdateParams writes a fixed device-type value into
 * row 0 and has ExtParamItem.ReadParams read rows 1 and 2 by their ParamNo over Modbus. Pressing a
 * row's Set button raises ParamChanged, and a refresh needs the constructor that supplies the
 * connection.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace ModbusMonitor
{
	public partial class ProfiDeviceParams : System.Windows.Forms.Control, IDeviceParams
	{
		private int extBoardNo;
		private Modbus.ModbusConnection modbus;
		private System.Windows.Forms.Label label1;
		private ExtParamItem[] extParamItems;

		public ProfiDeviceParams()
		{
			InitializeComponent();
			for (int i = 0; i < 3; i++)
			{
				extParamItems[i].Clear();
			}
			extParamItems[0].Writeable = false;
		}

		public ProfiDeviceParams(int ExtBoardNo, Modbus.ModbusConnection mb)
		{
			extBoardNo = ExtBoardNo;
			modbus = mb;

			InitializeComponent();
			for (int i = 0; i < 3; i++)
			{
				extParamItems[i].Clear();
			}
			extParamItems[0].Writeable = false;
		}

		public event EventHandler ParamChanged;

		private void ProfiDeviceParams_Click(object sender, EventArgs e)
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
			// Setting this enables row 0's Set button. ReadParams clears it only if writing the
			// board number succeeds.
			extParamItems[0].Value = "133";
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
			this.extParamItems = new ModbusMonitor.ExtParamItem[3];
			for (int i = 0; i < 3; i++)
			{
				this.extParamItems[i] = new ModbusMonitor.ExtParamItem();
				this.extParamItems[i].Location = new System.Drawing.Point(4, 50 + i * 27);
				this.extParamItems[i].Name = "extParamItem" + i.ToString();
				this.extParamItems[i].Size = new System.Drawing.Size(370, 25);
				this.extParamItems[i].TabIndex = i;
				this.extParamItems[i].Click += new EventHandler(ProfiDeviceParams_Click);
				this.extParamItems[i].ParamNo = i;
			}
			this.extParamItems[2].Text = "Profibus Address";
			this.extParamItems[2].Writeable = true;
			this.extParamItems[1].Text = "P1";
			this.extParamItems[1].Writeable = false;
			this.extParamItems[0].Text = "Device Type";
			this.extParamItems[0].Writeable = false;

			this.label1.Font = new System.Drawing.Font("Arial Rounded MT Bold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(6, 17);
			this.label1.Name = "lbProfi";
			this.label1.Size = new System.Drawing.Size(365, 20);
			this.label1.TabIndex = 8;
			this.label1.Text = "Profibus Device";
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
