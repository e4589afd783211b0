/*
 * Drives a second pinpad family over a serial port using frames that start with 0x02, end with
 * 0x03 and carry a two-byte checksum from crc16ccit. Every public command funnels through
 * sendCommand, which makes up to three attempts at _sendCommand when the first packet back is not
 * an ACK. _sendCommand writes one frame, waits for the ACK packet and then for the response
 * packet, and returns that packet's data and status. connect configures the port and calls
 * isPresent; isPresent's getDeviceInfo probe must succeed, and commands are refused while
 * connected is false. Static helpers format bytes as hex and convert serial numbers between two
 * layouts driven by format strings.
 */
using System;
using System.Management;
using System.IO.Ports;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace Shared
{
    /// <summary>
    /// Plain holder for a key's check bytes, type, usage, mode and version.
    /// </summary>
    public class torverixKeyInfo
    {
        public byte[] check;
        public int type;
        public string usage;
        public char mode;
        public int version;
    }
    public class Pinpad_TorveRix
    {
        public const Int32 STATE_PROD = 255;
        public const Int32 STATE_BORN = 0;
        public const Int32 STATE_IDLE = 1;
        public const Int32 STATE_ESTABLISH = 2;
        public const Int32 STATE_PROTECTED = 3;
        public const Int32 STATE_INVALID = 128;

        private const int HDR_SIZE_PPAD = 6;
        public const Int32 FIRMWARE_TYPE_FIRMWARE = 0x11;
        public const Int32 FIRMWARE_TYPE_APPLICATION = 0x12;
        public const Int32 FIRMWARE_TYPE_LOADER = 0x13;
        public const Int32 FIRMWARE_TYPE_HSM = 0x30;
        public const Int32 FIRMWARE_TYPE_TEST_LOADER = 0x31;


        public int loaderVersion;
        public int firmwareVersion;
        public String firmwareVersionString;
        public int appVersion;
        public string firmwareName;
        public byte[] cpuSerial;
        public UInt32 serial;

        /// <summary>
        /// Default read timeout in ms for commands that don't pass their own.
        /// </summary>
        private const Int32 DEFTIMEOUT = 10000;
        // ------------------------ Device info tags ---------------------------

        public const Int32 INFO_PINPAD_SERIAL = 0x01;
        public const Int32 INFO_USIP_SERIAL = 0x02;
        public const Int32 INFO_LOADER_NAME = 0x03;
        public const Int32 INFO_FIRMWARE_NAME = 0x04;
        public const Int32 INFO_APPLICATION_NAME = 0x05;
        public const Int32 INFO_LOADER_VER = 0x06;
        public const Int32 INFO_FIRMWARE_VER = 0x07;
        public const Int32 INFO_APPLICATION_VER = 0x08;
        public const Int32 INFO_EMV1_VER = 0x09;
        public const Int32 INFO_HW_TYPE = 0x0A;
        public const Int32 INFO_KEY_FW_VER = 0x0B;
        public const Int32 INFO_KEY_AP_VER = 0x0C;
        public const Int32 INFO_KEY_KL_VER = 0x0D;
        public const Int32 INFO_CAP_KEY_VER = 0x0E;
        public const Int32 INFO_EMSR_VER = 0x0F;
        public const Int32 INFO_MAX_CA_KEYS = 0x10;
        public const Int32 INFO_MAX_DEA_KEYS = 0x11;
        public const Int32 INFO_MAX_DUKPT_KEYS = 0x12;
        public const Int32 INFO_MAX_LANGUAGES = 0x13;
        public const Int32 INFO_PROMPTS_VER = 0x14;
        public const Int32 INFO_DATA_SIZE = 0x15;
        public const Int32 INFO_CODE_SIZE = 0x16;
        public const Int32 INFO_DATA_FLASH_SIZE = 0x17;
        public const Int32 INFO_USB_FRAME_OFFSET = 0x18;
        public const Int32 INFO_USIP_HAL_VER = 0x19;
        public const Int32 INFO_APPLICATION_ID = 0x1A;
		public const Int32 INFO_PINPAD_APPL_ID = 0x1B;
    
        /// <summary>
        /// exportPublicKey compares the reply's first byte with KEY_TYPE_RSA to decide whether to
        /// parse the exponent and module.
        /// </summary>
        public const Int32 KEY_TYPE_RSA = 0x31;
        public const Int32 KEY_TYPE_CERTIFICATE = 0x33;

        /// <summary>
        /// Key identifiers; the key methods cast these to a single byte on the wire.
        /// </summary>
        public const Int32 K_CA_PUB = 0x01;
        public const Int32 K_PROD_PUB = 0x03;
        public const Int32 K_KEK_PRIV = 0x04;
        public const Int32 K_KEK_PUB = 0x05;
        public const Int32 K_HSM_PUB = 0x06;
        public const Int32 K_AUTH_PUB = 0x07;
        public const Int32 K_IPEK_PIN = 0x11;
        public const Int32 K_IDEK_DATA = 0x27;
        public const Int32 K_KSL_PUB = 0xFF;

        /// <summary>
        /// Applies fixed framing (two stop bits, no parity, no handshake, 1 s write timeout); only
        /// the speed and the read timeout vary.
        /// </summary>
        private void setPort(int speed, int timeout)
        {
            this.com.NewLine = "\r\n";
            this.com.BaudRate = speed;
            this.com.StopBits = StopBits.Two;
            this.com.Parity = Parity.None;
            this.com.Handshake = Handshake.None;
            this.com.WriteTimeout = 1000;
            this.com.ReadTimeout = timeout;
        }



        public SafeSerialPort com = null;
        public bool connected = false;
        public int firmwareType = FIRMWARE_TYPE_APPLICATION;
        public uint rsaFirmwareKeyVersion = 0;
        public uint rsaApplicationKeyVersion = 0;
        public uint rsaKeyKeyVersion = 0;
        /// <summary>
        /// Incremented once per frame sent, including retries.
        /// </summary>
        private Int32 commandSequence = 0x00;
        public Pinpad_TorveRix(SafeSerialPort port)
		{
			this.com = port;
		}
        /// <summary>
        /// Probes at the given speed. Throws TimeoutException if the device does not answer,
        /// leaving connected false and cpuSerial null.
        /// </summary>
        public void connect(Int32 baudrate)                           // throws No timeout
        {
            connected = false;
            cpuSerial = null;
            try
            {
                this.setPort(baudrate, 300);
            }
            catch
            {
                // If the port rejects the settings, it is closed and reopened once and then
                // configured again; a second failure propagates.
                this.com.Close();
                this.com.Open();
                this.setPort(baudrate, 300);
            }
            // Clears connected before probing. isPresent sets it back to true so that the probe
            // passes _sendCommand's check.
            this.disconnect();
            if (!this.isPresent())                      // Device not present
            {
                this.disconnect();
                throw new TimeoutException("Failed to connect to device");
            }
            connected = true;
            this.clearReceive();
        }
        
		public void disconnect()
		{
			connected = false;
		}
        public bool isPresent()								// throws No timeout
        {
            try
            {
                int t = this.com.ReadTimeout;
                this.com.ReadTimeout = 300;
                // Must be set before getDeviceInfo, or _sendCommand throws "Device not connected".
                this.connected = true;
                try
                {
                    getDeviceInfo();
                }
                catch
                {

                    // One retry after any failure; a second failure goes to the outer catch.
                    getDeviceInfo();
                }
                this.com.ReadTimeout = t;
                this.clearReceive();
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("isPresent failed with error: " + e.Message);
                // Failure leaves connected false, so later commands are refused until a successful
                // connect.
                disconnect();
            }
            return false;
        }
        public void clearReceive()			            // clean the receive buffer
        {
        }
        /// <summary>
        /// Each byte becomes two uppercase hex digits and a space. Example: {0x1A, 0xFF} gives "1A
        /// FF " with a trailing space.
        /// </summary>
        public static string decodeHexString(Byte[] value)
        {
            return decodeHexString(value, 0, value.Length);
        }
        /// <summary>
        /// A null array gives ""; otherwise offset+length must lie inside value.
        /// </summary>
        public static string decodeHexString(Byte[] value, Int32 offset, Int32 length)
        {
            if (value == null) return "";
            string hexValues = "0123456789ABCDEF";
            StringBuilder str = new StringBuilder();
            for (Int32 i = 0; i < length; i++)
            {
                str.Append(hexValues[(value[i + offset] & 0xFF) >> 4]);
                str.Append(hexValues[(value[i + offset] & 0x0F)]);
                str.Append(' ');
            }
            return str.ToString();
        }

        

        /// <summary>
        /// Each read is bounded by timeout, so a silent device ends the wait with an exception
        /// rather than blocking forever.
        /// </summary>
        private torverixResponse readPacket(int timeout)
        {
            this.com.ReadTimeout = timeout;
            while (this.com.ReadByte() != 0x02) ;
            // The data length is this field minus 4, while five header bytes follow it. Example: a
            // field of 10 reads 5 header bytes and then 6 data bytes. A field below 4 makes the
            // array size negative and throws.
            Int32 length = (this.com.ReadByte() << 8) | this.com.ReadByte();

            torverixResponse sp = new torverixResponse();
            sp.seq = this.com.ReadByte();
            sp.mid = this.com.ReadByte();
            sp.cid = this.com.ReadByte();
            sp.status = (this.com.ReadByte() << 8) | this.com.ReadByte();
            length -= 4;
            sp.data = new byte[length];
            for (int i = 0; i < length; i++) { 
                sp.data[i]= (byte)this.com.ReadByte();
            }
            this.com.ReadByte();        // CRC
            this.com.ReadByte();        // CRC

            while (this.com.ReadByte() != 0x03) ; // ETX - ignore rest of the message
            return sp;
        }
        protected void readAck()
        {
            this.readAck(DEFTIMEOUT);
        }
        /// <summary>
        /// An ACK is a full packet with mid 0x80 and cid 1. Anything else raises
        /// InvalidDataException, which is the one exception sendCommand retries.
        /// </summary>
        protected void readAck(int timeout)
        {
            torverixResponse resp = readPacket(timeout);
            if (resp.mid != 0x80 || resp.cid != 1)
                throw new InvalidDataException("ACK not received");
        }

        // Sends the command to the object and returns its response, TLV or binary
        protected byte[] sendCommand(int module, int command, byte[] data, out int status)
        {
            int length = (data != null ? data.Length : 0);
            return sendCommand(module, command, data, length, out status);
        }
        protected byte[] sendCommand(int module, int command, byte[] data, int length, out int status)
        {
            return sendCommand(module, command, data, length, DEFTIMEOUT, out status);
        }

        /// <summary>
        /// Makes up to three attempts and retries only on InvalidDataException (a non-ACK first
        /// packet); timeouts and other errors propagate at once. Each attempt sends a fresh frame
        /// with the next sequence number.
        /// </summary>
        protected byte[] sendCommand(int module, int command, byte[] data, int length, int timeout, out int status)
        {
            for (int i = 1; ; i++) // TRY X TIMES
            {
                try {
                    return _sendCommand(module, command, data, length, timeout, out status);
                } catch (InvalidDataException) {
                    if (i == 3) throw;
                }
            }
        }

        /// <summary>
        /// Frame: 0x02, a big-endian length field (length+2), sequence, module, command, data, the
        /// checksum high byte first, then 0x03. Example: getDeviceInfo's 16 tag bytes give a length
        /// field of 18 and a 25-byte frame.
        /// </summary>
        protected byte[] _sendCommand(int module, int command, byte[] data, int length, int timeout, out int status)
        {
            try
            {
                if (!this.connected) throw new Exception("Device not connected");
                List<byte> pkt = new List<byte>();
                bool eventMsg = false;
                pkt.Add(0x02);
                // Bit 15 of the length field marks an event message; commands built here always
                // leave it clear.
                int lenField = (eventMsg ? 0x8000 : 0x0000);
                lenField |= ((length) + 2);
                pkt.Add((byte)(lenField >> 8));
                pkt.Add((byte)(lenField));
                // Only the counter's low byte goes on the wire, so sequence numbers wrap from 255
                // to 0.
                pkt.Add((byte)this.commandSequence++);
                pkt.Add((byte)module);
                pkt.Add((byte)command);
                // Appends all of data regardless of length. The length field is built from length,
                // so the two agree only when length equals data.Length.
                if (length > 0 && data != null) pkt.AddRange(data);
                crc16ccit crc = new crc16ccit(InitialCrcValue.Zeros);
                // The checksum covers every byte from the length field through the data, leaving
                // out the leading 0x02.
                ushort csum = crc.ComputeChecksum(pkt.ToArray(), 1, pkt.Count - 1);
                pkt.Add((byte)(csum >> 8));
                pkt.Add((byte)(csum));
                pkt.Add(0x03);
                this.com.Write(pkt.ToArray(), 0, pkt.Count);
                // Two packets come back per command: an ACK, then the response carrying status and
                // data.
                this.readAck(timeout);
                torverixResponse resp = this.readPacket(timeout);
                // Status is handed back without being checked; each command method decides whether
                // a non-zero value is an error.
                status = resp.status;
                return resp.data;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Command failed, error=" + e.Message);
                throw;
            }
            finally
            {
            }
        }

        // ================= Public functions as defined in external documentation ================
        public TLV[] getDeviceInfo()
        {
            Int32 status;
            // Requested tag list. The 200 ms timeout keeps the isPresent probe short; status is
            // ignored and the data is parsed as TLV.
            byte[] cmd = new byte[] { 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC6, 0xC7, 0xC8, 0xC9, 0xCA, 0xCB, 0xCC, 0xCD, 0xCE, 0xCF, 0xDE };
            byte[] data = this.sendCommand(0x01, 0x01, cmd, cmd.Length, 200, out status);
            return TLV.decodeTags(data);
        }
        public void setDeviceInfo(byte[] data)
        {
            Int32 status;
            this.sendCommand(0x01, 0x03, data, out status);
        }

        public GSMInfo getGSMInfo()           
        {
            Int32 status;
            int tries = 0;
            byte[] data;
            while (true)
            {
                try
                {
                    data = this.sendCommand(0x01, 0xFA, null, out status);
                    // The reply is ASCII fields split on '|'. Field 0 is skipped and fields 1-3
                    // are IMSI, IMEI and ICCID. A reply with fewer than four fields throws and is
                    // retried like a short value.
                    string str = ASCIIEncoding.ASCII.GetString(data);
                    string[] toks = str.Split('|');
                    int tok = 1;
                    GSMInfo info = new GSMInfo();
                    info.IMSI = toks[tok++];
                    info.IMEI = toks[tok++];
                    info.ICCID = toks[tok++];  
                    if (info.IMSI.Length < 14) throw new Exception("GSM IMSI read problem");
                    if (info.IMEI.Length < 14) throw new Exception("GSM IMEI read problem");
                    if (info.ICCID.Length < 14) throw new Exception("GSM ICCID read problem");
                    // A trailing 'F' pad on the ICCID is dropped.
                    if (info.ICCID.EndsWith("F")) info.ICCID = info.ICCID.Substring(0, info.ICCID.Length - 1);
                    return info;
                }
                catch
                {
                    // tries is compared before it is incremented, so four attempts are made in
                    // all, with 1 s pauses, before the last error is rethrown.
                    if (tries++ >= 3) throw;
                    Thread.Sleep(1000);
                }
            }
        }
        public void setStandaloneMode()
        {
            Int32 status;
            this.sendCommand(0x01, 0xFB, null, out status);
        }
        public void powerOff()
        {
            Int32 status;
            this.sendCommand(0x01, 0x0E, null, out status);
        }
        /// <summary>
        /// Wrapped as tag 0xC7, a one-byte length and the value, then sent with the same command as
        /// setDeviceInfo. The length byte holds at most 255.
        /// </summary>
        public void setSerial(byte[] data)
        {
            List<byte> v = new List<byte>();
            v.Add(0xC7);
            v.Add((byte)data.Length);
            v.AddRange(data);
            int status;
            this.sendCommand(1, 0x03, v.ToArray(), out status);
        }
        public PublicKeyInfo exportPublicKey(Int32 keyID)
        {
            Int32 status;
            byte[] resp = this.sendCommand(0x02, 0x07, new byte[] { (byte)keyID }, out status);
            // A non-zero status gives null instead of an exception.
            if (status != 0) return null;
            PublicKeyInfo info = new PublicKeyInfo();
            int pos = 0;
            info.keyType = resp[pos++];
            info.keyID = resp[pos++];
            // Big-endian length of the key body that follows.
            int len = (resp[pos] << 8) | resp[pos + 1];
            pos += 2;
            if (info.keyType == Pinpad_TorveRix.KEY_TYPE_RSA)
            {
                // RSA body: 4 bytes skipped, a one-byte exponent, then len-5 bytes of module.
                // Example: len 133 gives a 128-byte module. Other key types return with only
                // keyType and keyID set.
                pos += 4;
                info.publicExponent = new byte[1];
                info.publicExponent[0] = resp[pos++];
                len -= 5;
                info.module = new byte[len];
                Array.Copy(resp, pos, info.module, 0, len);
                pos += len;
            }
            return info;
        }
        /// <summary>
        /// Payload: verifying key ID, target key ID, big-endian data length, then the data. The
        /// status is not checked.
        /// </summary>
        public void importCertificate(Int32 keyID, Int32 verifyKeyID, byte[] data)
        {
            List<byte> v = new List<byte>();
            v.Add((byte)verifyKeyID);
            v.Add((byte)keyID);
            v.Add((byte)(data.Length >> 8));
            v.Add((byte)(data.Length));
            v.AddRange(data);
            int status;
            this.sendCommand(0x02, 0x06, v.ToArray(), out status);
        }
        /// <summary>
        /// Sends the key ID alone and reads a fixed 20-byte layout: ID, version, two ASCII usage
        /// chars, mode, type, 4-byte kcv and 10-byte ksn. A shorter reply makes an index or
        /// Array.Copy throw.
        /// </summary>
        public KeyInfo getKeyInfo(Int32 keyID)
        {
            List<byte> v = new List<byte>();
            v.Add((byte)keyID);
            Int32 status;
            byte[] resp = this.sendCommand(0x02, 0x06, v.ToArray(), out status);
            KeyInfo keyinfo = new KeyInfo();
            int pos = 0;
            keyinfo.keyID = resp[pos++];
            keyinfo.keyVersion = resp[pos++];
            keyinfo.usage = ASCIIEncoding.ASCII.GetString(resp, pos, 2);
            pos += 2;
            keyinfo.mode = (char)resp[pos++];
            keyinfo.type = (char)resp[pos++];
            Array.Copy(resp, pos, keyinfo.kcv, 0, keyinfo.kcv.Length);
            pos += keyinfo.kcv.Length;
            Array.Copy(resp, pos, keyinfo.ksn, 0, keyinfo.ksn.Length);
            pos += keyinfo.ksn.Length;
            return keyinfo;
        }

        public void resetToProduction()
        {
            Int32 status;
            this.sendCommand(0x01, 0xFD, null, out status);
        }

        /// <summary>
        /// Unlike resetToProduction, a non-zero status here throws.
        /// </summary>
        public void resetBluetooth()
        {
            int status;
            this.sendCommand(0x01, 0xfc, null, out status);
            if (status != 0) throw new Exception("Command failed with status: " + status);
        }

        /// <summary>
        /// Sends the header first and stops with an exception if its status is non-zero, then
        /// streams the data in chunks, checking each chunk's status.
        /// </summary>
        public void loadFile(byte[] header, byte[] data)
        {
            int status;
            this.sendCommand(0x02, 0x08, header, out status);
            if (status != 0) throw new Exception("Command failed with status: " + status);
            int pos = 0;
            while (pos < data.Length)
            {
                // Chunks hold at most 1024 bytes, each prefixed with a last-chunk flag (1 only on
                // the final chunk) and a big-endian size. Example: 2500 bytes go as 1024, 1024 and
                // 452 with flags 0, 0, 1. Empty data sends only the header.
                int size = Math.Min(1024, data.Length - pos);
                byte[] packet = new byte[size + 3];
                packet[0] = (byte) ((pos + size < data.Length) ? 0x00 : 0x01);
                packet[1] = (byte)(size >> 8);
                packet[2] = (byte)size;
                Array.Copy(data, pos, packet, 3, size);
                this.sendCommand(0x02, 0x09, packet, out status);
                if (status != 0) throw new Exception("Command failed with status: " + status);
                pos += size;
            }
        }
        /// <summary>
        /// Same chunking and status checks as loadFile, but using commands 0xFE for the header and
        /// 0xFF for the chunks.
        /// </summary>
        public void loadFileUnsigned(byte[] header, byte[] data)
        {
            int status;
            this.sendCommand(0x02, 0xFE, header, out status);
            if (status != 0) throw new Exception("Command failed with status: " + status);
            int pos = 0;
            while (pos < data.Length)
            {
                int size = Math.Min(1024, data.Length - pos);
                byte[] packet = new byte[size + 3];
                packet[0] = (byte)((pos + size < data.Length) ? 0x00 : 0x01);
                packet[1] = (byte)(size >> 8);
                packet[2] = (byte)size;
                Array.Copy(data, pos, packet, 3, size);
                this.sendCommand(0x02, 0xff, packet, out status);
                if (status != 0) throw new Exception("Command failed with status: " + status);
                pos += size;
            }
        }
        public static string ConvertTorverixSerialToPinpad(string sumupsn, string format)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            // format is ';'-separated key=value pairs. Later duplicates overwrite earlier ones,
            // and an entry without '=' throws.
            foreach (string s in format.Split(';'))
            {
                string[] tok = s.Split('=');
                map[tok[0]] = tok[1];
            }
            string ppadsn = "";
            int i = 0;
            // The result is the mapped 3-char prefix, chars 3 and 5 (char 4 skipped), then chars
            // 6-11. Example: format "ABC=X" and serial "ABC1-2345678" give "X12345678". The input
            // needs at least 12 chars, and an unmapped prefix throws.
            ppadsn += map[sumupsn.Substring(0, 3)];
            i += 3;
            ppadsn += sumupsn[i++];
            i++;
            ppadsn += sumupsn[i++];
            for (int j = 0; j < 6; j++)
                ppadsn += sumupsn[i++];
            return ppadsn;
        }
        public static string ConvertPPadSerialToTorverix(string ppadsn, string format)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] == '[')
                {
                    int end = format.IndexOf(']', i);
                    string spec = format.Substring(i + 1, end - i - 1);
                    i = end;
                    // [n] copies char n of the input, counted from 1; only a single-digit n takes
                    // this path.
                    if (spec.Length == 1)
                    {
                        int idx = int.Parse(spec) - 1;
                        sb.Append(ppadsn[idx]);
                    }
                    else
                    {
                        // [n:a=x|b=y] appends the value of the first option whose letter matches
                        // char n.
                        int idx = int.Parse(spec.Split(':')[0]) - 1;
                        string[] cond = spec.Split(':')[1].Split('|');
                        bool ready = false;
                        foreach (string s in cond)
                        {
                            char c = s.Split('=')[0][0];
                            string val = s.Split('=')[1];
                            if (ppadsn[idx] == c)
                            {
                                sb.Append(val);
                                ready = true;
                                break;
                            }
                        }
                        if (!ready) return "INVALID SN";
                    }
                }
                else sb.Append(format[i]);
            }
            // The input's last six chars always end a successful result. Example: format
            // "Q[2:A=10|B=20]-[1]" and input "7B123456" give "Q20-7123456".
            sb.Append(ppadsn.Substring(ppadsn.Length - 6));
            return sb.ToString();
        }
        /// <summary>
        /// Fields filled by getGSMInfo.
        /// </summary>
        public class GSMInfo
        {
            public string IMSI;
            public string IMEI;
            public string ICCID;
        }
        /// <summary>
        /// One parsed packet from readPacket; data holds only the bytes after the status field.
        /// </summary>
        private class torverixResponse
        {
            public int seq;
            public int mid;
            public int cid;
            public int status;
            public byte[] data;
        }


    }


}
