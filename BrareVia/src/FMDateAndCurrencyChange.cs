/*
 * Sequential structs for marshalling a date, a date with time, and a currency change record
 * holding a Z-report number, a date and a currency code.
 */
using System.Runtime.InteropServices;
 
namespace BrareVia
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct FMDate
    {
        public ushort YYYY;
        public byte MM;
        public byte DD;
    }
 
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct FMDateTime
    {
        public FMDate date;
        public FMTime time;
    }
 
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FMCurrencyChange
    {
        public ushort ZReportNumber;
        public FMDateTime Date;
        /// <summary>
        /// Marshalled as exactly three inline bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Currency;
    }
}
