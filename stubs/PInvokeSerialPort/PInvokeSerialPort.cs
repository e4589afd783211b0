// Stand-in for the parts of the third-party PInvokeSerialPort library that Shared's
// NativeSerialPortNoOverlap calls (no registry here serves it): the Win32 serial declarations,
// the status helpers and the exception, with the members that file uses only. The kernel32
// calls work on Windows alone; on this machine they compile and are never reached.
using System;
using System.Runtime.InteropServices;

namespace PInvokeSerialPort
{
    public class CommPortException : ApplicationException
    {
        public CommPortException(string desc) : base(desc) { }
    }

    public enum ASCII : byte { DC1 = 0x11, DC3 = 0x13 }

    public struct ModemStatus
    {
        private readonly uint status;
        internal ModemStatus(uint val) { status = val; }
        public bool Cts { get { return (status & Win32PInvoke.Win32Com.MS_CTS_ON) != 0; } }
        public bool Dsr { get { return (status & Win32PInvoke.Win32Com.MS_DSR_ON) != 0; } }
        public bool Rlsd { get { return (status & Win32PInvoke.Win32Com.MS_RLSD_ON) != 0; } }
        public bool Ring { get { return (status & Win32PInvoke.Win32Com.MS_RING_ON) != 0; } }
    }

    public struct QueueStatus
    {
        private readonly uint status;
        public readonly uint InQueue, OutQueue, InQueueSize, OutQueueSize;
        internal QueueStatus(uint stat, uint inQ, uint outQ, uint inQs, uint outQs)
        {
            status = stat; InQueue = inQ; OutQueue = outQ; InQueueSize = inQs; OutQueueSize = outQs;
        }
        public bool Flags { get { return status != 0; } }
    }
}

namespace PInvokeSerialPort.Win32PInvoke
{
    internal enum DTR { DTR_CONTROL_DISABLE = 0, DTR_CONTROL_ENABLE = 1, DTR_CONTROL_HANDSHAKE = 2 }
    internal enum RTS { RTS_CONTROL_DISABLE = 0, RTS_CONTROL_ENABLE = 1, RTS_CONTROL_HANDSHAKE = 2, RTS_CONTROL_TOGGLE = 3 }

    /// <summary>Win32 DCB; the flag bits are reached through properties over one packed field.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DCB
    {
        internal int DCBlength;
        internal uint BaudRate;
        private uint flags;
        private ushort wReserved;
        internal ushort XonLim, XoffLim;
        internal byte ByteSize, Parity, StopBits;
        internal byte XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
        private ushort wReserved1;

        private bool Bit(int bit) { return (flags & (1u << bit)) != 0; }
        private void Bit(int bit, bool value) { flags = value ? flags | (1u << bit) : flags & ~(1u << bit); }
        private void Bits(int shift, int value) { flags = (flags & ~(3u << shift)) | ((uint)value & 3u) << shift; }
        internal bool OutxCtsFlow { get { return Bit(2); } set { Bit(2, value); } }
        internal bool OutxDsrFlow { get { return Bit(3); } set { Bit(3, value); } }
        internal int DtrControl { get { return (int)(flags >> 4) & 3; } set { Bits(4, value); } }
        internal bool DsrSensitivity { get { return Bit(6); } set { Bit(6, value); } }
        internal bool OutX { get { return Bit(8); } set { Bit(8, value); } }
        internal bool InX { get { return Bit(9); } set { Bit(9, value); } }
        internal int RtsControl { get { return (int)(flags >> 12) & 3; } set { Bits(12, value); } }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct COMSTAT
    {
        internal uint Flags;
        internal uint cbInQue;
        internal uint cbOutQue;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct COMMPROP
    {
        internal ushort wPacketLength, wPacketVersion;
        internal uint dwServiceMask, dwReserved1, dwMaxTxQueue, dwMaxRxQueue, dwMaxBaud, dwProvSubType;
        internal uint dwProvCapabilities, dwSettableParams, dwSettableBaud;
        internal ushort wSettableData, wSettableStopParity;
        internal uint dwCurrentTxQueue, dwCurrentRxQueue, dwProvSpec1, dwProvSpec2;
        internal byte wcProvChar;
    }

    internal static class Win32Com
    {
        internal const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000;
        internal const uint OPEN_EXISTING = 3;
        internal const int INVALID_HANDLE_VALUE = -1;
        internal const int ERROR_ACCESS_DENIED = 5;
        internal const uint MAXDWORD = 0xffffffff;
        internal const byte ONESTOPBIT = 0, ONE5STOPBITS = 1, TWOSTOPBITS = 2;
        internal const uint SETRTS = 3, CLRRTS = 4, SETDTR = 5, CLRDTR = 6, SETBREAK = 8, CLRBREAK = 9;
        internal const uint MS_CTS_ON = 0x10, MS_DSR_ON = 0x20, MS_RING_ON = 0x40, MS_RLSD_ON = 0x80;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CancelIo(IntPtr hFile);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommState(IntPtr hFile, [In] ref DCB lpDCB);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetupComm(IntPtr hFile, uint dwInQueue, uint dwOutQueue);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommTimeouts(IntPtr hFile, [In] ref COMMTIMEOUTS lpCommTimeouts);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool WriteFile(IntPtr fFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadFile(IntPtr hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead, out uint nNumberOfBytesRead, IntPtr lpOverlapped);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool TransmitCommChar(IntPtr hFile, byte cChar);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool EscapeCommFunction(IntPtr hFile, uint dwFunc);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetCommModemStatus(IntPtr hFile, out uint lpModemStat);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ClearCommError(IntPtr hFile, out uint lpErrors, out COMSTAT cs);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetCommProperties(IntPtr hFile, out COMMPROP cp);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetHandleInformation(IntPtr hObject, out uint lpdwFlags);
    }
}
