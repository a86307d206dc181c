/*
 * One-line panel showing a found device's IP address, ID, IV, RS and MAC. The constructor fills in
 * what is already known, then runs UpdateUnitPanel on a pool thread. That method gets the MAC over
 * ARP, reads two register pairs over Modbus into the shared DeviceInfo, and passes
 * UpdateUnitLabels to the UI thread. Clicking the IP link raises ModbusUnitSelected with that
 * DeviceInfo.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace ModbusMonitor
  {
  public class ModbusUnitPanel : Control
    {
    #region Constructors
    DeviceInfo devInfo;

    public ModbusUnitPanel(DeviceInfo devInfo)
      {
      this.devInfo = devInfo;
      InitializeComponent();
      llbIPAddress.Text = devInfo.IPAddress.ToString();
      lbID.Text = "ID=" + devInfo.ID.ToString("X4");
      // The delegate's BeginInvoke runs the query in the background so the constructor returns at
      // once, and the callback's EndInvoke finishes the call.
      UpdateUnitPanelHandler dele = new UpdateUnitPanelHandler(UpdateUnitPanel);
      dele.BeginInvoke(new AsyncCallback(UpdateUnitPanelDone), dele);
      }
    /// <summary>
    /// Ends the background call; an exception that escapes UpdateUnitPanel would come back up here,
    /// on the pool thread.
    /// </summary>
    private void UpdateUnitPanelDone(IAsyncResult ar)
      {
      UpdateUnitPanelHandler updateUnitPanelHandler = (UpdateUnitPanelHandler)ar.AsyncState;
      updateUnitPanelHandler.EndInvoke(ar);
      }

    string MacString;
    private delegate void UpdateUnitPanelHandler();
    private void UpdateUnitPanel()
      {
      byte[] mac = NetworkUtils.GetMacAddress(devInfo.IPAddress);
      StringBuilder sb = new StringBuilder();
      // The bytes are joined as two-digit hex split by dashes, such as "00-1A-2B"; a failed lookup
      // gives no bytes and so an empty string.
      for (int i = 0; i < mac.Length; i++)
        {
        if (i > 0) sb.Append('-');
        sb.Append(mac[i].ToString("X2"));
        }
      MacString = sb.ToString();
      devInfo.MAC = MacString;
      // -1 means the serial was not read; UpdateUnitLabels turns it into an empty display.
      devInfo.RS = -1;
      // now update IV and RS
      // Make a connection to talk to the device
      Modbus.ModbusConnection mbc = null;
      try
        {
        mbc = new Modbus.ModbusConnection(devInfo.IPAddress);
        Modbus.CModbusFrame mbfReceive = null;
        // The register addresses depend on the device ID: ID 0x8721 uses the 0x30xx pair and every
        // other ID uses the 0x20xx pair.
        if (devInfo.ID == 0x8721)
          {
          mbfReceive = mbc.ReadRegisters(0x300a, 2);
          }
        else
          {
          mbfReceive = mbc.ReadRegisters(0x202e, 2);
          }
        if (!mbfReceive.Error)
          {
          // The second register is split into high and low bytes and shown as low.high, so 0x0503
          // gives "3.05".
          byte[] versionBytes = { (byte)(mbfReceive.Data[1] >> 8), (byte)mbfReceive.Data[1] };
          devInfo.IV = versionBytes[1].ToString() + "." + versionBytes[0].ToString("D2");
          }
        else
          {
          devInfo.IV = "";
          }

        if (devInfo.ID == 0x8721)
          {
          mbfReceive = mbc.ReadRegisters(0x3002, 2);
          }
        else
          {
          mbfReceive = mbc.ReadRegisters(0x2034, 2);
          }
        // On a read error, RS keeps the -1 set above.
        if (!mbfReceive.Error)
          {
          devInfo.RS = mbfReceive.GetInteger();
          }
        mbc.Shutdown();
        // DevOK is set only once both reads and the shutdown have finished without an exception;
        // any exception goes to the catch and marks the device as failed.
        devInfo.DevOK = true;
        }
      catch
        {
        devInfo.DevOK = false;
        if (mbc != null) mbc.Shutdown();
        }

      // Invoke runs the label updates on the UI thread and blocks this worker until they finish.
      // It throws when the panel has no handle, as once it is disposed: nothing is left to show.
      try
        {
        Invoke(new UpdateUnitPanelHandler(UpdateUnitLabels));
        }
      catch (InvalidOperationException)
        {
        }
      }
    /// <summary>
    /// Must run on the UI thread. On success, an RS still at -1 is reset to 0 and shown blank; on
    /// failure, IV and RS show question marks while the MAC is still shown.
    /// </summary>
    private void UpdateUnitLabels()
      {
      lbMAC.Text = "MAC= " + devInfo.MAC;
      if (devInfo.DevOK)
        {
        if (devInfo.RS == -1)
          {
          devInfo.RS = 0;
          lbRS.Text = "RS=";
          }
        else
          {
          lbRS.Text = "RS=" + devInfo.RS.ToString("D8");
          }
        lbIV.Text = "IV=" + devInfo.IV;
        }
      else
        {
        lbIV.Text = "IV= ??";
        lbRS.Text = "RS= ??";
        }
      }

    #endregion

    #region ModbusUnitSelected Event
    public delegate void ModbusUnitPanelClicked(ModbusUnitPanel sender, DeviceInfo devInfo);
    public event ModbusUnitPanelClicked ModbusUnitSelected;
    #endregion

    #region Supporting Functions

    Label lbMAC;
    Label lbRS;
    Label lbIV;
    Label lbID;
    LinkLabel llbIPAddress;

    private void llbIPAddress_Click(object sender, EventArgs e)
      {
      if (ModbusUnitSelected != null)
        {
        ModbusUnitSelected(this, devInfo);
        }
      }

    public void InitializeComponent()
      {
      this.llbIPAddress = new System.Windows.Forms.LinkLabel();
      this.lbID = new System.Windows.Forms.Label();
      this.lbIV = new System.Windows.Forms.Label();
      this.lbRS = new System.Windows.Forms.Label();
      this.lbMAC = new System.Windows.Forms.Label();
      // 
      // llbIPAddress
      // 
      this.llbIPAddress.AutoSize = true;
      this.llbIPAddress.Location = new System.Drawing.Point(1, 1);
      this.llbIPAddress.Name = "llbIPAddress";
      this.llbIPAddress.Size = new System.Drawing.Size(88, 13);
      this.llbIPAddress.TabIndex = 2;
      this.llbIPAddress.TabStop = true;
      this.llbIPAddress.Text = "IPv4";
      this.llbIPAddress.Click += new System.EventHandler(this.llbIPAddress_Click);
      // 
      // lbID
      // 
      this.lbID.AutoSize = true;
      this.lbID.Location = new System.Drawing.Point(100, 1);
      this.lbID.Name = "lbID";
      this.lbID.Size = new System.Drawing.Size(48, 13);
      this.lbID.TabIndex = 4;
      this.lbID.Text = "ID=";
      // 
      // lbIV
      // 
      this.lbIV.AutoSize = true;
      this.lbIV.Location = new System.Drawing.Point(160, 1);
      this.lbIV.Name = "lbIV";
      this.lbIV.Size = new System.Drawing.Size(47, 13);
      this.lbIV.TabIndex = 4;
      this.lbIV.Text = "IV=";
      // 
      // lbRS
      // 
      this.lbRS.AutoSize = true;
      this.lbRS.Location = new System.Drawing.Point(220, 1);
      this.lbRS.Name = "lbRS";
      this.lbRS.Size = new System.Drawing.Size(76, 13);
      this.lbRS.TabIndex = 4;
      this.lbRS.Text = "RS=";
      // 
      // lbMAC
      // 
      this.lbMAC.AutoSize = true;
      this.lbMAC.Location = new System.Drawing.Point(310, 1);
      this.lbMAC.Name = "lbMAC";
      this.lbMAC.Size = new System.Drawing.Size(124, 13);
      this.lbMAC.TabIndex = 4;
      this.lbMAC.Text = "MAC=";
      // 
      // ModbusUnitPanel
      // 
      this.Controls.Add(this.lbMAC);
      this.Controls.Add(this.lbRS);
      this.Controls.Add(this.lbIV);
      this.Controls.Add(this.lbID);
      this.Controls.Add(this.llbIPAddress);
      this.Location = new System.Drawing.Point(6, 55);
      this.Size = new System.Drawing.Size(441, 15);
      }

    #endregion
    }
  }
