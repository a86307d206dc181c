/*
 * Checks how CModbusFrame builds and decodes Modbus TCP frames, and how MbCmdParam reads a command
 * from XML, against fixed byte arrays and elements. Built frames are compared byte for byte after
 * Skip2 clears the transaction byte. Replies are decoded from hand-made buffers: a whole one, an
 * exception one, one cut short and one with only a header. Scan records are taken from a 24-byte
 * payload, and parameters from a full element and a bare one.
 */
using System.Xml;
using Modbus;
using ModbusMonitor;
using Xunit;

namespace ModbusMonitor.Tests
{
    public class FrameTests
    {
        [Fact]
        public void RequestsAndWritesAreBuiltBigEndian()
        {
            byte[] rq = CModbusFrame.CreateModBusRequest(0, 0xFF, 0x3300, 80).ToByteArray();
            // MBAP header with length 6, then unit 0xFF, function 0x04, start 0x3300 and count 80
            // = 0x0050, each 16-bit field high byte first.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 6, 0xFF, 0x04, 0x33, 0x00, 0x00, 0x50 }, Skip2(rq));

            byte[] fc06 = CModbusFrame.CreateModbusFrame(0, 1, 0x2067, (short)-2).ToByteArray();
            // A short goes out with function 0x06, so -2 is sent as its two's-complement bytes
            // 0xFF 0xFE.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 6, 1, 0x06, 0x20, 0x67, 0xFF, 0xFE }, Skip2(fc06));

            byte[] fc16 = CModbusFrame.CreateModbusFrame(0, 2, 0x207A, 0x0A0200C0).ToByteArray();
            // An int goes out with function 0x10 over two registers: count 2, byte count 4, length
            // 1+1+2+2+1+4 = 11.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 11, 2, 0x10, 0x20, 0x7A, 0, 2, 4, 0x0A, 0x02, 0x00, 0xC0 }, Skip2(fc16));

            byte[] single = CModbusFrame.CreateModbusFrame(0, 2, 0x2004, 1.5f).ToByteArray();
            // Bytes 13 to 16 follow the 13-byte function 0x10 header; 1.5f is 0x3FC00000 in IEEE
            // 754, high byte first.
            Assert.Equal(new byte[] { 0x3F, 0xC0, 0, 0 }, new[] { single[13], single[14], single[15], single[16] });
        }

        // The transaction counter (byte 1) differs from frame to frame; the rest is compared.
        static byte[] Skip2(byte[] frame)
        {
            // Changes the array in place and returns it, so byte 0 is still compared and must be
            // 0.
            frame[1] = 0;
            return frame;
        }

        [Fact]
        public void RepliesAreDecodedOnlyWhenWhole()
        {
            // Length 7 covers unit, function, byte count and 4 data bytes; GetInteger joins the
            // two registers high word first.
            CModbusFrame reply = CModbusFrame.CreateModbusFrame(new byte[] { 0, 1, 0, 0, 0, 7, 0xFF, 0x04, 4, 0x12, 0x34, 0x56, 0x78 });
            Assert.False(reply.Error);
            Assert.Equal(new ushort[] { 0x1234, 0x5678 }, reply.Data);
            Assert.Equal(0x12345678, reply.GetInteger());

            CModbusFrame one = CModbusFrame.CreateModbusFrame(new byte[] { 0, 1, 0, 0, 0, 5, 0xFF, 0x04, 2, 0xFF, 0xFE });
            // A single register comes back unsigned, as 0xFFFE and not -2.
            Assert.Equal(0xFFFE, one.GetInteger());

            // Function 0x84 has its high bit set, so the reply is an exception; GetInteger then
            // gives function and code as 0x8402.
            CModbusFrame error = CModbusFrame.CreateModbusFrame(new byte[] { 0, 1, 0, 0, 0, 3, 1, 0x84, 0x02 });
            Assert.True(error.Error);
            Assert.Equal(0x8402, error.GetInteger());

            // The header claims 7 bytes but only 5 follow the length field: no error is set and
            // Data stays null.
            CModbusFrame partial = CModbusFrame.CreateModbusFrame(new byte[] { 0, 1, 0, 0, 0, 7, 0xFF, 0x04, 4, 0x12, 0x34 });
            Assert.False(partial.Error);
            Assert.Null(partial.Data);
            // With only the 6-byte header, no frame is made at all.
            Assert.Null(CModbusFrame.CreateModbusFrame(new byte[] { 0, 1, 0, 0, 0, 7 }));
        }

        [Fact]
        public void ScanDataDropsAShortTail()
        {
            // 24 payload bytes hold two 10-byte records and 4 bytes left over, which must be
            // dropped, so 2 records are expected.
            byte[] frame = new byte[9 + 24];
            // Byte 5 is the low byte of the length field: unit, function and byte count plus the
            // payload.
            frame[5] = 3 + 24;
            frame[7] = 0x04;
            frame[8] = 24;
            // Record 1: gross 1.5f, net -2.0f, qualifier 0x0102.
            byte[] record = { 0x3F, 0xC0, 0, 0, 0xC0, 0, 0, 0, 0x01, 0x02 };
            // Offset 9 + 10 makes this the second record; the first stays all zero.
            record.CopyTo(frame, 9 + 10);
            CModbusFrame.ScanData[] scan = CModbusFrame.CreateModbusFrame(frame).GetScanData();
            Assert.Equal(2, scan.Length);
            Assert.Equal(1.5f, scan[1].GrossF);
            // -2.0f is 0xC0000000, the bytes after the gross value.
            Assert.Equal(-2.0f, scan[1].NetF);
            Assert.Equal(0x0102, scan[1].Qualifier);
        }

        /// <summary>
        /// Returns the root element, which is what MbCmdParam is given.
        /// </summary>
        static XmlNode Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void CommandParametersAreReadFromTheirElement()
        {
            // Select and ModBus fields are read as hex, and the "\\" in ToolTip turns into a line
            // break; ToString shows the id as two digits, then name, index and count.
            MbCmdParam full = new MbCmdParam(Node("<fbutton><ID>3</ID><Name>Zero</Name><Select>1A,3</Select><ModBus>0300,10,RW,FF</ModBus><Type>float</Type><ToolTip>one\\two</ToolTip></fbutton>"));
            Assert.Equal(3, full.Id);
            Assert.Equal(0x1A, full.Select);
            Assert.Equal(0x300, full.Index);
            Assert.Equal(0x10, full.Count);
            Assert.Equal("RW", full.Access);
            Assert.Equal(0xFF, full.DataPattern);
            Assert.Equal("float", full.Type);
            Assert.Equal("one\ntwo", full.ToolTip);
            Assert.Equal("[03]:Zero,0300,10", full.ToString());

            // Missing elements give the defaults: id -1, select 0xffff, count 0 and empty strings.
            MbCmdParam bare = new MbCmdParam(Node("<Item><Name>Bare</Name></Item>"));
            Assert.Equal(-1, bare.Id);
            Assert.Equal(0xffff, bare.Select);
            Assert.Equal(0, bare.Count);
            Assert.Equal("", bare.Access);
            Assert.Equal("", bare.Type);
            Assert.Equal("", bare.ToolTip);
        }
    }
}
