/*
 * Presents a TCP connection as a serial port. Open reads PortName as host:port, connects with
 * Nagle's algorithm turned off, marks the port open and starts a background receive thread. That
 * thread appends each chunk read from the socket to the inherited rxBuf under a lock and raises
 * the data-received notification. It clears IsOpen when a read times out, fails or returns zero.
 * Writes go straight to the network stream, and the line-control and framing properties are
 * accepted but never touch the connection. Open calls Close first, so reopening tears down any
 * earlier socket.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Management;
using PInvokeSerialPort;

namespace Shared {
    public class TCPSerialPortClient : SafeSerialPort {
        private TcpClient tcpclnt;
        private NetworkStream io;
        private bool remote = true;

        /// <summary>
        /// PortName is kept exactly as given; Open later splits it into host and port.
        /// </summary>
        public TCPSerialPortClient ( string portName ) : base ( portName ) {
            this.PortName = portName;
            this._BaudRate = 115200;
            if ( portName.StartsWith ( "COM" ) )
                remote = false;
        }

        private void RxThreadFunc ( ) {
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            System.Threading.Thread.CurrentThread.Name = "RxThreadFunc";
            System.Threading.Thread.CurrentThread.IsBackground = true;
            byte[ ] buf = new byte[ 1024 ];
            // The thread keeps its own reference to the stream it was started with, so the check
            // at the end can tell whether Close or a newer Open has replaced io.
            NetworkStream stream = io;
            try {
                // After 120000 ms (two minutes) with no data, Read throws; the catch below ends
                // the loop.
                stream.ReadTimeout = 120000;
                while ( IsOpen ) {
                    // Read blocks until at least one byte arrives and returns 0 once the peer has
                    // closed the connection.
                    int n = stream.Read ( buf, 0, buf.Length );

                    if ( n > 0 ) {
                        // Bytes are appended after rxLen under the rxBuf lock, and the
                        // notification is raised only after the lock is released.
                        lock ( rxBuf ) {
                            Array.Copy ( buf, 0, this.rxBuf, this.rxLen, n );
                            this.rxLen += n;
                        }

                        this.NotifyDataReceived ( );
                    }
                    else
                        break;
                }
            }
            catch {
                
            }
            // Timed out or closed by the other side: the port no longer receives, so it no longer
            // reports open. A stream that Close or a new Open replaced is left alone.
            if ( stream == io )
                this.IsOpen = false;
        }

        public override void Open ( ) {
            this.Close ( );

            // "host:5000" splits into two parts; a name with extra colons gives more than two and
            // is rejected. int.Parse throws if the part after the colon is not a number.
            string[ ] p = this.PortName.Split ( new char[ ] { ':' } );
            if ( p.Length != 2 )
                throw new CommPortException ( "No port number specified" );

            string remoteAddress = p[ 0 ];
            int port = int.Parse ( p[ 1 ] );

            tcpclnt = new TcpClient ( );
            // Disabling Nagle's algorithm sends small writes at once instead of holding them back
            // to coalesce.
            tcpclnt.NoDelay = true;
            tcpclnt.Connect ( remoteAddress, port );
            io = tcpclnt.GetStream ( );

            // The receive thread runs while the port is open, so the port is marked open first.
            this.IsOpen = true;

            Thread rxThread = new Thread ( RxThreadFunc );
            rxThread.Start ( );
        }

        /// <summary>
        /// Each handle is checked for null, so this also runs cleanly before the first Open.
        /// Resetting rxLen discards bytes not yet consumed.
        /// </summary>
        public override void Close ( ) {
            if ( io != null ) {
                io.Close ( );
                io = null;
            }

            if ( tcpclnt != null ) {
                tcpclnt.Close ( );
                tcpclnt = null;
            }
            rxLen = 0;
            this.IsOpen = false;
        }

        public bool Online { get { return IsOpen; } }

        /// <summary>
        /// The port must be open: after Close, io is null.
        /// </summary>
        protected override void _Write ( byte[ ] data, int offset, int length ) {
            io.Write ( data, offset, length );
        }

        /// <summary>
        /// There are no RTS or DTR lines over TCP, so both report false and ignore any value set.
        /// </summary>
        public override bool RtsEnable {
            get {
                return false;
            }
            set {
            }
        }

        public override bool DtrEnable {
            get {
                return false;
            }
            set {
            }
        }

        /// <summary>
        /// These only store the value; nothing in this class reads them.
        /// </summary>
        public override int BaudRate { get; set; }

        public override Parity Parity { get; set; }

        public override StopBits StopBits { get; set; }

        public override Handshake Handshake { get; set; }
    }
}
