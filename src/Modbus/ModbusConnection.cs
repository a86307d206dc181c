using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Threading;

namespace Modbus
{
    /// <summary>
    /// Keeps one Modbus TCP connection on port 502. A background thread receives replies and
    /// signals ModbusEvent. Requests are serialized by locking the socket, so only one request is
    /// outstanding at a time.
    /// </summary>
    public class ModbusConnection
    {
        Socket s;
        IPEndPoint ep;
        bool run;
        Thread th;
        public int SubAddr;
        AutoResetEvent ModbusEvent;
        CModbusFrame LastRequest;
        CModbusFrame LastResult;

        public ModbusConnection(IPAddress location)
        {
            s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // 502 is the standard Modbus TCP port.
            ep = new IPEndPoint(location, 502);
            s.Connect(ep);
            SubAddr = 0;
            ModbusEvent = new AutoResetEvent(false);
            th = new Thread(Reader);
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// The finalizer calls Shutdown. The reader thread refers to the connection, so it runs only
        /// once that thread has ended; as a background thread, the reader does not keep the process
        /// alive when a connection is dropped without Shutdown.
        /// </summary>
        ~ModbusConnection()
        {
            Shutdown();
        }

        public void Shutdown()
        {
            // Clearing run first lets the reader loop end once Receive fails on the closed socket.
            run = false;
            if (s != null)
            {
                try
                {
                    if (s.Connected)
                    {
                        s.Close();
                    }
                }
                catch { }
            }
            if (th != null)
            {
                // The reader gets 500 ms to exit on its own before it is aborted.
                if (!th.Join(500))
                {
                    th.Abort();
                    th.Join();
                }
                th = null;
            }
            if (s != null)
            {
                s.Dispose();
                s = null;
            }
        }

        /// <summary>
        /// Sends an FC04 request and waits up to 500 ms for the reader thread to deliver a reply.
        /// On timeout, TimeoutException is thrown after the lock is released.
        /// </summary>
        public CModbusFrame ReadRegisters(int reg, int count)
        {
            CModbusFrame ret = null;
            TimeoutException timeout = null;
            lock (s)
            {
                // Registers at 0x3300 and above are addressed with unit id 0xFF instead of
                // SubAddr.
                if (reg >= 0x3300)
                {
                    LastRequest = CModbusFrame.CreateModBusRequest(0, 0xFF, reg, (short)count);
                }
                else
                {
                    LastRequest = CModbusFrame.CreateModBusRequest(0, SubAddr, reg, (short)count);
                }
                byte[] data = LastRequest.ToByteArray();
                // A reply that came after an earlier request timed out left the event set.
                ModbusEvent.Reset();
                s.Send(data);
                // The reply is not matched by transaction id, so a reply to an earlier request
                // that comes only after this one was sent can be returned here.
                if (ModbusEvent.WaitOne(500))
                {
                    ret = LastResult;
                }
                else
                {
                    timeout = new TimeoutException();
                }
            }
            if (timeout != null) throw timeout;
            return ret;
        }

        public CModbusFrame WriteSingleRegister(int reg, int value)
        {
            CModbusFrame ret = null;
            TimeoutException timeout = null;
            lock (s)
            {
                if (reg >= 0x3300)
                {
                    LastRequest = CModbusFrame.CreateModbusFrame(0, 0xFF, reg, (Int16)value);
                }
                else
                {
                    LastRequest = CModbusFrame.CreateModbusFrame(0, SubAddr, reg, (Int16)value);
                }
                byte[] data = LastRequest.ToByteArray();
                // A reply that came after an earlier request timed out left the event set.
                ModbusEvent.Reset();
                s.Send(data);
                // Write requests wait only 100 ms for a reply, against 500 ms for reads.
                if (ModbusEvent.WaitOne(100))
                {
                    ret = LastResult;
                }
                else
                {
                    timeout = new TimeoutException();
                }
            }
            if (timeout != null) throw timeout;
            return ret;
        }

        public CModbusFrame WriteRegisters(int reg, int value)
        {
            CModbusFrame ret = null;
            TimeoutException timeout = null;
            lock (s)
            {
                if (reg >= 0x3300)
                {
                    LastRequest = CModbusFrame.CreateModbusFrame(0, 0xFF, reg, value);
                }
                else
                {
                    LastRequest = CModbusFrame.CreateModbusFrame(0, SubAddr, reg, value);
                }
                byte[] data = LastRequest.ToByteArray();
                // A reply that came after an earlier request timed out left the event set.
                ModbusEvent.Reset();
                s.Send(data);
                if (ModbusEvent.WaitOne(100))
                {
                    ret = LastResult;
                }
                else
                {
                    timeout = new TimeoutException();
                }
            }
            if (timeout != null) throw timeout;
            return ret;
        }

        /// <summary>
        /// Frames are cut from the received bytes by the length in their header, so a reply split
        /// over several Receives is joined, and of replies received together the last is delivered.
        /// Exceptions are swallowed and the loop retries after 10 ms until run is cleared.
        /// </summary>
        private void Reader()
        {
            int rxLen;
            int fill = 0;
            int frameLen;
            byte[] data = new byte[2048];
            run = true;
            while (run)
            {
                try
                {
                    rxLen = s.Receive(data, fill, data.Length - fill, SocketFlags.None);
                    if (rxLen > 0)
                    {
                        fill += rxLen;
                        CModbusFrame frame = null;
                        while ((fill >= 6) && (fill >= (frameLen = (data[4] << 8) + data[5] + 6)))
                        {
                            byte[] res = new byte[frameLen];
                            Array.Copy(data, res, frameLen);
                            fill -= frameLen;
                            Array.Copy(data, frameLen, data, 0, fill);
                            frame = CModbusFrame.CreateModbusFrame(res);
                        }
                        if (frame != null)
                        {
                            LastResult = frame;
                            ModbusEvent.Set();
                        }
                    }
                }
                catch
                {
                    Thread.Sleep(10);

                }
            }
        }

    }
}
