using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Shared
{
    /// <summary>
    /// Symmetric key types as the pinpad numbers them in its key lists.
    /// </summary>
    public enum PinpadKeyType
    {
        TriDES_2 = 1,
        TriDES_3 = 2,
        AES128 = 3,
        AES192 = 4,
        AES256 = 5,
        HMAC = 6,
        DUKPT_3DES_2 = 7,
        DUKPT_3DES_3 = 8,
        DUKPT_AES128 = 9,
        DUKPT_AES192 = 10,
        DUKPT_AES256 = 11,
    }

    /// <summary>
    /// The maker's secure pinpad, and the base of its HSM and Fensazo, over DTDevice's frames.
    /// Events are handed on by their command: EMV, pass-through data and the Fensazo channels.
    /// </summary>
    public class Pinpad : DTDevice, EMVDevice
    {
        public enum FirmwareType { None, Application, Firmware, Loader };

        private const int MAX_BLOCK = 1024;

        private const int CMD_SYSTEM = 0x01;
        private const int SYSTEM_GET_INFO = 0x01;
        private const int SYSTEM_RANDOM = 0x02;
        private const int SYSTEM_TURN_OFF = 0x03;
        private const int SYSTEM_SAVE_KEYS = 0x04;
        private const int CMD_KEYS = 0x02;
        private const int KEYS_DELETE = 0x01;
        private const int KEYS_LOAD_TR31 = 0x02;
        private const int KEYS_LOAD_RSA = 0x03;
        private const int KEYS_LOAD_HMK = 0x04;
        private const int KEYS_LOAD_CERTIFICATE = 0x05;
        private const int CMD_LOADER = 0x03;
        private const int LOADER_START = 0x01;
        private const int LOADER_DATA = 0x02;
        private const int LOADER_FINISH = 0x03;
        private const int CMD_EMV = 0x0E;
        private const int EMV_COMMAND = 0x00;
        private const int EMV_PE_COMMAND = 0x01;
        private const int CMD_PASS_THROUGH = 0x30;
        private const int CMD_FENSAZO = 0x3D;
        private const int CMD_FENSAZO_INET = 0x40;

        public delegate void PassThroughDataEventHandler(byte[] data);
        public delegate void FensazoDataEventHandler(byte[] data);

        public event EMV.EMVEventHandler onEMVEvent;
        public event PassThroughDataEventHandler onPassThroughData;
        public event FensazoDataEventHandler onFensazoData;
        public event FensazoDataEventHandler onFensazoInternetData;

        public uint serial;
        public FirmwareType firmwareType = FirmwareType.None;
        public uint rsaKeyKeyVersion;

        public Pinpad(SafeSerialPort port) : base(port)
        {
        }

        public Pinpad(string portName) : base(portName)
        {
        }

        public override void Connect()
        {
            connect(115200);
        }

        public override void Disconnect()
        {
            connected = false;
        }

        public virtual void connect(int baudrate)
        {
            connected = false;
            setPort(baudrate, DEFAULT_TIMEOUT, true);
            if (!isPresent())
                throw new TimeoutException("Failed to connect to pinpad");
            connected = true;
        }

        public bool isPresent()
        {
            try
            {
                getDeviceInfo(true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the device's information (TLV): serial, CPU serial, the versions of loader,
        /// firmware and application, the running firmware and the RSA key's version. Without force,
        /// a connected pinpad keeps what it read before.
        /// </summary>
        public void getDeviceInfo(bool force)
        {
            if (!force && connected)
                return;
            byte[] resp = sendCommand(CMD_SYSTEM, SYSTEM_GET_INFO, null, 0, 1000);
            foreach (TLV tag in TLV.decodeTags(resp))
            {
                byte[] v = tag.data;
                switch (tag.tag)
                {
                    case 0xC1: serial = ToUInt(v); break;
                    case 0xC2: cpuSerial = v; cpuSerialString = Utils.HexToString(v); break;
                    case 0xC3: loaderVersion = (int)ToUInt(v); loaderVersionString = Version(loaderVersion); break;
                    case 0xC4: firmwareVersion = (int)ToUInt(v); firmwareVersionString = Version(firmwareVersion); break;
                    case 0xC5: appVersion = (int)ToUInt(v); appVersionString = Version(appVersion); break;
                    case 0xC6: firmwareType = (FirmwareType)v[0]; break;
                    case 0xC7: rsaKeyKeyVersion = ToUInt(v); break;
                    case 0xC8: modelNumber = Encoding.ASCII.GetString(v); break;
                }
            }
        }

        static uint ToUInt(byte[] v)
        {
            uint value = 0;
            foreach (byte b in v)
                value = (value << 8) | b;
            return value;
        }

        /// <summary>Versions are numbered major * 100 + minor: 105 is "1.05".</summary>
        static string Version(int version)
        {
            return (version / 100) + "." + (version % 100).ToString("D2");
        }

        public byte[] generateRandom()
        {
            return sendCommand(CMD_SYSTEM, SYSTEM_RANDOM, null, 0);
        }

        public void turnOff()
        {
            sendCommand(CMD_SYSTEM, SYSTEM_TURN_OFF, null, 0);
        }

        public void saveKeysToFlash()
        {
            sendCommand(CMD_SYSTEM, SYSTEM_SAVE_KEYS, null, 0, 10000);
        }

        public void deleteKey(int position)
        {
            sendCommand(CMD_KEYS, KEYS_DELETE, new byte[] { (byte)(position >> 8), (byte)position }, 2);
        }

        /// <summary>
        /// A TR-31 key block, wrapped by the key at kekPosition, stored at keyPosition. The block's
        /// check values go with it.
        /// </summary>
        public void loadKeyTR31(byte[] keyBlock, int kekPosition, int keyPosition, byte[] checkValue, byte[] checkValue2)
        {
            var data = new List<byte> { (byte)(kekPosition >> 8), (byte)kekPosition, (byte)(keyPosition >> 8), (byte)keyPosition };
            AddBlock(data, keyBlock);
            AddBlock(data, checkValue);
            AddBlock(data, checkValue2);
            sendCommand(CMD_KEYS, KEYS_LOAD_TR31, data.ToArray(), data.Count, 10000);
        }

        public void loadRSAKey(byte[] keyBlock, int position)
        {
            var data = new List<byte> { (byte)(position >> 8), (byte)position };
            AddBlock(data, keyBlock);
            sendCommand(CMD_KEYS, KEYS_LOAD_RSA, data.ToArray(), data.Count, 10000);
        }

        public void loadHMK(byte[] keyBlock)
        {
            sendCommand(CMD_KEYS, KEYS_LOAD_HMK, keyBlock, keyBlock.Length, 10000);
        }

        /// <summary>
        /// Loads a PEM certificate at position, checked against the one at rootPosition. Returns
        /// the check value the pinpad gives for it.
        /// </summary>
        public uint loadCertificate(string pem, uint version, int position, int rootPosition)
        {
            var data = new List<byte> { (byte)(version >> 24), (byte)(version >> 16), (byte)(version >> 8), (byte)version,
                (byte)(position >> 8), (byte)position, (byte)(rootPosition >> 8), (byte)rootPosition };
            AddBlock(data, x509.ExtractPEM(pem));
            return ToUInt(sendCommand(CMD_KEYS, KEYS_LOAD_CERTIFICATE, data.ToArray(), data.Count, 10000));
        }

        /// <summary>Appends a block with its length in front (two bytes, big-endian).</summary>
        protected static void AddBlock(List<byte> data, byte[] block)
        {
            int length = block != null ? block.Length : 0;
            data.Add((byte)(length >> 8));
            data.Add((byte)length);
            if (block != null)
                data.AddRange(block);
        }

        /// <summary>
        /// Sends a file to the loader in blocks: its length, the blocks, then the SHA-256 of the
        /// whole, which the loader checks.
        /// </summary>
        public void loadFileLoader(byte[] file, ProgressEventHandler onProgress)
        {
            int length = file.Length;
            sendCommand(CMD_LOADER, LOADER_START, new byte[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }, 4, 10000);
            for (int offset = 0; offset < length; offset += MAX_BLOCK)
            {
                int block = Math.Min(MAX_BLOCK, length - offset);
                byte[] data = new byte[block];
                Array.Copy(file, offset, data, 0, block);
                sendCommand(CMD_LOADER, LOADER_DATA, data, block, 10000);
                if (onProgress != null)
                    onProgress("Writing", (offset + block) * 100 / length);
            }
            byte[] hash = new SHA256Managed().ComputeHash(file);
            sendCommand(CMD_LOADER, LOADER_FINISH, hash, hash.Length, 60000);
            if (onProgress != null)
                onProgress("Done", 100);
        }

        public byte[] emvCommand(byte[] inData, int inLength)
        {
            return sendCommand(CMD_EMV, EMV_COMMAND, inData, inLength, 60000);
        }

        public byte[] emvPECommand(byte[] inData, int inLength)
        {
            return sendCommand(CMD_EMV, EMV_PE_COMMAND, inData, inLength, 60000);
        }

        protected override void OnEvent(int command, int status, byte[] data)
        {
            switch (command)
            {
                case CMD_EMV: onEMVEvent?.Invoke(data, status); break;
                case CMD_PASS_THROUGH: onPassThroughData?.Invoke(data); break;
                case CMD_FENSAZO: onFensazoData?.Invoke(data); break;
                case CMD_FENSAZO_INET: onFensazoInternetData?.Invoke(data); break;
            }
        }
    }
}
