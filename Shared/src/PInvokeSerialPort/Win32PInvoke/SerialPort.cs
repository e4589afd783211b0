/*
 * Declares the COMMTIMEOUTS and OVERLAPPED structures laid out for passing to Win32 serial-port
 * calls through P/Invoke.
 */
namespace PInvokeSerialPort.Win32PInvoke
{
	using System;
	using System.Runtime.InteropServices;

	#region class COMMTIMEOUTS

	/// <summary>
	/// The five Int32 fields are read by native code in declaration order, so reordering them would
	/// shift every timeout into the wrong slot.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct COMMTIMEOUTS 
	{
		internal Int32 ReadIntervalTimeout;
		internal Int32 ReadTotalTimeoutMultiplier;
		internal Int32 ReadTotalTimeoutConstant;
		internal Int32 WriteTotalTimeoutMultiplier;
		internal Int32 WriteTotalTimeoutConstant;
	}

	#endregion

	#region class OVERLAPPED

	/// <summary>
	/// Internal and InternalHigh are UIntPtr, so they take 4 or 8 bytes depending on the process's
	/// pointer size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct OVERLAPPED
	{
		internal UIntPtr Internal;
		internal UIntPtr InternalHigh;
		internal UInt32 Offset;
		internal UInt32 OffsetHigh;
		internal IntPtr hEvent;
	}

	#endregion
}
