/*
 * Captures a network adapter's IPv4 address and mask and works out the subnet broadcast address
 * from them.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;

namespace ModbusMonitor
  {
  public class ModbusNetworkConn
    {
    public ModbusNetworkConn(NetworkInterface Adapter)
      {
      adapter = Adapter;
      IPInterfaceProperties ipProperties = adapter.GetIPProperties();
      // When there are several IPv4 addresses, the last one wins; a mask is kept only when that
      // entry has one.
      foreach (UnicastIPAddressInformation info in ipProperties.UnicastAddresses)
        {
        if (info.Address.AddressFamily == AddressFamily.InterNetwork)
          {
          address = info.Address;
          if (info.IPv4Mask != null)
            IPv4Mask = info.IPv4Mask;
          }
        }
      // Construction fails unless both an IPv4 address and a mask were found, so the later members
      // can use them without checks.
      if ((address == null) || (IPv4Mask == null))
        throw new NullReferenceException();
      }

    public IPAddress BroadCastAddr
      {
      get
        {
        byte[] addressBytes = address.GetAddressBytes();
        byte[] broadcastBytes = new byte[addressBytes.Length];

        byte[] maskBytes = IPv4Mask.GetAddressBytes();

        for (int i = 0; i < addressBytes.Length; i++)
          {
          broadcastBytes[i] = (byte)(addressBytes[i] | (~maskBytes[i]));
          }
        return new IPAddress(broadcastBytes);
        }
      }

    NetworkInterface adapter;
    IPAddress IPv4Mask;
    IPAddress address;

    public override string ToString()
      {
      StringBuilder sb = new StringBuilder();
      if (address != null)
        sb.Append(address.ToString());

      sb.Append("/");

      if (IPv4Mask != null)
        sb.Append( IPv4Mask.ToString());
      
      return sb.ToString();
      }
    }
  }
