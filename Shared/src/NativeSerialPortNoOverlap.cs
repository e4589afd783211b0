using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Threading;
using PInvokeSerialPort;
using PInvokeSerialPort.Win32PInvoke;
using Win32PInvoke = PInvokeSerialPort.Win32PInvoke;
using System.Management;
using System.ComponentModel;

namespace Shared
{
    /// <summary>
    ///	IMPORTANT: This class uses Win32 COM functions WITHOUT overlapping.
    /// </summary>
    public class NativeSerialPortNoOverlap : SafeSerialPort
    {
        // handle to port
        IntPtr _hPort;

        // receive thread
        Thread _rxThread;
        public bool TxFlowCts;
        public bool TxFlowDsr;
        public bool TxFlowX;
        public bool RxGateDsr;
        public bool RxFlowX;

        public int RxQueue;
        public int TxQueue;

        public bool AutoReopen;

        #region native imports
        [DllImport("winmm.dll")]
        internal static extern uint timeBeginPeriod(uint period);
        #endregion


        public NativeSerialPortNoOverlap(string portName)
            : base(portName)
        {
            if (String.IsNullOrEmpty(portName))
                throw new ArgumentException("COM port invalid");

            PortName = portName;

            _BaudRate = 115200;
        }

        static readonly object logLock = new object();

        #region Open and related methods
        private void UpdateDCB()
        {
            Win32PInvoke.DCB dcb = new Win32PInvoke.DCB();
            Win32Com.GetCommState(_hPort, ref dcb);

            dcb.BaudRate = (uint)this.BaudRate;

            switch (this.Handshake)
            {
                case Handshake.None:
                    dcb.DtrControl = (int)DTR.DTR_CONTROL_DISABLE;
                    dcb.DsrSensitivity = false;
                    dcb.RtsControl = (int)RTS.RTS_CONTROL_DISABLE;
                    dcb.OutxCtsFlow = false;
                    dcb.OutxDsrFlow = false;
                    dcb.InX = false;
                    dcb.OutX = false;
                    break;
                case Handshake.XonXoff:
                    dcb.DtrControl = (int)DTR.DTR_CONTROL_DISABLE;
                    dcb.DsrSensitivity = false;
                    dcb.RtsControl = (int)RTS.RTS_CONTROL_DISABLE;
                    dcb.OutxCtsFlow = false;
                    dcb.OutxDsrFlow = false;
                    dcb.InX = true;
                    dcb.OutX = true;
                    break;
                case Handshake.CtsRts:
                    dcb.DtrControl = (int)DTR.DTR_CONTROL_DISABLE;
                    dcb.DsrSensitivity = false;
                    dcb.RtsControl = (int)RTS.RTS_CONTROL_HANDSHAKE;
                    dcb.OutxCtsFlow = true;
                    dcb.OutxDsrFlow = false;
                    dcb.InX = false;
                    dcb.OutX = false;
                    break;
                case Handshake.DsrDtr:
                    dcb.DtrControl = (int)DTR.DTR_CONTROL_HANDSHAKE;
                    dcb.DsrSensitivity = false;
                    dcb.RtsControl = (int)RTS.RTS_CONTROL_DISABLE;
                    dcb.OutxCtsFlow = false;
                    dcb.OutxDsrFlow = true;
                    dcb.InX = false;
                    dcb.OutX = false;
                    break;
                default:
                    break;
            }

            dcb.ByteSize = 8;
            dcb.Parity = (byte)Parity;
            switch (StopBits)
            {
                case StopBits.None:
                case StopBits.One:
                    dcb.StopBits = Win32Com.ONESTOPBIT;
                    break;
                case StopBits.OnePointFive:
                    dcb.StopBits = Win32Com.ONE5STOPBITS;
                    break;
                case StopBits.Two:
                    dcb.StopBits = Win32Com.TWOSTOPBITS;
                    break;
            }
            // _Open applies the settings before it marks the port open, so a valid handle is enough.
            if (_hPort != IntPtr.Zero && _hPort != (IntPtr)Win32Com.INVALID_HANDLE_VALUE)
                if (!Win32Com.SetCommState(_hPort, ref dcb))
                {
                    int ret = Marshal.GetLastWin32Error();
                    Log("UpdateDCB failed: " + new Win32Exception(ret).Message);
                    Close();
                }
        }

        /// <summary>
        /// Open port and start RX receive thread
        /// </summary>
        public override void Open()
        {
            int timeout = Environment.TickCount + 1000;
            while (Environment.TickCount < timeout)
            {
                if (_Open())
                {
                    timeBeginPeriod(1);
                    return;
                }
                Sleep(50);
            }
            throw new CommPortException("Port Open Failure");

        }


        bool _Open()
        {
            LogTrace("_Open");

            Close(true);
            Win32PInvoke.COMMTIMEOUTS timeouts = new Win32PInvoke.COMMTIMEOUTS();


            if (IsOpen)
                return false;

            IsOpen = false;

            Clear();
            var portName = GetPortName(PortName);

            _hPort = Win32Com.CreateFile(@"\\.\" + portName,
                Win32Com.GENERIC_READ | Win32Com.GENERIC_WRITE,
                0,
                IntPtr.Zero,
                Win32Com.OPEN_EXISTING,
                0,
                IntPtr.Zero);

            if (_hPort == (IntPtr)Win32Com.INVALID_HANDLE_VALUE)
            {
                int code = Marshal.GetLastWin32Error();

                // Access denied: let the caller retry
                if (code == Win32Com.ERROR_ACCESS_DENIED)
                {
                    LogTrace("Port (" + portName + ") Open Failure, error code: " + new Win32Exception(code).Message + " (" + code.ToString("X8") + ")");
                    return false;
                }
                else
                {
                    throw new CommPortException("Port (" + portName + ") Open Failure, error code: " + new Win32Exception(code).Message + " (" + code.ToString("X8") + ")");
                }
            }
            LogTrace("_Open success, port = " + _hPort.ToString());

            // Reads return immediately with whatever characters are available.
            timeouts.ReadIntervalTimeout = unchecked((int)Win32Com.MAXDWORD);
            timeouts.ReadTotalTimeoutConstant = 0;
            timeouts.ReadTotalTimeoutMultiplier = 0;

            // When not using overlapped IO, total time is applied
            timeouts.WriteTotalTimeoutConstant = this.SendTimeoutConstant;
            timeouts.WriteTotalTimeoutMultiplier = this.SendTimeoutMultiplier;

            this.UpdateDCB();

            if (RxQueue != 0 || TxQueue != 0)
            {
                if (!Win32Com.SetupComm(_hPort, (uint)RxQueue, (uint)TxQueue))
                    this.ThrowException("Bad queue settings");
            }

            if (!Win32Com.SetCommTimeouts(_hPort, ref timeouts))
                this.ThrowException("Bad timeout settings");

            // PORT STATE

            _stateBrk = 0;		// Set Clear

            if (this.UseDtr == HsOutput.None)
                _stateDtr = 0; // clear
            if (this.UseDtr == HsOutput.Online)
                _stateDtr = 1;	// set

            if (this.UseRts == HsOutput.None)
                _stateRts = 0; // clear
            if (this.UseRts == HsOutput.Online)
                _stateRts = 1;	// set

            _rxThread = new Thread(this.ReceiveThread);
            _rxThread.Name = "CommReceiveThread";
            _rxThread.Priority = ThreadPriority.Lowest;
            _rxThread.IsBackground = true;

            rxThreadShouldStop = false;

            _rxThread.Start();
            Thread.Sleep(1);
            this.IsOpen = true;
            Log("_Open: Success");

            return true;

        }

        string GetFileName(string name)
        {
            String invalidChars = new String(System.IO.Path.GetInvalidFileNameChars()) + new String(System.IO.Path.GetInvalidPathChars());
            foreach (var c in invalidChars)
            {
                name = name.Replace(c.ToString(), "");
            }
            return name;
        }
        #endregion

        #region Close Methods
        public override void Close()
        {
            Close(true);
        }

        public void Close( bool force )
		{
			try
			{
				if ( IsOpen | force )
				{
					// Stop receive
					this.rxThreadShouldStop = true;
					
					// Wait for the receive thread to die
					while ( this.rxThreadRunning )
					{
						Thread.Sleep(1);
					}

					this.BeforeClose( false );

					InternalClose( true );
				}
			}
			catch
			{
				Debug.WriteLine("Close Fail");
				
			}
		}

		/// <summary>
		/// Close port
		/// </summary>
		void InternalClose( bool stopthread )
		{
            LogTrace("InternalClose, port = " + _hPort.ToString());
            if (_hPort != (IntPtr)Win32Com.INVALID_HANDLE_VALUE)
			{
				try
				{
					Win32Com.CancelIo(_hPort);
				}
				catch
				{
				};
				try
				{
					// close port
					Win32Com.CloseHandle(_hPort);
                }
				catch 
				{
				}
                if (stopthread)
					this.StopRXThread();
				// Reset handle
				_hPort = (IntPtr)Win32Com.INVALID_HANDLE_VALUE;
			}
			// not open, all stuff is zero
			_stateRts = 2;		// N/A
			_stateDtr = 2;		// N/A
			_stateBrk = 2;		// N/A 
			this.IsOpen = false;
		}
		#endregion


        #region Reception

		public bool Online
		{
			get
			{
				return IsOpen && CheckOnline();
			}
		}

		#endregion
		#region Transmission

		public void Flush()
		{
			CheckOnline();
		}

		protected void ThrowException( string reason )
		{
			LogTrace("Exception: "+reason);
			throw new CommPortException( reason );
		}


		/// <summary>
		/// Write data.
		/// When used with USB adapter, must Write() all data as one call else
		/// if the data is broken into chunks, the chunks are missing...
		/// </summary>
		protected override void _Write( byte [] data, int offset, int length )
		{
			CheckOnline();
			// IMPORTANT: If used with USB virtual serial port, all the data to write must be in one write. Don't break up.
            while (true)
            {
                uint numwritten;
                int tosend = length;
                if (tosend <= 0)
                    break;
                byte[] tmp = new byte[tosend];
                Array.Copy(data, offset, tmp, 0, tosend);
                if ( !Win32Com.WriteFile( _hPort, tmp, (uint)tosend, out numwritten, IntPtr.Zero ))
				{
					int ret = Marshal.GetLastWin32Error();
					this.ThrowException( "Failure writing data: " + new Win32Exception( ret ).Message );
				}
                offset += (int)numwritten;
                length -= (int)numwritten;
			}
		}

		/// <summary>
		/// Put a character on top of the send queue
		/// </summary>
		public void SendImmediate( byte tosend )
		{
			CheckOnline();

			if ( !Win32Com.TransmitCommChar( _hPort, tosend ) )
				ThrowException( "Transmission failure" );
		}

		#endregion

		#region Info

        protected void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        protected ModemStatus GetModemStatus()
		{
			CheckOnline();
			uint f;
			if ( !Win32Com.GetCommModemStatus( _hPort, out f ) )
				ThrowException( "Unexpected failure" );
			return new ModemStatus( f );
		}

		protected QueueStatus GetQueueStatus()
		{
			CheckOnline();
			Win32PInvoke.COMSTAT cs;
			Win32PInvoke.COMMPROP prop;

			uint f;
			if ( !Win32Com.ClearCommError( _hPort, out f, out cs ) )
				ThrowException( "Unexpected failure" );
			if ( !Win32Com.GetCommProperties( _hPort, out prop ) )
				ThrowException( "Unexpected failure" );
			return new QueueStatus( cs.Flags, cs.cbInQue, cs.cbOutQue, prop.dwCurrentRxQueue, prop.dwCurrentTxQueue );
		}

		#endregion

		#region Simple Handshake Elements

		int _stateRts = 2;
		int _stateDtr = 2;
		int _stateBrk = 2;
		public bool TxWhenRxXoff = true;

        protected bool RtSavailable
		{
			get
			{
				return _stateRts < 2;
			}
		}

		public override bool RtsEnable
		{
			get
			{
				return _stateRts == 1;
			}
			set
			{
				if ( _stateRts > 1 )
					return;

				CheckOnline();

				if ( value )
				{
					if ( Win32Com.EscapeCommFunction( _hPort, Win32Com.SETRTS ) )
						_stateRts = 1;
					else
						ThrowException( "Unexpected Failure" );
				}
				else
				{
					if ( Win32Com.EscapeCommFunction( _hPort, Win32Com.CLRRTS ) )
						_stateRts = 0;
					else
						ThrowException( "Unexpected Failure" );
				}
			}
		}

        protected bool DtrAvailable
		{
			get
			{
				return _stateDtr < 2;
			}
		}

		public override bool DtrEnable
		{
			get
			{
				return _stateDtr == 1;
			}
			set
			{
				if ( _stateDtr > 1 )
					return;

				CheckOnline();

				// We set the state, but it can get reset if
				// Win32Com.CancelIo( _port ) is called (disables DTR, docs are wrong)

				if ( value )
				{
					if ( Win32Com.EscapeCommFunction( _hPort, Win32Com.SETDTR ) )
						_stateDtr = 1;
					else
						ThrowException( "Unexpected Failure" );
				}
				else
				{
					if ( Win32Com.EscapeCommFunction( _hPort, Win32Com.CLRDTR ) )
						_stateDtr = 0;
					else
						ThrowException( "Unexpected Failure" );
				}
			}
		}

		/// <summary>
		/// Break signal?
		/// </summary>
		public override bool Break
		{
			get
			{
				return _stateBrk == 1;
			}
			set
			{
				if ( _stateBrk > 1 )
					return;

				CheckOnline();

				if ( value )
				{
					if ( Win32Com.EscapeCommFunction( _hPort, Win32Com.SETBREAK ) )
						_stateBrk = 1;
					else
						ThrowException( "Unexpected Failure" );
				}
				else
				{
					if ( Win32Com.EscapeCommFunction( _hPort, Win32Com.CLRBREAK ) )
						_stateBrk = 0;
					else
						ThrowException( "Unexpected Failure" );
				}
			}
		}

		/// <summary>
		/// What handshaking to use
		/// </summary>
		public HsOutput UseRts = HsOutput.None;
        public HsOutput UseDtr = HsOutput.None;
        public ASCII XonChar = ASCII.DC1;
		public ASCII XoffChar = ASCII.DC3;
		public int RxHighWater = 2048;
		public int RxLowWater = 512;
		public int SendTimeoutMultiplier = 0;
		public int SendTimeoutConstant = 5000;
        public bool CheckAllSends = true;
        #region Event Handling

        /// <summary>
        /// Called after open
        /// </summary>
        protected virtual bool AfterOpen()
		{
			return true;
		}

		/// <summary>
		/// Port being closed
		/// </summary>
		protected virtual void BeforeClose( bool error )
		{
		}

		/// <summary>
		/// Transmit queue has just become empty
		/// </summary>
		protected virtual void OnTxDone()
		{
		}

		/// <summary>
		/// Break received
		/// </summary>
		protected virtual void OnBreak()
		{
		}

		/// <summary>
		/// Ring detect
		/// </summary>
		protected virtual void OnRing()
		{
		}

		/// <summary>
		/// Something about modem status changes
		/// </summary>
		protected virtual void OnStatusChange( ModemStatus mask, ModemStatus state )
		{
		}

		protected virtual void OnRxException( Exception e )
		{
		}
        #endregion


        void ReceiveThread()
		{
			Log("ReceiveThread: starting");

			this.rxThreadRunning = true;

			byte[] localBuf = new byte[512];

			try
			{
				// Keep receiving
				while ( !rxThreadShouldStop )
				{
					uint totalRead = 0;
                    uint numread;
                    if (!Win32Com.ReadFile(_hPort, localBuf, (uint)localBuf.Length, out numread, IntPtr.Zero))
                    {
                        int ret = Marshal.GetLastWin32Error();
                        this.ThrowException("Failure reading data: " + new Win32Exception(ret).Message);
                    }
                    else
                    {
                        if (numread != 0)
                        {
                            lock (rxBuf)
                            {
                                Array.Copy(localBuf, 0, rxBuf, rxLen, (int)numread);
                                rxLen += (int)numread;
                                totalRead += numread;
                            }
                            LogDataReceived((int)totalRead);
                            NotifyDataReceived();
                        }
                        else
                            Thread.Sleep(1);
                    }
                }
			}
			catch ( TimeoutException )
			{
			}
            catch (Exception e)
			{
				this.IsOpen = false;
				OnRxException(e);
			}
			finally
			{
                this.rxThreadRunning = false;
            }
			Log("ReceiveThread: going down");
		}
		#endregion
		#region Logging

		void Log(string text)
		{
			System.Diagnostics.Debug.WriteLine("Serial: " + text);
		}

		void LogTrace(string reason)
		{
#if DEBUG
			Log(reason);
#endif
		}
		#endregion

		/// <summary>
		/// Make sure we are still alive & well...
		/// </summary>
		/// <returns></returns>
		bool CheckOnline()
		{
			try
			{
				_CheckOnline();
				return true;
			}
			catch
			{
				Close();
				if (_Open())
				{
					Log("CheckOnline: open succeeded");
					return true;
				}
				throw;

			}
		}

		bool _CheckOnline()
		{
			uint flags;
			if (this.IsOpen)
			{
				// Check if the thing is on...
				if (!Win32Com.GetHandleInformation(_hPort, out flags)) // GetHandleInformation only works for kernel forms
				{
					this.ThrowException("Offline1");
					return (false);
				}
			}
			return true;
		}

		#region Descriptors

        public override int BaudRate
        {
			get
			{
				return (_BaudRate);
			}
			set
			{
                _BaudRate = value;
				UpdateDCB();
            }
        }
        public override Parity Parity
        {
            get
            {
                return (_Parity);
            }
            set
            {
                _Parity = value;
                UpdateDCB();
            }
        }

        public override StopBits StopBits
        {
            get
            {
                return (_StopBits);
            }
            set
            {
                _StopBits = value;
                UpdateDCB();
            }
        }

        public override Handshake Handshake
        {
            get
            {
                return (_Handshake);
            }
            set
            {
                if (_Handshake == value)
                    return;
                _Handshake = value;
                switch (this.Handshake)
                {
                    case Handshake.None:
                        TxFlowCts = false;
                        TxFlowDsr = false;
                        TxFlowX = false;
                        RxFlowX = false;
                        UseRts = HsOutput.Online;
                        UseDtr = HsOutput.Online;
                        TxWhenRxXoff = true;
                        RxGateDsr = false;
                        break;
                    case Handshake.XonXoff:
                        TxFlowCts = false;
                        TxFlowDsr = false;
                        TxFlowX = true;
                        RxFlowX = true;
                        UseRts = HsOutput.Online;
                        UseDtr = HsOutput.Online;
                        TxWhenRxXoff = true;
                        RxGateDsr = false;
                        XonChar = ASCII.DC1;
                        XoffChar = ASCII.DC3;
                        break;
                    case Handshake.CtsRts:
                        TxFlowCts = true;
                        TxFlowDsr = false;
                        TxFlowX = false;
                        RxFlowX = false;
                        UseRts = HsOutput.Handshake;
                        UseDtr = HsOutput.Online;
                        TxWhenRxXoff = true;
                        RxGateDsr = false;
                        break;
                    case Handshake.DsrDtr:
                        TxFlowCts = false;
                        TxFlowDsr = true;
                        TxFlowX = false;
                        RxFlowX = false;
                        UseRts = HsOutput.Online;
                        UseDtr = HsOutput.Handshake;
                        TxWhenRxXoff = true;
                        RxGateDsr = false;
                        break;
                }
                UpdateDCB();
            }
        }
        #endregion
    }

}
