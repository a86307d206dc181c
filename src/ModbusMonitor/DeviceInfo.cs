/*
 * Keeps one shared, address-sorted registry of devices found from received frames, and lets
 * callers exchange Modbus frames with each device over UDP port 502. Add turns an RxFrame into an
 * entry, and each entry opens its own socket. GetDevList returns the entries as an array in
 * ascending IPv4 order. WriteRead sends one frame and blocks until a reply arrives or the receive
 * times out. Both static methods create the set on first use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Modbus;

namespace ModbusMonitor
{
    public class DeviceInfo : IComparable, IComparable<DeviceInfo>
    {
        /// <summary>
        /// Ordered and de-duplicated by the packed IPv4 value from CompareTo, so ID plays no part
        /// in either.
        /// </summary>
        private static SortedSet<DeviceInfo> devList;

        private RxFrame rf;

        private uint IPv4addr;
        IPEndPoint ep;
        Socket s;

        public string MAC;
        public string IV;
        public int RS;

        public bool DevOK;

        public static DeviceInfo[] GetDevList()
        {
            if (devList == null)
            {
                devList = new SortedSet<DeviceInfo>();
            }

            int i = 0;
            // Copying into a new array gives callers a snapshot that later Add calls leave
            // unchanged.
            DeviceInfo[] devs = new DeviceInfo[devList.Count];

            foreach (DeviceInfo e in devList)
            {
                devs[i++] = e;
            }

            return devs;
        }

        public static void Add(RxFrame rf)
        {
            if (devList == null)
            {
                devList = new SortedSet<DeviceInfo>();
            }

            DeviceInfo e = new DeviceInfo(rf);
            // The set compares by address alone, so a second frame from a known address is dropped
            // with its socket, and the first entry is kept.
            if (!devList.Contains(e))
            {
                devList.Add(e);
            }
            else
            {
                e.s.Close();
            }

            return;
        }

        private DeviceInfo(RxFrame rf)
        {
            DevOK = false;
            this.rf = rf;

            Byte[] ba = rf.IPAddress.GetAddressBytes();
            IPv4addr = (uint)ba[0] * 0x1000000 + (uint)ba[1] * 0x10000 + (uint)ba[2] * 0x100 + (uint)ba[3];

            s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // A receive waits at most 1000 ms, and a timeout comes out of ReceiveFrom as a
            // SocketException, not as a null response.
            s.ReceiveTimeout = 1000;
            ep = new IPEndPoint(rf.IPAddress, 502);
        }

        public IPAddress IPAddress
        {
            get
            {
                return rf.IPAddress;
            }
        }

        public int ID
        {
            get
            {
                return rf.ID;
            }
        }

        public CModbusFrame WriteRead(CModbusFrame request)
        {
            Byte[] data = new Byte[2048];
            EndPoint ep2 = ep;
            CModbusFrame response = null;

            // A reply that came after an earlier request timed out is still queued: drop it.
            while (s.Available > 0)
            {
                s.ReceiveFrom(data, ref ep2);
            }
            s.SendTo(request.ToByteArray(), ep);

            // ep2 is overwritten with the sender, which is not compared with the device address.
            int numBytes = s.ReceiveFrom(data, ref ep2);
            if (numBytes > 0)
            {
                Byte[] rx = new Byte[numBytes];
                Array.Copy(data, rx, numBytes);
                // The response stays null only when zero bytes arrive.
                response = CModbusFrame.CreateModbusFrame(rx);
            }

            return response;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(rf.IPAddress.ToString());
            sb.Append(":");
            // The ID prints as four uppercase hex digits; for example, 26 becomes 001A.
            sb.Append(rf.ID.ToString("X4"));

            return sb.ToString();
        }

        public int CompareTo(DeviceInfo other)
        {
            return this.IPv4addr.CompareTo(other.IPv4addr);
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException when obj is not a DeviceInfo.
            return this.CompareTo((DeviceInfo)obj);
        }
    }
}
