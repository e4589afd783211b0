/*
 * Builds fixed-width receipt lines of LINE_LEN columns: right-aligned values, tax-group rows and
 * centred text. Amounts arrive as unsigned integers in hundredths and are rendered with two
 * decimals.
 */
using System;
using System.Text;

namespace BrareVia
{
    class Formatter
    {
        public const int LINE_LEN = 42;
        public const string separator = " -  -  -  -  -  -  -  -  -  -  -  -  -  -";

        public static string BuildTax(string left, char group, UInt64 value, bool percent = false)
        {
            // Maps 'A' to group 0 so both overloads share the same letter table.
            return BuildTax(left, group - 'A', value, percent);
        }

        public static string BuildTax(string left, int group, UInt64 value, bool percent = false)
        {
            // With an empty label this yields "PTU A". A value of 2300 then renders as 23.00, or
            // as 23.00% when percent is set, while the two sentinel values print fixed text
            // instead.
            left = (left + " PTU ").TrimStart() + "ABCDEFG"[group];

            if (value == 20000)  // Zwolniona
                return BuildSplitString(left, "ZWOLNIONA");

            if (value == 10000)  // Bez podatku
                return BuildSplitString(left, "-");

            var val = GetValue(value == 10000 ? 0 : value);

            if (percent)
                val += "%";

            return BuildSplitString(left, val);
        }

        public static string GetValue(UInt64 value)
        {
            return (value / 100).ToString() + "." + (value % 100).ToString("D2");
        }

        public static string BuildValue(string left, UInt64 value)
        {
            return BuildSplitString(left, GetValue(value));
        }

        public static string BuildSplitString(string left, UInt64 right)
        {
            return BuildSplitString(left, right.ToString());
        }

        public static string BuildSplitString(string left, string right)
        {
            // Pads the left text so the line totals 42 characters, e.g. "SUMA" and "12.00" get 33
            // spaces between them. Text that is already too long is not cut, so such a line comes
            // out longer than 42.
            return left.PadRight(LINE_LEN - right.Length, ' ') + right;
        }

        public static string BuildSplitString(string left, DateTime date)
        {
            return BuildSplitString(left, date.ToString("dd-MM-yyyy HH:mm"));
        }

        public static string BuildSplitString(string left, FMDateTime date)
        {
            return BuildSplitString(left, FiscalMemory.GetDateElement(date).ToString("dd-MM-yyyy HH:mm"));
        }

        public static string BuildLine(string left, string right)
        {
            return BuildLine(left, right, LINE_LEN);
        }

        /// <summary>
        /// Same padding as BuildSplitString, but with a caller-chosen width and a trailing newline.
        /// </summary>
        public static string BuildLine(string left, string right, int len)
        {
            var res = new StringBuilder();

            res.Append(left);
            for (int i = left.Length; i < len - right.Length; i++)
                res.Append(' ');
            res.AppendLine(right);

            return res.ToString();
        }

        public static string CenterString(string str)
        {
            return CenterString(str, LINE_LEN);
        }

        /// <summary>
        /// Puts floor((len - n) / 2) spaces before the text and fills the rest with spaces: "ABC"
        /// in 42 columns gets 19 spaces before and 20 after. Text longer than len comes back
        /// unchanged.
        /// </summary>
        public static string CenterString(string str, int len)
        {
            var res = new StringBuilder(len);
            
            for (var i = 0; i < (len - str.Length) / 2; i++)
                res.Append(' ');

            res.Append(str);

            for (int i = res.Length; i < len; i++)
                res.Append(' ');

            return res.ToString();
        }
    }
}
