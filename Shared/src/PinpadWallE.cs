using System;

namespace Shared
{
    /// <summary>
    /// The maker's wallet pinpad: a pinpad that also gives its public key and serial number for a
    /// certificate, and takes the certificate and the keys and data that go with it.
    /// </summary>
    public class PinpadWallE : Pinpad
    {
        private const int CMD_WALLET = 0x50;
        private const int WALLET_GET_PUBLIC_KEY = 0x01;
        private const int WALLET_GET_SERIAL = 0x02;
        private const int WALLET_LOAD_CERTIFICATE = 0x03;
        private const int WALLET_LOAD_DATA = 0x04;

        private byte[] serialNumber;

        public PinpadWallE(SafeSerialPort port) : base(port)
        {
        }

        public void connect()
        {
            Connect();
        }

        public void disconnect()
        {
            Disconnect();
        }

        public byte[] getPublicKey()
        {
            return sendCommand(CMD_WALLET, WALLET_GET_PUBLIC_KEY, null, 0);
        }

        public byte[] getSerial(bool force)
        {
            if (serialNumber == null || force)
                serialNumber = sendCommand(CMD_WALLET, WALLET_GET_SERIAL, null, 0);
            return serialNumber;
        }

        public void loadCertificate(byte[] certificate)
        {
            sendCommand(CMD_WALLET, WALLET_LOAD_CERTIFICATE, certificate, certificate.Length, 10000);
        }

        /// <summary>
        /// The CA key's modulus, the certificate F and the F key's modulus, each with its length.
        /// </summary>
        public void loadAdditionalStuff(byte[] caModulus, byte[] certificateF, byte[] fModulus)
        {
            var data = new System.Collections.Generic.List<byte>();
            foreach (var block in new[] { caModulus, certificateF, fModulus })
                AddBlock(data, block);
            sendCommand(CMD_WALLET, WALLET_LOAD_DATA, data.ToArray(), data.Count, 10000);
        }
    }
}
