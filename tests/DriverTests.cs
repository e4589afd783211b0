using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Shared;
using Xunit;

namespace Tests
{
    public class DriverTests
    {
        /// <summary>An audio reader frame: SYN, STX, command, status, length, payload, CRC.</summary>
        static byte[] AudioReply(byte[] request, byte[] payload)
        {
            var frame = new List<byte> { 0xAC, 0x01, request[2], 0, (byte)(payload.Length >> 8), (byte)payload.Length };
            frame.AddRange(payload);
            ushort crc = new crc16ccit(InitialCrcValue.Zeros).ComputeChecksum(frame.ToArray(), 0, frame.Count);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            return frame.ToArray();
        }

        static MemoryPort AudioPort(byte[] voltage)
        {
            return new MemoryPort(w =>
            {
                switch (w[3])
                {
                    case 0x01: return AudioReply(w, Encoding.ASCII.GetBytes("AJ\0\x04\x03\x02\x01"));
                    case 0x04: return AudioReply(w, voltage);
                    case 0x09: return AudioReply(w, Encoding.ASCII.GetBytes("SN1"));
                    default: return AudioReply(w, new byte[0]);
                }
            });
        }

        [Fact]
        public void AudioReaderSendsCommandsLongerThan512Bytes()
        {
            var port = AudioPort(new byte[0]);
            var audio = new Audio(port);

            audio.setRSAKeyBlock(new byte[600]);
            Assert.Equal(6 + 600 + 2, port.Written.Last().Length);

            // Header of 36 bytes with the boot length at 28 and the app length at 32, both little-endian.
            var image = new byte[36 + 500 + 300];
            image[28] = 500 & 0xFF;
            image[29] = 500 >> 8;
            image[32] = 300 & 0xFF;
            image[33] = 300 >> 8;
            audio.updateFirmware(image, null);
            Assert.Contains(port.Written, w => w[3] == 0x05 && w.Length == 6 + 536 + 2);
            Assert.Equal(0x07, port.Written.Last()[3]);
        }

        [Fact]
        public void AudioReaderReportsTheBatteryFromItsFourByteReply()
        {
            var info = new Audio(AudioPort(new byte[] { 3, 7, 85, 1 })).getInfo();
            Assert.Equal(3.7f, info.batteryVoltage);
            Assert.Equal(0.85f, info.batteryCapacity);
            Assert.Equal(1, info.batteryChargingState);

            info = new Audio(AudioPort(new byte[0])).getInfo();
            Assert.Equal(0.0f, info.batteryVoltage);
        }

        [Fact]
        public void PrinterInPacketModeReadsZeroBytesAndWritesLongData()
        {
            byte[] ident = Encoding.ASCII.GetBytes("DPP-250".PadRight(22) + "123EN").Concat(new byte[5]).ToArray();
            byte[] pending = new byte[0];
            var port = new MemoryPort(w =>
            {
                if (w.Length == 4 && w.All(b => b == 0))
                    return new byte[4];
                byte[] header = { (byte)(0x80 | w[0]), w[1], 0, 0 };
                if (w[1] == 2 && w.Skip(4).SequenceEqual(new byte[] { 27, 0x5A }))
                    pending = ident;
                if (w[1] != 3)
                    return header;
                byte[] data = pending;
                pending = new byte[0];
                header[3] = (byte)data.Length;
                return header.Concat(data).ToArray();
            });
            var printer = new Printer(port);

            PrinterInfo info = printer.connect();
            Assert.Equal("DPP-250", info.name);
            Assert.Equal(123, info.version);

            printer.prnWrite(new byte[600]);
            Assert.Equal(4 + 600, port.Written.Last().Length);
        }

        class PollDevice : EMSRDevice
        {
            public int Polls;

            public byte[] emsrWrite(int headType, byte[] inData, int inLength)
            {
                if (inData[4] != 4)
                    return new byte[0];
                // The first poll fails as a device would on a lost reply; each later one reports a swipe.
                if (Interlocked.Increment(ref Polls) == 1)
                    throw new TimeoutException();
                return new byte[] { 1 };
            }
        }

        [Fact]
        public void CardReaderThreadKeepsPollingAfterAnErrorAndAQuickRestart()
        {
            var device = new PollDevice();
            var emsr = new EMSR(device);
            int swipes = 0;
            emsr.onMagneticCardRead += tracks => Interlocked.Increment(ref swipes);
            try
            {
                emsr.emsrEnableReadThread(true);
                for (int i = 0; i < 40 && swipes == 0; i++)
                    Thread.Sleep(50);
                Assert.True(swipes > 0);

                emsr.emsrEnableReadThread(false);
                emsr.emsrEnableReadThread(true);
                Thread.Sleep(300);
                int polls = device.Polls;
                Thread.Sleep(300);
                Assert.True(device.Polls > polls);
            }
            finally
            {
                emsr.emsrStopThreads();
            }
        }

        [Fact]
        public void HsmServerFrameCutShortThrows()
        {
            int command;
            var whole = new MemoryStream(new byte[] { 0x06, 0x00, 0x00, 0x02, 7, 8 });
            Assert.Equal(new byte[] { 7, 8 }, HSMServer.ReadCommand(whole, out command));
            Assert.Equal(0x06, command);

            Assert.Throws<EndOfStreamException>(() => HSMServer.ReadCommand(new MemoryStream(new byte[] { 0x06, 0x00, 0x00, 0x05, 7, 8 }), out command));
            Assert.Throws<EndOfStreamException>(() => HSMServer.ReadCommand(new MemoryStream(new byte[] { 0x06, 0x00 }), out command));
        }

        [Fact]
        public void SavedFormRestoresAFractionalNumber()
        {
            string file = Path.Combine(Path.GetTempPath(), "DriverTests-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (var form = new Form { Name = "DriverForm" })
                {
                    var number = new NumericUpDown { Name = "nudRate", DecimalPlaces = 2, Value = 1.25m };
                    form.Controls.Add(number);
                    form.SaveForm(file, null);

                    number.Value = 0;
                    Assert.True(form.LoadForm(file, null));
                    Assert.Equal(1.25m, number.Value);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
