using System;
using System.Net;
using System.Runtime.InteropServices;


namespace ModbusMonitor
  {
  public static class NetworkUtils
    {
    [DllImport("iphlpapi.dll", ExactSpelling = true)]
    static extern int SendARP(Int32 DestIP, Int32 SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

    /// <summary>
    /// Returns the MAC address for the ipAddress, or no bytes when the lookup fails
    /// </summary>
    public static byte[] GetMacAddress(IPAddress ipAddress)
      {
      int len = 6; // 48 bit MAC address
      byte[] mac = new byte[6];
      // The address goes in as the 32-bit value of its bytes in network order; a source of 0 lets
      // the system pick the interface.
      int error = SendARP(BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0), 0, mac, ref len);
      if (error != 0) return new byte[0];
      return mac;
      }
    }
  }
