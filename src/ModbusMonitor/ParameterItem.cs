/*
 * Row control for one settable parameter, made of a name label, a value box and a Set button. Set
 * is enabled when the box text changes, and disabled again when it is clicked or when Value is
 * assigned. Clicking it raises Click with the item's XML configuration.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace ModbusMonitor
  {
  public class ParameterItem : Control
    {
    bool valueEnabled;
    public bool ValueEnabled
      {
      get
        {
        return valueEnabled;
        }
      set
        {
        valueEnabled = value;
        // Only the background color changes; the box stays editable either way.
        if (value)
          textBox1.BackColor = System.Drawing.Color.White;
        else
          textBox1.BackColor = System.Drawing.Color.LightGray;
        }
      }

    #region Constructors
    XmlNode config;
    public XmlNode Config { get { return config; } }

    public event ParameterEventHandler Click;

    public string Value
      {
      get { return textBox1.Text; }
      // Assigning the text fires TextChanged, which enables Set, so the disable must come after it
      // to mark a value loaded into the box as unchanged.
      set { textBox1.Text = value; btSet.Enabled = false; }
      }

    public void btSet_Click(object sender, EventArgs e)
      {
      if (Click != null)
        Click(this, new ParameterEventArgs(config));
      btSet.Enabled = false;
      }

    public ParameterItem()
      {
      InitializeComponent();
      }
    public ParameterItem(XmlNode configuration)
      {
      config = configuration;
      InitializeComponent();
      // A configuration without a Name element leaves the label empty instead of making
      // construction fail.
      try
        {
        label1.Text = config["Name"].InnerText;
        }
      catch { }
      }

    #endregion

    #region Supporting Functions
    Button btSet;
    TextBox textBox1;
    Label label1;

    public class ParameterEventArgs : EventArgs
      {
      XmlNode config;
      public XmlNode Config { get { return config; } }
      public ParameterEventArgs(XmlNode Config)
        {
        config = Config;
        }
      }
    public delegate void ParameterEventHandler(ParameterItem sender, ParameterEventArgs e);

    private void textBox1_TextChanged(object sender, EventArgs e)
      {
      btSet.Enabled = true;
      }

    public override string ToString()
      {
      StringBuilder sb = new StringBuilder(label1.Text);
      sb.Append('-');
      sb.Append(textBox1.Text);
      return sb.ToString();
      }

    public void InitializeComponent()
      {
      this.label1 = new System.Windows.Forms.Label();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.btSet = new System.Windows.Forms.Button();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(1, 3);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(35, 13);
      this.label1.TabIndex = 2;
      // 
      // textBox1
      // 
      this.textBox1.Location = new System.Drawing.Point(140, 0);
      this.textBox1.Name = "textBox1";
      this.textBox1.Size = new System.Drawing.Size(109, 20);
      this.textBox1.TabIndex = 1;
      this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
      // 
      // btSet
      // 
      this.btSet.Location = new System.Drawing.Point(249, 0);
      this.btSet.Name = "btSet";
      this.btSet.Size = new System.Drawing.Size(55, 20);
      this.btSet.TabIndex = 0;
      this.btSet.Text = "Set";
      this.btSet.UseVisualStyleBackColor = true;
      this.btSet.Click += new System.EventHandler(this.btSet_Click);
      this.btSet.Enabled = false;
      this.Controls.Add(this.btSet);
      this.Controls.Add(this.textBox1);
      this.Controls.Add(this.label1);
      this.Location = new System.Drawing.Point(6, 35);
      this.Size = new System.Drawing.Size(304, 20);
      }

    #endregion
    }
  }
