/*
 * Bridges a local serial port to one TCP client at a time. Open opens the serial port through the
 * base class, marks it open and starts a background thread. That thread listens on every local
 * interface at tcpPort and accepts a client. It passes each chunk the client sends to Write on the
 * serial port, until the client disconnects, times out or errors, and then waits for the next
 * client. In the other direction, the handler registered in the constructor sends the whole rxBuf
 * to the current client and empties it. The io field links the two paths: the server thread sets
 * it when a client connects and nulls it when the client leaves.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace Shared {
    /// <summary>
    /// Shares the serial port with one TCP client on the given local port:
    /// bytes from the client are written to the port, and data received
    /// on the port is sent back to the client
    /// </summary>
    public class TCPSerialPortServer : FrameworkSerialPort {
        private NetworkStream io;
        Thread      rxServerThread = null;
        /// <summary>
        /// Only a default; the constructor always replaces it with localPort.
        /// </summary>
        private int tcpPort = 5000;
        
        public TCPSerialPortServer ( string portName, int localPort ) : base(portName) {
            this.tcpPort = localPort;
            // The handler is attached once per instance, so repeated Open calls do not add more
            // handlers.
            this.OnDataReceived += TCPSerialPortServer_OnDataReceived;
        }

        /// <summary>
        /// Sends everything buffered (rxLen bytes), not just the reported length, then resets rxLen
        /// so the next receive fills rxBuf from the start.
        /// </summary>
        private void TCPSerialPortServer_OnDataReceived ( int length ) {
            lock ( this.rxBuf ) {
                // With no client connected the data has nowhere to go and is dropped.
                if ( io != null )
                    io.Write ( rxBuf, 0, rxLen );
                rxLen = 0;
            }
        }

        private void RxServerThreadFunc ( ) {
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            System.Threading.Thread.CurrentThread.Name     = "RxServerThreadFunc";
            System.Threading.Thread.CurrentThread.IsBackground = true;
            byte[ ] buf = new byte[ 1024 ];
            TcpListener listener = null;
            
            try {
                Utils.Log ( "TCPServer RxServerThreadFunc started" );
                IPAddress ipAddress = IPAddress.Parse ( "0.0.0.0" );
                listener = new TcpListener ( ipAddress, tcpPort );
                // A backlog of 0 asks for the smallest queue of waiting connections, matching the
                // one-client-at-a-time loop below.
                listener.Start ( 0 );

                while ( IsOpen ) {
                    Utils.Log ( "TCPServer RxServerThreadFunc listening on port " + tcpPort );

                    Console.WriteLine ( "Listening on port " + tcpPort );

                    // Polls every 10 ms until a connection is waiting, so AcceptTcpClient returns
                    // at once.
                    while ( !listener.Pending ( ) )
                        Thread.Sleep ( 10 );

                    TcpClient tcpclnt = listener.AcceptTcpClient ( );
                    tcpclnt.NoDelay = true;

                    try {
                        io = tcpclnt.GetStream ( );
                        // A client silent for two minutes makes Read throw, and a write stalled
                        // for 30 seconds does the same; either way that client is dropped.
                        this.io.ReadTimeout = 120000;
                        this.io.WriteTimeout = 30000;

                        Utils.Log ( "TCPServer RxServerThreadFunc Received Connection from " + tcpclnt.Client.RemoteEndPoint );

                        Console.WriteLine ( "Control socket: Received Connection from {0}", tcpclnt.Client.RemoteEndPoint );

                        // Each chunk goes to the serial port as it arrives; a read of 0 means the
                        // client closed its side.
                        while ( IsOpen ) {
                            int n = io.Read ( buf, 0, buf.Length );
                            if ( n <= 0 )
                                break;

                            Write ( buf, 0, n );
                        }
                    } catch ( ThreadAbortException ) {
                        Utils.Log ( "TCPServer RxServerThreadFunc aborted!" );
                        break;
                    } catch ( Exception ex ) {
                        Utils.Log ( "TCPServer RxServerThreadFunc client exception: " + ex.Message );
                    }
                    Console.WriteLine ( "Control socket: Connection closed" );
                    // io is cleared before the socket is closed, so the data-received handler
                    // drops serial data instead of writing to the closed client.
                    io = null;
                    tcpclnt.Close ( );
                    tcpclnt = null;
                    Utils.Log ( "TCPServer RxServerThreadFunc client closed" );
                }
            } catch ( Exception ex ) {
                Utils.Log ( "TCPServer RxServerThreadFunc control exception: " +ex.ToString() );
                Console.WriteLine ( "Control socket: Caught Exception: {0}", ex.ToString() );
            }  finally {
                if ( listener != null )
                    listener.Stop ( );
            }
            Utils.Log ( "TCPServer RxServerThreadFunc going down" );
        }

        /// <summary>
        /// IsOpen must be true before the thread starts, because both of its loops run only while
        /// IsOpen holds.
        /// </summary>
        public override void Open ( ) {
            this.Close ( );

            base.Open ( );
            this.IsOpen = true;

            rxServerThread = new Thread ( RxServerThreadFunc );
            rxServerThread.Start ( );
        }

        /// <summary>
        /// Closing io first makes a Read blocked on the client stream fail, before the thread is
        /// aborted.
        /// </summary>
        public override void Close ( ) {
            base.Close ( );
            if ( io != null ) {
                io.Close ( );
                io = null;
            }
            if ( rxServerThread != null ) {
                rxServerThread.Abort ( );
                rxServerThread = null;
            }
            rxLen = 0;
            this.IsOpen = false;
        }

        /// <summary>
        /// True from Open until Close, whether or not a client is connected.
        /// </summary>
        public bool Online { get { return IsOpen; } }
    }
}
