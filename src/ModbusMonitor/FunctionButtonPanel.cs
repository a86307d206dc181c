/*
 * Holds a fixed 10 by 10 grid of buttons that all start disabled. Add names buttons from XML and
 * enables a button only when its entry has a ModBus element. Every button click is passed on
 * through FunctionClicked with the button as sender, and the button's Tag carries its XML node.
 * Resizing spreads the grid evenly over the control.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace ModbusMonitor
  {
  public class FunctionButtonPanel : Control
    {
    public event EventHandler FunctionClicked;
    Button[] fbuttons;

    /// <summary>
    /// Accepts either one fbutton node or a functionbuttons container, matched without regard to
    /// case; the container case calls Add again for each fbutton child. An Id must be below 100,
    /// and a missing ID (-1) is skipped.
    /// </summary>
    public void Add(ToolTip toolTip1, XmlNode ButtonParams)
      {
      if (ButtonParams.Name.ToLower().Equals("fbutton"))
        {
        MbCmdParam mbCmdParm = new MbCmdParam(ButtonParams);
        XmlNode ModBusCmdNode = ButtonParams["ModBus"];
        if (mbCmdParm.Id >= 0)
          {
          fbuttons[mbCmdParm.Id].Text = mbCmdParm.Name;
          fbuttons[mbCmdParm.Id].Tag = ButtonParams;
          if (ModBusCmdNode != null)
            {
            fbuttons[mbCmdParm.Id].Enabled = true;
            XmlNode ToolTipNode = ButtonParams["ToolTip"];
            if (ToolTipNode != null)
              {
              toolTip1.SetToolTip(fbuttons[mbCmdParm.Id], mbCmdParm.ToolTip);
              }
            }
          }
        }
      else if (ButtonParams.Name.ToLower().Equals("functionbuttons"))
        {
        foreach (XmlNode node in ButtonParams)
          {
          if (node.Name.ToLower().Equals("fbutton"))
            Add(toolTip1, node);
          }
        }
      }

    public FunctionButtonPanel()
      {
      InitializeComponent();
      }

    void FunctionButtonPanel_Click(object sender, EventArgs e)
      {
      if (FunctionClicked != null)
        FunctionClicked(sender, e);
      }

    public void InitializeComponent()
      {
      this.SizeChanged += new System.EventHandler(this.FunctionButtonPanel_SizeChanged);
      //
      // FButtons
      //
      int i = 0;
      this.fbuttons = new System.Windows.Forms.Button[100];
      for (i = 0; i < 100; i++)
        {
        this.fbuttons[i] = new System.Windows.Forms.Button();
        this.fbuttons[i].Location = new System.Drawing.Point((i % 10) * 20 + 1, (i / 10) * 10 + 1);
        this.fbuttons[i].Name = "FButton" + i.ToString();
        this.fbuttons[i].Size = new System.Drawing.Size(75, 23);
        this.fbuttons[i].TabIndex = i;
        this.fbuttons[i].UseVisualStyleBackColor = true;
        this.fbuttons[i].Click += new System.EventHandler(this.FunctionButtonPanel_Click);
        fbuttons[i].Enabled = false;
        this.Controls.Add(fbuttons[i]);
        }
      }

    private void FunctionButtonPanel_SizeChanged(object sender, EventArgs e)
      {
      int w = Width / 10;
      int h = Height / 10;
      for (int i = 0; i < 100; i++)
        {
        // Width 500 gives w = 50, so column 3 sits at x = 151 and each button is 49 wide, leaving
        // a one-pixel gap.
        fbuttons[i].Location = new System.Drawing.Point((i % 10) * w + 1, (i / 10) * h + 1);
        fbuttons[i].Size = new Size(w - 1, h - 1);
        }
      }
    }
  }
