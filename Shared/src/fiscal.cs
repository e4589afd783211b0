/*
 * Talks to a fiscal printer over a serial port using a framed text protocol in two variants chosen
 * by PacketFormat. CustomCommand is the entry point: WritePacket frames the payload and waits for
 * the printer's 0x01 start byte, resending on NACK. ReadPacket then checks the reply's sequence
 * and checksum and keeps its status bytes in mSB. mPacketSeq advances only after a reply is read,
 * and replies whose first field is F become exceptions. connect probes the printer with the status
 * command.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;


namespace Shared
{
    /// <summary>
    /// Carries the printer's numeric error code. The one-argument constructor builds the message
    /// from FiscalErrors and appends the code in parentheses.
    /// </summary>
    public class FiscalException : Exception 
    {
        public FiscalException(int code):this(FiscalErrors.GetErrorDesciption(code) + " (" + code + ")", code)
        {
        }

        public FiscalException(string message, int code)
            : base(message)
        {
            errorCode = code;
        }

        public int errorCode { get; private set; }
    }
    public class Fiscal
    {
        const int DEFTIMEOUT = 5000;
        const int MAX_RETRIES = 3;
        const int MAX_DATA_SIZE = 436;

		public SafeSerialPort com = null;
        public bool connected = false;
        /// <summary>
        /// Sequence byte sent in every frame and expected back in the reply; CustomCommand keeps it
        /// within 0x20 to 0x7F.
        /// </summary>
        private int mPacketSeq = 0x20;
        public PrinterPacketFormat PacketFormat = PrinterPacketFormat.Old;
        /// <summary>
        /// Status bytes of the last reply, 6 in the Old format and 8 in the New; ReadPacket
        /// replaces the array on each read.
        /// </summary>
        private byte[] mSB = new byte[6];

        public System.Text.Encoding PrinterEncoding;
        public string LogFile = null;

        public enum PrinterPacketFormat : int
        {
            Old = 0,
            New = 1,
            /// <summary>
            /// Has the same value as New, so every format check below treats it as New.
            /// </summary>
            Sybedor_WithSize = New
        }

        public Fiscal(SafeSerialPort port, PrinterPacketFormat format, int encoding)
        {
			com = port;
            PacketFormat = format;
            // The int is a code page passed to Encoding.GetEncoding; that encoding is used both
            // for payloads and for replies.
            PrinterEncoding = System.Text.Encoding.GetEncoding(encoding);
        }

        /// <summary>
        /// Configures the port with a 3 s read timeout, reopening it once if that throws, then
        /// probes with isPresent. A failed probe throws TimeoutException with the FiscalErrors I/O
        /// message; success drains pending input.
        /// </summary>
        public void connect(int baudrate)
        {
            connected = false;
            try
            {
                setPort(baudrate, 3000);
            }
            catch
            {
                com.Close();
                com.Open();
                setPort(baudrate, 3000);
            }

            disconnect();
            if (!isPresent())
            {
                disconnect();
                throw new TimeoutException(FiscalErrors.GetErrorDesciption(FiscalErrors.ERR_IO));
            }

            connected = true;

            clearReceive(100);
        }
        
        public void disconnect()
        {
            connected = false;
        }

        private void setPort(int speed, int timeout)
        {
            com.NewLine = "\r\n";
            com.BaudRate = speed;
            com.StopBits = StopBits.One;
            com.Parity = Parity.None;
            com.Handshake = Handshake.None;
            com.WriteTimeout = 1000;
            com.ReadTimeout = timeout;
        }

        //clearReceive clears all input from printer
        public void clearReceive(int time)
        {
            // The loop ends only when ReadByte throws; the caller's timeout is restored afterward.
            int oldTimeout = com.ReadTimeout;
            try
            {
                com.ReadTimeout = time;
                while (true)
                    com.ReadByte();
            }
            catch { }
            com.ReadTimeout = oldTimeout;
        }

        /// <summary>
        /// Frame layout: 0x01, length, sequence, command, payload, 0x05, four checksum characters,
        /// 0x03. Old writes 0x24 plus the payload size and the command as single bytes. New writes
        /// the payload size plus 42 and the command as four characters, each a nibble plus 0x30.
        /// Payloads over 436 encoded bytes throw.
        /// </summary>
        private void WritePacket(int cmd, string payload)
        {
            int retry = 0;
            while (retry < MAX_RETRIES)
            {
                // Framing takes at most 16 bytes beside the payload.
                byte[] packet = new byte[MAX_DATA_SIZE + 16];
                int dataIdx = 0;

                byte[] pld = !string.IsNullOrEmpty(payload) ? PrinterEncoding.GetBytes(payload) : new byte[0];
                int packetlen = pld.Length;
                int sum = 0;

                if (packetlen > MAX_DATA_SIZE)
                {
                    throw new System.ArgumentException("Lenght of the packet exceeds the limits!");
                }

                packet[dataIdx++] = (byte)0x01;

                if (this.PacketFormat == PrinterPacketFormat.Old)
                {
                    packet[dataIdx++] = (byte)(0x24 + packetlen);
                }

                if (this.PacketFormat == PrinterPacketFormat.New)
                {
                    packetlen += 42;
                    packet[dataIdx++] = (byte)(((packetlen >> 12) & 0xF) + 0x30);
                    packet[dataIdx++] = (byte)(((packetlen >> 8) & 0xF) + 0x30);
                    packet[dataIdx++] = (byte)(((packetlen >> 4) & 0xF) + 0x30);
                    packet[dataIdx++] = (byte)(((packetlen) & 0xF) + 0x30);
                    packetlen -= 42;
                }

                packet[dataIdx++] = (byte)this.mPacketSeq;

                if (this.PacketFormat == PrinterPacketFormat.Old)
                {
                    packet[dataIdx++] = (byte)cmd;
                }

                if (this.PacketFormat == PrinterPacketFormat.New) 
                {
                    packet[dataIdx++] = (byte)(((cmd >> 12) & 0xF) + 0x30);
                    packet[dataIdx++] = (byte)(((cmd >> 8) & 0xF) + 0x30);
                    packet[dataIdx++] = (byte)(((cmd >> 4) & 0xF) + 0x30);
                    packet[dataIdx++] = (byte)(((cmd) & 0xF) + 0x30);
                }

                System.Array.Copy(pld, 0, packet, dataIdx, pld.Length);
                dataIdx += packetlen;

                packet[dataIdx++] = (byte)0x05;

                // Sums every byte after the leading 0x01 through 0x05. Example, Old format,
                // command 0x4A, empty payload, sequence 0x20: 0x24+0x20+0x4A+0x05 = 0x93, sent as
                // the characters 0, 0, 9, 3.
                for (int n = 1; n < dataIdx; ++n)
                {
                    sum += (packet[n] & 0xFF);
                }
                packet[dataIdx++] = (byte)(((sum >> 12) & 0xF) + 0x30);
                packet[dataIdx++] = (byte)(((sum >> 8) & 0xF) + 0x30);
                packet[dataIdx++] = (byte)(((sum >> 4) & 0xF) + 0x30);
                packet[dataIdx++] = (byte)(((sum) & 0xF) + 0x30);
                packet[dataIdx++] = (byte)0x03;

                com.Write(packet, 0, dataIdx);

                int b;
                // Skips 0x16, 0x00 and 0x03 bytes. 0x15 resends the same frame with the same
                // sequence, 0x01 leaves the rest of the reply for ReadPacket, and any other byte
                // throws.
                do
                {
                    b = com.ReadByte();
                    System.Diagnostics.Debug.WriteLine("B: " + b.ToString());
                }
                while (!((b & 0xFF) != 0x16 && (b&0xFF) != 0x00) || (b&0xFF) == 0x03);

                if (b == 0x15)
                { // NACK
                    retry++;
                    continue;
                }
                else if(b != 0x01)
                {
                    throw new System.IO.IOException("Invalid data received, expected 0x01, got 0x" + b.ToString("X2"));
                }
                return;
			} //while
            // Reached after three NACKs.
            throw new System.IO.IOException("Invalid packet checksum!");
        }
        
        /// <summary>
        /// Parses a reply after the 0x01 consumed by WritePacket. In the Old format the payload
        /// size is the length byte minus 0x2B; in the New it is the four-character value minus
        /// 0x33. A sequence mismatch drains input and throws TimeoutException, which CustomCommand
        /// retries.
        /// </summary>
        private string ReadPacket()
        {
            byte[] payload = new byte[MAX_DATA_SIZE];
            int b = 0x00;
            int payloadLng = 0;
            int sum = 0;

            if (this.PacketFormat == PrinterPacketFormat.Old)
            {
                b = com.ReadByte();
                sum += b;
                payloadLng = b - 0x2b;
            }

            if (this.PacketFormat == PrinterPacketFormat.New)
            {
                b = com.ReadByte();
                sum += b;
                payloadLng |=  (b - 0x30) << 12;

                b = com.ReadByte();
                sum += b;
                payloadLng |= (b - 0x30) << 8;

                b = com.ReadByte();
                sum += b;
                payloadLng |= (b - 0x30) << 4;

                b = com.ReadByte();
                sum += b;
                payloadLng |= b - 0x30;
                payloadLng -= 0x33;
            }

            b = com.ReadByte();
            sum += b;

            if (this.mPacketSeq != b)
            {
                clearReceive(300);
                throw new System.TimeoutException("Invalid sequence, sent: " + this.mPacketSeq.ToString() + ", received: " + b.ToString());
            }

            if (this.PacketFormat == PrinterPacketFormat.Old) 
            {
                b = com.ReadByte();
                sum += b;
            }

            if (this.PacketFormat == PrinterPacketFormat.New)
            {
                b = com.ReadByte();
                sum += b;

                b = com.ReadByte();
                sum += b;

                b = com.ReadByte();
                sum += b;

                b = com.ReadByte();
                sum += b;
            }

            for(int n=0;n<payloadLng;n++)
                payload[n] = (byte)com.ReadByte();
            for(int n=0; n<payloadLng; n++)
                sum += payload[n] & 0xFF;

            b = com.ReadByte();
            if(b != 0x04) throw new System.IO.IOException("Invalid data received, expected 0x04, got 0x" + b.ToString("X2"));
            sum += b;

            int sbLng = 6;

            if (this.PacketFormat == PrinterPacketFormat.New)
                sbLng = 8;

            this.mSB = new byte[sbLng];

            for(int n=0; n<sbLng; n++)
                this.mSB[n] = (byte)com.ReadByte();

            for(int n=0; n<sbLng; n++)
                sum += mSB[n] & 0xFF;

            b = com.ReadByte();
            if(b != 0x05) throw new System.IO.IOException("Invalid data received, expected 0x05, got 0x" + b.ToString("X2"));
            sum += b;

            // The checksum characters are subtracted nibble by nibble, leaving zero only when they
            // encode the sum of every byte from the length field through 0x05.
            b = com.ReadByte();
            sum -= (b - 0x30) << 12;

            b = com.ReadByte();
            sum -= (b - 0x30) << 8;

            b = com.ReadByte();
            sum -= (b - 0x30) << 4;

            b = com.ReadByte();
            sum -= (b - 0x30);
            if(sum != 0) throw new System.IO.IOException("Invalid CRC!");

            b = com.ReadByte();
            if(b != 0x03) throw new System.IO.IOException("Invalid data received, expected 0x03, got 0x" + b.ToString("X2"));

            // A negative length reads no payload bytes, so the whole frame is still consumed and
            // checked before this check.
            if (payloadLng < 0) throw new System.IO.IOException("Invalid data received, length is "+payloadLng);

            return PrinterEncoding.GetString(payload, 0, payloadLng);
        }

        /// <summary>
        /// This list lacks the space that CustomCommand also splits on when checking the first
        /// field.
        /// </summary>
        public string[] CustomCommandSplit(int cmd, string payload)
        {
            return CustomCommand(cmd, payload).Split(new char[] { ',', '|', ';', '"', '\t' });
        }

        public string[] CustomCommandSplitError(int cmd, string payload)
        {
            return CustomCommandSplitError(cmd, payload, new char[] { ',', '|', ';', '"', '\t' });
        }

        /// <summary>
        /// Reads the first field as an error code: non-zero throws FiscalException, and a
        /// non-numeric field makes int.Parse throw FormatException.
        /// </summary>
        public string[] CustomCommandSplitError(int cmd, string payload, char[] split)
        {
            string[] s = CustomCommand(cmd, payload).Split(split);
            int errCode = int.Parse(s[0]);
            if (errCode != 0)
                throw new FiscalException("Command " + cmd + "(" + payload + ") failed: " + errCode, errCode);
            return s;
        }

        /// <summary>
        /// Only TimeoutException is retried, up to MAX_RETRIES more times (four attempts in all),
        /// each with the same sequence byte; other exceptions propagate at once.
        /// </summary>
        public string CustomCommand(int cmd, string payload)
        {
            System.Diagnostics.Debug.WriteLine(">> FP(" + cmd + "): " + payload);
            if (!string.IsNullOrEmpty(LogFile))
                System.IO.File.AppendAllText(LogFile, ">> FP(" + cmd + "): " + payload + "\r\n");
            string rec = null;
            int retry = 0;

            while (true)
            {
                try
                {
                    this.WritePacket(cmd, payload);
                    rec = this.ReadPacket();
                    break;
                }
                catch (System.TimeoutException)
                {
                    if (retry >= MAX_RETRIES)
                        throw;
                }
                ++retry;
            }

            // After 0x7F the sequence wraps to 0x20.
            mPacketSeq++;
            if (mPacketSeq > 0x7F)
                mPacketSeq = 0x20;

            if (!string.IsNullOrEmpty(LogFile))
                System.IO.File.AppendAllText(LogFile, "<< FP(" + cmd + "): " + rec + "\r\n");
            System.Diagnostics.Debug.WriteLine("<< FP(" + cmd + "): " + rec);
            String[] s = rec.Split(new char[] { ',', ' ', '|', ';', '"', '\t' });
            // An F reply with a second field throws with that field parsed as the code; a bare F
            // throws a plain Exception carrying the reply.
            if (s[0] == "F")
            {
                if (s.Length > 1) throw new FiscalException(int.Parse(s[1]));
                throw new Exception("Command failed with response: " + rec);
            }
            // A "P" reply loses its first two characters, the marker and its separator, if any.
            if (s[0] == "P") return rec.Substring(Math.Min(2, rec.Length));
            return rec;
        }

        /// <summary>
        /// Status command 0x4A; the status bytes come from mSB as its reply left them.
        /// </summary>
        private byte[] GetStatus()
        {
            CustomCommand(0x4A, null);
            return this.mSB;
        }

        public bool isPresent()
        {
            int oldTimeout = this.com.ReadTimeout;
            try
            {
                // Probes with a 500 ms read timeout, making up to two GetStatus calls, each with
                // CustomCommand's own retries. The old timeout is restored either way.
                this.com.ReadTimeout = 500;
                // connected is set before probing; a failure clears it again through disconnect.
                connected = true;
                try
                {
                    this.GetStatus();
                }
                catch
                {
                    this.GetStatus();
                }
                this.com.ReadTimeout = oldTimeout;
                clearReceive(100);
                return true;
            }
            catch(System.Exception)
            {
                this.com.ReadTimeout = oldTimeout;
                disconnect();
            }


            return false;
        }
    }
}
