/*
 * Small panel showing a caption label above two text boxes. Text, NetWeight and Qualifier read and
 * write those controls directly, so they hold no state of their own.
 */
using System.Windows.Forms;

namespace ModbusMonitor
  {
  public class LdmScanPanelItem : Panel
    {
    public LdmScanPanelItem()
      {
      InitializeComponent();
      }

    public string Text
      {
      get { return lbLDM.Text; }
      set { lbLDM.Text = value; }
      }

    public string NetWeight
      {
      get { return tbNet.Text; }
      set { tbNet.Text = value; }
      }
    public string Qualifier
      {
      get { return tbQualifier.Text; }
      set { tbQualifier.Text = value; }
      }

    TextBox tbQualifier;
    TextBox tbNet;
    Label lbLDM;

    void InitializeComponent()
      {
      this.lbLDM = new System.Windows.Forms.Label();
      this.tbNet = new System.Windows.Forms.TextBox();
      this.tbQualifier = new System.Windows.Forms.TextBox();
      // 
      // lbLDM
      // 
      this.lbLDM.AutoSize = true;
      this.lbLDM.Location = new System.Drawing.Point(3, 3);
      this.lbLDM.Name = "lbLDM";
      this.lbLDM.Size = new System.Drawing.Size(39, 13);
      this.lbLDM.TabIndex = 1;
      this.lbLDM.Text = "LDM 0";
      // 
      // tbNet
      // 
      this.tbNet.Location = new System.Drawing.Point(2, 21);
      this.tbNet.Name = "tbNet";
      this.tbNet.Size = new System.Drawing.Size(71, 20);
      this.tbNet.TabIndex = 1;
      // 
      // tbQualifier
      // 
      this.tbQualifier.Location = new System.Drawing.Point(2, 43);
      this.tbQualifier.Name = "tbQualifier";
      this.tbQualifier.Size = new System.Drawing.Size(71, 20);
      this.tbQualifier.TabIndex = 1;
      this.Controls.Add(this.tbQualifier);
      this.Controls.Add(this.tbNet);
      this.Controls.Add(this.lbLDM);
      this.Size = new System.Drawing.Size(75, 70);
      }
    }
  }
