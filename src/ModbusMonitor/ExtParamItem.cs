/*
 * One parameter row: a caption label, a value text box and a Set button. Editing the text enables
 * Set, pressing Set raises Click with the row as sender, and Clear disables Set again. Device
 * panels build arrays of these rows and refresh them through ReadParams.
 */
#region Using directives

using System;
using System.Text;
using System.Windows.Forms;

#endregion

namespace ModbusMonitor
{
	public class ExtParamItem : System.Windows.Forms.Control
	{
		private System.Windows.Forms.Button btSet;
		private System.Windows.Forms.TextBox tbParameter;
		private System.Windows.Forms.Label lbParameter;

		/// <summary>
		/// This event hides the inherited Control.Click and fires only from the Set button, not
		/// from clicks on the row itself.
		/// </summary>
		public event EventHandler Click;

		#region Variables
		public int ParamNo;

		/// <summary>
		/// Hides Control.Text and maps it to the caption label, not to the value box.
		/// </summary>
		public string Text
		{ 
			get { return lbParameter.Text; }
			set { lbParameter.Text = value; }
		}

		public string Value
		{ 
			get { return tbParameter.Text; }
			set { tbParameter.Text = value; }
		}

		/// <summary>
		/// Enables or disables only the text box. The Set button is driven separately by
		/// TextChanged and Clear.
		/// </summary>
		public bool Writeable
		{
			get { return tbParameter.Enabled; }
			set { tbParameter.Enabled = value; }
		}
		#endregion

		public void Clear()
		{
			this.btSet.Enabled = false;
		}

		/// <summary>
		/// Selects board ExtBoardNo at 8306, then shows every row after the first with the value
		/// at 8314 for its ParamNo written to 8307; a row whose reply is an Error keeps its text.
		/// </summary>
		public static void ReadParams(Modbus.ModbusConnection modbus, int ExtBoardNo, ExtParamItem[] items)
		{
			Modbus.CModbusFrame frame = modbus.WriteSingleRegister(8306, ExtBoardNo);
			if (!frame.Error)
			{
				for (int i = 1; i < items.Length; i++)
				{
					frame = modbus.WriteSingleRegister(8307, items[i].ParamNo);
					if (!frame.Error)
					{
						frame = modbus.ReadRegisters(8314, 2);
						if (!frame.Error)
						{
							items[i].Value = frame.GetInteger().ToString();
						}
					}
				}
				// Row 0 is cleared too, because callers write its Value before the call and that
				// assignment enabled its Set button.
				for (int i = 0; i < items.Length; i++)
				{
					items[i].Clear();
				}
			}
		}
		#region Control Constructor
		public ExtParamItem()
		{
			InitializeComponent();
		}
		#endregion
		#region Event handlers
		private void btSet_Click(object sender, EventArgs e)
		{
			if (this.Click != null)
				Click(this, e);
		}

		private void tbParameter_TextChanged(object sender, EventArgs e)
		{
			btSet.Enabled = true;
		}
		#endregion
		public override string ToString()
		{
			// For example, ParamNo 2 with text "5" gives "P2:5".
			StringBuilder messageString = new StringBuilder("P");
			messageString.Append(ParamNo.ToString());
			messageString.Append(':');
			messageString.Append(this.tbParameter.Text);
			return messageString.ToString();
		}

		#region Component Designer generated code
		public void InitializeComponent()
		{
			this.btSet = new System.Windows.Forms.Button();
			this.tbParameter = new System.Windows.Forms.TextBox();
			this.lbParameter = new System.Windows.Forms.Label();

			// 
			// btSet
			// 
			this.btSet.Location = new System.Drawing.Point(309, 1);
			this.btSet.Name = "btSet";
			this.btSet.Size = new System.Drawing.Size(59, 22);
			this.btSet.TabIndex = 0;
			this.btSet.Text = "Set";
			this.btSet.UseVisualStyleBackColor = true;
			this.btSet.Click += new System.EventHandler(this.btSet_Click);
			this.btSet.Enabled = false;
			// 
			// tbParameter
			// 
			this.tbParameter.Location = new System.Drawing.Point(94, 2);
			this.tbParameter.Name = "tbParameter";
			this.tbParameter.Size = new System.Drawing.Size(211, 20);
			this.tbParameter.TabIndex = 1;
			this.tbParameter.TextChanged += new System.EventHandler(this.tbParameter_TextChanged);
			// 
			// lbParameter
			// 
			this.lbParameter.AutoSize = true;
			this.lbParameter.Location = new System.Drawing.Point(3, 5);
			this.lbParameter.Name = "lbParameter";
			this.lbParameter.Size = new System.Drawing.Size(55, 13);
			this.lbParameter.TabIndex = 2;

			//
			//	ExtParamItem
			//
			this.Controls.Add(this.btSet);
			this.Controls.Add(this.tbParameter);
			this.Controls.Add(this.lbParameter);
			this.Size = new System.Drawing.Size(370, 25);

		}
		#endregion

	}
}
