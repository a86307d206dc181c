/*
 * Builds Modbus TCP request frames as byte images and parses received frames back into register
 * values. Each request factory fills a fixed-size FrameImage: a private header step first writes
 * the 7-byte MBAP header (a counter shared by every frame, a length of Size minus 6 and the unit
 * address), then the factory adds the function code and its fields. Received bytes go through the
 * byte[] CreateModbusFrame. It checks the header length, decodes FC04, FC06 and FC10 replies, and
 * marks other codes as errors. Callers read the decoded registers through Data, GetInteger or
 * GetScanData, and ToString renders either kind of frame as a short hex summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Modbus
{
    public class CModbusFrame
    {
        /// <summary>
        /// Shared by every request built in the process; the post-increment in MakeMBAP wraps from
        /// 255 back to 0, so transaction numbers repeat every 256 frames.
        /// </summary>
        static Byte FrameCount = 0;
        /// <summary>
        /// Raw frame bytes; for a parsed reply this is the received array itself, not a copy.
        /// </summary>
        byte[] FrameImage;
        /// <summary>
        /// The header length field equals Size minus 6, the count of bytes after the length field.
        /// </summary>
        int Size;
        int userNr;
        int txCounter;
        int subAddr;
        int regStart;
        bool responseframe;
        bool error;
        /// <summary>
        /// Decoded registers; stays null when a reply fails the length check and for FC10 replies.
        /// </summary>
        UInt16[] data;

        /// <summary>
        /// Private so that frames come only from the static factories, which set Size and
        /// FrameImage before anything reads them.
        /// </summary>
        CModbusFrame()
        {
           
        }

        /// <summary>
        /// Big-endian value of bytes 0 and 1, so bytes 0x00 0x2A give 42.
        /// </summary>
        public Int32 TransactionID { get { return (FrameImage[0] << 8) + FrameImage[1]; } }

        /// <summary>
        /// Joins the first two registers high word first, so data {0x0001, 0x0002} gives
        /// 0x00010002; with one register its value is returned as is, and Data must hold at least
        /// one register.
        /// </summary>
        public Int32 GetInteger()
        {
            int ret = 0;
            if (data.Length > 1)
            {
                ret = (data[0] << 16) + data[1];
            }
            else
            {
                ret = data[0];
            }
            return ret;
        }

        /// <summary>
        /// One five-register record: two registers for gross, two for net, then one qualifier.
        /// </summary>
        public class ScanData
        {
            private UValue gross;
            private UValue net;
            private ushort qualifier;

            public float GrossF { get { return gross._fval; } }
            public float GrossI { get { return gross._ival; } }
            public float NetF { get { return net._fval; } }
            public float NetI { get { return net._ival; } }
            public UInt16 Qualifier { get { return qualifier; } }

            /// <summary>
            /// Reads registers Index to Index+4; the first register of each pair goes into _w1 and
            /// the second into _w0.
            /// </summary>
            public ScanData(ushort[] src, int Index)
            {
                gross._w1 = src[Index];
                gross._w0 = src[Index + 1];
                net._w1 = src[Index + 2];
                net._w0 = src[Index + 3];
                qualifier = src[Index + 4];
            }

            /// <summary>
            /// Prints both values from their _ival fields and the qualifier, e.g. "0x00000064,
            /// 0x00000032, 0x0001".
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder s = new StringBuilder();
                s.Append("0x");
                s.Append(gross._ival.ToString("X8"));
                s.Append(", 0x");
                s.Append(net._ival.ToString("X8"));
                s.Append(", 0x");
                s.Append(qualifier.ToString("X4"));
                return s.ToString();
            }
        }

        /// <summary>
        /// Splits Data into consecutive five-register records and drops a trailing partial group,
        /// so 12 registers give records at 0 and 5 and the last two are ignored.
        /// </summary>
        public ScanData[] GetScanData()
        {
            int i = 0;
            List<ScanData> l = new List<ScanData>();
            while ((i + 5) <= data.Length)
            {
                l.Add(new ScanData(data, i));
                i += 5;
            }
            return l.ToArray();
        }

        public Int32 UserNr { get { return userNr; } }
        public Int32 TxCounter { get { return txCounter; } }
        public Int32 SubAddr { get { return subAddr; } }

        public Int32 RegStart { get { return regStart; } }

        public UInt16[] Data { get { return data; } }
        public bool Error { get { return error; } }

        /// <summary>
        /// Returns a copy, so a caller that changes the returned array leaves FrameImage untouched.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] frame = new byte[FrameImage.Length];
            Array.Copy(FrameImage, frame, frame.Length);
            return frame;
        }

        public bool ResponseFrame { get { return responseframe; } }

        /// <summary>
        /// Builds a 12-byte FC04 request: 7 header bytes, the function code, then start register
        /// and register count, both big-endian. RegStart 0x0010 with count 4 gives bytes 8 to 11 of
        /// 00 10 00 04.
        /// </summary>
        public static CModbusFrame CreateModBusRequest(Int32 Id, Int32 SubAddr, Int32 RegStart, Int16 RegCount)
        {
            CModbusFrame frame = new CModbusFrame();
            // Size must be set before MakeMBAP, which derives the header length field from it.
            frame.Size = 12;
            frame.FrameImage = new byte[frame.Size];
            frame.MakeMBAP(Id, SubAddr, RegStart);
            //Insert Command
            frame.FrameImage[7] = 0x04; //FC04 read input register
            frame.FrameImage[8] = (byte)((frame.regStart >> 8) & 0xFF);
            frame.FrameImage[9] = (byte)((frame.regStart) & 0xFF);
            frame.FrameImage[10] = (byte)((RegCount >> 8) & 0xFF);
            frame.FrameImage[11] = (byte)((RegCount) & 0xFF);
            
            return frame;
        }

        /// <summary>
        /// Returns null for fewer than 7 bytes. Otherwise the frame is flagged as a response even
        /// if its length field disagrees with the array length; in that case Size stays 0 and data
        /// stays null.
        /// </summary>
        public static CModbusFrame CreateModbusFrame(byte[] RxData)
        {
            Int32 len;
            int i;
            int j;
            CModbusFrame f = null;
            if (RxData.Length >= 7)
            {
                f = new CModbusFrame();
                f.responseframe = true;
                f.FrameImage = RxData;
                f.userNr = RxData[0];
                f.txCounter = RxData[1];
                // Expected total length is the length field plus the 6 bytes before it, so 00 0B
                // gives 17.
                i = (RxData[4] << 8) + RxData[5] + 6;
                f.subAddr = (RxData[6]);
                // The frame must be exactly that long and large enough to hold the unit address,
                // function code and one more byte.
                if ((RxData.Length == i) && (i >= 9))
                {
                    f.Size = i;
                    switch (f.FrameImage[7])
                    {
                        case 0x04:
                            // Byte 8 is a byte count, halved into a register count and capped by
                            // the bytes actually present; a count of 8 in a 15-byte frame gives
                            // (15-9)/2 = 3 registers.
                            len = f.FrameImage[8] >> 1;
                            if (len > (f.Size - 9) / 2)
                            {
                                len = (f.Size - 9) / 2;
                            }
                            i = 9;
                            f.data = new ushort[len];
                            for (j = 0; j < len; j++)
                            {
                                // Registers are big-endian and start at byte 9.
                                f.data[j] = (UInt16)((f.FrameImage[i] << 8) + f.FrameImage[i + 1]);
                                i += 2;
                            }
                            break;
                        // An FC06 reply echoes the address and value; a frame shorter than 12
                        // bytes leaves regStart 0 and data null.
                        case 0x06:
                            if (f.Size >= 12)
                            {
                                f.regStart = (RxData[8] << 8) + RxData[9];
                                f.data = new UInt16[1];
                                f.data[0] = (UInt16)((RxData[10] << 8) + RxData[11]);
                            }
                            break;
                        // Only the start register is stored; the quantity read into len is not
                        // kept, and data stays null.
                        case 0x10:
                            if (f.Size >= 12)
                            {
                                f.regStart = (RxData[8] << 8) + RxData[9];
                                len = (RxData[10] << 8) + RxData[11];
                            }
                            break;
                        // Any other function code, including exception replies, sets Error and
                        // packs the function code and byte 8 into data[0]; bytes 0x84 0x02 give
                        // 0x8402.
                        default:
                            f.error = true;
                            f.data = new UInt16[1];
                            f.data[0] = (UInt16)((f.FrameImage[7]<<8) | f.FrameImage[8]);
                            break;
                    }
                }
            }
            return f;
        }

        /// <summary>
        /// Size and FrameImage must be set first. Only the low byte of each int is written, so
        /// UserNr 0x1FF goes out as 0xFF; bytes 2 and 3 stay zero.
        /// </summary>
        void MakeMBAP(Int32 UserNr, Int32 SubAddr, Int32 RegStart)
        {
            int i;
            // For a 12-byte frame this is 6, written as 00 06.
            i = Size-6;
            userNr = UserNr;
            txCounter = FrameCount++;
            subAddr = SubAddr;
            regStart = RegStart;
            FrameImage[0] = (byte)userNr;
            FrameImage[1] = (byte)txCounter;
            FrameImage[2] = 0x00;
            FrameImage[3] = 0x00;
            FrameImage[4] = (byte)((i >> 8) & 0xFF);
            FrameImage[5] = (byte)((i) & 0xFF);
            FrameImage[6] = (byte)subAddr;
        }

        /// <summary>
        /// Builds a 12-byte FC06 write of one 16-bit value; a negative value keeps its
        /// two's-complement bits, so -1 is sent as FF FF.
        /// </summary>
        public static CModbusFrame CreateModbusFrame(Int32 Id, Int32 SubAddr, Int32 RegStart, Int16 Data)
        {
            CModbusFrame frame = new CModbusFrame();
            frame.Size = 12;
            frame.FrameImage = new byte[frame.Size];
            frame.MakeMBAP(Id, SubAddr, RegStart);
            //Insert Command
            frame.FrameImage[7] = 0x06; //FC06 write single holding register
            frame.FrameImage[8] = (byte)((frame.regStart >> 8) & 0xFF);
            frame.FrameImage[9] = (byte)((RegStart) & 0xFF);
            frame.FrameImage[10] = (byte)((Data >> 8) & 0xFF);
            frame.FrameImage[11] = (byte)((Data) & 0xFF);
            
            return frame;
        }

        /// <summary>
        /// Builds a 17-byte FC16 write of a 32-bit value as two registers, high word first:
        /// 0x12345678 gives data bytes 12 34 56 78, after quantity 00 02 and byte count 04.
        /// </summary>
        public static CModbusFrame CreateModbusFrame(Int32 Id, Int32 SubAddr, Int32 RegStart, Int32 Data)
        {
            CModbusFrame frame = new CModbusFrame();
            frame.Size = 17;
            frame.FrameImage = new byte[frame.Size];
            frame.MakeMBAP(Id, SubAddr, RegStart);
            //Insert Command
            frame.FrameImage[7] = 16; //FC16 write multiple holding registers
            frame.FrameImage[8] = (byte)((frame.regStart >> 8) & 0xFF);
            frame.FrameImage[9] = (byte)((RegStart) & 0xFF);
            frame.FrameImage[10] = 0;
            frame.FrameImage[11] = 2;
            frame.FrameImage[12] = 4;
            frame.FrameImage[13] = (byte)((Data >> 24) & 0xFF);
            frame.FrameImage[14] = (byte)((Data >> 16) & 0xFF);
            frame.FrameImage[15] = (byte)((Data >> 8) & 0xFF);
            frame.FrameImage[16] = (byte)((Data) & 0xFF);

            return frame;
        }

        /// <summary>
        /// Uses the same layout as the Int32 write, but the four data bytes are taken from _ival
        /// after _fval is assigned the value.
        /// </summary>
        public static CModbusFrame CreateModbusFrame(Int32 Id, Int32 SubAddr, Int32 RegStart, Single Data)
        {
            CModbusFrame frame = new CModbusFrame();
            UValue u = new UValue();
            u._ival = 0;
            u._fval = Data;
            frame.Size = 17;
            frame.FrameImage = new byte[frame.Size];
            frame.MakeMBAP(Id, SubAddr, RegStart);
            //Insert Command
            frame.FrameImage[7] = 16; //FC16 write multiple holding registers
            frame.FrameImage[8] = (byte)((frame.regStart >> 8) & 0xFF);
            frame.FrameImage[9] = (byte)((RegStart) & 0xFF);
            frame.FrameImage[10] = 0;
            frame.FrameImage[11] = 2;
            frame.FrameImage[12] = 4;
            frame.FrameImage[13] = (byte)((u._ival >> 24) & 0xFF);
            frame.FrameImage[14] = (byte)((u._ival >> 16) & 0xFF);
            frame.FrameImage[15] = (byte)((u._ival >> 8) & 0xFF);
            frame.FrameImage[16] = (byte)((u._ival) & 0xFF);

            return frame;
        }
        /// <summary>
        /// Builds an FC16 write of an array in 13 + 2n bytes; 3 values give 19 bytes, with quantity
        /// 00 03, byte count 6 and data from byte 13.
        /// </summary>
        public static CModbusFrame CreateModbusFrame(Int32 Id, Int32 SubAddr, Int32 RegStart, Int16[] Data)
        {
            CModbusFrame frame = new CModbusFrame();
            int j = Data.Length;
            frame.Size = 13 + j*2;
            frame.FrameImage = new byte[frame.Size];
            frame.MakeMBAP(Id, SubAddr, RegStart);
            //Insert Command
            frame.FrameImage[7] = 16; //FC16 write multiple holding registers
            frame.FrameImage[8] = (byte)((frame.regStart >> 8) & 0xFF);
            frame.FrameImage[9] = (byte)((RegStart) & 0xFF);
            frame.FrameImage[10] = (byte)((j>> 8) & 0xFF);
            frame.FrameImage[11] = (byte)((j) & 0xFF);
            frame.FrameImage[12] = (byte)(j*2);
            j = 13;
            foreach (Int16 i in Data)
            {
                frame.FrameImage[j++] = (byte)((i >> 8) & 0xFF);
                frame.FrameImage[j++] = (byte)((i) & 0xFF);
            }

            return frame;
        }

        /// <summary>
        /// Replies render as "resp:" plus the function code and each register as four hex digits.
        /// FC04 requests render as "get:start:count", and writes as "set:start:" plus their value
        /// bytes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder tmp;
            int j;
            string ret;
            try
            {
                tmp = new StringBuilder();
                if (responseframe)
                {
                    tmp.Append("resp:");
                    tmp.Append(FrameImage[7].ToString("X2"));
                    tmp.Append('[');
                    foreach (ushort val in Data)
                    {
                        tmp.Append(val.ToString("X4"));
                    }
                    tmp.Append(']');
                }
                else
                {
                    if (FrameImage[7] == 0x04)
                    {
                        int len = (FrameImage[10] << 8) | FrameImage[11];
                        tmp.Append("get:");
                        tmp.Append(regStart.ToString("X4"));
                        tmp.Append(':');
                        tmp.Append(len.ToString("X2"));
                    }
                    else
                    {
                        tmp.Append("set:");
                        tmp.Append(regStart.ToString("X4"));
                        tmp.Append(':');
                        if (FrameImage[7] == 0x06)
                        {
                            // The FC06 value sits in bytes 10 and 11.
                            for (j = 10; j < FrameImage.Length; j++)
                            {
                                tmp.Append(FrameImage[j].ToString("X2"));
                            }
                        }
                        else
                        {
                            // FC16 value bytes start after the byte count held in byte 12.
                            for (j = 13; j < FrameImage.Length; j++)
                            {
                                tmp.Append(FrameImage[j].ToString("X2"));
                            }
                        }
                    }
                }
                ret = tmp.ToString();
            }
            catch
            {
                // A reply without decoded data makes the foreach throw, so the default object text
                // is returned instead.
                ret = base.ToString();
            }
            return ret;
        }

    }
}
