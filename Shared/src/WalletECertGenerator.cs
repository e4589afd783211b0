/*
 * Builds a fixed 256-byte certificate. The hash input holds a marker byte, the terminal ID, the
 * expiration date packed as BCD, the merchant serial, five fixed bytes, 256 public key bytes and a
 * closing byte, and that input is hashed with SHA-1. The certificate is 0x6A, the first 234 input
 * bytes, the 20-byte hash and 0xBC.
 */
using System.Security.Cryptography;

namespace Shared
{
    static class WalletECertGenerator
    {
        /// <summary>
        /// The fixed parts of the hash input take 263 bytes, which leaves 37 for terminal ID, date
        /// and serial combined before indexing throws.
        /// </summary>
        private const ushort HASH_CALC_LEN = 300;
        private const ushort CERT_LEN = 256;
        private const ushort SHA_LEN = 256;

        /// <summary>
        /// Generate an E-Cert
        /// </summary>
        /// <param name="publicKey">RSA public key as binary exponent</param>
        /// <param name="expirationDate">Expiration date, A INTEGER YYMMDD</param>
        /// <param name="terminalId">Terminal ID, an 8 byte array with ascii hex</param>
        /// <param name="serialNumber">Merchant serial number</param>
        /// <returns>The certificate bytes</returns>
        public static byte[] GenerateCert(byte[] publicKey, byte[] expirationDate, byte[] terminalId, byte[] serialNumber)
        {
            var sha1 = new SHA1CryptoServiceProvider();

            byte[] dataHash = new byte[HASH_CALC_LEN];
            byte[] cert = new byte[CERT_LEN];

            int n = 0;

            // Header magic
            dataHash[n++] = 0x0C;

            // Terminal ID
            for (int i = 0; i < terminalId.Length; i++)
            {
                dataHash[n++] = terminalId[i];
            }

            // Expiration Date
            for (int i = 0; i < expirationDate.Length; i++)
            {
                // Each byte, expected to be 0-99, becomes two BCD digits: 25 becomes 0x25.
                byte b = (byte)((expirationDate[i] / 10) << 4);
                b |= (byte)(expirationDate[i] % 10);
                dataHash[n++] = b;
            }

            // Merchant Serial number
            for (int i = 0; i < serialNumber.Length; i++)
            {
                dataHash[n++] = serialNumber[i];
            }

            dataHash[n++] = 0x01;
            dataHash[n++] = 0x01;
            dataHash[n++] = 0x01;

            dataHash[n++] = 0x00;

            dataHash[n++] = 0x01;

            for (int i = 0; i < 0x100; i++)
            {
                dataHash[n++] = publicKey[i];
            }

            dataHash[n++] = 0x03;

            byte[] hash = sha1.ComputeHash(dataHash, 0, n);

            n = 0;
            cert[n++] = 0x6A;
            // 1 + 234 + 20 + 1 fills CERT_LEN exactly; buffer bytes past n are zeros.
            for (int i = 0; i < 234; i++)
            {
                cert[n++] = dataHash[i];
            }
            for (int i = 0; i < 20; i++)
            {
                cert[n++] = hash[i];
            }
            cert[n++] = 0xBC;

            return cert;
        }
    }
}
