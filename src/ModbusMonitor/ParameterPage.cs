/*
 * Tab page with a Refresh button and a column of ParameterItem rows built from XML Item elements.
 * Refresh clicks and each row's Set clicks are passed on through the page's own events. The rows
 * can be enumerated in the order they were built.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace ModbusMonitor
  {
  public class ParameterPage : TabPage, IEnumerable<ParameterItem>
    {
    public event EventHandler RefreshClick;
    public event ParameterItem.ParameterEventHandler Click;

    List<ParameterItem> ParameterList;

    public ParameterPage()
      {
      InitializeComponent();
      }

    public void ConfigureParameterPage(XmlNode configuration)
      {
      // Builds rows only on the first call, so later calls change nothing even with other XML.
      // Enumerating before this call finds no list to return.
      if (ParameterList == null)
        {
        int i = 1;
        ParameterList = new List<ParameterItem>();
        foreach (XmlNode node in configuration)
          {
          // This name match is case-sensitive.
          if (node.Name.Equals("Item"))
            {
            ParameterItem pItem = new ParameterItem(node);
            // Rows step down 19 pixels, starting at y = 32 for the first row, which puts it below
            // the Refresh button that ends at y = 29.
            pItem.Location = new System.Drawing.Point(5, i * 19 + 13);
            pItem.Name = "Item" + i.ToString();
            pItem.Size = new System.Drawing.Size(304, 20);
            pItem.TabIndex = i;
            pItem.Click += new ParameterItem.ParameterEventHandler(item_Click);
            ParameterList.Add(pItem);
            i++;
            }
          }
        Controls.AddRange(ParameterList.ToArray());
        }
      }

    private void btRead_Click(object sender, EventArgs e)
      {
      if (RefreshClick != null)
        RefreshClick(this, e);
      }
    void item_Click(ParameterItem sender, ParameterItem.ParameterEventArgs e)
      {
      if (Click != null)
        Click(sender, e);
      }

    #region IEnumerable<ParameterItem> Members

    public IEnumerator<ParameterItem> GetEnumerator()
      {
      return ParameterList.GetEnumerator();
      }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
      return ParameterList.GetEnumerator();
      }

    #endregion
    
    #region Supporting Functions

    Button btRead;

    public void InitializeComponent()
      {
      btRead = new Button();
      btRead.Location = new Point(6, 6);
      btRead.Name = "btRead";
      btRead.Size = new Size(75, 23);
      btRead.TabIndex = 0;
      btRead.Text = "Refresh";
      btRead.UseVisualStyleBackColor = true;
      btRead.Click += new EventHandler(btRead_Click);
      Controls.Add(btRead);
      }

    #endregion
    }
  }
