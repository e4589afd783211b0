/*
 * Drives a serial receipt printer through a SafeSerialPort, or through the onWrite/onRead
 * delegates when they are set. connect calls isPresent, which calls initCheck; initCheck sends
 * four zero bytes to find out whether the printer answers in packet mode, then identifies the
 * model with ESC Z and sets page width and feed lines from its name. After that, prnWrite and
 * prnRead pick their path from packetMode. In raw mode bytes go straight to the port. In packet
 * mode every transfer is a sendCommand exchange on a numbered channel, and reads poll with
 * CMD_READ into per-channel caches. Image printing, the EMSR channel and the clock commands are
 * all built on these two calls.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

namespace Shared
{
    public class PrinterException : Exception
    {
        /// <summary>
        /// Keeps the numeric code next to the message so callers can tell error kinds apart.
        /// </summary>
        public PrinterException(string message, int code)
            : base(message)
        {
            this.errorCode = code;
        }

        public int errorCode { get; private set; }
    }

    public class PrinterInfo
    {
        public string name;
        public string lang;
        public int version;
        private byte[] infoBytes;

        /// <summary>
        /// Expects at least 32 identification bytes: 0-21 hold the name, 22-24 the version digits,
        /// 25-26 the language and 27-31 the feature bytes. int.Parse throws if the version field is
        /// not numeric.
        /// </summary>
        public PrinterInfo(byte[] ident)
        {
            name = System.Text.Encoding.ASCII.GetString(ident, 0, 22).Trim();
            version = int.Parse(System.Text.Encoding.ASCII.GetString(ident, 22, 3));
            lang = System.Text.Encoding.ASCII.GetString(ident, 25, 2).Trim();
            infoBytes = new byte[5];
            Array.Copy(ident, 27, infoBytes, 0, infoBytes.Length);
        }
        /// <summary>
        /// Tests one flag in the feature bytes. For example, GetBit(2, 6) masks byte 29 of the
        /// ident with 0x40.
        /// </summary>
        public bool GetBit(int nbyte, int nbit)
        {
            return ((infoBytes[nbyte]) & (1 << nbit)) != 0;
        }
    }
    public class Printer : EMSRDevice
    {
        /// <summary>
        /// Default read timeout in milliseconds, used once connect succeeds and by prnRead
        /// overloads that take no timeout.
        /// </summary>
        private const int TIMEOUT_PRINTER = 1500;

        public StringBuilder log = null;
        //=== Commands

        private const int CMD_OPEN = 0;
        private const int CMD_CLOSE = 1;
        private const int CMD_WRITE = 2;
        private const int CMD_READ = 3;



        //=== Channels

        public const int CHAN_PRN = 1;
        public const int CHAN_EMSR = 15;

        //=== Print align

        public const int ALIGN_LEFT = 0;
        public const int ALIGN_CENTER = 1;
        public const int ALIGN_RIGHT = 2;

        //=== COM Port read/write public delegates

        public delegate void WriteHandler(byte[] buffer, int offset, int count);
        /// <summary>
        /// A ReadHandler must return how many bytes it placed in the buffer. ComRead treats any
        /// count other than the requested one as a timeout.
        /// </summary>
        public delegate int ReadHandler(byte[] buffer, int offset, int count, int timeout);
        public event WriteHandler onWrite = null;
        public event ReadHandler onRead = null;
        public void ClearPortDelegates()
        {
            onWrite = null;
            onRead = null;
        }


        //=== COM Port access

        private void ComWrite(byte[] buffer, int offset, int count)
        {
            if (onWrite != null)
                onWrite(buffer, offset, count);
            else
                com.Write(buffer, offset, count);
        }

        /// <summary>
        /// Either returns with exactly length bytes in the buffer or throws; a partial result never
        /// reaches the caller.
        /// </summary>
        private void ComRead(byte[] buffer, int offset, int length)
        {
            if (length == 0)
                return;
            if (onRead != null)
            {
                // The delegate gets the port's read timeout, capped at 10 seconds.
                int res = onRead(buffer, offset, length, Math.Min(com.ReadTimeout, 10000));
                if (res != length)
                    throw new TimeoutException("Not enough data read");
            }
            else
            {
                int done = 0;
                while (done < length)
                {
                    // Loops because a single port Read may return fewer bytes than asked for.
                    done += com.Read(buffer, offset + done, length - done);
                }
            }
        }
        /// <summary>
        /// Always configures 115200-style links with one stop bit, no parity and no handshake; only
        /// the speed and the read timeout vary between calls.
        /// </summary>
        private void setPort(int speed, int timeout)
        {
            com.NewLine = "\r\n";
            com.BaudRate = speed;
            com.StopBits = StopBits.One;
            com.Parity = Parity.None;
            com.Handshake = Handshake.None;
            com.WriteTimeout = 10000;
            com.ReadTimeout = timeout;
        }


        SafeSerialPort com = null;
        public bool connected = false;
        private bool packetMode = false;
        private bool emsrMode = false;
        private string serial = null;
        public PrinterInfo info = null;
        /// <summary>
        /// One cache per channel number, so channels must be in 0..15. Each buffer is allocated as
        /// 512 bytes the first time its channel is read, and rcachesize holds how many of those
        /// bytes are valid.
        /// </summary>
        private byte[][] rcache = new byte[16][];
        private int[] rcachesize = new int[16];

        public Printer(SafeSerialPort port)
        {
            com = port;

        }

        //=== Printer features

        public int MaxPageWidth = 384;
        public int MaxpageHeight = 2432;
        int FeedLines = 90;

        /// <summary>
        /// Resets per-connection state, including emsrMode, so the EMSR channel is reopened after
        /// every connect. It probes with a short 200 ms timeout and switches to TIMEOUT_PRINTER
        /// only after the printer has answered. Throws TimeoutException if no printer is found.
        /// </summary>
        public PrinterInfo connect()
        {
            info = null;
            System.Diagnostics.Debug.WriteLine("Linea: trying to connect to port: " + com?.ToString());
            connected = false;
            emsrMode = false;
            serial = null;
            log = new StringBuilder();
            setPort(115200, 200);
            info = isPresent();
            if (info == null)
            {
                disconnect();
                throw new TimeoutException("Failed to connect to device");
            }
            setPort(115200, TIMEOUT_PRINTER);
            connected = true;
            return info;
        }
        public void disconnect()
        {
            connected = false;
        }
        /// <summary>
        /// Any exception during the probe is turned into a null result with connected cleared. On
        /// success the caller's timeout is restored over whatever initCheck and Read left on the
        /// port.
        /// </summary>
        public PrinterInfo isPresent()
        {
            try
            {
                int oldtimeout = com.ReadTimeout;
                com.ReadTimeout = 1300;
                PrinterInfo res = initCheck(true);
                com.ReadTimeout = oldtimeout;
                return res;
            }
            catch (Exception)
            {
                disconnect();
            }
            return null;
        }

        private byte[] sendCommand(int channel, int command, byte[] data)
        {
            // The request header mirrors the reply: channel, command, then a big-endian data
            // length. Writing 3 bytes to CHAN_PRN sends 01 02 00 03 and then the data. A null
            // payload is sent as length 00 00. The buffer holds at least 512 data bytes.
            byte[] writeBuffer = new byte[Math.Max(512, data != null ? data.Length : 0) + 4];

            int sentbytes = 0;
            writeBuffer[sentbytes++] = (byte)channel;
            writeBuffer[sentbytes++] = (byte)command;
            if (data != null)
            {
                writeBuffer[sentbytes++] = (byte)(data.Length >> 8);
                writeBuffer[sentbytes++] = (byte)data.Length;
                Array.Copy(data, 0, writeBuffer, sentbytes, data.Length);
                sentbytes += data.Length;
            }
            else
            {
                writeBuffer[sentbytes++] = 0;
                writeBuffer[sentbytes++] = 0;
            }


            ComWrite(writeBuffer, 0, sentbytes);


            // Reuses the request buffer for the 4-byte reply header. A reply on channel 1 must
            // start with 0x81; bytes 2-3 give the length, so 81 03 00 05 is followed by 5 data
            // bytes. The second byte is not checked here.
            ComRead(writeBuffer, 0, 4);
            int length = (writeBuffer[2] << 8) | writeBuffer[3];

            // A reply for another channel, or one longer than this buffer, stops the
            // exchange here before anything is read into a result.
            if ((writeBuffer[0] != (0x80 | channel) || length < 0 || length > writeBuffer.Length))
            {
                throw new NotSupportedException("Invalid data from the printer");
            }
            byte[] result = new byte[length];
            ComRead(result, 0, length);

            return result;
        }
        public void prnWrite(string data)
        {
            prnWrite(CHAN_PRN, Encoding.ASCII.GetBytes(data));
        }

        public void prnWrite(byte[] data)
        {
            prnWrite(CHAN_PRN, data);
        }
        /// <summary>
        /// In raw mode the channel argument is ignored and the bytes go out as they are. In packet
        /// mode the printer's reply to CMD_WRITE is read and discarded.
        /// </summary>
        public void prnWrite(int channel, byte[] data)
        {
            if (packetMode)
                sendCommand(channel, CMD_WRITE, data);
            else
                ComWrite(data, 0, data.Length);
        }
        public byte[] prnRead(int length)
        {
            return prnRead(CHAN_PRN, length, TIMEOUT_PRINTER);
        }

        public byte[] prnRead(int length, int timeout)
        {
            return prnRead(CHAN_PRN, length, timeout);
        }
        public byte[] prnRead(int channel, int length, int timeout)
        {
            return prnRead(channel, length, -1, timeout);

        }
        /// <summary>
        /// Returns the text before the stop byte. The last byte read is dropped on the assumption
        /// that it is the stop character.
        /// </summary>
        public string prnReadString(int channel, int stop)
        {
            byte[] data = prnRead(CHAN_PRN, 1000, stop, TIMEOUT_PRINTER);
            return Encoding.ASCII.GetString(data, 0, data.Length - 1);
        }
        /// <summary>
        /// In packet mode it polls the printer until the channel cache holds the requested bytes or
        /// the deadline passes. With a stop byte, the request shrinks to end at the first stop byte
        /// in the cache. Example: a cache holding 41 42 00 43 with stop 0 gives length 3, returns
        /// 41 42 00, and leaves 43 at the front of the cache.
        /// </summary>
        public byte[] prnRead(int channel, int length, int stop, int timeout)
        {
            if (rcache[channel] == null)
                rcache[channel] = new byte[512];
            if (packetMode)
            {
                var timeend = Environment.TickCount + timeout;
                while (true)
                {
                    // Comparing the difference rather than the raw values keeps the deadline
                    // correct when Environment.TickCount wraps around.
                    if (Environment.TickCount - timeend > 0)
                        throw new TimeoutException("Timeout getting data");

                    //If stop char is found, set length to it
                    if (stop != -1)
                    {
                        for (int i = 0; i < rcachesize[channel]; i++)
                            if (rcache[channel][i] == stop)
                            {
                                length = i + 1;
                                // Leaves only the scan loop, so the first stop byte in the cache
                                // decides the length.
                                break;
                            }
                    }

                    //If is enough received, return
                    if (rcachesize[channel] >= length)
                    {
                        byte[] data = new byte[length];
                        Array.Copy(rcache[channel], data, length);
                        Array.Copy(rcache[channel], length, rcache[channel], 0, rcachesize[channel] - length);
                        rcachesize[channel] -= length;
                        return data;

                    }

                    //request some data
                    var resp = sendCommand(channel, CMD_READ, null);
                    if (resp != null)
                    {
                        Array.Copy(resp, 0, rcache[channel], rcachesize[channel], resp.Length);
                        rcachesize[channel] += resp.Length;
                    }
                    // Short pause between CMD_READ polls so an idle printer is not flooded with
                    // requests.
                    System.Threading.Thread.Sleep(10);
                }
            }
            else
            {
                // In raw mode a stop of -1 means no stop byte and 0 means the read ends at a NUL.
                return Read(length, stop, timeout);
            }
        }
        byte[] Read()
        {
            return Read(0, 0, TIMEOUT_PRINTER);
        }

        byte[] Read(int maxBytes) { return Read(maxBytes, 0, TIMEOUT_PRINTER); }
        byte[] Read(int maxBytes, int stopChar)
        {
            return Read(maxBytes, stopChar, TIMEOUT_PRINTER);
        }
        /// <summary>
        /// Reads one byte at a time until maxBytes have arrived or stopChar is seen; a maxBytes of
        /// 0 means up to 10000 bytes. If ComRead throws, the bytes collected so far are lost with
        /// the exception.
        /// </summary>
        byte[] Read(int maxBytes, int stopChar, int timeout)
        {
            com.ReadTimeout = timeout;
            List<byte> readData = new List<byte>();
            byte[] buffer = new byte[1];
            if (maxBytes == 0)
                maxBytes = 10000;
            for (int k = 0; k < maxBytes; k++)
            {
                //fast reading for 2 or more bytes
                if (k == 1) com.ReadTimeout = 10;
                ComRead(buffer, 0, 1);
                readData.Add(buffer[0]);
                if (stopChar != -1 && buffer[0] == stopChar)
                {
                    break;
                }
            }
            return readData.ToArray();
        }

        //=== Identify the printer

        public string GetSerial(int timeout)
        {
            //ESC-Serial
            prnWrite(new byte[] { 27, 78 });
            // The serial number reply is NUL-terminated, and the terminator is stripped below.
            byte[] data = prnRead(CHAN_PRN, 1000, 0, timeout);
            return Encoding.ASCII.GetString(data, 0, data.Length - 1);
        }

        public string GetSerial()
        {
            return GetSerial(TIMEOUT_PRINTER);
        }

        /// <summary>
        /// Always clears the channel caches. The probe writes four zero bytes directly to the port,
        /// bypassing onWrite. If four bytes come back within 200 ms the printer is treated as a
        /// packet-mode device. Otherwise the ReadByte exception is swallowed and packetMode stays
        /// false.
        /// </summary>
        public PrinterInfo initCheck(bool force)
        {
            for (int i = 0; i < rcachesize.Length; i++)
                rcachesize[i] = 0;

            if (serial == null || force)
            {
                packetMode = false;
                cleanReceive(CHAN_PRN);
                byte[] buffer = new byte[4];
                com.Write(buffer, 0, buffer.Length);
                try
                {
                    com.ReadTimeout = 200;
                    for (int i = 0; i < 4; i++)
                    {
                        com.ReadByte();
                    }
                    packetMode = true;
                }
                catch { }
                // Drains anything left over from the probe so the identification reply starts
                // clean.
                cleanReceive(CHAN_PRN);

                System.Threading.Thread.Sleep(100);

                //Get model
                // ESC Z
                byte[] param = new byte[] { 27, 0x5a };
                prnWrite(CHAN_PRN, param);
                // Exactly 32 bytes, matching the layout PrinterInfo parses.
                byte[] ident = prnRead(CHAN_PRN, 32, 200);
                PrinterInfo result = new PrinterInfo(ident);

                // Models are matched by the end of the trimmed name. The blocks run in order, so a
                // later match overrides an earlier one, and a name matching none keeps the current
                // settings.
                if (result.name.EndsWith("IR Mobile Printer") ||
                    result.name.EndsWith("DATECS Ltd.") ||
                    result.name.EndsWith("CMP-10BT") ||
                    result.name.EndsWith("CMP-10") ||
                    result.name.EndsWith("CMP-10 Bluetooth") ||
                    result.name.EndsWith("CITIZEN SYSTEMS"))
                {
                    MaxPageWidth = 384;
                    FeedLines = 90;
                }

                if (result.name.EndsWith("DPP-350") ||
                    result.name.EndsWith("DPP350") ||
                    result.name.EndsWith("BLM-80") ||
                    result.name.EndsWith("BLM-80C") ||
                    result.name.EndsWith("DPP-350C"))
                {
                    //result.GetBit(2,6) indicates if the printer is 72mm(828 pixels) or 48mm(576 pixels)
                    //all competitors use 408 for 48mm because really only 408(58x7)are printable.
                    if (result.GetBit(2, 6))
                        MaxPageWidth = 408;
                    else
                        MaxPageWidth = 576;
                    FeedLines = 90;
                    MaxpageHeight = 2432;
                }
                if (result.name.EndsWith("DPP-250") ||
                    result.name.EndsWith("SM1-21") ||
                    result.name.EndsWith("SM1-22") ||
                    result.name.EndsWith("DPP-255") ||
                    result.name.EndsWith("DPP-250C"))
                {
                    MaxPageWidth = 384;
                    FeedLines = 110;
                    MaxpageHeight = 2432;
                }
                if (result.name.EndsWith("PP60") ||
                    result.name.EndsWith("PP-60"))
                {
                    MaxPageWidth = 384;
                    FeedLines = 110;
                    MaxpageHeight = 2432;
                }
                if (result.name.EndsWith("EP55") ||
                    result.name.EndsWith("EP-55"))
                {
                    MaxPageWidth = 384;
                    FeedLines = 110;
                    MaxpageHeight = 2432;
                }
                if (result.name.EndsWith("DPP450") ||
                    result.name.EndsWith("DPP-450") ||
                    result.name.EndsWith("SM2-41"))
                {
                    MaxPageWidth = 832;
                    FeedLines = 110;
                    MaxpageHeight = 2432;
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Sends ESC 3 n; values above 255 are truncated to one byte.
        /// </summary>
        public void SetLineSpace(int space)
        {
            byte[] param = new byte[] { 0x1B, 0x33, (byte)space };
            prnWrite(param);
        }
        /// <summary>
        /// Run-length encodes the bytes. A run of n equal bytes becomes (0xC0 | n) followed by the
        /// byte, so 05 05 05 becomes C3 05. Runs are capped at 63 bytes (marker FF), and a longer
        /// run continues in the next codes. A single byte whose top two bits are both set is sent
        /// as C1 and then the byte, so it cannot be read as a run marker.
        /// </summary>
        private byte[] CompressRLE(byte[] src, int offset, int length)
        {
            List<byte> newData = new List<byte>();
            for (int i = 0; i < length; i++)
            {
                if (i < length - 1 && src[offset + i] == src[offset + i + 1])
                {
                    int count = 0;
                    while (i < length - 1 && src[offset + i] == src[offset + i + 1] && count < (0x3F - 1) && i < length)
                    {
                        i++;
                        count++;
                    }
                    newData.Add((byte)((count + 1) | 0xC0));
                    newData.Add(src[offset + i]);
                }
                else
                {
                    if ((src[offset + i] & 0xC0) == 0xC0)
                    {
                        newData.Add((byte)(0xC0 + 1));
                    }
                    newData.Add(src[offset + i]);
                }
            }
            return newData.ToArray();
        }
        public void TurnOff()
        {
            // Sends ESC + to the printer.
            byte[] power_down = new byte[] { 0x1B, 0x2B };
            prnWrite(power_down);
        }
        /// <summary>
        /// The bitmap is converted to rows of w packed bytes and sent in bands of up to 24 rows,
        /// each band compressed with CompressRLE and ended with a line feed. Line spacing is set to
        /// 1 so the bands touch, then set to 34 afterwards. Example: a height of 50 gives bands of
        /// 24, 24 and 2 rows. w must fit in one byte.
        /// </summary>
        public void PrintImage(System.Drawing.Bitmap bitmap, int align)
        {
            int w;
            byte[] data = Image.ToBlackAndWhite(bitmap, out w, false);
            SetLineSpace(1);
            byte[] graphic_print = new byte[] {
                                0x1B, 0x61, (byte)align,
								0x1B, 0x2A, 0x12, (byte)w, 0x18, 0x00
			};
            for (int i = 0; i < bitmap.Height; i += 24)
            {
                int count = bitmap.Height - i;
                if (count > 24)
                    count = 24;
                // Byte 7 of the header carries the band's row count, which is smaller than 24 only
                // for the last band.
                graphic_print[7] = (byte)count;
                byte[] compdata = CompressRLE(data, i * w, count * w);
                byte[] senddata = new byte[graphic_print.Length + compdata.Length + 1];
                int pos = 0;
                Array.Copy(graphic_print, 0, senddata, pos, graphic_print.Length);
                pos += graphic_print.Length;
                Array.Copy(compdata, 0, senddata, pos, compdata.Length);
                pos += compdata.Length;
                senddata[pos++] = 10;
                prnWrite(senddata);
            }
            SetLineSpace(34);
        }
        /// <summary>
        /// Hex dump used for the EMSR log, for example 1B 5A becomes "1B 5A ".
        /// </summary>
        string toString(byte[] data)
        {
            return toString(data, 0, data.Length);
        }
        string toString(byte[] data, int offset, int length)
        {
            string hex = "0123456789ABCDEF";
            StringBuilder sb = new StringBuilder();
            for (int a = 0; a < length; a++)
            {
                sb.Append(hex[(data[offset + a] >> 4) & 0xF]);
                sb.Append(hex[(data[offset + a]) & 0xF]);
                sb.Append(' ');
            }
            return sb.ToString();
        }
        /// <summary>
        /// Both branches end only when a read throws, and the catch swallows it. In packet mode,
        /// with timeout 0, prnRead usually sends about one CMD_READ poll and then throws on the
        /// deadline. In raw mode bytes are discarded until a 10 ms read fails.
        /// </summary>
        void cleanReceive(int channel)//Empties the input queue
        {
            try
            {
                if (packetMode)
                {
                    while (true)
                    {
                        var recv = prnRead(channel, 512, 0, 0);
                        if (recv == null)
                            break;
                    }
                    return;
                }
                com.ReadTimeout = 10;
                while (true)
                {
                    com.ReadByte();
                }

            }
            catch
            { }
        }

        /// <summary>
        /// Closes the channel first and ignores any failure, since it may not be open yet. A
        /// failure to open is passed on to the caller.
        /// </summary>
        private void openChannel(int channel)
        {
            try
            {
                sendCommand(channel, CMD_CLOSE, null);
            }
            catch
            {
            }
            sendCommand(channel, CMD_OPEN, null);
            cleanReceive(channel);
        }

        /// <summary>
        /// Only head type 0 is accepted. log must already exist, so connect has to succeed first.
        /// The reply is a 4-byte header on channel 15, where byte 1 is a status and bytes 2-3 are a
        /// big-endian length of at most 512, followed by that many data bytes. A nonzero status
        /// throws EMSRException with code DT_EMSR_EBASE minus the status.
        /// </summary>
        public byte[] emsrWrite(int headType, byte[] inData, int inLength)
        {
            if (headType != 0)
            {
                throw new Exception("Only real head is supported");
            }

            if (!emsrMode)
            {
                // Opened once per connection; connect clears emsrMode so the channel is opened
                // again after a reconnect.
                openChannel(CHAN_EMSR);
                emsrMode = true;
            }
            com.ReadTimeout = 1000;

            log.Append("EW: " + toString(inData, 0, inLength) + "\n");


            byte[] send = new byte[inLength];
            Array.Copy(inData, send, inLength);
            prnWrite(CHAN_EMSR, send);

            byte[] resp = prnRead(CHAN_EMSR, 4, 1000);
            int rlen = (resp[2] << 8) | (resp[3]);
            if (rlen > 512 || rlen < 0)
            {
                log.Append("ER: " + toString(resp) + "\n");
                throw new PrinterException(Errors.getErrorDescription(Errors.DT_ENOSUPPORTED), Errors.DT_ENOSUPPORTED);
            }
            byte[] data = prnRead(CHAN_EMSR, rlen, 1000);

            log.Append("ER: " + toString(resp) + toString(data) + "\n");


            if (resp[1] != 0)
                throw new EMSRException(Errors.getErrorDescription(Errors.DT_EMSR_EBASE - (resp[1] & 0xFF)), Errors.DT_EMSR_EBASE - (resp[1] & 0xFF));


            return data;
        }
        public DateTime rtcGetClock()
        {
            //GS 'C'
            byte[] cmd = new byte[] { 0x1D, 0x43 };
            prnWrite(cmd);
            // The reply is NUL-terminated text of space-separated two-digit fields in the order
            // rtcSetClock writes them: year after 2000, month, day, day of week, hour, minute,
            // then seconds. Field 3, the day of week, is skipped when the DateTime is built.
            string[] time = prnReadString(CHAN_PRN, 0).Split(' ');
            return new DateTime(int.Parse(time[0]) + 2000, int.Parse(time[1]), int.Parse(time[2]), int.Parse(time[4]), int.Parse(time[5]), int.Parse(time[6]));
        }
        public void rtcSynchronizeClock()
        {
            rtcSetClock(DateTime.Now);
        }
        /// <summary>
        /// Sends GS c with the fields YY MM DD WW hh mm and a NUL at the end; no seconds are sent.
        /// The day of week uses .NET numbering, where Sunday is 0. Year minus 2000 must be in 0..99
        /// to stay two digits.
        /// </summary>
        public void rtcSetClock(DateTime clock)
        {

            List<byte> cmd = new List<byte>();
            //GS 'c'
            cmd.Add(0x1D);
            cmd.Add(0x63);

            cmd.AddRange(Encoding.ASCII.GetBytes(
                (clock.Year - 2000).ToString("D2") + " " +
                clock.Month.ToString("D2") + " " +
                clock.Day.ToString("D2") + " " +
                ((int)clock.DayOfWeek).ToString("D2") + " " +
                clock.Hour.ToString("D2") + " " + clock.Minute.ToString("D2") + "\0"));
            prnWrite(cmd.ToArray());
        }
    }
}
