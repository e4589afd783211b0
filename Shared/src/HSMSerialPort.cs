using System;
using System.Diagnostics;

namespace Shared
{
	/// <summary>
	/// A serial port wrapper for the internal use of the terminal to redirect io
	/// through the HSM. Data passed through by the HSM is appended to the
	/// receive buffer, and the _Write implementation simply calls the pass
	/// through method of the HSM.
	/// </summary>
	public class HSMSerialPort: SafeSerialPort
	{
		public HSM hsm = null;
		
		#region Events

		public HSMSerialPort(HSM hsm) : base("HSM") 
		{
			this.hsm = hsm;
			hsm.onPassThroughData += new Pinpad.PassThroughDataEventHandler(hsm_onPassThroughData);
        }

		private void hsm_onPassThroughData(byte[] data) 
		{
			try
			{
				// Locking on the receive buffer keeps each appended chunk whole and in arrival
				// order relative to readers of the same buffer.
				lock (rxBuf) // These need to be one-to-one - since they are simple passthroughs
				{
					// Incoming data is copied at the current fill position with no check against
					// the buffer size, so a chunk larger than the free space throws and is dropped
					// by the catch below.
					Array.Copy(data, 0, rxBuf, rxLen, data.Length);
					rxLen += data.Length;
				}
				NotifyDataReceived();
			}
			catch (Exception ex)
			{
				Debug.WriteLine( "blah: " + ex.Message );
			}
		}
		#endregion

		#region Methods
		public override void Close()
		{
			IsOpen = false;
		}

		public override void Open()
		{
			// nothing really to do here...
			IsOpen = true;
		}

		/// <summary>
		/// Writes go straight to the module's pass-through call; nothing is queued here, so Open
		/// and Close only toggle the flag.
		/// </summary>
		protected override void _Write(byte[] buffer, int offset, int count)
		{
			hsm.hsmPassThrough(buffer, offset, count);
		}
		#endregion
	}
}
