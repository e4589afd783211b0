using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace Shared
{
    /// <summary>
    /// Pinpad running payment sessions. It also relays the pinpad's socket traffic over the host
    /// network and manages keys, tags and config.
    /// </summary>
    public class Fensazo : Pinpad
    {
        public event OnTransactionCompleteEventHandler onTransactionComplete = null;

        /// <summary>
        /// While this is non-empty, every socket the pinpad asks for goes to this host, port and
        /// type, whatever it requested.
        /// </summary>
        public static String FAKE_ADDRESS = "203.0.113.46";
        public static int FAKE_PORT = 20206;
        public static int FAKE_TYPE = SOCKET_TYPE_TCP_SSL;

        public static int FENSAZO_COMMAND = 0x3D;
        public static int FENSAZO_INET_COMMAND = 0x40;

        SecureSocket sslsocket = null;
        SimpleSocket simplesocket = null;
        
        int mtu = 1024;

        public const int SOCKET_TYPE_TCP = 1;
        public const int SOCKET_TYPE_UDP = 2;
        public const int SOCKET_TYPE_TCP_SSL = 3;
        public const int SOCKET_TYPE_UDP_SSL = 4;
        
        public delegate void OnTransactionCompleteEventHandler(byte[] data);
        public Fensazo(SafeSerialPort port) : base(port) 
        {
            base.onFensazoData += Fensazo_onFensazoData;
            base.onFensazoInternetData += Fensazo_onFensazoInternetData;
        }

        /// <summary>
        /// The MTU query needs an open link, so it must follow base.connect.
        /// </summary>
        public override void connect(int baudrate)
        {
            base.connect(baudrate);
            mtu = getMaxMTU();
        }

        /// <summary>
        /// Reads the big-endian maximum block size the pinpad accepts for relayed data.
        /// </summary>
        private int getMaxMTU()
        {
            byte[] config = fensazoInetCommand(0x03, null);
            return config[0] << 8 | config[1];
        }

        private void SocketDisconnect()
        {
            if (sslsocket != null)
            {
                sslsocket.Close();
                sslsocket = null;
            }
            if (simplesocket != null)
            {
                simplesocket.Close();
                simplesocket = null;
            }
        }

        /// <summary>
        /// Event layout: [0]=1 open, 2 close, 3 data. Open carries a handler byte at 1, type at 2,
        /// a 4-byte IPv4 address, then a big-endian port and timeout. Data has its payload from
        /// offset 2.
        /// </summary>
        private void Fensazo_onFensazoInternetData(byte[] data)
        {
            int offset = 1;
            if (data[0] == 1) //open
            {
                System.Diagnostics.Debug.WriteLine("InternetEvent: open socket");
                offset++; //handler
                int type = data[offset++];// type
                String hostname = data[offset].ToString() + "."
                                + data[offset + 1].ToString() + "."
                                + data[offset + 2].ToString() + "."
                                + data[offset + 3].ToString();
                offset += 4;
                int port = (data[offset] << 8) | data[offset + 1];
                offset += 2;
                int timeout = (data[offset] << 8) | data[offset + 1];
                offset += 2;
                if (!String.IsNullOrEmpty(FAKE_ADDRESS))
                {
                    hostname = FAKE_ADDRESS;
                    port = FAKE_PORT;
                    type = FAKE_TYPE;
                }
                // Type 3 uses TLS; every other type gets a plain socket.
                if (type == SOCKET_TYPE_TCP_SSL)
                {
                    sslsocket = new SecureSocket();
                    sslsocket.OnSocketData += Socket_OnSocketData;
                    sslsocket.OnSocketClosed += Socket_OnSocketClosed;
                }
                else
                {
                    simplesocket = new SimpleSocket();
                    simplesocket.OnSocketData += Socket_OnSocketData;
                    simplesocket.OnSocketClosed += Socket_OnSocketClosed;
                }
                try
                {
                    if (sslsocket != null)
                        sslsocket.Connect(hostname, port, "");
                    else
                        simplesocket.Connect(hostname, port, "");
                    // A successful open is reported back together with the MTU, so the pinpad
                    // knows its block size.
                    fensazoInetCommand(0x02, new byte[] { 0x01, 0x00, (byte)(mtu >> 8), (byte)(mtu) });
                }
                catch
                {
                    try
                    {
                        fensazoInetCommand(0x02, new byte[] { 0x02, 0x00 });
                    }
                    catch
                    {
                    }
                    // Both fields are cleared before SocketDisconnect, so it never closes the
                    // half-opened socket.
                    sslsocket = null;
                    simplesocket = null;
                    SocketDisconnect();
                }
            }
            if (data[0] == 2) //close
            {
                System.Diagnostics.Debug.WriteLine("InternetEvent: close socket");
                SocketDisconnect();
                fensazoInetCommand(0x02, new byte[] {0x02,0}); //command, status
            }
            if (data[0] == 3) //data
            {
                System.Diagnostics.Debug.WriteLine("InternetEvent: data");
                // Data arriving with no open socket throws here, before the status reply is sent.
                if (sslsocket != null)
                    sslsocket.Write(data, 2, data.Length - 2);
                else
                    simplesocket.Write(data, 2, data.Length - 2);
                try
                {
                    fensazoInetCommand(0x02, new byte[] { 0x03, 0x00 }); //commnad, status
                }
                catch { }
            }
        }

        private void Socket_OnSocketClosed()
        {
            SocketDisconnect();
        }

        /// <summary>
        /// Forwards data received from the network to the pinpad in blocks of at most mtu bytes.
        /// Native code 38 means retry the same block after 10 ms; any other error drops the rest of
        /// the data.
        /// </summary>
        private void Socket_OnSocketData(byte[] data)
        {
            try
            {
                int offset = 0;

                while (offset < data.Length)
                {
                    int blocklen = Math.Min(mtu, data.Length - offset);
                    try
                    {
                        fensazoInetCommand(0x01, data.SubArray(offset, blocklen));
                    }
                    catch (PinpadException ex)
                    {
                        if (ex.nativeCode == 38)
                        {
                            System.Threading.Thread.Sleep(10);
                            continue;
                        }
                        else
                            throw;
                    }

                    offset += blocklen;
                }
            }
            catch { }
        }

        /// <summary>
        /// Only type 0x01 events are acted on. The session is ended before subscribers get the
        /// result payload; without a subscriber nothing is ended.
        /// </summary>
        private void Fensazo_onFensazoData(byte[] data)
        {
            if (data[0] == 0x01) //0x01 TTP finished
            {
                if (onTransactionComplete != null)
                {
                    EndTransaction();
                    onTransactionComplete(data.SubArray(1, data.Length - 1));
                }
            }
        }

        protected byte[] fensazoCommand(int command, byte[] data)
        {
            return sendCommand(FENSAZO_COMMAND, command, data, data != null ? data.Length : 0, 10000);
        }

        protected byte[] fensazoInetCommand(int command, byte[] data)
        {
            return sendCommand(FENSAZO_INET_COMMAND, command, data, data != null ? data.Length : 0, 10000);
        }

        /// <summary>
        /// The timer is stopped first so it cannot fire during or after the end command.
        /// </summary>
        public void EndTransaction()
        {
            if (TransactionTimer != null)
            {
                TransactionTimer.Stop();
                TransactionTimer = null;
            }
            fensazoCommand(0x03, null);
        }

        Timer TransactionTimer = null;
        /// <summary>
        /// Any previous session is ended first, and a 60 s timer ends this one if no completion
        /// event arrives.
        /// </summary>
        public void StartTransaction(FENSAZO_TRANSACTION_TYPE transactionType, byte[] data)
        {
            EndTransaction();
            List<byte> cmdData = new List<byte>();
            cmdData.Add((byte)transactionType);
            if (data != null)
                cmdData.AddRange(data);
            fensazoCommand(0x01, cmdData.ToArray());
            TransactionTimer = new Timer();
            TransactionTimer.Interval = 60000;
            TransactionTimer.Tick += TransactionTimer_Tick;
            TransactionTimer.Start();
        }

        /// <summary>
        /// If ending the session fails, subscribers receive null as the result.
        /// </summary>
        void TransactionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                EndTransaction();
            }
            catch
            {
                if (onTransactionComplete != null)
                    onTransactionComplete.Invoke(null);
            }
        }

        public TLV[] GetReceiptTags(TLV[] tags)
        {
            byte[] response = fensazoCommand(0x02, TLV.makeTagList(tags));
            return TLV.decodeTags(response);
        }

        public TLV[] GetReceiptTags()
        {
            List<TLV> tags = new List<TLV>();
            foreach (FENSAZO_TAGS tag in Enum.GetValues(typeof(FENSAZO_TAGS)))
            {
                TLV t = new TLV();
                t.tag = (ulong)tag;
                tags.Add(t);
            }
            return GetReceiptTags(tags.ToArray());
        }

        const int TAG_9A_TRANSACTION_DATE = 0x9A;
        /// <summary>
        /// Two-digit BCD YYMMDD; e.g. 2024-03-07 gives 24 03 07.
        /// </summary>
        private TLV buildDate(DateTime date)
        {
            List<byte> val = new List<byte>();
            byte temp; //BCD
            temp = (byte)((((date.Year / 10) % 10) << 4));
            temp |= (byte)(date.Year % 10);
            val.Add(temp);
            temp = (byte)((((date.Month / 10) % 10) << 4));
            temp |= (byte)(date.Month % 10);
            val.Add(temp);
            temp = (byte)((((date.Day / 10) % 10) << 4));
            temp |= (byte)(date.Day % 10);
            val.Add(temp);
            return new TLV(TAG_9A_TRANSACTION_DATE, val.ToArray());
        }

        const int TAG_9F21_TRANSACTION_TIME = 0x9F21;
        /// <summary>
        /// Two-digit BCD hhmmss; e.g. 09:05:30 gives 09 05 30.
        /// </summary>
        private TLV buildTime(DateTime date)
        {
            List<byte> val = new List<byte>();
            byte temp; //BCD
            temp = (byte)((((date.Hour / 10) % 10) << 4));
            temp |= (byte)(date.Hour % 10);
            val.Add(temp);
            temp = (byte)((((date.Minute / 10) % 10) << 4));
            temp |= (byte)(date.Minute % 10);
            val.Add(temp);
            temp = (byte)((((date.Second / 10) % 10) << 4));
            temp |= (byte)(date.Second % 10);
            val.Add(temp);
            return new TLV(TAG_9F21_TRANSACTION_TIME, val.ToArray());
        }

        const int TAG_81_AMOUNT_AUTHORIZED_BINARY = 0x81;
        /// <summary>
        /// Four bytes, big-endian, in minor units; e.g. 1234 gives 00 00 04 D2.
        /// </summary>
        private TLV buildAmount(int amount)
        {
            byte[] val = {
                                (byte)((amount >> 24) & 0xFF),
                                (byte)((amount >> 16) & 0xFF),
                                (byte)((amount >>  8) & 0xFF),
                                (byte)((amount      ) & 0xFF)
                            };
            return new TLV(TAG_81_AMOUNT_AUTHORIZED_BINARY, val);
        }

        const int TAG_9F04_AMOUNT_OTHER_BINARY = 0x9F04;
        private TLV buildAmountOther(int amount)
        {
            byte[] val = {
                                (byte)((amount >> 24) & 0xFF),
                                (byte)((amount >> 16) & 0xFF),
                                (byte)((amount >>  8) & 0xFF),
                                (byte)((amount      ) & 0xFF)
                            };
            return new TLV(TAG_9F04_AMOUNT_OTHER_BINARY, val);
        }

        private TLV buildReference(String reference)
        {
            return new TLV(0xDF03, Encoding.ASCII.GetBytes(reference));
        }

        const int TAG_DF01_TRANSACTION_REFERENCE_NUMBER = 0xDF01;
        private TLV buildReferenceNumber(String referenceNumber)
        {
            return new TLV(TAG_DF01_TRANSACTION_REFERENCE_NUMBER, Encoding.ASCII.GetBytes(referenceNumber));
        }

        const int TAG_DF02_TRANSACTION_AUTHORIZATION_NUMBER = 0xDF02;
        private TLV buildAuthorizationID(String authorizationNumber)
        {
            return new TLV(TAG_DF02_TRANSACTION_AUTHORIZATION_NUMBER, Encoding.ASCII.GetBytes(authorizationNumber));
        }

        /// <summary>
        /// Date and time are always sent. Amounts of zero or less and empty strings are left out.
        /// </summary>
        private byte[] buildTransaction(int amount, int amountOther, string reference, string code, string autorizationID)
        {
            List<TLV> tlvs = new List<TLV>();
            tlvs.Add(buildDate(DateTime.Now)); //current date
            tlvs.Add(buildTime(DateTime.Now)); //current time
            if (amount > 0)
                tlvs.Add(buildAmount(amount)); //amount
            if (amountOther > 0)
                tlvs.Add(buildAmountOther(amountOther)); //other amount
            if (!String.IsNullOrEmpty(reference))
                tlvs.Add(buildReference(reference)); //generic reference
            if (!String.IsNullOrEmpty(code)) //reference tag
                tlvs.Add(buildReferenceNumber(code));
            if (!String.IsNullOrEmpty(autorizationID)) //authorization tag
                tlvs.Add(buildAuthorizationID(autorizationID));
            return TLV.encodeTags(tlvs.ToArray()); //encode TLV Array into data buffer
        }

        public void StartTransaction(FENSAZO_TRANSACTION_TYPE transactionType, int amount, int amountOther, string reference, string code, string autorizationID)
        {
            StartTransaction(transactionType, buildTransaction(amount, amountOther, reference, code, autorizationID));
        }
        /// <summary>
        /// Sends the first 4 bytes of the SHA-256 of the password, then the TLV config. Hashing
        /// takes pass.Length bytes, which equals the ASCII byte count.
        /// </summary>
        public void SetConfig(TLV[] config, string pass)
        {
            //generate password
            List<byte> cmdData = new List<byte>();
            SHA256Managed sha = new SHA256Managed();
            byte[] hpass = sha.ComputeHash(Encoding.ASCII.GetBytes(pass), 0, pass.Length);
  	        cmdData.Add(hpass[0]);
  	        cmdData.Add(hpass[1]);
            cmdData.Add(hpass[2]);
            cmdData.Add(hpass[3]);
            cmdData.AddRange(TLV.encodeTags(config));
            fensazoCommand(0x15, cmdData.ToArray());
        }


        /// <summary>
        /// Probes slots 0-49; missing slots and keys with version 0 are skipped.
        /// </summary>
        public PinpadSymmetricKey[] Get3DESKeysInfo()
        {
            List<PinpadSymmetricKey> keys = new List<PinpadSymmetricKey>();
            for (int i = 0; i < 50; i++)
            { 
                PinpadSymmetricKey key = Get3DESKeyInfo(i);
                if ((key != null)  && (key.Version != 0)) //Valid key
                    keys.Add(key);
            }
            return keys.ToArray();
        }

        /// <summary>
        /// Reply layout: a 16-char ID, 3-byte KCV, type, 2-char usage, mode, version. Any failure,
        /// including no key in the slot, returns null.
        /// </summary>
        public PinpadSymmetricKey Get3DESKeyInfo(int keyID)
        {
            List<byte> cmdData = new List<byte>();
            cmdData.Add((byte)keyID);
            try //breaks if there is no key
            {
                byte[] key = fensazoCommand(0x18, cmdData.ToArray());
                PinpadSymmetricKey keyInfo = new PinpadSymmetricKey();
                int offset = 0;
                keyInfo.ID = Encoding.ASCII.GetString(key, offset, 16).Trim();
                offset += 16;
                keyInfo.Position = keyID;
                keyInfo.KCV = new byte[3];
                keyInfo.KCV[0] = key[offset++];
                keyInfo.KCV[1] = key[offset++];
                keyInfo.KCV[2] = key[offset++];
                keyInfo.Type = (PinpadKeyType)key[offset++];
                keyInfo.Usage = Encoding.ASCII.GetString(key, offset, 2);
                offset += 2;
                keyInfo.Mode = (char)key[offset++];
                keyInfo.Version = key[offset++];
                return keyInfo;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Command layout: the ID padded to 16, KEK slot, key slot, three zero bytes, then the
        /// TR-31 block. An ID over 16 characters overruns the 21-byte header.
        /// </summary>
        public void loadKeyTR31(String id, byte[] tr31, int kekPosition, int keyPosition, byte[] kcv)
        {
            byte[] command = new byte[21 + tr31.Length];
            id = id.PadRight(16, ' ');
            int offset = 0;
            Array.Copy(Encoding.ASCII.GetBytes(id), command, id.Length);
            offset += id.Length;
            command[offset++] = (byte)kekPosition;
            command[offset++] = (byte)keyPosition;
            command[offset++] = 0x00;
            command[offset++] = 0x00;
            command[offset++] = 0x00;
            Array.Copy(tr31, 0, command, offset, tr31.Length);
            System.Diagnostics.Debug.WriteLine("TR31: " + tr31.Length + " bytes");
            fensazoCommand(0x17, command);
        }

        public TLV GetTag(UInt64 tag)
        {
            byte[] ret = fensazoCommand(0x16, TLV.getTagBytes(tag));
            return TLV.decodeTags(ret)[0];
        }

        public void SetTag(TLV tag)
        {
            byte[] data = TLV.encodeTag(tag);
            fensazoCommand(0x19, data);
        }
        public byte[] GetFensazoInfo()
        {
            return fensazoCommand(0x06, null);
        }

        /// <summary>
        /// The reply starts with a little-endian 32-bit version, e.g. 01 00 00 00 gives 1; the rest
        /// is the certificate.
        /// </summary>
        public byte[] GetCertificate(int slot, out UInt32 version)
        {
            byte[] certificate = fensazoCommand(0x34, new byte[]{(byte)slot});
            version = (UInt32)(certificate[3] & 0xff) << 24
            | (UInt32)(certificate[2] & 0xff) << 16
            | (UInt32)(certificate[1] & 0xff) << 8
            | (UInt32)(certificate[0] & 0xff);
            return certificate.SubArray(4, certificate.Length - 4);
        }
    }
}
