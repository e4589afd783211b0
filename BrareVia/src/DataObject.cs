/*
 * Base for parsed cash-register printouts. Parse sorts raw lines into fiscal and non-fiscal lists
 * and strips the header via ParseHeader. It then hands the rest to the subclass's TryParse, which
 * decides whether the printout matches. Data shrinks as header and date lines are removed, so
 * subclasses start at index 0 of the body. Static helpers convert between decimal text and scaled
 * integers and decode NUL-terminated strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BrareVia
{
    abstract class DataObject : Formatter
    {

        public string Title = "";
        public System.Drawing.Bitmap Image = null;
        public int ID = 0;
        public String Type = "";
        public String SubType = "";
        public DateTime Date;
        public string NIP = "";
        public List<string> Data = new List<string>();
        public List<string> NonFiscalData = new List<string>();
        public List<string> RawData = new List<string>();
        public string RawString = "";

        public int SignatureKeyID = 0;
        public List<byte> Signature = new List<byte>();
        public List<Byte> HashSHA256 = new List<byte>();

        protected abstract bool TryParse(int index);

        /// <summary>
        /// Each SIGNATURE line replaces the key index but appends its hash and signature bytes, so
        /// several such lines accumulate in the lists.
        /// </summary>
        protected void ParseSignature(CashLine[] lines)
        {
            foreach (var line in lines)
            {
                switch (line.Type)
                {
                    case CashRegister.tagRClass.SIGNATURE:
                        {
                            SignatureKeyID = line.CmdSignature.keyIndex;
                            HashSHA256.AddRange(line.CmdSignature.sha256);
                            Signature.AddRange(line.CmdSignature.signature);
                            break;
                        };
                }
            }
        }

        private static System.Text.Encoding PLEncoding = System.Text.Encoding.GetEncoding(1250);
        /// <summary>
        /// Decodes bytes up to the first zero with code page 1250 and trims; an array with no zero
        /// is decoded whole.
        /// </summary>
        public static string CashGetString(byte[] str)
        {
            int ix;

            for (ix = 0; ix < str.Length; ix++)
                if (str[ix] == 0)
                    break;

            return PLEncoding.GetString(str, 0, ix).Trim();
        }

        public static string CashGetString(string full)
        {
            for (int ix = 0; ix < full.Length; ix++)
            {
                if (full[ix] == 0) return full.Substring(0, ix).Trim();
            }
            return full.Trim();
        }

        public static string CashGetString(char[] full)
        {
            for (int ix = 0; ix < full.Length; ix++)
            {
                if (full[ix] == 0) return new string(full, 0, ix).Trim();
            }
            return new string(full).Trim();
        }

        /// <summary>
        /// Parses into thousandths: "-1.250" gives 1*1000 + 250 = 1250, and the leading minus then
        /// makes it -1250; the fraction is added as written, so it must already have three digits.
        /// </summary>
        public static int GetQuantity(string s)
        {
            string[] st = s.Split('.');

            int res = Math.Abs(int.Parse(st[0])) * 1000;

            if (st.Length > 1)
            {
                res += int.Parse(st[1]);
            }

            if (s[0] == '-' && res > 0)
                res *= -1;

            return res;
        }

        /// <summary>
        /// Same scheme in hundredths: "12.34" gives 1234, and the leading-minus check keeps "-0.50"
        /// negative although int.Parse("-0") drops the sign.
        /// </summary>
        public static int GetAmount(string s)
        {
            string[] st = s.Split('.');

            int res = Math.Abs(int.Parse(st[0])) * 100;

            if (st.Length > 1)
            {
                res += int.Parse(st[1]);
            }

            if (s[0] == '-' && res > 0)
                res *= -1;

            return res;
        }

        public static string GetQuantity(int i)
        {
            // Sign and absolute parts are built separately so the fraction never shows a minus:
            // -1250 gives "-1.250".
            return (i < 0 ? "-" : "") + Math.Abs(i / 1000).ToString() + "." + Math.Abs(i % 1000).ToString("D3");
        }

        public static string GetString(int i)
        {
            return (i < 0 ? "-" : "") + Math.Abs(i / 100).ToString() + "." + Math.Abs(i % 100).ToString("D2");
        }

        /// <summary>
        /// Takes the last two space-separated tokens of the first Data line that starts with '#'
        /// and two digits and ends in a digit as the printed date, overwriting the header date,
        /// then removes that line and the one after it; a line whose date fails to parse is
        /// skipped.
        /// </summary>
        protected void FindPrintedDate()
        {
            for (int a = 0; a < Data.Count; a++)
            {
                var str = Data[a];

                if (str.StartsWith("#")
                    && Char.IsDigit(str[1])
                    && Char.IsDigit(str[2])
                    && Char.IsDigit(str[str.Length - 1])
                    )
                {
                    try
                    {
                        String[] parts = str.Split(' ');
                        Date = DateTime.ParseExact(parts[parts.Length - 2] + " " + parts[parts.Length - 1], "dd-MM-yyyy HH:mm", null);

                        Data.RemoveAt(a);
                        Data.RemoveAt(a);
                    }
                    catch (Exception)
                    {
                        Console.Out.WriteLine("blah");
                        continue;
                    }
                    return;
                }
            }
        }

        public bool Parse(string[] data, string date)
        {
            // Marker lines toggle the mode and are themselves stored in NonFiscalData, so both the
            // opening and closing markers appear there; every line also goes to RawData.
            bool inNonFiscal = false;

            foreach (var line in data)
            {
                RawData.Add(line);

                if (line.Contains("# N I E F I S K A L N Y #"))
                {
                    inNonFiscal = !inNonFiscal;
                    NonFiscalData.Add(line);
                }
                else
                {
                    if (inNonFiscal) NonFiscalData.Add(line); else Data.Add(line);
                }
            }

            var res = ParseHeader(date);
            if (res == -1)
                return false;

            Data.RemoveRange(0, res);

            return TryParse(0);
        }

        /// <summary>
        /// True when the line starts with a space and all remaining characters are the same, as in
        /// a dashed rule; a lone space also counts.
        /// </summary>
        protected bool IsDelimiter(string line)
        {
            if (line.Length == 0 || line[0] != ' ') return false;

            for (int b = 1; b < line.Length - 1; b++)
            {
                if (line[b] != line[b + 1]) return false;
            }

            return true;
        }

        protected String[] Split(string line)
        {
            // Runs of spaces are collapsed so "  A   B " splits into exactly two tokens.
            line = line.Trim();

            while (line.Contains("  "))
                line = line.Replace("  ", " ");

            return line.Split(' ');
        }

        /// <summary>
        /// Joins a wrapped item: up to two following space-led lines are appended while the text
        /// does not yet end in a space plus a letter. The lines after index must exist. index is
        /// left on the last consumed line so the caller's loop increment moves past it.
        /// </summary>
        protected string GetItemLine(ref int index)
        {
            var res = Data[index++];

            if (Data[index].StartsWith(" ") && (res[res.Length - 2] != ' ' || !char.IsLetter(res[res.Length - 1])))
                res += Data[index++];

            if (Data[index].StartsWith(" ") && (res[res.Length - 2] != ' ' || !char.IsLetter(res[res.Length - 1])))
                res += Data[index++];

            index = index - 1;

            return res;

        }

        protected void FindID()
        {
            for (int ix = 0; ix < RawData.Count; ix++)
            {
                if (RawData[ix].Contains("NIP: "))
                {
                    ID = Int32.Parse(RawData[ix + 1].Trim());
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first body line, or -1. Example: shop, address, "NIP: 1", "42",
        /// " SALE", "item" gives ID 42 and Type "SALE", and the method returns 5.
        /// </summary>
        protected int ParseHeader(string date)
        {
            int ix = 0;

            if (Data.Count < 4) return -1;

            for (ix = 0; ix < Data.Count; ix++)
                if (Data[ix].TrimStart().StartsWith("NIP: "))
                    break;

            if (ix >= Data.Count || !Data[ix].TrimStart().StartsWith("NIP: "))
                return -1;

            NIP = Data[ix];
            ix++;

            ID = Int32.Parse(Data[ix++].Trim());

            // The date argument must match this pattern exactly, with the trailing DST matched as
            // literal text.
            Date = DateTime.ParseExact(date, "dd-MM-yy HH:mm:ss DST", null);

            if (Data[ix].Contains("KOPIA  KONTROLNA"))
                ix++;

            if (Data[ix][0] == ' ')
                Type = Data[ix++].Trim();

            if (Data[ix][0] == ' ')
                SubType = Data[ix++].Trim();

            return ix;
        }
    }
}
