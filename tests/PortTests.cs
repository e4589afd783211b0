using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Shared;
using Xunit;

namespace Tests
{
    public class PortTests
    {
        /// <summary>
        /// What is written comes back through a receive thread started by StartRXThread, the way a
        /// derived port receives; Receive puts bytes straight into the buffer.
        /// </summary>
        class LoopbackPort : SafeSerialPort
        {
            readonly Queue<byte> sent = new Queue<byte>();

            public LoopbackPort() : base("loop") { }

            public override void Open()
            {
                StartRXThread(ReceiveThread);
                IsOpen = true;
            }

            public override void Close()
            {
                StopRXThread();
                IsOpen = false;
            }

            protected override void _Write(byte[] buffer, int offset, int count)
            {
                lock (sent)
                    for (int i = 0; i < count; i++)
                        sent.Enqueue(buffer[offset + i]);
            }

            void ReceiveThread()
            {
                rxThreadRunning = true;
                while (!rxThreadShouldStop)
                {
                    byte[] data;
                    lock (sent)
                    {
                        data = sent.ToArray();
                        sent.Clear();
                    }
                    if (data.Length > 0)
                        Receive(data);
                    Thread.Sleep(1);
                }
                rxThreadRunning = false;
            }

            public void Receive(byte[] data)
            {
                lock (rxBuf)
                {
                    Array.Copy(data, 0, rxBuf, rxLen, data.Length);
                    rxLen += data.Length;
                }
                NotifyDataReceived();
            }
        }

        [Fact]
        public void ReceiveThreadStartedByThePortDeliversWhatArrives()
        {
            using (var port = new LoopbackPort())
            {
                port.Open();
                port.WriteLine("ping");
                Assert.Equal("ping", port.ReadLine());
            }
        }

        [Fact]
        public void ReadLineFindsTheTerminatorAfterAnExtraCarriageReturn()
        {
            var port = new LoopbackPort();
            port.Receive(Encoding.ASCII.GetBytes("abc\r\r\ndef\r\n"));
            Assert.Equal("abc\r", port.ReadLine());
            Assert.Equal("def", port.ReadLine());
        }

        [Fact]
        public void TcpPortNoLongerReportsOpenWhenTheOtherSideCloses()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = new TCPSerialPortClient("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                port.Open();
                using (var remote = listener.AcceptTcpClient())
                    remote.GetStream().Write(new byte[] { 0x41 }, 0, 1);
                Assert.Equal(0x41, port.ReadByte());

                for (int i = 0; i < 200 && port.IsOpen; i++)
                    Thread.Sleep(10);
                Assert.False(port.IsOpen);
            }
            finally
            {
                port.Close();
                listener.Stop();
            }
        }

        class PassThroughHSM : HSM
        {
            public PassThroughHSM() : base(new LoopbackPort()) { }

            public void PassThrough(byte[] data)
            {
                OnEvent(0x30, 0, data);
            }
        }

        [Fact]
        public void HsmPortWakesAWaitingReader()
        {
            var hsm = new PassThroughHSM();
            var port = new HSMSerialPort(hsm);
            port.Open();
            var later = new Thread(() => { Thread.Sleep(100); hsm.PassThrough(Encoding.ASCII.GetBytes("ok\r\n")); });
            later.Start();
            Assert.Equal("ok", port.ReadLine());
            later.Join();
        }

        class ServerPort : TCPSerialPortServer
        {
            public ServerPort(int localPort) : base("none", localPort) { }

            public void Receive(byte[] data)
            {
                lock (rxBuf)
                {
                    Array.Copy(data, 0, rxBuf, rxLen, data.Length);
                    rxLen += data.Length;
                }
                NotifyDataReceived();
            }
        }

        [Fact]
        public void TcpServerPortDropsSerialDataWhileNoClientIsConnected()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int tcpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var port = new ServerPort(tcpPort);
            port.Receive(new byte[] { 0x41 });

            // The serial side needs a device, so the client loop runs without it.
            port.IsOpen = true;
            var serve = typeof(TCPSerialPortServer).GetMethod("RxServerThreadFunc", BindingFlags.NonPublic | BindingFlags.Instance);
            var server = new Thread(() => serve.Invoke(port, null));
            server.Start();
            try
            {
                Connect(tcpPort).Close();
                Thread.Sleep(300);
                port.Receive(new byte[] { 0x42 });
            }
            finally
            {
                port.IsOpen = false;
                Connect(tcpPort).Close();
                server.Join(2000);
            }
        }

        static TcpClient Connect(int tcpPort)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", tcpPort);
                }
                catch (SocketException)
                {
                    if (i == 100)
                        throw;
                    Thread.Sleep(20);
                }
            }
        }

        static void Digits(List<byte> to, int value)
        {
            for (int shift = 12; shift >= 0; shift -= 4)
                to.Add((byte)(((value >> shift) & 0xF) + 0x30));
        }

        /// <summary>
        /// A register reply to the written frame, holding the given text.
        /// </summary>
        static byte[] RegisterReply(byte[] written, string text)
        {
            byte[] answer = Encoding.ASCII.GetBytes(text);
            var body = new List<byte>();
            Digits(body, answer.Length + 0x33);
            body.AddRange(written.Skip(5).Take(5));
            body.AddRange(answer);
            body.Add(0x04);
            body.AddRange(new byte[8]);
            body.Add(0x05);
            var frame = new List<byte> { 0x01 };
            frame.AddRange(body);
            Digits(frame, body.Sum(x => x));
            frame.Add(0x03);
            return frame.ToArray();
        }

        [Fact]
        public void RegisterSuccessReplyWithoutDataGivesAnEmptyAnswer()
        {
            var fiscal = new Fiscal(new MemoryPort(w => RegisterReply(w, "P")), Fiscal.PrinterPacketFormat.New, 1250);
            Assert.Equal("", fiscal.CustomCommand(0x4A, null));
        }
    }
}
