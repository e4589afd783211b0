/*
 * Builds DUKPT key serial numbers as byte arrays, each method following one layout of fixed prefix
 * bytes, identifier bytes and a zeroed counter area at the end, and also tells DUKPT and IPEK key
 * types apart from the others. Most methods return 10 bytes; ksnFixed12, ksnGeneric12, ksnANSI12
 * and ksnMyPinpad return 12. Hex text inputs go through stringToHex, which skips characters that
 * are not hex digits. Several layouts take identifier bytes from a SHA-256 hash of caller data, so
 * the same input always gives the same KSN. The methods share no state and can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Shared
{
    public class dukpt
    {
        /// <summary>
        /// True only for the four key types listed; any other type value gives false.
        /// </summary>
        public static bool isDUKPTKey(hsmKeyInfo key)
        {
            if (key.type == (int)Defines.KEY_TYPE.KEY_TYPE_TDES_DUKPT ||
                key.type == (int)Defines.KEY_TYPE.KEY_TYPE_TDES_IPEK ||
                key.type == (int)Defines.KEY_TYPE.KEY_TYPE_TDES_DATA_IPEK ||
                key.type == (int)Defines.KEY_TYPE.KEY_TYPE_AES_DUKPT) return true;
            return false;
        }

        /// <summary>
        /// Same type test as the hsmKeyInfo overload, so both have to change together when the set
        /// of DUKPT types changes.
        /// </summary>
        public static bool isDUKPTKey(HSM hsm, int keyIndex)
        {
            if (hsm.keyInfo[keyIndex].type == (int)Defines.KEY_TYPE.KEY_TYPE_TDES_DUKPT ||
                hsm.keyInfo[keyIndex].type == (int)Defines.KEY_TYPE.KEY_TYPE_TDES_IPEK ||
                hsm.keyInfo[keyIndex].type == (int)Defines.KEY_TYPE.KEY_TYPE_TDES_DATA_IPEK ||
                hsm.keyInfo[keyIndex].type == (int)Defines.KEY_TYPE.KEY_TYPE_AES_DUKPT) return true;
            return false;
        }

        // DUKPT - 2, AES DUKPT - 32
        public static byte[] ksnIPC_TGATE()
        {
            // A new array is built on each call, so a caller may change the bytes it gets without
            // affecting later calls.
            byte[] ksn = { 0x32, 0x01, 0x10, 0x00, 0x00, 0x00, 0, 0, 0, 0 };
            return ksn;
        }

        /// <summary>
        /// Convert hex string into byte array
        /// </summary>
        private static byte[] stringToHex(String str)
        {
            // Lower-casing first lets upper-case digits such as "A5" parse.
            str = str.Trim().ToLower();
            List<byte> data = new List<byte>();
            int parity = 0;
            byte dataByte = 0;
            char ch;
            for (int i = 0; i < str.Length; i++)
            {
                // Shifting before the check does no harm for a skipped character, because dataByte
                // is reset to zero there.
                dataByte <<= 4;
                ch = str[i];
                // Any other character drops a half-built byte: "12-34" gives 12 34, while "1-234"
                // gives only 23, losing the lone 1 and the trailing 4.
                if ((ch < '0' || ch > '9') && (ch < 'a' || ch > 'f'))
                {
                    parity = 0;
                    dataByte = 0;
                    continue;
                }
                if (ch >= '0' && ch <= '9') dataByte |= (byte)(ch - '0');
                else if (ch >= 'a') dataByte |= (byte)(ch - 'a' + 10);
                parity++;

                // Two nibbles make one byte, high nibble first, so "a5" gives 0xA5; an odd nibble
                // left at the end is discarded.
                if (parity == 2)
                {
                    data.Add(dataByte);
                    dataByte = 0;
                    parity = 0;
                }
            }
            return data.ToArray();
        }

        public static byte[] ksnFixed(string ksn)
        {
            if (ksn == null || ksn.Length == 0) throw new ArgumentException("KSN is invalid!");
            // An odd-length string gets a leading 'f' so that the digits pair from the right:
            // "12345" becomes "f12345", giving F1 23 45.
            if ((ksn.Length & 1) > 0) ksn = "f" + ksn;
            ksn = ksn.ToLower();
            byte[] val = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0, 0, 0 };
            byte[] data = stringToHex(ksn);
            int count = data.Length;
            if (count > 7) count = 7;
            // Parsed bytes are right-aligned in the first seven: "12345" gives FF FF FF FF F1 23
            // 45 00 00 00. With more than seven parsed bytes only the first seven are kept.
            Array.Copy(data, 0, val, 7 - count, count);
            return val;
        }

        public static byte[] ksnFixed12(string ksn)
        {
            if (ksn == null || ksn.Length == 0) throw new ArgumentException("KSN is invalid!");
            if ((ksn.Length & 1) > 0) ksn = "f" + ksn;
            ksn = ksn.ToLower();
            byte[] val = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0, 0, 0, 0 };
            byte[] data = stringToHex(ksn);
            int count = data.Length;
            if (count > 8) count = 8;
            // Same alignment over eight bytes followed by four zeros: "12345" gives FF FF FF FF FF
            // F1 23 45 00 00 00 00.
            Array.Copy(data, 0, val, 8 - count, count);
            return val;
        }

        /// <summary>
        /// Encode value to BCD
        /// </summary>
        private static byte[] encodeToBCD(ulong value, int nBytes)
        {
            byte[] tmp = new byte[nBytes];
            for (int i = 0; i < nBytes; i++)
            {
                // Two decimal digits per byte, the lowest at the end: 1234 with nBytes 3 gives 00
                // 12 34. Digits beyond 2*nBytes are lost.
                tmp[nBytes - i - 1] = (byte)(value % 10);
                value /= 10;
                tmp[nBytes - i - 1] |= (byte)((value % 10) << 4);
                value /= 10;
            }
            return tmp;
        }

        /// <summary>
        /// Master key (27258), 10 digits of SN number, counter (20 bits)
        /// </summary>
        public static byte[] ksnFenrera(string sn)
        {
            if (sn == null || sn.Length == 0) throw new Exception("Device needs to have serial number");
            byte[] ksn = new byte[10];
            ulong val = 27258;
            val *= 10000000000;
            // long.Parse throws unless sn is a decimal number. With val = 27258 * 10^10 + sn, the
            // serial fills the next ten digits: sn "1234567890" gives 272581234567890.
            val += (ulong)long.Parse(sn);
            // One more zero digit makes sixteen digits, 2725812345678900.
            val *= 10;
            // Sixteen digits fill eight BCD bytes, 27 25 81 23 45 67 89 00; bytes 8 and 9 of ksn
            // stay zero. A serial longer than ten digits makes seventeen digits, and the top one
            // is lost.
            byte[] data = encodeToBCD(val, 8);
            Array.Copy(data, ksn, data.Length);
            return ksn;
        }

        /// <summary>
        /// xxxxXXXXXXSRRRRRYYYYRRRRRRRRRR
        /// Y - Year, M - Month, W - day of week, X - user defined number, R - counter, S - serial number characters
        /// Can also contain letters
        /// </summary>
        private static string maskNumber(string mask, char maskChar, int number)
        {
            int start = mask.IndexOf(maskChar);
            int end = mask.LastIndexOf(maskChar);
            // Everything from the first to the last maskChar is replaced, other characters between
            // them included: "AXBX" with 5 gives "A005".
            if (start != -1)
            {
                int cnt = end - start + 1;
                mask = mask.Remove(start, cnt);
                string tmp = number.ToString("D" + cnt.ToString());
                // A number too long for the field keeps its lowest digits: 12345 in a three-wide
                // field gives "345".
                if (tmp.Length > cnt) tmp = tmp.Substring(tmp.Length - cnt);
                mask = mask.Insert(start, tmp);
            }
            return mask;

        }
        public static byte[] ksnMasked(string mask, int sn, int counter)
        {
            string ksn = "";

            // Year
            try
            {
                // YY takes the last two digits of the year, for example 24 for 2024. It runs
                // before Y so that "YY" is not read as two Y tokens.
                mask = mask.Replace("YY", (DateTime.Now.Year % 100).ToString("D2"));
            }
            catch
            {
                throw new FormatException("Invalid year");
            }
            try
            {
                // Every Y left over becomes the last digit of the year, for example 2024 gives
                // "4". Any Y in the mask is replaced, even one meant as a plain letter.
                mask = mask.Replace("Y", (DateTime.Now.Year % 100).ToString("D2").Substring(1));
            }
            catch
            {
                throw new FormatException("Invalid year");
            }

            // Month
            try
            {
                // MM becomes the two-digit month, for example "03" in March.
                mask = mask.Replace("MM", DateTime.Now.Month.ToString("D2"));
            }
            catch
            {
                throw new FormatException("Invalid month");
            }

            // Day of week
            try
            {
                // WW becomes the DayOfWeek value in two digits, from "00" for Sunday to "06" for
                // Saturday.
                mask = mask.Replace("WW", ((int)DateTime.Now.DayOfWeek).ToString("D2"));
            }
            catch
            {
                throw new FormatException("Invalid week");
            }

            // Serial number
            mask = maskNumber(mask, 'X', sn);
            mask = maskNumber(mask, 'R', counter);

            // SHA256 - device serial number
            int start = mask.IndexOf('S');
            // end is one past the last S, so end - start is the width of the S span.
            int end = mask.LastIndexOf('S') + 1;
            if (start != -1)
            {
                SHA256Managed crypt = new SHA256Managed();
                // The hash input is the decimal text of sn in ASCII, so the S characters depend
                // only on the serial number.
                byte[] val = crypt.ComputeHash(Encoding.ASCII.GetBytes(sn.ToString()));
                string tmp = Utils.HexToString(val);
                mask = mask.Substring(0, start) + tmp.Substring(0, end - start) + mask.Substring(end);
            }

            ksn = mask;
            // Keeps at most 18 characters, appends "000000", pads on the left with F up to 20 and
            // cuts to 20. A 10-character mask gives "FFFF" + mask + "000000", while an
            // 18-character mask keeps only "00" of the suffix.
            if (ksn.Length > 18) ksn = ksn.Substring(0, 18);
            ksn += "000000";
            while (ksn.Length < 20) ksn = "F" + ksn;
            if (ksn.Length > 20) ksn = ksn.Substring(0, 20);
            return Utils.StringToHex(ksn);
        }

        public static byte[] ksnCalrobex(int version, byte[] data)
        {
            // Layout: FF FF, the version as two big-endian bytes, three and a half bytes of the
            // SHA-256 of data, then zeros.
            byte[] ksn = new byte[10];
            int position = 0;
            // Identifier
            ksn[position++] = 0xFF;
            ksn[position++] = 0xFF;

            // Version
            ksn[position++] = (byte)(version >> 8);
            ksn[position++] = (byte)version;

            // Data
            using (SHA256 Sha256 = new SHA256Managed())
            {
                byte[] dataSha = Sha256.ComputeHash(data);
                ksn[position++] = dataSha[0];
                ksn[position++] = dataSha[1];
                ksn[position++] = dataSha[2];
                // Only the high nibble of the fourth hash byte is used, so its low nibble and
                // bytes 8 and 9 leave the lowest 20 bits clear.
                ksn[position++] = (byte)(dataSha[3] & 0xF0);
            }
            return ksn;
        }

        public static byte[] ksnGeneric(int version, byte[] data)
        {
            // Layout: FF FF, one version byte (its low 8 bits), hash bytes 0 to 3 at positions 3
            // to 6, and bytes 7 to 9 zero.
            byte[] ksn = new byte[10];
            int position = 0;
            // Identifier
            ksn[position++] = 0xFF;
            ksn[position++] = 0xFF;

            // Version
            ksn[position++] = (byte)version;

            // Data
            using (SHA256 Sha256 = new SHA256Managed())
            {
                byte[] dataSha = Sha256.ComputeHash(data);
                ksn[position++] = dataSha[0];
                ksn[position++] = dataSha[1];
                ksn[position++] = dataSha[2];
                ksn[position++] = dataSha[3];
            }
            return ksn;
        }

        public static byte[] ksnGeneric12(int version, byte[] data)
        {
            // The 12-byte form takes six hash bytes at positions 3 to 8 and leaves bytes 9 to 11
            // zero.
            byte[] ksn = new byte[12];
            int position = 0;

            // Identifier
            ksn[position++] = 0xFF;
            ksn[position++] = 0xFF;

            // Version
            ksn[position++] = (byte)version;

            // Data
            using (SHA256 Sha256 = new SHA256Managed())
            {
                byte[] dataSha = Sha256.ComputeHash(data);
                ksn[position++] = dataSha[0];
                ksn[position++] = dataSha[1];
                ksn[position++] = dataSha[2];
                ksn[position++] = dataSha[3];
                ksn[position++] = dataSha[4];
                ksn[position++] = dataSha[5];
            }

            return ksn;
        }

        private static byte[] validateKSN(byte[] ksn)
        {
            // Make sure the ksn is zero padded
            List<byte> val = new List<byte>();
            // Shorter input is padded on the left with 0xFF up to ten bytes; longer input keeps
            // only its first ten bytes.
            for (int i = 0; i < 10 - ksn.Length; i++) val.Add(0xff);
            for (int i = 0; val.Count < 10; i++) val.Add(ksn[i]);
            ksn = val.ToArray();

            // Clear trans counter
            ksn[9] = 0;
            ksn[8] = 0;
            ksn[7] &= 0xE0;

            return ksn;
        }

        public static byte[] ksnAnsiCounter(string id, int counter)
        {
            List<byte> ksn = new List<byte>();
            ksn.AddRange(Utils.StringToHex(id));
            // The five-bit shift keeps the counter above the low five bits of the third byte, and
            // only its low 19 bits survive: counter 3 gives 00 00 60.
            counter = counter << 5;
            ksn.Add((byte)(counter >> 16));
            ksn.Add((byte)(counter >> 8));
            ksn.Add((byte)counter);
            ksn.Add(0);
            ksn.Add(0);
            // A five-byte id makes exactly ten bytes; a four-byte id gets one leading FF from
            // validateKSN.
            return validateKSN(ksn.ToArray());
        }

        public static byte[] ksnMelnevik(int version, int terminalID)
        {
            byte[] ksn = new byte[10];
            int position = 0;

            // Version
            ksn[position++] = 0xFF;
            ksn[position++] = 0xFF;
            // The version takes three big-endian bytes, so its top 8 bits are dropped.
            ksn[position++] = (byte)(version >> 16);
            ksn[position++] = (byte)(version >> 8);
            ksn[position++] = (byte)version;

            // As in ksnAnsiCounter, only the low 19 bits of terminalID survive: 1 gives 00 00 20,
            // followed by two zero bytes.
            terminalID = terminalID << 5;
            ksn[position++] = (byte)(terminalID >> 16);
            ksn[position++] = (byte)(terminalID >> 8);
            ksn[position++] = (byte)terminalID;

            return ksn;
        }

        /// <summary>
        /// XXXXXXXYYYYYCCCC00000000
        /// X - Device serial number
        /// C - BDK test card number
        /// </summary>
        public static byte[] ksnSolrivex(uint serial, int bdkIndex)
        {
            byte[] ksn = new byte[10];

            // Device serial number
            ksn[0] = (byte)(serial >> 27);
            ksn[1] = (byte)(serial >> 19);
            ksn[2] = (byte)(bdkIndex >> 16);
            ksn[3] = (byte)(bdkIndex >> 8);
            ksn[4] = (byte)(bdkIndex);
            ksn[5] = (byte)(serial >> 11);
            ksn[6] = (byte)(serial >> 3);
            ksn[7] = (byte)(serial << 5);
            ksn[8] = 0;
            ksn[9] = 0;

            return ksn;
        }

        /// <summary>
        /// Option byte (development and factory flags, sales counter), fixed bytes, 24 bits of serial number
        /// </summary>
        public static byte[] ksnMyPinpad(uint serial, bool development, bool factory, int sales)
        {
            byte[] ksn = new byte[12];
            // development true, factory false and sales 5 give 0x85; only the low six bits of
            // sales are used.
            ksn[0] = (byte)((development ? 0x80 : 0x00) | (factory ? 0x40 : 0x00) | (sales & 0x3F));
            ksn[1] = 0;
            ksn[2] = 0x02;
            ksn[3] = 0x02;
            ksn[4] = 0x02;

            // The low 24 bits of serial go here big-endian, and bytes 8 to 11 stay zero.
            ksn[5] = (byte)(serial >> 16);
            ksn[6] = (byte)(serial >> 8);
            ksn[7] = (byte)serial;
            return ksn;
        }

        public static byte[] ksnQuanorio(int counter, string bdk, string customID)
        {
            byte[] ksn = new byte[10];

            // BDK
            byte[] bdkData = stringToHex(bdk);
            // bdk and customID must each parse to exactly two bytes, that is four hex digits, with
            // any separators skipped.
            if (bdkData.Length != 2) throw new ArgumentException("BDK invalid");
            byte[] customIDData = stringToHex(customID);
            if (customIDData.Length != 2) throw new ArgumentException("CustomID invalid");

            ksn[0] = bdkData[0];
            ksn[1] = bdkData[1];
            ksn[2] = customIDData[0];
            ksn[3] = customIDData[1];
            // Counter bits 3 to 26 fill bytes 4 to 6 and the low three bits go to the top of byte
            // 7: counter 9 gives byte 6 = 01 and byte 7 = 20.
            ksn[4] = (byte)(counter >> 19);
            ksn[5] = (byte)(counter >> 11);
            ksn[6] = (byte)(counter >> 3);
            ksn[7] = (byte)(counter << 5);
            ksn[8] = 0;
            ksn[9] = 0;

            return ksn;
        }
        /// <summary>
        /// KSI (Key Set Identifier) represents the first 10 nibbles 
        /// of the KSN for the TDES-DUKPT KSN Definition and the first 14 nibbles 
        /// for the AES-DUKPT KSN Definition.
        /// https://thalesgroup.com/sites/default/files/database/document/2017-06/ch4_dukpt_and_emv_apr_14.pdf
        /// </summary>
        public static byte[] ksnGlobalPayment(string ksi, byte[] data)
        {
            byte[] ksn = new byte[10];
            int position = 0;
            // KSI - 5 bytes
            byte[] ksidata = stringToHex(ksi);
            // The KSI must parse to exactly five bytes, that is ten hex digits.
            if (ksidata.Length != 5) throw new ArgumentException("KSI invalid");
            System.Array.Copy(ksidata, ksn, ksidata.Length);
            position += ksidata.Length;
            // Data
            using (SHA256 Sha256 = new SHA256Managed())
            {
                byte[] dataSha = Sha256.ComputeHash(data);
                ksn[position++] = dataSha[0];
                ksn[position++] = dataSha[1];
                // Only the top three bits of the third hash byte are used, so together with zero
                // bytes 8 and 9 the lowest 21 bits stay clear.
                ksn[position++] = (byte)(dataSha[2] & 0xE0);
            }
            return ksn;
        }

        /// <summary>
        /// http://www.paragoniam.com/ansix98_tdea_dukpt_usage_as1_xxxx_1995_.html
        /// IIN = MII (1) || BIN (2) || CID (1) || GID (1) || DID (5)
        /// 56 bits DID
        /// </summary>
        public static byte[] ksnANSI(string iin, string cid, string gid, string deviceID)
        {
            byte[] ksn = new byte[10];
            int position = 0;

            // Initial Identifier Number
            byte[] iinData = stringToHex(iin);
            // IIN, CID and GID are hex text of three, one and one bytes; deviceID is decimal, and
            // ulong.Parse throws on anything else.
            if (iinData.Length != 3) throw new ArgumentException("IIN invalid");

            // Client Identifier
            byte[] cidData = stringToHex(cid);
            if (cidData.Length != 1) throw new ArgumentException("CID invalid");

            // Group Identifier
            byte[] gidData = stringToHex(gid);
            if (gidData.Length != 1) throw new ArgumentException("GID invalid");

            // Device id
            ulong id = ulong.Parse(deviceID);

            ksn[position++] = iinData[0];
            ksn[position++] = iinData[1];
            ksn[position++] = iinData[2];
            ksn[position++] = cidData[0];
            ksn[position++] = gidData[0];

            // Keep lowest 19 bits and shift 5 bits
            id &= 0x7FFFF;
            id <<= 5;

            //Set DID
            ksn[position++] = (byte)((id >> 16) & 0xFF);
            ksn[position++] = (byte)((id >> 8) & 0xFF);
            ksn[position++] = (byte)(id & 0xFF);

            return ksn;
        }

        // 12 byte ksn version of ANSI
        public static byte[] ksnANSI12(string iin, string cid, string gid, string deviceID)
        {
            byte[] ksn = new byte[12];
            int position = 0;

            // Initial Identifier Number
            byte[] iinData = stringToHex(iin);
            if (iinData.Length != 3) throw new ArgumentException("IIN invalid");

            // Client Identifier
            byte[] cidData = stringToHex(cid);
            if (cidData.Length != 1) throw new ArgumentException("CID invalid");

            // Group Identifier
            byte[] gidData = stringToHex(gid);
            if (gidData.Length != 1) throw new ArgumentException("GID invalid");

            // Device id
            ulong id = ulong.Parse(deviceID);

            ksn[position++] = iinData[0];
            ksn[position++] = iinData[1];
            ksn[position++] = iinData[2];
            ksn[position++] = cidData[0];
            ksn[position++] = gidData[0];

            //Set DID
            ksn[position++] = (byte)((id >> 16) & 0xFF);
            ksn[position++] = (byte)((id >> 8) & 0xFF);
            ksn[position++] = (byte)(id & 0xFF);

            return ksn;
        }

        public static byte[] ksnKSID(string ksid, byte[] data)
        {
            byte[] ksn = new byte[10];
            int position = 0;
            byte[] ksidData = stringToHex(ksid);
            // Hash bytes fill the places after the KSID up to byte 7: a three-byte KSID gets five
            // hash bytes, and an eight-byte KSID gets none. Bytes 8 and 9 stay zero.
            if (ksidData.Length < 2) throw new ArgumentException("KSID invalid");
            System.Array.Copy(ksidData, ksn, ksidData.Length);
            position += ksidData.Length;

            using (SHA256 Sha256 = new SHA256Managed())
            {
                byte[] val = Sha256.ComputeHash(data);
                for (int i = 0; i < 8 - ksidData.Length; i++)
                {
                    ksn[position++] = val[i];
                }
            }

            return ksn;
        }
    }
}
