using System;
using System.IO.Ports;

namespace Shared
{
    /// <summary>
    /// A SafeSerialPort over the framework's System.IO.Ports.SerialPort. Received bytes go to rxBuf
    /// and rxLen, then LogDataReceived and NotifyDataReceived are called.
    /// </summary>
    public class FrameworkSerialPort : SafeSerialPort
    {
        private readonly SerialPort port;

        public FrameworkSerialPort(string portName) : base(portName)
        {
            port = new SerialPort(portName, _BaudRate);
            port.DataReceived += Port_DataReceived;
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int n;
            lock (rxBuf)
            {
                n = port.Read(rxBuf, rxLen, Math.Min(port.BytesToRead, rxBuf.Length - rxLen));
                rxLen += n;
            }
            LogDataReceived(n);
            NotifyDataReceived();
        }

        public override void Open()
        {
            port.PortName = GetPortName(PortName);
            port.Open();
            IsOpen = true;
        }

        public override void Close()
        {
            if (port.IsOpen)
                port.Close();
            IsOpen = false;
        }

        protected override void _Write(byte[] buffer, int offset, int count)
        {
            port.Write(buffer, offset, count);
        }

        public override bool RtsEnable { get { return port.RtsEnable; } set { port.RtsEnable = value; } }
        public override bool DtrEnable { get { return port.DtrEnable; } set { port.DtrEnable = value; } }
        public override bool Break { get { return port.BreakState; } set { port.BreakState = value; } }
        public override int BaudRate { get { return port.BaudRate; } set { port.BaudRate = value; } }

        /// <summary>Shared's Parity and StopBits hold the framework's numbers.</summary>
        public override Parity Parity { get { return (Parity)port.Parity; } set { port.Parity = (System.IO.Ports.Parity)value; } }
        public override StopBits StopBits { get { return (StopBits)port.StopBits; } set { port.StopBits = (System.IO.Ports.StopBits)value; } }

        /// <summary>The framework has no DSR/DTR flow control; it runs without one there.</summary>
        public override Handshake Handshake
        {
            get { return _Handshake; }
            set
            {
                _Handshake = value;
                port.Handshake = value == Handshake.XonXoff ? System.IO.Ports.Handshake.XOnXOff
                    : value == Handshake.CtsRts ? System.IO.Ports.Handshake.RequestToSend : System.IO.Ports.Handshake.None;
            }
        }
    }
}
