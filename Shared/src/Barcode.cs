/*
 * Wraps a BarcodeDevice for raw byte exchange and gives it a small toolkit. Writes send a copied
 * slice of the caller's array. Reads turn the device's variable-sized chunks into either an exact
 * number of bytes or whatever is currently available, within a deadline. Leftover bytes stay in
 * the instance buffer between calls, so one read's surplus is served by the next read. The static
 * iso2Normal is separate from that state and only classifies a barcode from its identifier string
 * and, in one case, its text.
 */
using System;

namespace Shared
{
    public class Barcode
    {
        /// <summary>
        /// Every read and write goes through this object, which is set only by the constructor.
        /// </summary>
        protected BarcodeDevice device = null;

        /// <summary>
        /// Accumulates bytes from the device between calls so that reads of a fixed length can be
        /// served from several device chunks.
        /// </summary>
        private byte[] barReadBuf = new byte[1024];
        /// <summary>
        /// Count of valid bytes at the start of barReadBuf; anything past it is left over from
        /// earlier shifts and is ignored.
        /// </summary>
        private int barReadLen = 0;

        public Barcode(BarcodeDevice device)
        {
            this.device = device;
        }

        // write data to stream (usb.ser)
        public void barWrite(byte[] data, int offset, int length)
        {
            // Copies the slice so the device receives an array of exactly length bytes; offset 2
            // and length 3 send data[2], data[3] and data[4].
            byte[] buf = new byte[length];
            Array.Copy(data, offset, buf, 0, length);
            device.barWrite(buf);
        }

        public byte barReadByte(int timeout)
        {
            // Asks for exactly one byte, so index 0 exists whenever barRead returns; an expired
            // wait surfaces as TimeoutException from barRead.
            return this.barRead(1, timeout)[0];
        }

        // read from stream (usb.ser)
        // if (parameter 'len' == 0) then read any data
        public byte[] barRead(int len, int timeout)
        {
            // prepare timeout counter
            int deadline = Environment.TickCount + timeout;

            // loop to wait data
            while (true)
            {
                // Subtracting and testing the sign, rather than comparing TickCount with deadline,
                // keeps working when TickCount wraps under the default unchecked arithmetic. The
                // check runs before buffered data is served, so a negative timeout throws even if
                // enough bytes are already held.
                if (Environment.TickCount - deadline > 0)
                    throw new System.TimeoutException();

                // docking data into single block
                if (((barReadLen >= len) && (len > 0)) ||
                    ((barReadLen > 0) && (len == 0)))
                {
                    // With len 0 everything buffered is returned; otherwise exactly len bytes. For
                    // example, 10 buffered bytes and len 4 return 4 and leave 6 for the next call.
                    int acc = barReadLen;
                    if ((acc > len) && (len > 0))
                        acc = len;
                    byte[] ret = new byte[acc];
                    Array.Copy(barReadBuf, 0, ret, 0, acc);
                    // The remaining bytes are shifted from index len. That equals acc only when
                    // len is nonzero, so for len 0 this copy starts past the consumed bytes.
                    Array.Copy(barReadBuf, len, barReadBuf, 0, barReadLen - acc);
                    // Keeps barReadLen in step with the shift above so the unread bytes stay at
                    // the front of the buffer.
                    barReadLen -= acc;
                    return ret;
                }
                try
                {
                    // Any exception from the device read is swallowed by the empty catch, so a
                    // failing device only shows up as the eventual timeout, and the loop polls
                    // again straight away.
                    byte[] addon = device.barRead();
                    // Grows to double the size, or to the exact size needed if that is larger; a
                    // 1024-byte buffer holding 1000 bytes that receives a 100-byte chunk becomes
                    // 2048 bytes.
                    if (addon.Length > barReadBuf.Length - barReadLen)
                        Array.Resize(ref barReadBuf, Math.Max(barReadBuf.Length * 2, barReadLen + addon.Length));
                    Array.Copy(addon, 0, barReadBuf, barReadLen, addon.Length);
                    barReadLen += addon.Length;
                }
                catch { };
            }
        }

        /// <summary>
        /// Maps the two identifier characters after the leading one to a symbology. type must have
        /// at least 3 characters. The first matching test wins, so ordering decides overlaps.
        /// </summary>
        public static BarcodeType iso2Normal(string type, string barcode)
        {
            // type[0] is never examined, and barcode is only read in the E0/E3 branch.
            char f1 = type[1];
            char f2 = type[2];

            // Tracing the E0/E3 branch, identifier "]E0" with text "4006381333931" (13 digits,
            // first not '0') gives BAR_EAN13, while "0012345678905" gives BAR_UPC. X4 is tested
            // before the later X0 test, and both M and X0 map to BAR_MSI.
            if ((f1 == 'X') && (f2 == '4'))
                return BarcodeType.BAR_EAN13;
            else
                if ((f1 == 'E') && ((f2 == '0') || (f2 == '3')))
                {
                    // E0 and E3 with 13 digits not starting with '0' are EAN-13; otherwise they
                    // are reported as UPC.
                    if ((barcode.Length == 13) && (barcode[0] != '0'))
                        return BarcodeType.BAR_EAN13;
                    else
                        return BarcodeType.BAR_UPC;
                }
                else
                    if ((f1 == 'E') && (f2 == '4'))
                        return BarcodeType.BAR_EAN8;
                    else
                        if ((f1 == 'E') && (f2 == '7'))
                            return BarcodeType.BAR_EAN8;
                        else
                            if (f1 == 'A')
                                return BarcodeType.BAR_CODE39;
                            else
                                if (f1 == 'F')
                                    return BarcodeType.BAR_CODABAR;
                                else
                                    if ((f1 == 'S') && (f2 == '0'))
                                        return BarcodeType.BAR_CODE25_NI2OF5;
                                    else
                                        if (f1 == 'I')
                                            return BarcodeType.BAR_CODE25_I2OF5;
                                        else
                                            if (f1 == 'M')
                                                return BarcodeType.BAR_MSI;
                                            else
                                                if ((f1 == 'X') && (f2 == '0'))
                                                    return BarcodeType.BAR_MSI;
                                                else
                                                    if (f1 == 'B')
                                                        return BarcodeType.BAR_TELEPEN;
                                                    else
                                                        if ((f1 == 'C') && (f2 == '0'))
                                                            return BarcodeType.BAR_CODE128;
                                                        else
                                                            if ((f1 == 'C') && (f2 == '1'))
                                                                return BarcodeType.BAR_EAN128;
                                                            else
                                                                if ((f1 == 'G') && (f2 == '0'))
                                                                    return BarcodeType.BAR_CODE93;
                                                                else
                                                                    if (f1 == 'H')
                                                                        return BarcodeType.BAR_CODE11;
                                                                    else
                                                                        if ((f1 == 'e') && (f2 == '0'))
                                                                            return BarcodeType.BAR_GS1DATABAR;
                                                                        else
                                                                            if (f1 == 'd')
                                                                                return BarcodeType.BAR_DATAMATRIX;
                                                                            else
                                                                                if (f1 == 'z')
                                                                                    return BarcodeType.BAR_AZTEK;
                                                                                else
                                                                                    if (f1 == 'Q')
                                                                                        return BarcodeType.BAR_QRCODE;
                                                                                    else
                                                                                        if ((f1 == 'L') && ((f2 == '0') || (f2 == '2')))
                                                                                            return BarcodeType.BAR_PDF417;
                                                                                        else
                                                                                            if ((f1 == 'L') && ((f2 == '0') || (f2 == '3')))
                                                                                                return BarcodeType.BAR_MICROPDF417;
                                                                                            else
                                                                                                return BarcodeType.BAR_UNKNOWN;
        }
    }
}
