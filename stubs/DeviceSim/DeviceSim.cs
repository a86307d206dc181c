// Stand-in for the Modbus TCP units that ModbusMonitor talks to, which these machines lack.
// DeviceSim.exe UNITFILE... : every unit file gives one unit's loopback address and its registers.
// Each unit answers Modbus TCP on its address, port 502, and Modbus frames sent by UDP there; the
// scan broadcast arrives on one UDP socket bound to 0.0.0.0:502 and each unit replies from its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceSim
{
    /// <summary>
    /// One unit: its registers, keyed by address, and for the selected registers also by the
    /// values of the registers that select them. A unit file holds "address A.B.C.D", lines of
    /// "REG VALUE" in hex, and section lines such as "[2067=1]" or "[2072=0,2073=2]" after which
    /// the selected registers hold the values given for that selection; "[]" ends a section.
    /// </summary>
    public class Unit
    {
        // Registers from, registers to, then the registers whose values select what they hold.
        static readonly int[][] Selections = { new int[] { 0x2068, 0x206D, 0x2067 }, new int[] { 0x207A, 0x207B, 0x2072, 0x2073 } };

        readonly Dictionary<string, ushort> registers = new Dictionary<string, ushort>();
        readonly List<Socket> sockets = new List<Socket>();
        public IPAddress Address;

        public Unit(string path)
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith("["))
                {
                    section = "";
                    foreach (string sel in line.Trim('[', ']').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] kv = sel.Split('=');
                        section += Hex(kv[0]).ToString("X4") + "=" + Hex(kv[1]).ToString("X4") + ",";
                    }
                    continue;
                }
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields[0] == "address")
                {
                    Address = IPAddress.Parse(fields[1]);
                }
                else
                {
                    registers[section + Hex(fields[0]).ToString("X4")] = (ushort)Hex(fields[1]);
                }
            }
        }

        static int Hex(string text)
        {
            return int.Parse(text.Trim(), NumberStyles.HexNumber);
        }

        string Key(int reg)
        {
            string key = "";
            foreach (int[] sel in Selections)
            {
                if ((reg >= sel[0]) && (reg <= sel[1]))
                {
                    for (int i = 2; i < sel.Length; i++)
                    {
                        ushort value;
                        registers.TryGetValue(sel[i].ToString("X4"), out value);
                        key += sel[i].ToString("X4") + "=" + value.ToString("X4") + ",";
                    }
                }
            }
            return key + reg.ToString("X4");
        }

        /// <summary>
        /// The register's present value, or null when the unit does not hold it.
        /// </summary>
        public ushort? Get(int reg)
        {
            lock (registers)
            {
                ushort value;
                return registers.TryGetValue(Key(reg), out value) ? value : (ushort?)null;
            }
        }

        bool Holds(int reg, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!registers.ContainsKey(Key(reg + i)))
                {
                    return false;
                }
            }
            return count > 0;
        }

        /// <summary>
        /// Answers one request frame: FC04 with byte count and data, FC06 as an echo, FC16 with
        /// start and count, and the exception reply (code 2) for a register the unit lacks.
        /// </summary>
        public byte[] Answer(byte[] rq, int len)
        {
            if (len < 12)
            {
                return null;
            }
            int fc = rq[7];
            int reg = (rq[8] << 8) | rq[9];
            int count = (rq[10] << 8) | rq[11];
            byte[] pdu;
            lock (registers)
            {
                if ((fc == 0x04) && Holds(reg, count))
                {
                    pdu = new byte[2 + 2 * count];
                    pdu[1] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        ushort value = registers[Key(reg + i)];
                        pdu[2 + 2 * i] = (byte)(value >> 8);
                        pdu[3 + 2 * i] = (byte)value;
                    }
                }
                else if ((fc == 0x06) && Holds(reg, 1))
                {
                    registers[Key(reg)] = (ushort)count;
                    pdu = new byte[5];
                    Array.Copy(rq, 8, pdu, 1, 4);
                }
                else if ((fc == 0x10) && (len >= 13 + 2 * count) && Holds(reg, count))
                {
                    for (int i = 0; i < count; i++)
                    {
                        registers[Key(reg + i)] = (ushort)((rq[13 + 2 * i] << 8) | rq[14 + 2 * i]);
                    }
                    pdu = new byte[5];
                    Array.Copy(rq, 8, pdu, 1, 4);
                }
                else
                {
                    pdu = new byte[] { 0, 2 };
                    fc |= 0x80;
                }
            }
            pdu[0] = (byte)fc;
            byte[] reply = new byte[7 + pdu.Length];
            Array.Copy(rq, reply, 4);
            reply[4] = (byte)((pdu.Length + 1) >> 8);
            reply[5] = (byte)(pdu.Length + 1);
            reply[6] = rq[6];
            Array.Copy(pdu, 0, reply, 7, pdu.Length);
            return reply;
        }

        internal Socket Udp;

        public void Start()
        {
            TcpListener listener = new TcpListener(Address, 502);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Udp = Simulator.UdpSocket(Address);
            sockets.Add(listener.Server);
            sockets.Add(Udp);
            Simulator.Run(delegate { Simulator.Serve(Udp, new List<Unit> { this }); });
            Simulator.Run(delegate
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    lock (sockets)
                    {
                        sockets.Add(client);
                    }
                    Simulator.Run(delegate
                    {
                        byte[] data = new byte[2048];
                        int n;
                        while ((n = client.Receive(data)) > 0)
                        {
                            byte[] reply = Answer(data, n);
                            if (reply != null)
                            {
                                client.Send(reply);
                            }
                        }
                        client.Close();
                    });
                }
            });
        }

        public void Stop()
        {
            lock (sockets)
            {
                foreach (Socket s in sockets)
                {
                    s.Close();
                }
            }
        }
    }

    /// <summary>
    /// All units of one run, and the socket that receives the scan broadcast for them.
    /// </summary>
    public class Simulator : IDisposable
    {
        public readonly List<Unit> Units = new List<Unit>();
        Socket broadcast;

        public Simulator(IEnumerable<string> unitFiles)
        {
            foreach (string file in unitFiles)
            {
                Unit unit = new Unit(file);
                unit.Start();
                Units.Add(unit);
            }
            broadcast = UdpSocket(IPAddress.Any);
            Run(delegate { Serve(broadcast, Units); });
        }

        internal static Socket UdpSocket(IPAddress address)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(address, 502));
            return s;
        }

        internal static void Run(ThreadStart work)
        {
            Thread th = new Thread(delegate ()
            {
                try
                {
                    work();
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Answers each datagram that s receives from every unit in units, each from its own
        /// socket, so that the reply comes from the unit's address.
        /// </summary>
        internal static void Serve(Socket s, List<Unit> units)
        {
            byte[] data = new byte[2048];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int n = s.ReceiveFrom(data, ref sender);
                foreach (Unit u in units)
                {
                    byte[] reply = u.Answer(data, n);
                    if (reply != null)
                    {
                        u.Udp.SendTo(reply, sender);
                    }
                }
            }
        }

        public void Dispose()
        {
            broadcast.Close();
            foreach (Unit unit in Units)
            {
                unit.Stop();
            }
        }

        static void Main(string[] args)
        {
            using (Simulator sim = new Simulator(args))
            {
                foreach (Unit unit in sim.Units)
                {
                    Console.WriteLine("unit at " + unit.Address + ":502");
                }
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
