/*
 * A panel for an Ethernet board with five rows. UpdateParams selects the board by writing its
 * number to 8306. For each of selectors 2, 3 and 4 it writes the selector to 8307, reads two
 * registers from 8314 and formats the 32-bit result as an IPv4 address or as hex MAC parts.
 * Pressing a row's Set button raises ParamChanged.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;

#endregion

namespace ModbusMonitor
{
	public class EthDeviceParams : System.Windows.Forms.Control, IDeviceParams
	{
		private int extBoardNo;
		private Modbus.ModbusConnection modbus;
		private System.Windows.Forms.Label label1;
		private ExtParamItem[] extParamItems;


		public EthDeviceParams()
		{
			InitializeComponent();
			for (int i = 0; i < 5; i++)
			{
				extParamItems[i].Clear();
			}
			extParamItems[0].Writeable = false;
		}

		public EthDeviceParams(int ExtBoardNo, Modbus.ModbusConnection mb)
		{
			extBoardNo = ExtBoardNo;
			modbus = mb;

			InitializeComponent();
			for (int i = 0; i < 5; i++)
			{
				extParamItems[i].Clear();
			}
			extParamItems[0].Writeable = false;
		}

		public event EventHandler ParamChanged;

		private void EthDeviceParams_Click(object sender, EventArgs e)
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
			extParamItems[0].Value = "132";
			// If selecting the board fails, nothing is read and every row keeps its old text. Row
			// 0 also keeps the Set button that its Value assignment just enabled.
			Modbus.CModbusFrame frame = modbus.WriteSingleRegister(8306, extBoardNo);
			if (!frame.Error)
			{
				//get ipv4 address
				frame = modbus.WriteSingleRegister(8307, 2);
				if (!frame.Error)
				{
					frame = modbus.ReadRegisters(8314, 2);
					if (!frame.Error)
					{
						int val = frame.GetInteger();
						byte[] bInt = new byte[4];
						bInt[3] = (byte)((val >> 24) & 0xff);
						bInt[2] = (byte)((val >> 16) & 0xff);
						bInt[1] = (byte)((val >> 8) & 0xff);
						bInt[0] = (byte)(val & 0xff);
						// The low byte goes first, so 0x0100A8C0 gives bytes C0 A8 00 01, which
						// display as 192.168.0.1.
						IPAddress ipv4 = new IPAddress(bInt);
						extParamItems[2].Value = ipv4.ToString();
					}
				}
				// Each selector is tried whether or not the previous one succeeded, so a failure
				// blanks nothing and only skips that row's update.
				frame = modbus.WriteSingleRegister(8307, 3);
				if (!frame.Error)
				{
					frame = modbus.ReadRegisters(8314, 2);
					if (!frame.Error)
					{
						int val = frame.GetInteger();
						byte[] bInt = new byte[2];
						bInt[1] = (byte)((val >> 8) & 0xff);
						bInt[0] = (byte)(val & 0xff);
						// Only the low 16 bits are used, with the low byte printed first: 0x3412
						// shows as "1234".
						extParamItems[3].Value = bInt[0].ToString("X2") + bInt[1].ToString("X2");
					}
				}
				frame = modbus.WriteSingleRegister(8307, 4);
				if (!frame.Error)
				{
					frame = modbus.ReadRegisters(8314, 2);
					if (!frame.Error)
					{
						int val = frame.GetInteger();
						byte[] bInt = new byte[4];
						bInt[3] = (byte)((val >> 24) & 0xff);
						bInt[2] = (byte)((val >> 16) & 0xff);
						bInt[1] = (byte)((val >> 8) & 0xff);
						bInt[0] = (byte)(val & 0xff);
						// All four bytes are printed low first: 0x78563412 shows as "12345678".
						extParamItems[4].Value = bInt[0].ToString("X2") + bInt[1].ToString("X2") + bInt[2].ToString("X2") + bInt[3].ToString("X2");
					}
				}
				// This runs after every read because each Value assignment enabled that row's Set
				// button through TextChanged.
				for (int i = 0; i < 5; i++)
				{
					extParamItems[i].Clear();
				}
			}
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
			this.extParamItems = new ModbusMonitor.ExtParamItem[5];
			for (int i = 0; i < 5; i++)
			{
				this.extParamItems[i] = new ModbusMonitor.ExtParamItem();
				this.extParamItems[i].Location = new System.Drawing.Point(4, 50 + i * 27);
				this.extParamItems[i].Name = "extParamItem" + i.ToString();
				this.extParamItems[i].Size = new System.Drawing.Size(370, 25);
				this.extParamItems[i].TabIndex = i;
				this.extParamItems[i].Click += new EventHandler(EthDeviceParams_Click);
				this.extParamItems[i].ParamNo = i;
			}
			this.extParamItems[4].Text = "MAC[31..0]";
			this.extParamItems[4].Writeable = false;
			this.extParamItems[3].Text = "MAC[47..32]";
			this.extParamItems[3].Writeable = false;
			this.extParamItems[2].Text = "IPv4 Address";
			this.extParamItems[2].Writeable = true;
			this.extParamItems[1].Text = "P1";
			this.extParamItems[1].Writeable = false;
			this.extParamItems[0].Text = "Device Type";
			this.extParamItems[0].Writeable = false;

			this.label1.Font = new System.Drawing.Font("Arial Rounded MT Bold", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(6, 17);
			this.label1.Name = "lbEthernet";
			this.label1.Size = new System.Drawing.Size(365, 20);
			this.label1.TabIndex = 8;
			this.label1.Text = "Ethernet Device";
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
