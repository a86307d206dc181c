/*
 * Tab page that lays out LDM display items in rows of eight, 75 by 70 pixels each, and exposes
 * them by index.
 */
using System.Windows.Forms;

namespace ModbusMonitor
  {
  public class LdmScanPanel : TabPage
    {
    public LdmScanPanel()
      {
      InitializeComponent();
      }
    public void InitializeComponent()
      {
      ldmScanPanelItems = new LdmScanPanelItem[64];

      for (int i = 0; i < 16; i++)
        {
        this.ldmScanPanelItems[i] = new ModbusMonitor.LdmScanPanelItem();
        this.ldmScanPanelItems[i].Location = new System.Drawing.Point((i % 8) * 75 + 3, (i / 8) * 70 + 3);
        this.ldmScanPanelItems[i].Name = "ldmScanPanelItem" + i.ToString();
        this.ldmScanPanelItems[i].Size = new System.Drawing.Size(75, 70);
        this.ldmScanPanelItems[i].TabIndex = i;
        this.ldmScanPanelItems[i].Text = "LDM " + i.ToString("D2");
        Controls.Add(this.ldmScanPanelItems[i]);
        }
      }

    LdmScanPanelItem[] ldmScanPanelItems;

    public LdmScanPanelItem this[int index]
      {
      get
        {
        return ldmScanPanelItems[index];
        }
      }
    }
  }
