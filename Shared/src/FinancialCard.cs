/*
 * Holds card fields parsed from magnetic-stripe tracks. Static helpers, which keep no state, pack
 * dates, times, sequence numbers and amounts into BCD or binary bytes for EMV data, unpack such
 * bytes into strings and numbers, mask text, and parse raw track 1 and track 2 strings into a
 * FinancialCard. ProcessFinancialCard reads track 1 first and lets track 2 overwrite the fields
 * both tracks carry.
 */
using System;
using System.Text;


namespace Shared
{
	public class FinancialCard
	{
		public string pan;
		public string name;
		public int expYear;
		public int expMonth;
		public string serviceCode;
        public string discretionaryData;

        public string t1;
		public string t2;
        public string t3;
    }

	public class EMVHelper
	{
		/// <summary>
		/// Packs two decimal digits into one byte, for example 59 → 0x59. Only 0 to 99 encode as
		/// valid BCD.
		/// </summary>
		private static byte encodeToBCD(int value)
		{
			return (byte)((value / 10 << 4) | value % 10);
		}

		/// <summary>
		/// Fills bytes from right to left, two digits per byte. For example, 1234 with 3 bytes
		/// gives 00 12 34. Digits beyond the array's capacity are dropped.
		/// </summary>
		public static byte[] encodeToBCD(int value, int bytes)
		{
			byte[] ret = new byte[bytes];
			for (int i = 0; i < bytes; i++)
			{
				ret[bytes - i - 1] = (byte)(value % 10);
				value /= 10;
				ret[bytes - i - 1] |= (byte)((value % 10) << 4);
				value /= 10;
			}
			return ret;
		}

		public static byte[] encodeTransactionDate(DateTime date)
		{
			byte[] date_bytes = new byte[3];

			// Years are counted from 2000, so only 2000 to 2099 give a valid two-digit year.
			date_bytes[0] = encodeToBCD(date.Year - 2000);
			date_bytes[1] = encodeToBCD(date.Month);
			date_bytes[2] = encodeToBCD(date.Day);

			return date_bytes;
		}

		public static byte[] encodeTransactionTime(DateTime date)
		{
			byte[] time_bytes = new byte[3];

			time_bytes[0] = encodeToBCD(date.Hour);
			time_bytes[1] = encodeToBCD(date.Minute);
			time_bytes[2] = encodeToBCD(date.Second);

			return time_bytes;
		}

		/// <summary>
		/// Packs up to six digits. For example, 123456 gives 12 34 56. Values of a million or more
		/// overflow the first byte.
		/// </summary>
		public static byte[] encodeTransactionSequence(int value)
		{
			byte[] bytes = new byte[3];

			bytes[0] = encodeToBCD(value / 10000);
			bytes[1] = encodeToBCD((value / 100) % 100);
			bytes[2] = encodeToBCD(value % 100);

			return bytes;
		}

		/// <summary>
		/// Big-endian binary, not BCD. For example, 1234 gives 00 00 04 D2.
		/// </summary>
		public static byte[] encodeAmount(int amount)
		{
			return new byte[] { (byte)(amount >> 24), (byte)(amount >> 16), (byte)(amount >> 8), (byte)amount };
		}

		/// <summary>
		/// Right-aligns the text, padding on the left with zero bytes when it is shorter than
		/// fixlen. For example, "AB" with fixlen 4 gives 00 00 41 42. Longer text keeps only its
		/// first fixlen bytes, and fixlen 0 keeps the exact length.
		/// </summary>
		public static byte[] encodeASCII(string value, int fixlen)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(value);
            if (fixlen == 0) fixlen = bytes.Length;

            byte[] result = new byte[fixlen];
            int offset = 0;
            if (bytes.Length < fixlen) offset = fixlen - bytes.Length;
			Array.Copy(bytes, 0, result, offset, result.Length - offset);

			return result;
		}


		/// <summary>
		/// Reads each nibble as a digit. An F nibble is skipped as padding, and any other nibble
		/// from A to E makes the whole result null. For example, 12 3F gives "123".
		/// </summary>
		public static string decodeNib(byte[] value)
		{
			if (value == null) return "";

			StringBuilder result = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				int b = value[i] & 0xFF;

				int a1 = b >> 4;
				int a2 = b & 0x0F;

				if (a1 > 0x9)
				{
					if (a1 != 0x0F) return null;
				}
				else result.Append((char)('0' + a1));

				if (a2 > 0x9)
				{
					if (a2 != 0x0F) return null;
				}
				else result.Append((char)('0' + a2));

			}

			return result.ToString();
		}

		public static string decodeASCII(byte[] value)
		{
			if (value == null) return "";

			return Encoding.ASCII.GetString(value);
		}

		/// <summary>
		/// Expects at least six digits in YYMMDD order and prefixes "20". For example, BCD 24 03 07
		/// gives "2024-03-07".
		/// </summary>
		public static string decodeDateString(byte[] value)
		{
			if (value == null) return "";

			string result = decodeNib(value);
			return "20" + result.Substring(0, 2) + "-" + result.Substring(2, 2) + "-" + result.Substring(4, 2);
		}

		public static string decodeTimeString(byte[] value)
		{
			// Unlike the other decoders, null input gives null rather than an empty string.
			if (value == null) return null;

			string result = decodeNib(value);
			return result.Substring(0, 2) + ":" + result.Substring(2, 2) + ":" + result.Substring(4, 2);
		}

		/// <summary>
		/// Big-endian. With more than four bytes the earlier bytes are shifted out, so only the
		/// last four decide the result.
		/// </summary>
		public static int decodeInt(byte[] value)
		{
			if (value == null) return 0;

			int result = 0;
			for (int i = 0; i < value.Length; i++)
			{
				result = (result << 8) + (value[i] & 0xff);
			}
			return result;
		}

		public static string decodeAmountString(byte[] value)
		{
			if (value == null) return "";

			// bytes to long
			long result = 0;
			for (int i = 0; i < value.Length; i++)
			{
				result = result << 8;
				result = result + (value[i] & 0xff);
			}
			
			// The value is divided by 100 for two decimals. For example, 00 00 04 D2 is shown as
			// 12.34.
			return string.Format("{0:F2}", (decimal)result / 100);
		}

		public static string decodeHexString(byte[] value)
		{
			if (value == null) return "";
			return decodeHexString(value, 0, value.Length);
		}

		/// <summary>
		/// Uppercase, two characters per byte. For example, 0A FF gives "0AFF". offset + length
		/// must stay within value.
		/// </summary>
		public static string decodeHexString(byte[] value, int offset, int length)
		{
			if (value == null) return "";

			// bytes to hexadecimal
			string hexDigits = "0123456789ABCDEF";
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < length; i++)
			{
				result.Append(hexDigits[(value[i + offset] & 0xf0) >> 4]);
				result.Append(hexDigits[value[i + offset] & 0x0f]);
			}

			return result.ToString();
		}

		/// <summary>
		/// Keeps the given counts of characters at each end and replaces the middle with '*'. For
		/// example, "1234567890" with 2 and 2 gives "12******90". When the two counts cover the
		/// whole string, nothing is masked.
		/// </summary>
		public static string getMaskedString(string value, int unmaskedAtStart, int unmaskedAtEnd)
		{
			if (value == null) return "";

			StringBuilder result = new StringBuilder();

			for (int i = 0; i < value.Length; i++)
			{
				if (i >= unmaskedAtStart && i < value.Length - unmaskedAtEnd) result.Append('*');
				else result.Append(value[i]);
			}

			return result.ToString();
		}


        public static FinancialCard ProcessFinancialCard(String track1, String track2)
        {
            FinancialCard card = new FinancialCard();

            int offset = 0;
            int pos = 0;

            // A track that is present and at least two characters long must start with "%B" or
            // "%*" for track 1, or with ';' for track 2. Otherwise the result is null.
            if(track1 != null && track1.Length >= 2 && (track1[0] != '%' || (track1[1] != 'B' && track1[1] != '*')))
            {
                return null;
            }

            if (track2 != null && track2.Length >= 2 && track2[0] != ';')
            {
                return null;
            }

            if (track1 != null && track1.Length > 0)
            {
                pos = track1.IndexOf('^');
                if (pos == -1) return null;
                // The PAN runs from index 2 to the first '^', and the name, trimmed, lies between
                // the first and second '^'.
                card.pan = track1.Substring(2, pos - 2);
                offset = pos + 1;
                pos = track1.IndexOf('^', offset);
                if (pos == -1) return null;
                card.name = track1.Substring(offset, pos - offset).Trim();
                offset = pos + 1;

				// A digit after the name starts a YYMM expiry, where years below 80 become 20YY
				// and others 19YY. For example, "2512" gives 2025 and 12. Any other character is
				// skipped as one placeholder.
				if (track1[offset] >= '0' && track1[offset] <= '9')
				{
					card.expYear = (track1[offset] - '0') * 10 + (track1[offset + 1] - '0');
					if (card.expYear < 80) card.expYear += 2000;
					else card.expYear += 1900;

					offset = offset + 2;

					card.expMonth = (track1[offset] - '0') * 10 + (track1[offset + 1] - '0');
					offset += 2;
				}
				else offset++;

				// A missing end sentinel '?' rejects the card. When characters remain before it,
				// the first three are the service code and the rest is the discretionary data.
				pos = track1.IndexOf('?', offset);
                if (pos == -1) return null;
                if (offset < pos)
                {
                    card.serviceCode = track1.Substring(offset, 3);
                    offset = offset + 3;
                }
                if (offset < pos)
                    card.discretionaryData = track1.Substring(offset, pos - offset);
            }

            // Track 2 is parsed after track 1, so its PAN, expiry, service code and discretionary
            // data replace track 1's. The name comes only from track 1. For example,
            // ";1234=2512101?" gives PAN 1234, expiry 2025 and 12, and service code 101.
            if (track2 != null && track2.Length > 0)
            {
                pos = track2.IndexOf('=');
                if (pos == -1) return null;
                card.pan = track2.Substring(1, pos - 1);
                offset = pos + 1;

				if (track2[offset] >= '0' && track2[offset] <= '9')
				{
					card.expYear = (track2[offset] - '0') * 10 + (track2[offset + 1] - '0');
					if (card.expYear < 80) card.expYear += 2000;
					else card.expYear += 1900;

					offset = offset + 2;

					card.expMonth = (track2[offset] - '0') * 10 + (track2[offset + 1] - '0');

					offset += 2;
				}
				else offset++;

				pos = track2.IndexOf('?', offset);
                if (pos == -1) return null;
                if (offset < pos)
                {
                    card.serviceCode = track2.Substring(offset, 3);
                    offset = offset + 3;
                }
                if(offset < pos)
                    card.discretionaryData = track2.Substring(offset, pos - offset);
            }

            return card;
        }
    }
}
