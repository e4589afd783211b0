using System;

namespace Shared
{
    /// <summary>The register value a CRC-16-CCITT starts from.</summary>
    public enum InitialCrcValue { Zeros = 0x0000, NonZero1 = 0xFFFF, NonZero2 = 0x1D0F }

    /// <summary>
    /// CRC-16-CCITT: polynomial 0x1021, most significant bit first, no final XOR.
    /// </summary>
    public class crc16ccit
    {
        private const ushort Polynomial = 0x1021;
        private readonly ushort initialValue;

        public crc16ccit(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
        }

        public ushort ComputeChecksum(byte[] bytes, int offset, int length)
        {
            ushort crc = initialValue;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= (ushort)(bytes[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
            }
            return crc;
        }
    }

    /// <summary>
    /// CRC tool of the maker's modules; CRC32 is the common CRC-32 (IEEE 802.3), which
    /// System.IO.Hashing computes.
    /// </summary>
    public class CRCTool
    {
        public enum CRCCode { CRC32 }

        private CRCCode code;

        public void Init(CRCCode code)
        {
            this.code = code;
        }

        public ulong crcbitbybitfast(byte[] data)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(data);
        }
    }

    /// <summary>
    /// The byte sizes of an RSA private key's parts for a modulus of the given bit length: the
    /// modulus and D take all of it, the primes and their exponents half; the public exponent is
    /// kept as it is (-1).
    /// </summary>
    public class RSAParameterTraits
    {
        public int size_Mod = -1;
        public int size_Exp = -1;
        public int size_D = -1;
        public int size_P = -1;
        public int size_Q = -1;
        public int size_DP = -1;
        public int size_DQ = -1;
        public int size_InvQ = -1;

        public RSAParameterTraits(int modulusLengthInBits)
        {
            size_Mod = size_D = (modulusLengthInBits + 7) / 8;
            size_P = size_Q = size_DP = size_DQ = size_InvQ = (size_Mod + 1) / 2;
        }
    }
}
