/*
 * Pairs a received Modbus frame with the endpoint it came from, and exposes the sender's address
 * and an ID taken from the frame.
 */
using System.Text;
using System.Net;
using Modbus;

namespace ModbusMonitor
  {
  public class RxFrame
    {
    Modbus.CModbusFrame rxData;
    IPEndPoint ep;

    public IPAddress IPAddress
      {
      get { return ep.Address; }
      }

    public int ID
      {
      // Swaps the two bytes of the second data word, so 0x1234 yields 0x3412.
      get { return (rxData.Data[1] >> 8) + ((rxData.Data[1] & 0xff) << 8); }
      }

    public RxFrame(CModbusFrame rxData, System.Net.EndPoint ep)
      {
      this.rxData = rxData;
      // The endpoint must be an IPEndPoint, or the cast throws.
      this.ep = (IPEndPoint)ep;
      }

    public override string ToString()
      {
      StringBuilder sb = new StringBuilder();
      sb.Append(rxData.ToString());
      sb.Append('-');
      sb.Append(ep.ToString());

      return sb.ToString();
      }

    }
  }
