/*
 * Drives a serial device through framed binary packets. connect sets up the port and probes it
 * with a firmware-version request. After that, DecryptRSAPacket and GetFirmwareVersion each send
 * one frame through WritePacket, then wait in ReadPacket for a reply carrying a given command
 * byte. Every outgoing frame carries the serial-number checksum computed in the constructor and
 * the counter kept in SendSeqNo. The port's ReadTimeout is shared state that several methods reset
 * before reading.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Shared
{
    public class FACryptoModule
    {
        public SafeSerialPort com = null;
        public string FASerial = "";
        public string FMSerial = "";
        /// <summary>
        /// CRC16 of the ASCII bytes of FASerial followed by FMSerial, computed once in the
        /// constructor and written into every header; later changes to the public serial fields do
        /// not update it.
        /// </summary>
        private UInt16 IDCRC = 0;

        public bool connected = false;

        /// <summary>
        /// WritePacket increments this before each non-ping frame and writes the new value, so the
        /// first such frame carries 2.
        /// </summary>
        private int SendSeqNo = 1;
        private int RcvSeqNo = 1;

        /// <summary>
        /// ReadPacket matches a reply by its command byte, which equals the request code except for
        /// the decrypt and firmware-version pairs below.
        /// </summary>
        private const int resOK = 0x00;
        private const int resError = 0x01;

        private const int cmdPing = 0x02;
        private const int resPing = 0x02;

        private const int cmdCMInitInfo = 0x03;
        private const int cmdFAInitInfo = 0x03;
        private const int cmdFAReg = 0x10;
        private const int resFAReg = 0x10;
        private const int cmdFAInfo = 0x11;
        private const int resFAInfo = 0x11;
        private const int cmdFAChange = 0x13;
        private const int resFAChange = 0x13;
        private const int cmdFADereg = 0x14;
        private const int resFADereg = 0x14;
        private const int cmdFRcpSign = 0x20;
        private const int resFRcpSign = 0x20;
        private const int cmdRepSign = 0x21;
        private const int resRepSign = 0x21;
        private const int cmdGPRSCmmStart = 0x30;
        private const int cmdGPRSCmmSendPacket = 0x31;
        private const int cmdGPRSCmmGetPacket = 0x32;
        private const int resGPRSCmmGetPacket = 0x32;
        private const int cmdGPRSCmmSendRcvPacket = 0x33;
        private const int cmdGPRSCmmEnd = 0x34;
        private const int cmdGetDataNextFRcp = 0x40;
        private const int resGetDataNextFRcp = 0x40;
        private const int cmdGetDataNextZRep = 0x41;
        private const int resGetDataNextZRep = 0x41;
        private const int cmdGetDataXRep = 0x42;
        private const int resGetDataXRep = 0x42;
        private const int cmdGetDataFRcpDet = 0x43;
        private const int cmdSendDataFRcpDet = 0x44;
        private const int cmdGetDataNextReset = 0x45;
        private const int resGetDataNextReset = 0x45;
        private const int cmdGetDataVATChange = 0x46;
        private const int resGetDataVATChange = 0x46;
        private const int cmdSetMsg = 0x47;
        private const int cmdSetFATime = 0x48;
        private const int cmdManualCmmStart = 0x50;

        private const int cmdDecryptKey = 0xba;
        private const int resDecryptKey = 0xbb;

        private const int cmdGetFirmwareVersion = 0xab;
        private const int resGetFirmwareVersion = 0xac;

        public FACryptoModule(SafeSerialPort port, string faSerial, string fmSerial)
        {
            com = port;

            FASerial = faSerial;
            FMSerial = fmSerial;

            // s.Length matches the byte count because ASCII encoding yields one byte per
            // character.
            crc16ccit crc = new crc16ccit(InitialCrcValue.Zeros);
            string s =  faSerial + fmSerial;
            IDCRC = crc.ComputeChecksum(Encoding.ASCII.GetBytes(s),0,s.Length);
        }

        /// <summary>
        /// Configures the port with a 300 ms read timeout, reopening it once if that throws, then
        /// probes with isPresent. A failed probe throws TimeoutException with connected false;
        /// success drains input and sets a 10 s timeout.
        /// </summary>
        public void connect(int baudrate)
        {
            connected = false;
            try
            {
                setPort(baudrate, 300);
            }
            catch
            {
                com.Close();
                com.Open();
                setPort(baudrate, 300);
            }                

            disconnect();
            if (!isPresent())
            {
                disconnect();
                throw new TimeoutException("Failed to connect to device");
            }

            connected = true;

            // clearReceive leaves ReadTimeout at 100 ms, so the 10 s value must be set after it.
            clearReceive();
            com.ReadTimeout = 10000;
        }
        
        public void disconnect()
        {
            connected = false;
        }

        private void setPort(int speed, int timeout)
        {
            com.NewLine = "\r\n";
            com.BaudRate = speed;
            com.StopBits = StopBits.Two;
            com.Parity = Parity.None;
            com.Handshake = Handshake.None;
            com.WriteTimeout = 1000;
            com.ReadTimeout = timeout;
        }

        /// <summary>
        /// Reads until ReadByte throws, such as on the 100 ms timeout, and swallows the exception;
        /// ReadTimeout is left at 100.
        /// </summary>
        public void clearReceive()
        {
            try
            {
                com.ReadTimeout = 100;
                while (true)
                    com.ReadByte();
            }
            catch { }
        }

        /// <summary>
        /// Frame body: 2-byte little-endian length, 4-byte sequence, four zero bytes, command,
        /// 2-byte IDCRC, data and a CRC32 over all of these. For example, 300 data bytes give
        /// length bytes 0x2C, 0x01; null data gives length zero.
        /// </summary>
        private void WritePacket(int command, byte[] data)
        {
            System.Collections.Generic.List<byte> data_to_send = new System.Collections.Generic.List<byte>();
            int datalen = (data != null) ? data.Length : 0;

            data_to_send.Add((byte)(datalen & 0xFF)); // data len low
            data_to_send.Add((byte)(datalen >> 8)); // data len high

            int sequence_number = 0;

            // Ping frames reuse the current number; the value written below is SendSeqNo after any
            // increment.
            if (command != cmdPing)
                sequence_number = SendSeqNo++;
            data_to_send.Add((byte)(SendSeqNo & 0xFF));
            data_to_send.Add((byte)(SendSeqNo >> 8));
            data_to_send.Add((byte)(SendSeqNo >> 16));
            data_to_send.Add((byte)(SendSeqNo >> 24));

            data_to_send.Add((byte)0);
            data_to_send.Add((byte)0);
            data_to_send.Add((byte)0);
            data_to_send.Add((byte)0);

            data_to_send.Add((byte)command);
            data_to_send.Add((byte)(IDCRC & 0xFF));
            data_to_send.Add((byte)(IDCRC >> 8));

            if (datalen > 0)
                data_to_send.AddRange(data);

            CRCTool tool = new CRCTool();
            tool.Init(CRCTool.CRCCode.CRC32);
            uint crc = (uint)tool.crcbitbybitfast(data_to_send.ToArray());

            data_to_send.Add((byte)(crc & 0xFF));
            data_to_send.Add((byte)((crc >> 8) & 0xFF));
            data_to_send.Add((byte)((crc >> 16) & 0xFF));
            data_to_send.Add((byte)((crc >> 24) & 0xFF));

            // The four 0xF1 bytes are added after the CRC is taken, so the checksum does not cover
            // them.
            data_to_send.Insert(0, (byte)0xF1);
            data_to_send.Insert(0, (byte)0xF1);
            data_to_send.Insert(0, (byte)0xF1);
            data_to_send.Insert(0, (byte)0xF1);

            com.Write(data_to_send.ToArray(), 0, data_to_send.Count);
        }

        /// <summary>
        /// Returns the data of the first frame whose command byte equals command. Each read waits
        /// up to timeout ms. The loop ends only by returning or by an exception from ReadByte.
        /// </summary>
        private byte[] ReadPacket(int command, int timeout)
        {
            com.ReadTimeout = timeout;
            while(true)
            {
                int b = com.ReadByte();
                // Short-circuit: the first byte that is not 0xF1 is consumed and the scan restarts
                // with the next byte.
                if(
                    b == 0xF1 && com.ReadByte() == 0xF1 
                    && com.ReadByte() == 0xF1
                    && com.ReadByte() == 0xF1
                )
                {
                    int datalen, cmd;
                    datalen = com.ReadByte() | com.ReadByte() << 8;
                    RcvSeqNo = com.ReadByte() | com.ReadByte() << 8 | com.ReadByte() << 16 | com.ReadByte() << 24;
                    // Skips the four reserved bytes; the two bytes after the command byte are the
                    // ID checksum, read but not compared.
                    com.ReadByte();
                    com.ReadByte();
                    com.ReadByte();
                    com.ReadByte();
                    cmd = com.ReadByte() & 0xff;
                    com.ReadByte();
                    com.ReadByte();

                    byte[] data = new byte[datalen];
                    for (int n = 0; n < datalen; ++n)
                        data[n] = (byte)com.ReadByte();
                    com.ReadByte(); com.ReadByte(); com.ReadByte(); com.ReadByte();

                    // A frame for another command is consumed in full first, so the next scan
                    // starts at the following preamble.
                    if (cmd != command)
                        continue;

                    return data;
                }
            }
        }

        /// <summary>
        /// Two attempts: a first failure sets retry to 1 and loops, a second rethrows. Each read of
        /// the reply may wait 1 s.
        /// </summary>
        public byte[] GetFirmwareVersion()
        {
            int retry = 0;
            while (true)
            {
                try
                {
                    this.WritePacket(cmdGetFirmwareVersion, null);
                    return this.ReadPacket(resGetFirmwareVersion, 1000);
                }
                catch
                {
                    if (retry >= 1)
                        throw;
                } // try
                ++retry;
            } // while
        }

        /// <summary>
        /// Allows each read of the reply 10 s, since ReadPacket sets that timeout itself.
        /// </summary>
        public byte[] DecryptRSAPacket(byte[] rsa)
        {
            this.WritePacket(cmdDecryptKey, rsa);
            return ReadPacket(resDecryptKey, 10000);
        }

        /// <summary>
        /// Calls GetFirmwareVersion twice if the first call throws, so up to four requests are
        /// sent. ReadPacket sets its own 1 s timeout during the probe. Success restores the earlier
        /// timeout and drains input; failure clears connected and returns false.
        /// </summary>
        public bool isPresent()
        {
            try
            {
                int timeout = this.com.ReadTimeout;
                this.com.ReadTimeout = 300;
                connected = true;
                try
                {
                    GetFirmwareVersion();
                }
                catch
                {
                    GetFirmwareVersion();
                }
                this.com.ReadTimeout = timeout;
                clearReceive();
                return true;
            }
            catch(System.Exception)
            {
                disconnect();
            }


            return false;
        }
    }
}
