using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Modbus;
using Xunit;

namespace ModbusMonitor.Tests
{
    /// <summary>
    /// A unit on 127.0.0.5 that each test answers by hand: late, split, together or not at all.
    /// </summary>
    public class ConnectionTests
    {
        static readonly IPAddress Address = IPAddress.Parse("127.0.0.5");

        /// <summary>
        /// The FC04 reply to request with one register that holds value.
        /// </summary>
        static byte[] Reply(byte[] request, int value)
        {
            return new byte[] { request[0], request[1], 0, 0, 0, 5, request[6], 4, 2, (byte)(value >> 8), (byte)value };
        }

        static byte[] Receive(Socket unit)
        {
            byte[] request = new byte[12];
            unit.Receive(request);
            return request;
        }

        static TcpListener Listen()
        {
            TcpListener listener = new TcpListener(Address, 502);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            return listener;
        }

        static DeviceInfo Device()
        {
            CModbusFrame scanReply = CModbusFrame.CreateModbusFrame(new byte[] { 0, 0, 0, 0, 0, 7, 0xFF, 4, 4, 0, 1, 0x11, 0x47 });
            RxFrame rf = new RxFrame(scanReply, new IPEndPoint(Address, 502));
            return (DeviceInfo)Activator.CreateInstance(typeof(DeviceInfo), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { rf }, null);
        }

        [Fact]
        public void ConnectionReturnsEachRequestItsOwnReply()
        {
            TcpListener listener = Listen();
            ModbusConnection modbus = new ModbusConnection(Address);
            using (Socket unit = listener.AcceptSocket())
            {
                // A reply split over two segments is read whole.
                Task<CModbusFrame> read = Task.Run(() => modbus.ReadRegisters(0x2000, 1));
                byte[] reply = Reply(Receive(unit), 0x1111);
                unit.Send(reply, 0, 8, SocketFlags.None);
                Thread.Sleep(50);
                unit.Send(reply, 8, 3, SocketFlags.None);
                Assert.Equal(0x1111, read.Result.GetInteger());

                // A reply that comes after its request timed out is not taken for the next one.
                Assert.Throws<TimeoutException>(() => modbus.ReadRegisters(0x2000, 1));
                unit.Send(Reply(Receive(unit), 0x2222));
                Thread.Sleep(100);
                read = Task.Run(() => modbus.ReadRegisters(0x2000, 1));
                unit.Send(Reply(Receive(unit), 0x3333));
                Assert.Equal(0x3333, read.Result.GetInteger());

                // Of a late reply and the next one received together, the next one is returned.
                Assert.Throws<TimeoutException>(() => modbus.ReadRegisters(0x2000, 1));
                byte[] late = Reply(Receive(unit), 0x4444);
                read = Task.Run(() => modbus.ReadRegisters(0x2000, 1));
                unit.Send(late.Concat(Reply(Receive(unit), 0x5555)).ToArray());
                Assert.Equal(0x5555, read.Result.GetInteger());
            }
            modbus.Shutdown();
            listener.Stop();
        }

        [Fact]
        public void FunctionRequestDropsAReplyThatCameAfterItsTimeout()
        {
            DeviceInfo device = Device();
            CModbusFrame request = CModbusFrame.CreateModBusRequest(0, 0, 0x2020, 1);
            using (Socket unit = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                unit.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                unit.Bind(new IPEndPoint(Address, 502));
                byte[] data = new byte[12];
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                Assert.Throws<SocketException>(() => device.WriteRead(request));
                unit.ReceiveFrom(data, ref sender);
                unit.SendTo(Reply(data, 0x2222), sender);
                Thread.Sleep(100);

                Task<CModbusFrame> read = Task.Run(() => device.WriteRead(request));
                unit.ReceiveFrom(data, ref sender);
                unit.SendTo(Reply(data, 0x3333), sender);
                Assert.Equal(0x3333, read.Result.GetInteger());
            }
        }

        [Fact]
        public void UnitRowClosedDuringItsReadLeavesTheProgramRunning()
        {
            // The unit takes the connection and never answers, so the version read times out.
            TcpListener listener = Listen();
            DeviceInfo device = Device();
            ModbusUnitPanel row = Ui.Do(() => new ModbusUnitPanel(device));
            Ui.Do(row.Dispose);
            // The test host goes on past an exception on a pool thread, where the program ends;
            // so the row's read is run here too, where such an exception shows.
            typeof(ModbusUnitPanel).GetMethod("UpdateUnitPanel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(row, null);
            Assert.False(device.DevOK);
            listener.Stop();
        }
    }
}
