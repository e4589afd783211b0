/*
 * Drives a card reader over a serial port with a framed request/response protocol. sendCommand
 * builds each request as SYN, STX, a command byte carrying a toggle bit, a sub-command, a
 * big-endian 16-bit length, the payload and a CRC16-CCITT. It writes the frame and hands off to
 * readResponse, which waits for the reply frame, checks its CRC, flips the shared toggle and
 * throws AudioException on a nonzero status. connect probes the device by requesting its serial up
 * to three times, drains stray input and widens the read timeout. Ident, version and serial are
 * cached after the first query, and every frame sent or received is appended to log as hex.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO.Ports;

namespace Shared
{
    /// <summary>
    /// Carries the numeric code from Errors next to the message, letting callers tell a CRC failure
    /// (DT_ECRC) from a device status failure (DT_EFAILED). The code is set once in the constructor
    /// and is read-only outside it.
    /// </summary>
    public class AudioException : Exception
    {
        public AudioException(string message, int code) : base(message)
        {
            this.errorCode = code;
        }
        public int errorCode
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Not synchronized: the toggle, the caches and the log are plain fields updated by each
    /// command.
    /// </summary>
    public class Audio : EMSRDevice
    {
        private const int TIMEOUT = 500;

        /// <summary>
        /// Each CMD_ value goes into the low bits of the frame's command byte, whose top bit
        /// sendCommand reserves for the toggle. The constants below each CMD_ are its sub-commands,
        /// sent in the following byte.
        /// </summary>
        private const int CMD_SYSTEM        = 0x01;
        private const int SYSTEM_GET_IDENT  = 0x01;
        private const int SYSTEM_GET_VERSION= 0x02;
        private const int SYSTEM_POWER_OFF  = 0x03;
        private const int SYSTEM_GET_VOLTAGE= 0x04;
        private const int SYSTEM_UPDATE_ENTER = 0x05;
        private const int SYSTEM_UPDATE_WRITE = 0x06;
        private const int SYSTEM_UPDATE_FINISH= 0x07;
        private const int SYSTEM_SET_SERIAL = 0x08;
        private const int SYSTEM_GET_SERIAL = 0x09;
        private const int SYSTEM_GET_RSA_BLOCK = 0x0A;
        private const int SYSTEM_SET_KEY    = 0x0B;
        private const int SYSTEM_GET_KEY_VERSION = 0x0B;
        private const int SYSTEM_KM_RSA_LOAD    = 0x0C;
        private const int SYSTEM_KM_RSA_AUTH    = 0x0D;
        private const int SYSTEM_KM_RSA_GENERATE_AES = 0x0E;
        private const int SYSTEM_KM_GET_KEY_INFO = 0x0F;
        private const int SYSTEM_WRITE_EEPROM = 0x10;
        private const int SYSTEM_READ_EEPROM  = 0x11;
        private const int SYSTEM_EMV        = 0xEE;
        private const int SYSTEM_MSR_TEST   = 0xFD;
        private const int SYSTEM_RANDOM     = 0xFE;
        private const int SYSTEM_TEST       = 0xFF;
        private const int SYSTEM_COUNTERS   = 0xAA;

        private const int CMD_SC            = 0x02;
        private const int SC_ENABLE         = 0x01;
        private const int SC_DISABLE        = 0x02;
        private const int SC_POWER_ON       = 0x03;
        private const int SC_POWER_OFF      = 0x04;
        private const int SC_CARD_PRESENT   = 0x05;
        private const int SC_APDU           = 0x06;
        private const int SC_TRACKS         = 0x07;
        private const int SC_MASKED         = 0x08;
        private const int SC_EMSR           = 0x09;
        private const int SC_TRACKS_NEW     = 0x10;
        private const int SC_TRANSMIT_ENCRYPTED_MESSAGE = 0x20;
        private const int SC_TRANSMIT_MESSAGE = 0x21;

        private const int CMD_KEY_MANAGEMENT            = 0x03;
        private const int KMNG_GET_IPEK_VERSION         = 0x01;
        private const int KMNG_GET_KEK_VERSION          = 0x02;
        private const int KMNG_LOAD_DUKPT_3DES_IPEK     = 0x03;
        private const int KMNG_LOAD_3DES_KEK            = 0x04;
        private const int KMNG_GET_KSN                  = 0x05;
        private const int KMNG_SET_INITIAL_VECTOR       = 0x06;
        private const int KMNG_SET_ID                   = 0x07;
        private const int KMNG_ACTIVATE_READER_BY_ID    = 0x08;

        private const int CMD_RF            = 0x04;
        private const int RF_TRANSMIT       = 0x01;
        private const int RF_PAYMENT        = 0x02;

        private const int CMD_BARCODE       = 0x05;
        private const int BAR_START         = 0x01;
        private const int BAR_STOP          = 0x02;
        private const int BAR_GET_DATA      = 0x03;
        private const int BAR_SET_SETTINGS  = 0x04;

        // packet framing bytes
        private const byte PKT_SYN          = 0xAC;
        private const byte PKT_STX          = 0x01;
        /// <summary>
        /// After SYN, an ACK byte is a keep-alive that restarts the SYN window in readResponse,
        /// while STX starts a full data frame.
        /// </summary>
        private const byte PKT_ACK          = 0x11;



    // port configuration for interface exchange
        private void setPort(int speed, int timeout)
        {
            // Only the line ending, speed, stop bits, parity and handshake are set here; data bits
            // are not touched.
            com.NewLine = "\r\n";
            com.BaudRate = speed;
            com.StopBits = StopBits.One;
            com.Parity = Parity.None;
            com.Handshake = Handshake.None;
            // The write timeout is fixed at 1 s. Only the read timeout comes from the caller, for
            // example 300 ms while connect probes and 1500 ms afterwards.
            com.WriteTimeout = 1000;
            com.ReadTimeout = timeout;
        }

        /// <summary>
        /// Discards whatever is waiting on the port by reading until ReadByte throws, which with
        /// the 150 ms timeout means the line stayed quiet that long. It then restores the caller's
        /// timeout. Any exception ends the loop, not only a timeout.
        /// </summary>
        private void clearData()
        {
            int timeout = com.ReadTimeout;
            com.ReadTimeout = 150;
            try
            {
                while (true)
                    com.ReadByte();
            }
            catch (Exception)
            {
            }
            com.ReadTimeout = timeout;
        }

        // used objects
        private SafeSerialPort com = null;

        // use for sync deals
        public bool connected = false;
        // buffer for serial number
        private string serial = null;
        /// <summary>
        /// Cached by getIdent; null means the next getIdent asks the device.
        /// </summary>
        private string ident = null;
        /// <summary>
        /// Firmware version decoded by getIdent from four digit bytes. It stays 0 until an ident
        /// reply contains a NUL, and connect does not reset it.
        /// </summary>
        private int version = 0;
        /// <summary>
        /// Grows with every command and reply in hex; only logClear, also called at the end of
        /// connect, empties it.
        /// </summary>
        public StringBuilder log = new StringBuilder();

        public Audio(SafeSerialPort port)
        {
            this.com = port;
        }

        public void connect()
        {
            this.connected = false;

            // Clearing the caches forces the next getIdent or getSerial to query the device again.
            serial = null;
            ident = null;
            setPort(115200, 300);
            try
            {
                // isPresent swallows its own errors, so the three calls are three attempts, and
                // evaluation stops at the first one that succeeds.
                if (!isPresent() && !isPresent() && !isPresent())
                    throw new System.TimeoutException("Device not present");
            }
            catch (Exception e)
            {
                // Only the timeout thrown just above reaches this catch. disconnect leaves
                // connected false before the exception is rethrown.
                disconnect();
                throw e;
            }

            // очистка буфера
            clearData();

            // Probing ran with a 300 ms read timeout and normal traffic gets 1500 ms, though
            // readResponse replaces the read timeout with its SYN window on every command.
            setPort(115200, 1500);
            
            this.connected = true;
            this.logClear();
        }

        public void logClear()
        {
            log = new StringBuilder();
        }

        public void disconnect()
        {
            this.connected = false;
        }

        // check reader preseniat or not
        // check with SERIAL NO
        public bool isPresent()
        {
            int timeout;
            try
            {
                timeout = com.ReadTimeout;
                // getSerial(true) bypasses the cache, so each probe is a real round trip. The 200
                // ms set here is replaced by readResponse's default 1400 ms SYN window once the
                // command is sent.
                com.ReadTimeout = 200;
                getSerial(true);
                com.ReadTimeout = timeout;
                return true;
            }
            catch (Exception) { }
            // On failure the saved timeout is not restored and the instance is marked
            // disconnected.
            disconnect();
            return false;
        }

        private byte[] readResponse(int syntime, int timeout)
        {
            // syntime bounds the gap between SYN bytes (1400 ms when 0) and also becomes the port
            // read timeout. timeout, when positive, bounds the whole wait measured from entry.
            if (syntime == 0) syntime = 1400;
            com.ReadTimeout = syntime;

            long cursyntime = Environment.TickCount;
            long curtime = Environment.TickCount;
            while (true)
            {
                byte[] header = new byte[6];
                if ((Environment.TickCount - cursyntime) > syntime)
                {
                    throw new TimeoutException("No SYN in 300ms");
                }
                if (timeout > 0 && ((Environment.TickCount - curtime) > timeout))
                {
                    throw new TimeoutException("Timeout waiting for response");
                }
                header[0] = (byte)com.ReadByte();
                if (header[0] != PKT_SYN)
                    continue;
                header[1] = (byte)com.ReadByte();
                // A keep-alive restarts the SYN window. With timeout 0 it would also count as the
                // full answer and return null, but every sendCommand call in this class passes a
                // positive timeout.
                if (header[1] == PKT_ACK)
                {
                    cursyntime = Environment.TickCount;
                    Debug.WriteLine("SYN");
                    if (timeout == 0) return null;
                }
                if (header[1] == PKT_STX)
                {
                    Debug.WriteLine("Data");
                    // Remaining header bytes: byte 2 is not inspected, byte 3 is the status and
                    // bytes 4-5 are the big-endian payload length.
                    for (int i = 2; i < header.Length; i++)
                        header[i] = (byte)com.ReadByte();
                    int status = header[3];
                    int length = (header[4] << 8) + header[5];
                    // Example: length bytes 00 05 give length 5, so 13 bytes are held in total: 6
                    // header, 5 payload and 2 CRC.
                    byte[] data = new byte[6 + length + 2];
                    Array.Copy(header, 0, data, 0, header.Length);
                    for (int i = 6; i < data.Length; i++)
                        data[i] = (byte)com.ReadByte();

                    // The CRC covers header and payload, and the last two bytes hold it high byte
                    // first. A mismatch throws before the toggle flips, so the next request reuses
                    // the same toggle value.
                    crc16ccit crc = new crc16ccit(InitialCrcValue.Zeros);
                    UInt16 crc1 = crc.ComputeChecksum(data, 0, data.Length - 2);
                    UInt16 crc2 = (UInt16)((data[data.Length - 2] << 8) + data[data.Length - 1]);
                    log.AppendLine("<< " + toString(data, 0, 6 + length));
                    if (crc1 != crc2)
                    {
                        throw new AudioException(Errors.getErrorDescription(Errors.DT_ECRC), Errors.DT_ECRC);
                    }
                    // Flipped on every frame that passes the CRC check, even one with a failing
                    // status, so the next request goes out with the other toggle value.
                    if (toggle != 0)
                        toggle = 0;
                    else
                        toggle = 0x80;

                    if (status != 0)
                    {
                        throw new AudioException(Errors.getErrorDescription(Errors.DT_EFAILED) + ": " + status.ToString(), Errors.DT_EFAILED);
                    }

                    // An empty payload yields null rather than an empty array; callers that decode
                    // or index the reply need a non-empty one.
                    byte[] ret = null;
                    if (length > 0)
                    {
                        ret = new byte[length];
                        Array.Copy(data, 6, ret, 0, length);
                    }

                    return ret;
                }
            }
        }

        /// <summary>
        /// Top bit ORed into each request's command byte. Starting at 0x80, the first CMD_SYSTEM
        /// request goes out as 0x81, and the next as 0x01 if the first reply passed its CRC check.
        /// </summary>
        private byte toggle = 0x80;

        private byte[] sendCommand(int command, int subCommand, byte[] data, int offset, int length, int syntime, int timeout)
        {
            log.AppendLine(">> command: " + command.ToString("X2") + ", sub: " + subCommand.ToString("X2") + ", data: " + toString(data, offset, length));

            // Room for the 6 header bytes, the payload and the two CRC bytes.
            byte[] cmd = new byte[6 + length + 2];
            int p = 0;
            cmd[p++] = PKT_SYN;
            cmd[p++] = PKT_STX;
            cmd[p++] = (byte)((toggle | command) & 0xFF);
            cmd[p++] = (byte)((subCommand|0) & 0xFF);
            cmd[p++] = (byte)(length >> 8);
            cmd[p++] = (byte)(length & 0xFF);
            if (length > 0)
            {
                Array.Copy(data, 0, cmd, p, length);
                p += length;
            }
            log.AppendLine(">> " + toString(cmd, 0, p));
            crc16ccit crc = new crc16ccit(InitialCrcValue.Zeros);
            // The checksum covers the six header bytes and the payload and is appended high byte
            // first, matching the check in readResponse.
            UInt16 crcValue = crc.ComputeChecksum(cmd, 0, p);
            cmd[p++] = (byte)(crcValue >> 8);
            cmd[p++] = (byte)(crcValue);
            com.Write(cmd, 0, p);

            return readResponse(syntime, timeout);
        }

        /// <summary>
        /// null data sends an empty payload.
        /// </summary>
        private byte[] sendCommand(int command, int subCommand, byte[] data, int syntime, int timeout)
        {
            return sendCommand(command, subCommand, data, 0, data != null ? data.Length : 0, syntime, timeout);
        }

        // get device info
        public ASCDeviceInfo getInfo()
        {
            ASCDeviceInfo info = new ASCDeviceInfo();

            // Fills the ident and version caches, querying the device only when the ident is not
            // cached yet.
            getIdent(false);
            info.ident = ident.Trim();
            info.firmwareVersion = version;
            // Example: version 1234 gives "1.234" and 12005 gives "12.005".
            info.firmwareVersionString = (version/1000).ToString() + '.' + (version%1000).ToString("D3");
            info.serialNumber = getSerial(false);
            byte[] value = sendCommand(CMD_SYSTEM, SYSTEM_GET_VOLTAGE, null, 0, 400);
            // A reply shorter than 4 bytes, or an empty one, takes the zero-voltage branch.
            if (value != null && value.Length >= 4)
            {
                // Example: bytes 3, 7, 85, 0 give 3.7 V, capacity 0.85 and state CHARGING.
                info.batteryVoltage = (float)((value[0] * 10 + value[1]) / 10.0);
                info.batteryCapacity = (float)(value[2] / 100.0);
                info.batteryChargingState = value[3];
            }
            else
            {
                info.batteryVoltage = 0.0f;
                info.batteryCapacity = 0.0f;
                info.batteryChargingState = ASCDeviceInfo.CHARGE_DONE;
            }
            return info;
        }
     
        // get device ident
        public string getIdent(bool force)
        {
            if (ident == null || force)
            {
                byte[] data = sendCommand(CMD_SYSTEM, SYSTEM_GET_IDENT, null, 0, 400);
                ident = Encoding.ASCII.GetString(data).Trim();
                // The reply is the ident text, a NUL, then four version digits with the least
                // significant first.
                int ver = ident.IndexOf('\0');
                if (ver >= 0)
                {
                    ident = ident.Substring(0, ver);
                    ver++;
                    // Example: bytes 4, 3, 2, 1 after the NUL give 1*1000 + 2*100 + 3*10 + 4 =
                    // 1234. Without a NUL the whole text becomes the ident and version keeps its
                    // previous value.
                    version = data[ver + 3] * 1000 +
                        data[ver + 2] * 100 +
                        data[ver + 1] * 10 +
                        data[ver + 0] * 1;
                }
            }
            return ident;
        }

        // get device serial
        public string getSerial(bool force)
        {
            // force skips the cache; isPresent uses it so that each probe reaches the device.
            if (serial == null || force)
            {
                byte[] data = sendCommand(CMD_SYSTEM, SYSTEM_GET_SERIAL, null, 0, 400);
                serial = Encoding.ASCII.GetString(data).Trim();
            }
            return serial;
        }

        // set device serial
        public void setSerial(string serial)
        {
            try
            {
                // A failure of this fixed first write is ignored. Only the second write, which
                // carries the requested value, can throw.
                sendCommand(CMD_SYSTEM, SYSTEM_SET_SERIAL, Encoding.ASCII.GetBytes("IZTR11-NOMERA"), 0, 2000);
            }
            catch { }
            // The parameter shadows the cached field, so the cache keeps the old serial until
            // getSerial(true) is called.
            sendCommand(CMD_SYSTEM, SYSTEM_SET_SERIAL, Encoding.ASCII.GetBytes(serial), 0, 2000);
        }

        /// <summary>
        /// Returns 0 if no ident reply has ever carried a NUL-separated version.
        /// </summary>
        public int getVersion()
        {
            getIdent(false);
            return version;
        }

        public int msTest()
        {
            // Allows up to 20 s for the reply, and only its first byte is returned.
            byte[] data = sendCommand(CMD_SYSTEM, SYSTEM_MSR_TEST, null, 0, 20000);
            return data[0];
        }

        public byte[] scPowerOn()
        {
            // Enable is sent first and its reply discarded. The power-on payload is returned, or
            // null if it is empty.
            sendCommand(CMD_SC, SC_ENABLE, null, 0, 2000);
            return sendCommand(CMD_SC, SC_POWER_ON, null, 0, 2000);
        }

        public byte[] scRandom()
        {
            return sendCommand(CMD_SYSTEM, SYSTEM_RANDOM, null, 0, 2000);
        }

        public void setRSAKeyBlock(byte[] block)
        {
            // Both the SYN window and the overall wait are 10 s.
            sendCommand(CMD_SYSTEM, SYSTEM_SET_KEY, block, 10000, 10000);
        }

        /// <summary>
        /// Little-endian: bytes 10 00 00 00 give 16. The key-version readers below decode
        /// big-endian instead.
        /// </summary>
        private int get32(byte[] buf, int index)
        {
            return (buf[index + 3] << 24) | (buf[index + 2] << 16) | (buf[index + 1] << 8) | buf[index];
        }

        public void updateFirmware(byte[] data, ProgressEventHandler onProgress)
        {
            string curident = getIdent(false);
            int curversion  = getVersion();
            // Image layout: 4 skipped bytes, then ident type and version digits (4 bytes each), a
            // 16-byte ident, and little-endian boot and application lengths. The boot part
            // follows, then the application part.
            int ptr = 4;

            int newidentType = get32(data, ptr);
            ptr += 4;

            int newversion = data[ptr + 3] * 1000 +
                data[ptr + 2] * 100 +
                data[ptr + 1] * 10 +
                data[ptr + 0] * 1;
            ptr += 4;

            int newident = ptr;
            ptr += 16;

            int bootLoadLen = get32(data, ptr);
            ptr += 4;
            int appLoadLen = get32(data, ptr);
            ptr += 4;

            ptr += bootLoadLen;

            // The first 36 + bootLoadLen bytes, header plus boot part, go out whole with
            // UPDATE_ENTER. The two copies together copy them in order.
            byte[] block1 = new byte[ptr];
            Array.Copy(data, 0, block1, 0, newident + 16);
            Array.Copy(data, newident + 16, block1, newident + 16, block1.Length - newident - 16);

            int curPos = ptr;

            if (onProgress != null) onProgress("Initializing", 0);
            sendCommand(CMD_SYSTEM, SYSTEM_UPDATE_ENTER, block1, 2000, 10000);
            int counter = 0;
            // Application bytes follow in chunks of up to 128, each prefixed by its big-endian
            // offset, and only 4 + len bytes of the 132-byte buffer are sent. Example: appLoadLen
            // 300 sends 128, 128 and 44 bytes at offsets 0, 128 and 256, reporting 42, 85 and 100
            // percent.
            while (counter < appLoadLen)
            {
                byte[] write = new byte[132];
                int len = appLoadLen - counter;
                if (len > 128) len = 128;
                write[0] = (byte)(counter >> 24);
                write[1] = (byte)(counter >> 16);
                write[2] = (byte)(counter >> 8);
                write[3] = (byte)(counter);
                Array.Copy(data, curPos + counter, write, 4, len);
                sendCommand(CMD_SYSTEM, SYSTEM_UPDATE_WRITE, write, 0, 4 + len, 2000, 10000);
                counter += len;
                if (onProgress != null) onProgress("Writing", counter * 100 / appLoadLen);
            }
            // FINISH is sent only after every chunk has succeeded; a failing chunk throws and
            // leaves it unsent.
            sendCommand(CMD_SYSTEM, SYSTEM_UPDATE_FINISH, null, 2000, 10000);
            if (onProgress != null) onProgress("Complete", 100);
        }

        public void kmLoadIPEK(byte[] ipek)
        {
            List<byte> list = new List<byte>();
            // Two zero bytes precede the key in the payload.
            list.Add(0); list.Add(0);
            list.AddRange(ipek);
            sendCommand(CMD_KEY_MANAGEMENT, KMNG_LOAD_DUKPT_3DES_IPEK, list.ToArray(), 10000, 10000);
        }

        public void kmLoadKEK(byte[] kek)
        {
            List<byte> list = new List<byte>();
            list.AddRange(kek);
            sendCommand(CMD_KEY_MANAGEMENT, KMNG_LOAD_3DES_KEK, list.ToArray(), 10000, 10000);
        }

        public int kmGetKEKVersion()
        {
            byte[] resp = sendCommand(CMD_KEY_MANAGEMENT, KMNG_GET_KEK_VERSION, null, 10000, 10000);
            // Reads the first four reply bytes big-endian; a shorter or empty reply throws.
            return (resp[0] << 24) | (resp[1] << 16) | (resp[2] << 8) | (resp[3]);
        }

        public int kmGetIPEKVersion()
        {
            byte[] resp = sendCommand(CMD_KEY_MANAGEMENT, KMNG_GET_IPEK_VERSION, null, 10000, 10000);
            return (resp[0] << 24) | (resp[1] << 16) | (resp[2] << 8) | (resp[3]);
        }

        public ASCCardInfo waitForCard(int timeout)
        {
            return null;
        }

        private string toString(byte[] data)
        {
            return toString(data, 0, data.Length);
        }

        private string toString(byte[] data, int offset, int length)
        {
            if (data == null || length == 0)
                return "";
            const string table = "0123456789ABCDEF";
            StringBuilder sb = new StringBuilder();
            // Example: bytes AC 01 become "AC 01 ", each byte written as two uppercase hex digits
            // plus a trailing space.
            for (int i = 0; i < length; i++)
            {
                sb.Append(table[(data[offset + i] >> 4) & 0x0F]);
                sb.Append(table[data[offset + i] & 0x0F]);
                sb.Append(' ');
            }
            return sb.ToString();
        }

        public byte[] emsrWrite(int headType, byte[] inData, int inLength)
        {
            if (headType != 0)
                throw new Exception("Only real head is supported");

            log.AppendLine("EW: " + toString(inData, 0, inLength));
            // Reply layout: byte 1 is the status, bytes 2-3 the big-endian length and the payload
            // starts at byte 4; byte 0 is not read.
            byte[] data = sendCommand(CMD_SC, SC_EMSR, inData, 0, inLength, 3000, 10000);
            log.AppendLine("ER: " + toString(data));
            int length = (data[2] << 8) + data[3];
            // The length check runs before the status check, so a bad length is reported as
            // unsupported even when the status is also nonzero.
            if ((length > 512) || (length < 0))
            {
                throw new DeviceException(Errors.getErrorDescription(Errors.DT_ENOSUPPORTED), Errors.DT_ENOSUPPORTED);
            }
            if (data[1] != 0)
                throw new EMSRException(Errors.getErrorDescription(Errors.DT_EMSR_EBASE - (data[1] & 0xFF)), Errors.DT_EMSR_EBASE - (data[1] & 0xFF));
            // Example: reply 00 00 00 03 41 42 43 returns 41 42 43.
            byte[] resp = new byte[length];
            Array.Copy(data, 4, resp, 0, length);
            return resp;
        }
    }
}
