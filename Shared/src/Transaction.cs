/*
 * Turns a raw EMV/contactless TLV byte stream into a fixed-width text receipt. ToString and
 * ToString(int) call _ToString, which decodes tagData and prints summary fields taken from the
 * last occurrence of certain tags. It then splits the stream at 0xF1 markers into up to 20
 * transactions, and PrintTransaction renders the outcome (0xF0) and user-interface (DF8116) blocks
 * of each one. The per-tag helpers build labelled breakdowns with Separator and Center, so every
 * line's width depends on nChars. The krypka field is shared between calls: toStringDF8129 sets it
 * and later toStringDF8116 calls read it, so outcome blocks must be rendered before UI blocks for
 * it to take effect.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Shared
{
    /// <summary>
    /// Holds the raw tag data and an optional host response, and formats them into a receipt;
    /// formatting errors come back as the returned text instead of being thrown.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Set to true by toStringDF8129 when the status nibble is 0x0A and never cleared in this
        /// class. While true, toStringDF8116 forces the status byte to 0x02 and the hold time to 0
        /// for this instance and for every later rendering.
        /// </summary>
        bool krypka = false;
        /// <summary>
        /// Complete TLV stream read by _ToString. Every section of the receipt comes from this
        /// array, or from templates nested inside it.
        /// </summary>
        public byte[] tagData;
        /// <summary>
        /// Optional host reply. Only tag 0x8A is read from it, and a null or empty array prints
        /// "Online Response: N/A".
        /// </summary>
        public byte[] onlineResponse;
        /// <summary>
        /// Matched against the integer decoded from tag 0xC1 in _ToString. An absent tag leaves the
        /// value 0, which matches CL_RESULT_END_APPLICATION. A value that matches no case leaves
        /// the status text empty.
        /// </summary>
        public const int CL_RESULT_APPROVED = 0x00000800;   // 1<<11
        public const int CL_RESULT_DECLINED = 0x00000400;   // 1<<10
        public const int CL_RESULT_TRY_ANOTHER_INTERFACE = 0x00000100;  // 1<<8
        public const int CL_RESULT_END_APPLICATION = 0x00000000;
        public const int CL_RESULT_TRY_AGAIN = 0x00001000;
        /// <summary>
        /// Matched against the integer decoded from tag 0xC2. Codes 0x03 and 0x07 also set the
        /// signature-line flag, and any code without a case prints "N/A".
        /// </summary>
        private const int CL_CVM_ONLINE_PIN = 0x01;
        private const int CL_CVM_CONF_CODE_VERIFIED = 0x02;
        private const int CL_CVM_OBTAIN_SIGNATURE = 0x03;
        private const int CL_CVM_NO_CVM = 0x04;
        private const int CL_CVM_PLAINTEXT_PIN = 0x05;
        private const int CL_CVM_ENC_PIN = 0x06;
        private const int CL_CVM_PLAINTEXT_PIN_AND_SIG = 0x07;
        private const int CL_CVM_ENC_PIN_AND_SIG = 0x08;
        private const int CL_CVM_ENC_PIN_ONLINE = 0x01;

        /// <summary>
        /// Character width of every separator and centered banner. ToString(int) overwrites it, so
        /// the new width also applies to later ToString() calls.
        /// </summary>
        private int nChars = 70;    // width of printout

        public DateTime date = DateTime.Now;
        public List<String> userInterface = new List<string>();
        public Transaction() { nChars = 70; }
        /// <summary>
        /// Lets a caller pick the receipt width up front instead of passing it to ToString(int).
        /// </summary>
        public Transaction(int nChars) { this.nChars = nChars; }

        /// <summary>
        /// Renders the whole array as uppercase hex, two characters per byte; for example {0x9F,
        /// 0x06} becomes "9F06".
        /// </summary>
        static string decodeHexString(byte[] value)
        {
            return decodeHexString(value, 0, value.Length);
        }
        /// <summary>
        /// The offset and length are not range-checked; reading past the array throws, and ToString
        /// returns that exception as text.
        /// </summary>
        static string decodeHexString(byte[] value, int offset, int length)
        {
            // A null array yields an empty string instead of an exception.
            if (value == null) return "";

            const string hexchars = "0123456789ABCDEF";

            StringBuilder hexstring = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                // Writes the high nibble first, so 0xA5 appends 'A' and then '5'.
                hexstring.Append(hexchars[(value[offset + i] & 0xf0) >> 4]);
                hexstring.Append(hexchars[value[offset + i] & 0x0f]);
            }

            return hexstring.ToString();

        }
        /// <summary>
        /// Produces text only for a TLV tagged 0x9F06. A null TLV, or the 0x84 TLV that
        /// ToStringOutcomeData may pass in, yields an empty string.
        /// </summary>
        string toStringApplicationID(TLV appID)
        {
            StringBuilder str = new StringBuilder();

            if (appID != null && appID.tag == 0x00009F06)
            {
                string aid = decodeHexString(appID.data);
                string brand = "Unknown";
                // The brand checks run one after another with no else, and the listed strings are
                // all distinct, so at most one branch fires. An unlisted AID stays "Unknown".
                if (aid.Equals("B012345678") || aid.Equals("A0000000041010")) brand = "MasterCard";
                if (aid.Equals("A0000000043060")) brand = "Maestro";
                if (aid.Equals("B0000003241010") ||
                    aid.Equals("A000000324101001") ||
                    aid.Equals("A0000003241010")) brand = "Discover";
                if (aid.Equals("A0000000031010") ||
                    aid.Equals("A0000000999090") ||
                    aid.Equals("A00000999901")) brand = "Visa";
                str.Append(aid + " - " + brand);

            }

            return str.ToString();
        }
        /// <summary>
        /// The value is a list of service records. Each record is either wrapped in an 0xEB
        /// template, which is unwrapped one level, or is already a flat tag list. Only issuer-ID
        /// and loyalty-type tags are printed.
        /// </summary>
        string toStringDF81C906(TLV tag)
        {
            StringBuilder str = new StringBuilder();

            foreach (TLV rec in TLV.decodeTags(tag.data))
            {
                str.AppendLine();
                str.AppendLine("Service Record");
                str.AppendLine(Separator('*'));

                TLV[] tags = TLV.decodeTags(rec.data);
                // Only the first decoded tag is checked for the wrapper, and the code assumes each
                // record decodes to at least one tag.
                if (tags[0].tag == 0x000000EB)
                {
                    // Prints the wrapper's contents in hex before replacing tags with the
                    // unwrapped children, so the children are what the loop below scans.
                    str.AppendLine("Record Data: " + decodeHexString(tags[0].data));
                    tags = TLV.decodeTags(tags[0].data);
                }
                else
                {
                    str.AppendLine("Record Data: " + decodeHexString(rec.data));
                }

                str.AppendLine(Separator('-'));
                foreach (TLV t in tags)
                {
                    if (t.tag == 0x00DFC911)
                    {
                        str.AppendLine("Issuer ID: " + decodeHexString(t.data));
                    }
                    if (t.tag == 0x00DFC912)
                    {
                        str.Append("Loyalty Type: ");
                        // Joins the first three bytes into a 24-bit code; for example 00 6C 79
                        // gives 0x006C79, which is printed as Loyalty. Any bytes after the third
                        // are printed in hex after " | ". The value needs at least three bytes.
                        switch (t.data[0] << 16 | t.data[1] << 8 | t.data[2])
                        {
                            case 0x637573:
                                str.Append("637573 (cus) = Customer Record");
                                break;
                            case 0x006C79:
                                str.Append("006C79 (ly) = Loyalty");
                                break;
                            case 0x006F66:
                                str.Append("006F66 (of) = Offer");
                                break;
                            case 0x006763:
                                str.Append("006763 (gc) = Gift Card");
                                break;
                            case 0x00706C:
                                str.Append("00706C (pl) = PLC");
                                break;
                            default:
                                str.Append("Unknown");
                                break;
                        }
                        str.AppendLine(" | " + decodeHexString(t.data, 3, t.data.Length - 3));
                    }
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Decodes a fixed-layout error indicator. Byte 0 is the level-1 code, byte 1 level 2, byte
        /// 2 level 3, bytes 3–4 the status word and byte 5 the message code. At least six data
        /// bytes are needed, and a null indicator returns an empty string.
        /// </summary>
        string toStringDF8115(TLV errorInd, TLV appID)
        {
            StringBuilder str = new StringBuilder();

            // A running cursor through errorInd.data. Each section advances it by the number of
            // bytes it consumed.
            int i = 0;
            if (errorInd != null)
            {

                str.AppendLine();
                str.AppendLine("Error Indicator ERI (DF8115) - " + toStringApplicationID(appID));
                str.AppendLine(Separator('*'));
                str.AppendFormat("{0}\r\n", decodeHexString(errorInd.data));
                str.AppendLine();
                string description = "OK";
                // In a C# switch the position of default has no effect, so placing it first
                // changes nothing.
                switch (errorInd.data[i])
                {
                    default:
                        description = "UNKNOWN";
                        break;

                    case 0x00:
                        description = "OK";
                        break;
                    case 0x01:
                        description = "TIME OUT ERROR";
                        break;
                    case 0x02:
                        description = "TRANSMISSION ERROR";
                        break;
                    case 0x03:
                        description = "PROTOCOL ERROR";
                        break;
                }
                // Prints the raw byte next to its text, so an "UNKNOWN" code can still be read
                // from the receipt.
                str.AppendFormat("{0} - Level 1 - {1}\r\n", errorInd.data[i].ToString("X2"), description);
                i = i + 1;

                switch (errorInd.data[i])
                {
                    default:
                        description = "UNKNOWN";
                        break;

                    case 0x00:
                        description = "OK";
                        break;
                    case 0x01:
                        description = "CARD DATA MISSING";
                        break;
                    case 0x02:
                        description = "CAM FAILED";
                        break;
                    case 0x03:
                        description = "STATUS BYTES";
                        break;
                    case 0x04:
                        description = "PARSING ERROR";
                        break;
                    case 0x05:
                        description = "MAX LIMIT EXCEEDED";
                        break;
                    case 0x06:
                        description = "CARD DATA ERROR";
                        break;
                    case 0x07:
                        description = "MAGSTRIPE NOT SUPPORTED";
                        break;
                    case 0x08:
                        description = "NO PPSE";
                        break;
                    case 0x09:
                        description = "PPSE FAULT";
                        break;
                    case 0x0A:
                        description = "EMPTY CANDIDATE LIST";
                        break;
                    case 0x0B:
                        description = "IDS READ ERROR";
                        break;
                    case 0x0C:
                        description = "IDS WRITE ERROR";
                        break;
                    case 0x0D:
                        description = "IDS DATA ERROR";
                        break;
                    case 0x0E:
                        description = "IDS NO MATCHING AC";
                        break;
                    case 0x0F:
                        description = "TERMINAL DATA ERROR";
                        break;
                }
                str.AppendFormat("{0} - Level 2 - {1}\r\n", errorInd.data[i].ToString("X2"), description);
                i = i + 1;

                switch (errorInd.data[i])
                {
                    default:
                        description = "UNKNOWN";
                        break;

                    case 0x00:
                        description = "OK";
                        break;
                    case 0x01:
                        description = "TIME OUT";
                        break;
                    case 0x02:
                        description = "STOP";
                        break;
                    case 0x03:
                        description = "AMOUNT NOT PRESENT";
                        break;
                }
                str.AppendFormat("{0} - Level 3 - {1}\r\n", errorInd.data[i].ToString("X2"), description);
                i = i + 1;

                // Joins two bytes big-endian into the status word; 0x90 followed by 0x00 prints as
                // "9000".
                int status = (errorInd.data[i] << 8) | (errorInd.data[i + 1]);
                str.AppendFormat("{0} - SW12\r\n", status.ToString("X4"));
                i = i + 2;

                
                // Byte 5 uses the same message codes as the first byte of DF8116, though some of
                // the labels here differ.
                switch(errorInd.data[i])
                {
                    default:
                        description = "UNKNOWN";
                        break;
                    case 0xFF:
                        description = "N/A";
                        break;
                    case 0x17:
                        description = "CARD READ OK";
                        break;
                    case 0x21:
                        description = "TRY AGAIN";
                        break;
                    case 0x03:
                        description = "APPROVED";
                        break;
                    case 0x1A:
                        description = "APPROVED - SIGN";
                        break;
                    case 0x07:
                        description = "NOT AUTHORIZED";
                        break;
                    case 0x1C:
                        description = "ERROR - OTHER CARD";
                        break;
                    case 0x1D:
                        description = "INSERT CARD";
                        break;
                    case 0x20:
                        description = "SEE PHONE";
                        break;
                    case 0x1B:
                        description = "AUTHORISING – PLEASE WAIT";
                        break;
                    case 0x1E:
                        description = "CLEAR DISPLAY";
                        break;
                }
                str.AppendFormat("{0} - Message On Error - {1}\r\n", errorInd.data[i].ToString("X2"), description);
                i = i + 1;
            }
            return str.ToString();
        }

        /// <summary>
        /// Prints the record's size in bytes, then each direct child tag through TLV.ToString.
        /// Nested templates are not expanded.
        /// </summary>
        string toStringFF8105(TLV data) 
        {
            StringBuilder str = new StringBuilder();

            str.AppendLine("Data Record (FF8105): " + data.data.Length.ToString() + " bytes");
            str.AppendLine(Separator('*'));

            foreach (TLV t in TLV.decodeTags(data.data))
            {
                str.Append(t.ToString());
                str.AppendLine();
            }
            str.AppendLine();

            return str.ToString();
        }

        /// <summary>
        /// The header text is chosen by tag. A tag outside FF810A–FF810F would get an empty header,
        /// but both callers pass only that range.
        /// </summary>
        string toStringDataRecordContact(TLV data)
        {
            string header = "";

            switch(data.tag)
            {
                case 0xFF810A:
                    header = "Authorization Request";
                    break;
                case 0xFF810B:
                    header = "Financial Transaction Request";
                    break;
                case 0xFF810C:
                    header = "Financial Confirmation Request";
                    break;
                case 0xFF810D:
                    header = "Batch Data Capture";
                    break;
                case 0xFF810E:
                    header = "OFFLINE ADVICE";
                    break;
                case 0xFF810F:
                    header = "REVERSAL";
                    break;
            }

            StringBuilder str = new StringBuilder();

            str.AppendLine(header);
            str.AppendLine(Separator('*'));

            foreach (TLV t in TLV.decodeTags(data.data))
            {
                str.Append(t.ToString());
                str.AppendLine();
            }
            str.AppendLine();

            return str.ToString();
        }

        /// <summary>
        /// Builds an FF8101 template that wraps a fixed set of primitive tags, in the torn-record
        /// shape that toStringFF8106 breaks down.
        /// </summary>
        TLV MakeTornRecord()
        {
            List<TLV> tags = new List<TLV>();
            tags.Add(TLV.tlvWithHexString(0x0000005A, "5413339000001513"));
            tags.Add(TLV.tlvWithHexString(0x00000095, "0000000000"));
            tags.Add(TLV.tlvWithHexString(0x0000009A, "150708"));
            tags.Add(TLV.tlvWithHexString(0x0000009C, "00"));
            tags.Add(TLV.tlvWithHexString(0x00005F2A, "0978"));
            tags.Add(TLV.tlvWithHexString(0x00005F34, "01"));
            tags.Add(TLV.tlvWithHexString(0x00009F02, "000000001000"));
            tags.Add(TLV.tlvWithHexString(0x00009F03, "000000000000"));

            return TLV.tlvWithData(0x00FF8101, TLV.encodeTags(tags.ToArray()));
        }

        /// <summary>
        /// Makes three passes over the child tags, so torn records print first, then error
        /// indicators, then everything else, whatever order the input has.
        /// </summary>
        string toStringFF8106(TLV discretionary, TLV appid)
        {
            StringBuilder str = new StringBuilder();

            str.AppendLine("Discretionary Data (FF8106)");
            str.AppendLine(Separator('*'));

            TLV[] tags = TLV.decodeTags(discretionary.data);

            foreach (TLV t in tags)
            {
                if (t.tag == 0x00FF8101)
                {
                    str.AppendLine("\r\nTorn Record (FF8101)");
                    str.AppendLine(Separator('*'));

                    TLV[] tlvs = TLV.decodeTags(t.data);
                    foreach (TLV t2 in tlvs)
                    {
                        str.AppendLine(t2.ToString());
                    }
                    str.AppendLine(Separator('*'));
                }
            }

            foreach(TLV t in tags)
            {   
                if (t.tag == 0x00DF8115)
                {
                    // Passes the application ID found by the caller so the error heading can name
                    // the AID and brand.
                    str.Append(toStringDF8115(t, appid));
                    str.AppendLine();
                }
            }

            foreach(TLV t in tags)
            {
                // Leaves out the two tags handled above so that none of them prints twice.
                if (t.tag != 0x00FF8101 && t.tag != 0x00DF8115)
                {
                    str.AppendLine(t.ToString());
                }
            }

            str.AppendLine();

            return str.ToString();
        }
        /// <summary>
        /// Decodes an eight-byte outcome parameter set. The bytes are, in order: status, start
        /// type, online response, CVM, bitmap, interface/mode, field-off time and removal timeout.
        /// Fewer bytes make an index throw. A null outcome returns an empty string.
        /// </summary>
        public string toStringDF8129(TLV outcome)
        {
            StringBuilder str = new StringBuilder();

            if (outcome != null)
            {
                int i = 0;

                str.AppendLine("Outcome Parameter Set OPS (DF8129)");
                str.AppendLine(Separator('*'));
                str.AppendFormat("{0}\r\n", decodeHexString(outcome.data));
                str.AppendLine();
                string description = "OK";
                // Only the high nibble is classified; for example 0x30 shifts to 3, which is
                // ONLINE REQUEST.
                switch (outcome.data[i] >> 4)
                {
                    default: description = "UNKNOWN"; break;
                    case 0x0F: description = "N/A"; break;
                    case 0x01: description = "APPROVED"; break;
                    case 0x02: description = "DECLINED"; break;
                    case 0x03: description = "ONLINE REQUEST"; break;
                    case 0x04: description = "END APPLICATION"; break;
                    case 0x05: description = "SELECT NEXT"; break;
                    case 0x06: description = "TRY ANOTHER INTERFACE"; break;
                    case 0x07: description = "TRY AGAIN"; break;
                    case 0x08: description = "END APPLICATION - COMMUNICATION ERROR"; break;
                    case 0x09: description = "END APPLICATION - ON-DEVICE CVM"; break;
                    // This is the only place that sets krypka. The flag changes how every later
                    // DF8116 block on this instance is printed.
                    case 0x0A: description = "END APPLICATION - CANDIDATE LIST"; krypka = true;  break;
                }
                str.AppendFormat("{0} - Txn Status - {1}\r\n", outcome.data[i].ToString("X2"), description);
                i = i + 1;

                switch (outcome.data[i] >> 4)
                {
                    default: description =  "UNKNOWN"; break;
                    case 0x0f: description = "N/A"; break;
                    case 0x00: description = "A"; break;
                    case 0x01: description = "B"; break;
                    case 0x02: description = "C"; break;
                    case 0x03: description = "D"; break;
                }
                str.AppendFormat("{0} - Start Type - {1}\r\n", outcome.data[i].ToString("X2"), description);
                i = i + 1;

                // Only the 0xF_ pattern is recognised here; any other high nibble prints
                // "UNKNOWN".
                switch(outcome.data[i] >> 4)
                {
                    default: description = "UNKNOWN"; break;
                    case 0x0F: description = "N/A"; break;
                }
                str.AppendFormat("{0} - Online Response - {1}\r\n", outcome.data[i].ToString("X2"), description);
                i = i + 1;

                switch (outcome.data[i] >> 4)
                {
                    default: description = "UNKNOWN"; break;
                    case 0x0F: description = "N/A"; break;
                    case 0x00: description = "NO CVM"; break;
                    case 0x01: description = "OBTAIN SIGNATURE"; break;
                    case 0x02: description = "ONLINE PIN"; break;
                    case 0x03: description = "CONFIRMATION CODE VERIFIED "; break;
                }
                str.AppendFormat("{0} - CV Method Performed - {1}\r\n", outcome.data[i].ToString("X2"), description);
                i = i + 1;

                // Tests five flag bits (0x80 down to 0x08) independently and ignores the low three
                // bits. The restart message and status lines are fixed text and are not read from
                // the data.
                str.AppendFormat("{0} - OPS Bitmap\r\n", outcome.data[i].ToString("X2"));
                if ((outcome.data[i] & 0x80) > 0)
                    str.Append("UI Request on Outcome Present- YES\r\n");
                else
                    str.Append("UI Request on Outcome Present- NO\r\n");

                if ((outcome.data[i] & 0x40) > 0)
                {
                    str.Append("UI Request on Restart Present - YES\r\n");
                    str.Append("UI Request on Restart Message ID: 21 (Present Card Again)\r\n");
                    str.Append("UI Request on Restart Status: Ready to Read\r\n");
                }
                else
                    str.Append("UI Request on Restart Present- NO\r\n");

                if ((outcome.data[i] & 0x20) > 0)
                    str.Append("Data Record Present - YES\r\n");
                else
                    str.Append("Data Record Present - NO\r\n");

                if ((outcome.data[i] & 0x10) > 0)
                    str.Append("Discretionary Data Present - YES\r\n");
                else
                    str.Append("Discretionary Data Present  - NO\r\n");

                if ((outcome.data[i] & 0x08) > 0)
                    str.Append("Receipt: YES\r\n");
                else
                    str.Append("Receipt: N/A\r\n");
  
                i = i + 1;

                // One byte holds two fields. Its high nibble picks N/A or CHIP CARD, and its low
                // nibble picks the transaction mode below, so the cursor advances only after both
                // are printed.
                switch (outcome.data[i] >> 4)
                {
                    default: description = "CHIP CARD"; break;
                    case 0x0f: description = "N/A"; break;
                }
                str.AppendFormat("{0} - Alternate Interface Preference - {1}\r\n", outcome.data[i].ToString("X2"), description);

                switch (outcome.data[i] & 0x0f)
                {
                    case 0x00: description = "Legacy Card"; break;
                    case 0x01: description = "EMV Card"; break;
                    case 0x02: description = "MSR Card"; break;
                    case 0x03: description = "Undefined"; break;
                    default: description =  "N/A"; break;
                }
                str.AppendFormat("{0} - Transaction Mode - {1}\r\n", outcome.data[i].ToString("X2"), description);
                i = i + 1;

                // 0xFF means not applicable. Any other value is a count of 100 ms units, so 0x05
                // prints "500ms".
                if (outcome.data[i] == 0xff) 
                { 
                    description = "N/A"; 
                }
                else
                {
                    description = (outcome.data[i] * 100).ToString() + "ms";
                }
                str.AppendFormat("{0} - Field Off Detection - {1}\r\n", outcome.data[i].ToString("X2"), description);
                i = i + 1;

                // The last byte is shown raw, without a decoded meaning, and the cursor is not
                // advanced after it.
                str.AppendFormat("{0} - Removal Timeout\r\n", outcome.data[i].ToString("X2"));

            }

            return str.ToString();
        }
        /// <summary>
        /// Decodes a 22-byte user-interface request. Byte 0 is the message ID, byte 1 the status,
        /// bytes 2–4 the hold time, 5–12 the language, 13 the value qualifier, 14–19 the value and
        /// 20–21 the currency code. When header is true the block is framed as a MESSAGE SIGNAL
        /// banner.
        /// </summary>
        string toStringDF8116(TLV ui, bool header)
        {
            StringBuilder str = new StringBuilder();

            if (header)
            {
                str.AppendLine(Separator('='));
                str.AppendLine(Center("MESSAGE SIGNAL", '='));
                str.AppendLine(Separator('='));
            }

            str.Append("User Interface Request Data OPS (DF8116)\r\n");
            str.AppendLine(Separator('*'));
            str.AppendFormat("{0}\r\n", decodeHexString(ui.data));
            str.AppendLine();
            string description = "OK";
            int i = 0;

            switch (ui.data[i])
            {
                default: description = "UNKNOWN"; break;
                case 0xFF: description = "N/A"; break;
                case 0x17: description = "CARD READ OK"; break;
                case 0x21: description = "PRESENT CARD AGAIN"; break;
                case 0x03: description = "APPROVED"; break;
                case 0x1A: description = "APPROVED - SIGN"; break;
                case 0x07: description = "NOT AUTHORIZED"; break;
                case 0x1C: description = "INSERT, SWIPE, OR TRY ANOTHER CARD"; break;
                case 0x1D: description = "INSERT CARD"; break;
                case 0x20: description = "SEE PHONE"; break;
                case 0x1B: description = "AUTHORISING, PLEASE WAIT"; break;
                case 0x1E: description = "CLEAR DISPLAY"; break;
                case 0x09: description = "PLEASE ENTER YOUR PIN"; break;
            }
            str.AppendFormat("{0} - UI Request on Outcome Message Identifier - {1}\r\n", ui.data[i].ToString("X2"), description);
            i = i + 1;
            // Writes into the TLV's own data, not a copy, so the forced status stays in the array
            // after this call returns.
            if (krypka) ui.data[i] = 0x02;
            switch (ui.data[i])
            {
                default: description = "UNKNOWN"; break;
                case 0x00: description = "NOT READY"; break;
                case 0x01: description = "IDLE"; break;
                case 0x02: description = "READY TO READ"; break;
                case 0x03: description = "PROCESSING"; break;
                case 0x04: description = "CARD READ SUCCESSFULLY"; break;
                case 0x05: description = "PROCESSING ERROR"; break;
                case 0x07: description = "COMMUNICATION ERROR"; break;
                case 0xff: description = "N/A"; break;
            }
            str.AppendFormat("{0} - UI Request on Outcome Status - {1}\r\n", ui.data[i].ToString("X2"), description);
            i = i + 1;

            // Reads the three hold-time bytes as decimal digits of their hex text. For example 00
            // 00 13 gives "000013", which becomes 13 and prints as 1300ms. This assumes every
            // nibble is 0–9.
            string s = decodeHexString(ui.data, i, 3);
            int x = 0;
            foreach (char c in s)
            {
                x *= 10;
                x += c - '0';
            }
            if (krypka) x = 0;
            str.AppendFormat("{0} - UI Request on Outcome Message Hold Time - {1}ms\r\n", s, x * 100);
            i += 3;

            // The language preference is printed twice, both times as raw hex; it is not converted
            // to characters.
            str.AppendFormat("{0} - Language Preference - {1}\r\n", decodeHexString(ui.data, i, 8), decodeHexString(ui.data, i, 8));
            i += 8;

            // Only the high nibble of the qualifier byte is classified.
            switch (ui.data[i] >> 4)
            {
                default: description = "UNKNOWN"; break;
                case 0x00: description = "NONE"; break;
                case 0x01: description = "AMOUNT"; break;
                case 0x02: description = "BALANCE"; break;
            }
            str.AppendFormat("{0} - Value Qualifier - {1}\r\n", ui.data[i].ToString("X2"), description);
            i = i + 1;

            str.AppendFormat("{0} - Value\r\n", decodeHexString(ui.data, i, 6));
            i += 6;
            str.AppendFormat("{0} - Currency Code\r\n", decodeHexString(ui.data, i, 2));
            i += 2;

            if (header)
            {
                str.AppendLine(Separator('='));
                str.AppendLine();
            }

            return str.ToString();
        }

        /// <summary>
        /// Walks a tag tree depth-first with one space of indent per level. Constructed tags print
        /// their tag number followed by ':' and then recurse into their children. ident is passed
        /// by ref, so the ++ before the children and the -- after them must stay paired, or later
        /// siblings would print at the wrong depth.
        /// </summary>
        private void ToStringTagTree(StringBuilder receipt, TLV tag, ref int ident)
        {
            for (int i = 0; i < ident; i++)
                receipt.Append(' ');

            if (tag.IsConstructed)
            {
                receipt.AppendLine(tag.tag.ToString("X") + ":");
                ident++;
                foreach (TLV subTag in TLV.decodeTags(tag.data))
                {
                    ToStringTagTree(receipt, subTag, ref ident);
                }
                ident--;
            }
            else
            {
                receipt.AppendLine(tag.ToString());
            }

        }

        /// <summary>
        /// Prints a banner, then the full nested tree of the given bytes, starting at indent depth
        /// 0.
        /// </summary>
        private string ToStringAppleVAS(byte[] data)
        {
            StringBuilder str = new StringBuilder();

            str.AppendLine();
            str.AppendLine(Separator('='));
            str.AppendLine(Center("APPLE VAS", '='));
            str.AppendLine(Separator('='));

            TLV[] tags = TLV.decodeTags(data);

            int ident = 0;
            foreach (TLV t in tags)
            {
                ToStringTagTree(str, t, ref ident);
            }
            return str.ToString();
        }


        /// <summary>
        /// Renders one 0xF0 outcome template. It finds an application ID, sends each known tag to
        /// its decoder in input order, then prints every other tag raw. Marker and wrapper tags
        /// (F0, F1, EB, DF81C906) are left out of the raw pass.
        /// </summary>
        private string ToStringOutcomeData(byte[] data) 
        {
            StringBuilder str = new StringBuilder();

            str.AppendLine();
            str.AppendLine(Separator('='));
            str.AppendLine(Center("OUT SIGNAL", '='));
            str.AppendLine(Separator('='));

            TLV[] tags = TLV.decodeTags(data);

            TLV appid = null;
            foreach (TLV a in tags)
            {
                // The first 0x9F06 or 0x84 tag wins because of the break. If neither is present,
                // appid stays null and the error headings carry no AID text.
                if (a.tag == 0x00009F06 || a.tag == 0x84)
                {
                    appid = a;
                    break;
                }
            }

            // The tag tests are mutually exclusive, so each tag is decoded by at most one helper.
            // Decoding happens in the order the tags appear.
            for (int i = 0; i < tags.Length; i++)
            {
                if (tags[i].tag == 0x00DF8129)
                {
                    str.Append(toStringDF8129(tags[i]));
                    str.AppendLine();
                }
                if (tags[i].tag == 0x00DF8115)
                {
                    str.Append(toStringDF8115(tags[i], appid));
                    str.AppendLine();
                }
                if (tags[i].tag == 0x00FF8105)
                {
                    str.Append(toStringFF8105(tags[i]));
                    str.AppendLine();
                }
                if (tags[i].tag >= 0xFF810A && tags[i].tag <= 0xFF810F)
                {
                    str.Append(toStringDataRecordContact(tags[i]));
                    str.AppendLine();
                }
                if (tags[i].tag == 0x00FF8106)
                {
                    str.Append(toStringFF8106(tags[i], appid));
                    str.AppendLine();
                }
                if (tags[i].tag == 0x00DF8116)
                {
                    str.Append(toStringDF8116(tags[i], false));
                    str.AppendLine();
                }
            }

            // This exclusion list must stay in step with the dispatch above, or a decoded tag
            // would also be printed raw.
            foreach (TLV t in tags)
            {
                if (t.tag != 0x00DF8129 && t.tag != 0x00DF8115 && 
                    t.tag != 0x00FF8105 && t.tag != 0x00FF8106 && 
                    (t.tag < 0xFF810A || t.tag > 0xFF810F) &&
                    t.tag != 0x000000F0 && t.tag != 0x000000F1 && 
                    t.tag != 0x000000EB && t.tag != 0xDF81C906)
                {
                    str.Append(t.ToString());
                    str.AppendLine();
                }
            }
            str.AppendLine(Separator('='));
            str.AppendLine();
            str.AppendLine();
            str.AppendLine();

            return str.ToString();
        }

        /// <summary>
        /// Pads the left with (nChars − text length − 2) / 2 separators, adds " text ", then fills
        /// up to nChars. With nChars 70 and "OUT SIGNAL" (10 characters) that gives 29 + 12 + 29 =
        /// 70. Text longer than nChars − 2 gets no padding and makes a line wider than nChars.
        /// </summary>
        private string Center(string text, char separator)
        {
            StringBuilder builder = new StringBuilder(nChars);
            for (int i = 0; i < (nChars - text.Length - 2) / 2; i++) builder.Append(separator);
            builder.Append(" " + text + " ");
            for (int i = builder.Length; i < nChars; i++) builder.Append(separator);

            return builder.ToString();
        }
        /// <summary>
        /// Returns a line of exactly nChars copies of the character; a width of zero or less gives
        /// an empty string.
        /// </summary>
        private string Separator(char separator)
        {
            StringBuilder builder = new StringBuilder(nChars);
            for (int i = 0; i < nChars; i++) builder.Append(separator);

            return builder.ToString();
        }

        /// <summary>
        /// Any exception while formatting is returned as its text, so a malformed tag stream shows
        /// up in the output instead of being thrown to the caller.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return _ToString();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Stores the width in the field before formatting, so it stays in effect for later calls.
        /// </summary>
        public string ToString(int nChars)
        {
            try
            {
                this.nChars = nChars;
                return _ToString();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Counts 0xF1 markers as it scans. Tags after the ntransaction-th marker and before the
        /// next one make up that transaction. Tags before the first marker have count 0 and never
        /// match, since callers start at 1. A transaction with no tags gives an empty string.
        /// </summary>
        private string PrintTransaction(TLV[] tags, int ntransaction)
        {
            List<TLV> transaction = new List<TLV>();
            StringBuilder str = new StringBuilder();

            int count = 0;
            foreach (TLV tlv in tags)
            {
                if (tlv.tag == 0x000000F1)
                {
                    count++;
                }
                else if (count == ntransaction)
                    transaction.Add(tlv);
            }
            if (transaction.Count > 0)
            {
                str.AppendLine();
                str.AppendLine(Center("Start Transaction " + ntransaction.ToString(), '-'));
                foreach (TLV tlv in transaction)
                {
                    // All outcome templates print before any UI request. That order lets a krypka
                    // flag set while decoding the outcome affect the DF8116 blocks printed after
                    // it.
                    if (tlv.tag == 0x000000F0)
                    {
                        str.Append(ToStringOutcomeData(tlv.data));
                    }
                }
                foreach (TLV tlv in transaction)
                {
                    if (tlv.tag == 0x00DF8116)
                    {
                        str.Append(toStringDF8116(tlv, true));
                    }
                }
                str.AppendLine(Center("End Transaction " + ntransaction.ToString(), '-'));
            }
            return str.ToString();
        }

        private string _ToString()
        {
            StringBuilder str = new StringBuilder();

            // Summary fields below use findLastTag, so when a tag repeats, its last occurrence in
            // the stream is the one shown.
            TLV[] tlv = TLV.decodeTags(tagData);

            // The date line is printed only when both the date tag and the time tag are present.
            if (TLV.findLastTag(0x9a, tlv) != null && TLV.findLastTag(0x9f21, tlv) != null )
            {
                str.AppendFormat("Date: {0} {1}\r\n", EMVHelper.decodeDateString(TLV.findLastTag(0x9a, tlv).data), EMVHelper.decodeTimeString(TLV.findLastTag(0x9f21, tlv).data));
                str.AppendLine(Separator('*'));
                str.AppendLine();
            }

            // Stays 0 when tag 0xC1 is absent, which the switch then reports as END APPLICATION.
            int clRes = 0;
            if (TLV.findLastTag(0xc1, tlv) != null)
                clRes = EMVHelper.decodeInt(TLV.findLastTag(0xc1, tlv).data);
                
                
            string clResStr = "";
            switch (clRes)
            {
                case CL_RESULT_APPROVED:
                    clResStr = "APPROVED";
                    break;

                case CL_RESULT_DECLINED:
                    clResStr = "DECLINED";
                    break;

                case CL_RESULT_TRY_ANOTHER_INTERFACE:
                    clResStr = "TRY ANOTHER INTERFACE";
                    break;

                case CL_RESULT_END_APPLICATION:
                    clResStr = "END APPLICATION";
                    break;
            }

            str.AppendFormat("Txn Status: {0}\r\n", clResStr);

            // The host result counts as approved only when the first two bytes of tag 0x8A are
            // both 0x30. The hex text is printed with the verdict appended, and the tag needs at
            // least two bytes.
            if (onlineResponse != null && onlineResponse.Length > 0)
            {
                string strHostResp = "Unknown";
                TLV[] tlv_hr = TLV.decodeTags(onlineResponse);
                TLV tlv_hr41 = TLV.findLastTag(0x008A, tlv_hr);
                if (tlv_hr41 != null)
                {
                    strHostResp = decodeHexString(tlv_hr41.data);
                    if (tlv_hr41.data[0] == 0x30 && tlv_hr41.data[1] == 0x30)
                        strHostResp = strHostResp + " APPROVED";
                    else
                        strHostResp = strHostResp + " DECLINED";
                }
                str.AppendFormat("Online Response: {0}\r\n", strHostResp);
            }
            else
                str.AppendFormat("Online Response: N/A\r\n");

            // Extract CVM
            string cvmResult = "N/A";
            bool receipt = false;

            // The CVM line appears only when tag 0xC2 is present. Without it, receipt stays false
            // and no signature line is printed.
            if (TLV.findLastTag(0xc2, tlv) != null)
            {
                int iCVM = EMVHelper.decodeInt(TLV.findLastTag(0xc2, tlv).data);
                switch (iCVM)
                {
                    case CL_CVM_ONLINE_PIN:
                        cvmResult = "Online Enciphered PIN";
                        break;

                    case CL_CVM_CONF_CODE_VERIFIED:
                        cvmResult = "Confirmation Code Verified";
                        break;

                    case CL_CVM_OBTAIN_SIGNATURE:
                        cvmResult = "Obtain Signature";
                        receipt = true; // Trigger signature panel
                        break;

                    case CL_CVM_NO_CVM:
                        cvmResult = "No CVM";
                        break;

                    case CL_CVM_PLAINTEXT_PIN:
                        cvmResult = "Offline Plaintext PIN";
                        break;

                    case CL_CVM_ENC_PIN:
                        cvmResult = "Offline Enciphered PIN";
                        break;

                    case CL_CVM_PLAINTEXT_PIN_AND_SIG:
                        cvmResult = "Offline Plaintext PIN And Signature";
                        receipt = true; // Trigger signature panel
                        break;
                }

                str.AppendFormat("CVM: {0}\r\n", cvmResult);
            }
            // Tries transactions 1 through 20. Any that do not exist add nothing, and content
            // after a twenty-first marker is not printed.
            for (int i = 1; i <= 20; i++) str.Append(PrintTransaction(tlv, i));
            str.AppendLine();
            str.AppendLine();
            str.AppendLine();

            // The amount comes from tag 9F02, with the decimal exponent taken from tag 5F36 and
            // defaulting to 2. The hex string "000000001000" parses to 1000, and with exponent 2
            // it prints as "10.00".
            TLV tlv_aa = TLV.findLastTag(0x9f02, tlv);
            if (tlv_aa != null && tlv_aa.data != null && tlv_aa.data.Length > 0)
            {
                int iExponent = 2;
                TLV tlv_ex = TLV.findLastTag(0x5F36, tlv);
                if (tlv_ex != null)
                {
                    iExponent = (int)tlv_ex.IntValue;
                }
                ulong amount = ulong.Parse(EMVHelper.decodeNib(tlv_aa.data));
                ulong cent = 0;
                if (iExponent == 0)
                    str.AppendLine("Amount: " + amount.ToString());
                else
                {
                    ulong devisor = 10;
                    // Starts at 10 and multiplies iExponent − 1 more times, giving 10^iExponent;
                    // exponent 2 gives 100.
                    for (int i = 0; i < iExponent - 1; i++)
                    {
                        devisor *= 10;
                    }
                    cent = amount % devisor;
                    amount = amount / devisor;
                    // The D format pads the fractional part to iExponent digits, so 5 cents with
                    // exponent 2 prints as "05".
                    str.AppendLine("Amount: " + amount.ToString() + "." + cent.ToString("D" + iExponent.ToString()));
                }
            }
    

            TLV tlv_track1 = TLV.findLastTag(0xD3, tlv);
            string track1data = null;
            if (tlv_track1 != null) {
                track1data = EMVHelper.decodeASCII(tlv_track1.data);
            }

            TLV tlv_track2 = TLV.findLastTag(0xD4, tlv);
            string track2data = null;
            if (tlv_track2 != null)
            {
                track2data = EMVHelper.decodeASCII(tlv_track2.data);
            }


            // Either track string may be null when its tag is absent. Name, expiry and PAN are
            // printed only when the parsed card has them.
            FinancialCard card = EMVHelper.ProcessFinancialCard(track1data, track2data);
            if (card != null)
            {
                if (!String.IsNullOrEmpty(card.name))
                {
                    str.AppendLine("Name: " + card.name);
                }
                if (card.expMonth != 0 && card.expYear != 0)
                {
                    str.AppendLine("Expires: " + card.expMonth.ToString() + "/" + card.expYear.ToString());
                }
                if (!String.IsNullOrEmpty(card.pan))
                {
                    str.AppendLine("PAN: " + card.pan);
                }
            }

            // Decrypts the PIN block with Triple DES and no padding, so the block length must be a
            // multiple of eight bytes. Only an asterisk per PIN digit is printed. Any failure
            // skips the PIN line without interrupting the rest of the receipt.
            TLV tlvPINBlock = TLV.findLastTag(0x000000C3, tlv);
            if (tlvPINBlock != null)
            {
                try
                {
                    byte[] pinKey = new byte[16]; // placeholder: PIN block decryption key

                    System.Security.Cryptography.TripleDES desCipher =
                    new System.Security.Cryptography.TripleDESCryptoServiceProvider();
                    desCipher.Key = pinKey;
                    // The IV is one cipher block of zero bytes, eight for Triple DES.
                    desCipher.IV = new byte[desCipher.BlockSize / 8];
                    desCipher.Padding = System.Security.Cryptography.PaddingMode.None;

                    System.Security.Cryptography.ICryptoTransform desDecryptor = desCipher.CreateDecryptor();

                    Byte[] decrypt = desDecryptor.TransformFinalBlock(tlvPINBlock.data, 0, tlvPINBlock.data.Length);

                    // The low nibble of the first decrypted byte gives the digit count. For
                    // example 0x24 gives 4, which takes hex characters 2 to 5 and prints "****".
                    int iLength = decrypt[0] & 0x0F;

                    String pin = EMVHelper.decodeHexString(decrypt);
                    pin = pin.Substring(2, iLength);

                    str.AppendLine("PIN: " + new String('*', pin.Length));
                }
                catch { }
            }
            
            // Contact data records are printed again here from the top level of the stream,
            // separately from any that sit inside outcome templates.
            foreach (TLV t in tlv)
            {
                if (t.tag >= 0xFF810A && t.tag <= 0xFF810F)
                {
                    str.Append(toStringDataRecordContact(t));
                    str.AppendLine();
                }
            }
            // DF81C906 service records are looked for only one level down, inside top-level 0xEB
            // templates.
            foreach (TLV t in tlv)
            {
                if (t.tag == 0x000000EB)
                {
                    TLV[] tlvs = TLV.decodeTags(t.data);
                    foreach (TLV u in tlvs)
                    {
                        if (u.tag == 0xDF81C906)
                        {
                            str.Append(toStringDF81C906(u));
                            str.AppendLine();
                        }
                    }
                }
            }

            // Takes the hex text of tag 0x57 up to its first 'D'. This needs more than five bytes
            // and a 'D' in the text; without one, Substring throws and ToString returns the error
            // text.
            TLV track2 = TLV.findLastTag(0x57, tlv);
            if (track2 != null && track2.data.Length > 5) 
            {
                string strTrack2 = track2.HexStringValue;
                str.AppendLine("PAN: " + strTrack2.Substring(0, strTrack2.IndexOf('D')));
            }

            TLV aid = TLV.findLastTag(0x84, tlv);
            if (aid != null)
            {
                str.AppendLine("AID: " + aid.HexStringValue);
            }

            // Set only by the signature CVM codes. It adds blank space and a line to sign above
            // before the closing separator.
            if (receipt)
            {
                str.AppendLine();
                str.AppendLine();
                str.AppendLine();
                str.AppendLine(Separator('-'));
                str.Append("Please sign above\r\n");
            }

            str.AppendLine(Separator('*'));

            return str.ToString();
        }




    }
}
