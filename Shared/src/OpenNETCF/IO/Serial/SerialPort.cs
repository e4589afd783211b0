using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenNETCF.IO.Serial;

namespace OpenNETCF.IO.Serial
{
	#region APIConstants, APIErrors

	
	/// <summary>
	/// Values are the Win32 error codes of the same names.
	/// </summary>
	internal enum APIErrors : int
	{
		ERROR_FILE_NOT_FOUND = 2, // Windows 2000/XP: The serial port number does not exist. 
		ERROR_INVALID_NAME = 123, // The filename, directory name, or volume label syntax is incorrect.
		
		ERROR_ACCESS_DENIED = 5,
		ERROR_INVALID_HANDLE = 0x6,
		ERROR_IO_PENDING = 997
	}

    /// <summary>
    /// WAIT_ABANDONED and WAIT_ABANDONED_0 share 128, and WAIT_FAILED and INFINITE share
    /// 0xFFFFFFFF. Converting those values back to a name cannot tell the pair apart.
    /// </summary>
    internal enum APIConstants : uint {
        WAIT_OBJECT_0 = 0,
        WAIT_ABANDONED = 128,
        WAIT_ABANDONED_0 = 0x00000080,
        WAIT_FAILED = 0xFFFFFFFF,
        INFINITE = 0xFFFFFFFF
    }

	#endregion

	#region class OVERLAPPED

	/// <summary>
	/// Sequential layout keeps the native field order. The UIntPtr and IntPtr fields are
	/// pointer-sized, so the struct size differs between 32- and 64-bit processes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct OVERLAPPED
	{
		// In Smartphone, Windows.h declares an OVERLAPPED as containing these uints
		// as ULONG_PTR and is addressed as such in the loadable driver layer
		// In Pocket PC, this corresponds to a UIntPtr in .NET
		internal UIntPtr Internal;
		internal UIntPtr InternalHigh;
		internal UInt32 Offset;
		internal UInt32 OffsetHigh;
		internal IntPtr hEvent;
	}

	#endregion

	#region class SP

	/// <summary>
	/// Single bits meant to be combined with |.
	/// </summary>
	[Flags]
	internal enum SP : int
	{
		SP_PARITY = 1,
		SP_BAUD = 2,
		SP_DATABITS = 4,
		SP_STOPBITS = 8,
		SP_HANDSHAKING = 16,
		SP_PARITY_CHECK = 32,
		SP_RLSD = 64
	}

	#endregion

	#region class DB

	[Flags]
	internal enum DB : int
	{
		DATABITS_5 = 1,
		DATABITS_6 = 2,
		DATABITS_7 = 4,
		DATABITS_8 = 8,
		DATABITS_16 = 16,
		DATABITS_16X = 32
	}

	#endregion

	#region class SB

	/// <summary>
	/// Stop bits use bits 16..18 and parity uses bits 24..28, so one value can carry one of each.
	/// </summary>
	[Flags]
	internal enum SB : int
	{
		STOPBITS_10 = 0x00010000,
		STOPBITS_15 = 0x00020000,
		STOPBITS_20 = 0x00040000,
		PARITY_NONE = 0x01000000,
		PARITY_ODD = 0x02000000,
		PARITY_EVEN = 0x04000000,
		PARITY_MARK = 0x08000000,
		PARITY_SPACE = 0x10000000
	}

	#endregion

	#region class PCF
	///
	///	The PCF structure identifies the communications providers properties and capabilities.
	///	http://msdn.microsoft.com/library/default.asp?url=/library/en-us/commapi/setcommproperties.asp?frame=true#_win32_commprop_str
	/// 
	[Flags]
	internal enum PCF : int
	{
		PCF_DTRDSR = 0x0001,
		PCF_RTSCTS = 0x0002,
		PCF_RLSD = 0x0004,
		PCF_PARITY_CHECK = 0x0008,
		PCF_XONXOFF = 0x0010,
		PCF_SETXCHAR = 0x0020,
		PCF_TOTALTIMEOUTS = 0x0040,
		PCF_INTTIMEOUTS = 0x0080,
		PCF_SPECIALCHARS = 0x0100,
		PCF_16BITMODE = 0x0200
	}

	#endregion 

	#region class SEP

	/// <summary>
	///	Specifies whether the driver's device-control block (DCB) structure determines the communication settings. If the DCB structure is not specified, the communication settings are taken from the registry values. 
	/// </summary>
	[Flags]
	public enum SEP : int
	{
		SEP_SERIALCOMM = 0x0001
	}

	#endregion 

	#region class CPS
	///
	///	Specifies the communications provider subtype.
	///	http://msdn.microsoft.com/library/default.asp?url=/library/en-us/commapi/setcommproperties.asp
	///	COMMPROP_INITIALIZED   All other members of the COMMPROP structure are valid. 
	[Flags]
	internal enum CPS : uint
	{
		COMMPROP_INITIALIZED = 0xE73CF52E
	}

	#endregion

	#region class EventFlags

	/// <summary>
	/// Plain codes, not bit flags.
	/// </summary>
	internal enum EventFlags : int
	{
		EVENT_PULSE = 0x0001, // not supported
		EVENT_RESET = 0x0002, // not supported
		EVENT_SET = 0x0003 // not supported
	}
	#endregion

	#region class CommErrorFlags

	/// <summary>
	/// Separate bits, and several errors can be reported together in one value.
	/// </summary>
	[Flags]
	public enum CommErrorFlags : int
	{
		RXOVER = 0x0001,
		OVERRUN = 0x0002,
		RXPARITY = 0x0004,
		FRAME = 0x0008,
		BREAK = 0x0010,
		TXFULL = 0x0100,
		IOE = 0x0400,
		MODE = 0x8000
	}

	#endregion

	#region class CommEscapes

	/// <summary>
	/// Escape codes compared whole. 7 is not used.
	/// </summary>
	internal enum CommEscapes : uint
	{
		SETXOFF = 1,
		SETXON = 2,
		SETRTS = 3,
		CLRRTS = 4,
		SETDTR = 5,
		CLRDTR = 6,
		SETBREAK = 8,
		CLRBREAK = 9,
		SETIR = 10,
		CLRIR = 11
	}

	#endregion

	#region class CommModemStatusFlags

	[Flags]
	public enum CommModemStatusFlags : int
	{
		MS_CTS_ON = 0x0010,
		MS_DSR_ON = 0x0020,
		MS_RING_ON = 0x0040,
		MS_RLSD_ON = 0x0080
	}

	#endregion

	#region class DTRControlFlows

	public enum DTRControlFlows : int
	{
		disable = 0x00,
		enable = 0x01,
		handshake = 0x02
	}

	#endregion

	#region class RTSControlFlows

	public enum RTSControlFlows : int
	{
		disable = 0x00,
		enable = 0x01,
		handshake = 0x02,
		toggle = 0x03
	}

	#endregion

	#region class Handshake

	public enum Handshake : int
	{
		none = 0,
		XonXoff = 1,
		CtsRts = 2,
		DsrDtr = 3
	}

	#endregion

	#region class Parity

	public enum Parity : int
	{
		none = 0,
		odd = 1,
		even = 2,
		mark = 3,
		space = 4
	}

	#endregion

	#region class StopBits

	/// <summary>
	/// The value is a code, not the count: onePointFive is 1 and two is 2.
	/// </summary>
	public enum StopBits : int
	{
		one = 0,
		onePointFive = 1,
		two = 2
	}

	#endregion

	#region class PST

	/// <summary>
	/// Codes compared whole, not flags.
	/// </summary>
	public enum PST : int
	{
		PST_UNSPECIFIED = 0x0000,
		PST_RS232 = 0x0001,
		PST_PARALLELPORT = 0x0002,
		PST_RS422 = 0x0003,
		PST_RS423 = 0x0004,
		PST_RS449 = 0x0005,
		PST_MODEM = 0x0006,
		PST_FAX = 0x0021,
		PST_SCANNER = 0x0022,
		PST_NETWORK_BRIDGE = 0x0100,
		PST_LAT = 0x0101,
		PST_TCPIP_TELNET = 0x0102,
		PST_X25 = 0x0103
	}

	#endregion
}
