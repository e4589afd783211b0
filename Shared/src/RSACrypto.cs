/*
 * Turns a DER-encoded PKCS#1 RSA private key into an RSACryptoServiceProvider. DecodeRsaPrivateKey
 * checks the outer SEQUENCE header and the version INTEGER, then reads the eight INTEGER fields in
 * order. DecodeIntegerSize gives the length of each one, and AlignBytes left-pads each to the size
 * RSAParameterTraits gives for the modulus bit length. Any mismatch or exception makes it return
 * null.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;

namespace Shared
{
    public class RSACrypto
    {
        // -----  i n t 1 6  F R O M  i n t e g e r  -----
        // ---------------------------------------------------------------------
        public static int DecodeIntegerSize(BinaryReader rd)
        {
            byte byteValue;
            int count;

            byteValue = rd.ReadByte();
            if (byteValue != 0x02)        // indicates an ASN.1 integer value follows
                return 0;

            byteValue = rd.ReadByte();
            if (byteValue == 0x81)
            {
                count = rd.ReadByte();    // data size is the following byte
            }
            else if (byteValue == 0x82)
            {
                byte hi = rd.ReadByte();        // data size in next 2 bytes
                byte lo = rd.ReadByte();
                // With the 0x82 form, the two length bytes are big-endian, so they are swapped for
                // the little-endian BitConverter.
                count = BitConverter.ToUInt16(new byte[2] { lo, hi }, 0);
            }
            else
            {
                count = byteValue;            // we already have the data size
            }

            //Calculate the import data size (for 4096 bit alg.)
            while (rd.ReadByte() == 0x00)
            {
                count -= 1;
            }
            rd.BaseStream.Seek(-1, SeekOrigin.Current);
            return count;
        }


        // -----  A l i g n B y t e s  ------
        // ---------------------------------------------------------------------
        public static byte[] AlignBytes(byte[] inputBytes, int alignSize)
        {
            int inputBytesSize = inputBytes.Length;

            if ((alignSize != -1) && (inputBytesSize < alignSize))
            {
                byte[] buf = new byte[alignSize];
                for (int i = 0; i < inputBytesSize; ++i)
                {
                    buf[i + (alignSize - inputBytesSize)] = inputBytes[i];
                }
                return buf;
            }
            else
            {
                return inputBytes;		// Already aligned or alignment not required
            }
        }

        /*Decodes the private key*/
        public static RSACryptoServiceProvider DecodeRsaPrivateKey(byte[] privateKeyBytes)
        {
            MemoryStream ms = new MemoryStream(privateKeyBytes);
            BinaryReader rd = new BinaryReader(ms);

            try
            {
                byte byteValue;

                // ReadUInt16 is little-endian, so 0x8130 is the bytes 30 81: a SEQUENCE with a
                // 1-byte length. 0x8230 is a SEQUENCE with a 2-byte length. The length itself is
                // skipped.
                ushort twoBytes = rd.ReadUInt16();
                switch (twoBytes)
                {
                    case 0x8130:
                        rd.ReadByte(); // advance 1 byte
                        break;
                    case 0x8230:
                        rd.ReadInt16(); // advance 2 bytes
                        break;
                    default:
                        Debug.Assert(false);     // improper ASN.1 format
                        return null;
                }

                twoBytes = rd.ReadUInt16();
                // Bytes 02 01 followed by 00 are the INTEGER version 0.
                if (twoBytes != 0x0102)    // version number
                {
                    Debug.Assert(false);     // improper ASN.1 format, expected value of two for version number
                    return null;
                }
                byteValue = rd.ReadByte();
                if (byteValue != 0x00)
                {
                    Debug.Assert(false);
                    return null;
                }

                CspParameters cspParams = new CspParameters();
                cspParams.Flags = CspProviderFlags.NoFlags;
                // A fresh GUID names the key container, so each call gets its own container.
                cspParams.KeyContainerName = Guid.NewGuid().ToString().ToUpperInvariant();

                //Not supported under windws 2000
                if ((Environment.OSVersion.Version.Major < 5) || ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor < 1))) //win2000 or greater needed! xp
                    cspParams.ProviderType = 1;
                else
                    cspParams.ProviderType = 24;

                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);

                RSAParameters RSAparams = new RSAParameters();

                // The modulus is read first because its bit length sets the target sizes for all
                // the other fields.
                RSAparams.Modulus = rd.ReadBytes(DecodeIntegerSize(rd));

                RSAParameterTraits traits = new RSAParameterTraits(RSAparams.Modulus.Length * 8);

                RSAparams.Modulus = AlignBytes(RSAparams.Modulus, traits.size_Mod);
                RSAparams.Exponent = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_Exp);
                RSAparams.D = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_D);
                RSAparams.P = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_P);
                RSAparams.Q = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_Q);
                RSAparams.DP = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_DP);
                RSAparams.DQ = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_DQ);
                RSAparams.InverseQ = AlignBytes(rd.ReadBytes(DecodeIntegerSize(rd)), traits.size_InvQ);

                rsaProvider.ImportParameters(RSAparams);

                return rsaProvider;
            }
            catch (Exception)
            {
                Debug.Assert(false);
                return null;
            }
            finally
            {
                // Closing the reader also closes the MemoryStream, on success and on every error
                // path.
                rd.Close();
            }
        }
    }
}
