/*
 * Wraps a TcpClient connection. Connect opens the socket and starts a background thread that reads
 * incoming bytes and passes each chunk to OnSocketData, while Write sends on the same stream from
 * the caller's thread. Any read error, a timeout included, makes the reader call Close, which
 * releases the stream and client and raises OnSocketClosed.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace Shared
{
    class SimpleSocket
    {
        NetworkStream clientStream = null;
        TcpClient client = null;
        public delegate void SocketDataHandler(byte[] data);
        public delegate void SocketClosedHandker();
        public event SocketDataHandler OnSocketData = null;
        public event SocketClosedHandker OnSocketClosed = null;


        public void Connect(string address, int port, string serverName)
        {
            // Throws here if the connection fails, before any reader thread starts.
            client = new TcpClient(address, port);
            Console.WriteLine("Client connected on address: " + address + ", port: " + port);

            clientStream = client.GetStream();
            Thread th = new Thread(new ThreadStart(ReadThreadFunc));
            th.IsBackground = true;
            th.Start();
        }

        public void Close()
        {
            if(client != null)
            {
                clientStream.Close();
                client.Close();
                clientStream = null;
                client = null;

                Console.WriteLine("Client closed.");
                if (OnSocketClosed != null)
                    OnSocketClosed();
            }
        }

        private void ReadThreadFunc()
        {
            Thread.CurrentThread.Name = "SimpleSocket: ReadThreadFunc";
            byte[] inData = new byte[2048];

            // If nothing arrives for 60 seconds, Read throws and the catch below closes the
            // socket.
            clientStream.ReadTimeout = 60000; // 60s

            while (client != null && clientStream != null)
            {
                try
                {
                    int numberOfBytesRead = clientStream.Read(inData, 0, inData.Length);
                    if(numberOfBytesRead > 0)
                    {
                        System.Diagnostics.Debug.WriteLine("SOCKR: " + Utils.HexToString(inData, 0, numberOfBytesRead));
                        // Chunks follow TCP read boundaries, so one message can arrive split
                        // across calls or joined with the next.
                        OnSocketData(inData.SubArray(0, numberOfBytesRead));
                    }
                }
                catch (ObjectDisposedException)
                {
                    Close();
                    return;
                }
                catch
                {
                    Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Throws if called before Connect or after Close, because clientStream is null at those
        /// times.
        /// </summary>
        public void Write(byte[] buffer, int offset, int length)
        {
            System.Diagnostics.Debug.WriteLine("SOCKW: " + Utils.HexToString(buffer, offset, length));
            clientStream.Write(buffer, offset, length);
        }
    }
}
