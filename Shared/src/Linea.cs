using System;
using System.Text;

namespace Shared
{
    /// <summary>
    /// The maker's Linea sled: its serial number, keys and clock, and its magnetic head, which EMSR
    /// drives through EMSRDevice. Every exchange of the head is kept in log.
    /// </summary>
    public class Linea : DTDevice, EMSRDevice
    {
        private const int CMD_SYSTEM = 0x01;
        private const int SYSTEM_GET_INFO = 0x01;
        private const int SYSTEM_GET_SERIAL = 0x05;
        private const int SYSTEM_SET_BPK = 0x06;
        private const int SYSTEM_SET_RTC = 0x07;
        private const int CMD_SECURITY = 0x04;
        private const int SECURITY_FIRST_DATA_KEY = 0x01;
        private const int SECURITY_VOLTAGE_KEY = 0x02;
        private const int SECURITY_VOLTAGE_CONFIG = 0x03;
        private const int CMD_EMSR = 0x05;

        public StringBuilder log = new StringBuilder();
        private string serial;

        public Linea(SafeSerialPort port) : base(port)
        {
        }

        public override void Connect()
        {
            connected = false;
            serial = null;
            setPort(115200, DEFAULT_TIMEOUT, false);
            if (!CheckPresent())
                throw new TimeoutException("Failed to connect to Linea");
            connected = true;
        }

        public override void Disconnect()
        {
            connected = false;
        }

        /// <summary>Asks the device for its versions; false when it does not answer.</summary>
        public bool CheckPresent()
        {
            try
            {
                byte[] info = sendCommand(CMD_SYSTEM, SYSTEM_GET_INFO, null, 0, 500);
                firmwareVersion = (info[0] << 8) | info[1];
                firmwareVersionString = info[0] + "." + info[1].ToString("D2");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string getSerial(bool force)
        {
            if (serial == null || force)
                serial = Encoding.ASCII.GetString(sendCommand(CMD_SYSTEM, SYSTEM_GET_SERIAL, null, 0)).Trim();
            return serial;
        }

        /// <summary>Sets the key that protects the device, or clears it with null.</summary>
        public void sysSetBPK(byte[] key)
        {
            sendCommand(CMD_SYSTEM, SYSTEM_SET_BPK, key, key != null ? key.Length : 0);
        }

        /// <summary>Sets the device's clock to this computer's time.</summary>
        public void rtcUpdateDateTime()
        {
            DateTime now = DateTime.Now;
            byte[] data = { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            sendCommand(CMD_SYSTEM, SYSTEM_SET_RTC, data, data.Length);
        }

        public void firstDataSetKey(byte[] key)
        {
            sendCommand(CMD_SECURITY, SECURITY_FIRST_DATA_KEY, key, key.Length);
        }

        public void voltageSetKey(byte[] key)
        {
            sendCommand(CMD_SECURITY, SECURITY_VOLTAGE_KEY, key, key.Length);
        }

        public void voltageSetConfig(byte[] config)
        {
            sendCommand(CMD_SECURITY, SECURITY_VOLTAGE_CONFIG, config, config.Length, 10000);
        }

        public byte[] emsrWrite(int headType, byte[] inData, int inLength)
        {
            log.AppendLine("EW: " + Utils.HexToString(inData, 0, inLength));
            byte[] data = sendCommand(CMD_EMSR, headType, inData, inLength, 10000);
            log.AppendLine("ER: " + Utils.HexToString(data));
            return data;
        }
    }
}
