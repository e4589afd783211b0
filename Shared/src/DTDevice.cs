using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Shared
{
    /// <summary>
    /// Basic device class
    /// </summary>
    public abstract class DTDevice
    {
        /// <summary>
        /// Public so callers can read it; the drivers set it when they connect and disconnect.
        /// </summary>
        public bool connected = false;
        /// <summary>
        /// True when this object opened the port itself in the string constructor, false when it
        /// received a port from its caller.
        /// </summary>
        protected bool internalCom = false;
        /// <summary>
        /// Lock object for device commands; sendCommand holds it for each command and its reply.
        /// </summary>
        protected object cmdLock = new object();

        // Serial port structure
        public SafeSerialPort com = null;

        public int loaderVersion;
        public string loaderVersionString;
        public int firmwareVersion;
        public string firmwareVersionString;
        public int appVersion;
        public string appVersionString;
        public string firmwareName;
        public string modelNumber;
        public byte[] cpuSerial;
        public string cpuSerialString;

        /// <summary>
        /// Open device's connection to PC
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// Close device's connection
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        /// Setup serial port
        /// </summary>
        /// <param name="speed">Baud port speed</param>
        /// <param name="timeout">Read timeout</param>
        protected void setPort(int speed, int timeout, bool twoStopBits)
        {
            // for EMSR the "\r\n" is just for testing wehen using the passthrough option. A term  program an see he response easier
            com.NewLine = "\r\n";

            // Every other line setting is fixed: parity none, no handshake, and a write timeout of
            // 1000 ms.
            com.BaudRate = speed;
            com.StopBits = twoStopBits ? StopBits.Two : StopBits.One;
            com.Parity = Parity.None;
            com.Handshake = Handshake.None;
            com.WriteTimeout = 1000;
            com.ReadTimeout = timeout;
        }

        /// <summary>
        /// Create object, existing serial port will be used
        /// </summary>
        public DTDevice(SafeSerialPort port)
        {
            // The port belongs to the caller. ConnectAndExecute passes a port that is already open
            // here.
            com = port;
            internalCom = false;
        }

        /// <summary>
        /// Create object, open serial port with communication
        /// </summary>
        public DTDevice(string comPortName)
        {
            // Throws before any port is created, so an empty name leaves nothing open.
            if (string.IsNullOrEmpty(comPortName)) throw new Exception("No serial port selected");
            // The port is opened at once, so the object is tied to a live port as soon as it is
            // constructed.
            com = new NativeSerialPortNoOverlap(comPortName);
            com.Open();
            internalCom = true;
        }

        /// <summary>
        /// Open serial port, create device object, connect and run code depending on success of this operation. In case of exception, serial port and device will be closed
        /// </summary>
        /// <typeparam name="T">Device class</typeparam>
        /// <param name="comPortName">Name of serial port to open</param>
        /// <param name="onSuccess">Function to call after device is connected successfuly</param>
        public static void ConnectAndExecute<T>(object comPortName, bool keepConnection, Action<T> onSuccess) where T :  DTDevice
        {
            // Both start null so that CloseDevice in the catch block can run after a failure at
            // any step.
            SafeSerialPort port = null;
            T device = null;

            try
            {
                // Create serial port
                if (string.IsNullOrEmpty((string)comPortName)) throw new Exception("No serial port selected");
                port = new NativeSerialPortNoOverlap((string)comPortName);
                port.Open();

                // Create device object
                device = (T)Activator.CreateInstance(typeof(T), new object[] { port });

                // Connect to the device
                device.Connect();

                // Execute function
                onSuccess(device);
                // With keepConnection true, the open device and port are not returned to the
                // caller and can only be reached through whatever onSuccess kept.
                if(!keepConnection) CloseDevice(ref device, ref port);
            }
            catch (Exception ex)
            {
                // Also runs when onSuccess throws, so the device is disconnected and the port
                // closed before the error is shown.
                CloseDevice(ref device, ref port);
                // Errors are reported in a message box and never rethrown, so the caller cannot
                // tell that the operation failed.
                MessageBox.Show("Operation failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Disconnect device and close serial port
        /// </summary>
        /// <typeparam name="T">Device class</typeparam>
        private static void CloseDevice<T>(ref T device, ref SafeSerialPort port) where T : DTDevice
        {
            // The is check also guards against null, so Disconnect runs only when the device was
            // created.
            if (device is T) device.Disconnect();
            device = null;
            // Close runs after Disconnect, so the device can still use the port while it
            // disconnects.
            if (port != null) port.Close();
            port = null;
        }

        protected const int DEFAULT_TIMEOUT = 3000;
        private const int HDR_SIZE = 6;

        /// <summary>
        /// Frames are those of the maker's pinpad drivers: a 6-byte header (0x02 for a command or
        /// reply, 0x00 for an event; command; sub-command; status, 0 in a command; payload length,
        /// big-endian), the payload and an XOR LRC of all that comes before it. A reply with a
        /// non-zero status fails with PinpadException carrying that status; events that arrive
        /// meanwhile go to OnEvent.
        /// </summary>
        protected byte[] sendCommand(int command, int subCommand, byte[] data, int length)
        {
            return sendCommand(command, subCommand, data, length, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Sends a command and waits for its reply. A subCommand of -1 is a command without
        /// sub-commands, sent as 0.
        /// </summary>
        protected byte[] sendCommand(int command, int subCommand, byte[] data, int length, int timeout)
        {
            lock (cmdLock)
            {
                byte[] frame = new byte[HDR_SIZE + length + 1];
                int pos = 0;
                frame[pos++] = 0x02;
                frame[pos++] = (byte)command;
                frame[pos++] = (byte)(subCommand == -1 ? 0 : subCommand);
                frame[pos++] = 0x00;
                frame[pos++] = (byte)(length >> 8);
                frame[pos++] = (byte)length;
                if (length > 0)
                    Array.Copy(data, 0, frame, pos, length);
                pos += length;
                frame[pos] = Lrc(frame, pos);
                com.Write(frame, 0, frame.Length);

                int oldTimeout = com.ReadTimeout;
                com.ReadTimeout = timeout;
                try
                {
                    while (true)
                    {
                        byte[] header = new byte[HDR_SIZE];
                        // Bytes that start no frame are dropped until one does.
                        do
                            header[0] = (byte)com.ReadByte();
                        while (header[0] != 0x02 && header[0] != 0x00);
                        for (int i = 1; i < HDR_SIZE; i++)
                            header[i] = (byte)com.ReadByte();
                        byte[] payload = new byte[(header[4] << 8) | header[5]];
                        for (int i = 0; i < payload.Length; i++)
                            payload[i] = (byte)com.ReadByte();
                        byte lrc = (byte)com.ReadByte();
                        byte[] whole = new byte[HDR_SIZE + payload.Length];
                        Array.Copy(header, whole, HDR_SIZE);
                        Array.Copy(payload, 0, whole, HDR_SIZE, payload.Length);
                        if (lrc != Lrc(whole, whole.Length))
                            throw new System.IO.IOException("Invalid pinpad frame checksum");
                        if (header[0] == 0x00)
                        {
                            OnEvent(header[1], header[3], payload);
                            continue;
                        }
                        if (header[3] != 0)
                            throw new PinpadException(header[3]);
                        return payload;
                    }
                }
                finally
                {
                    com.ReadTimeout = oldTimeout;
                }
            }
        }

        static byte Lrc(byte[] data, int length)
        {
            byte lrc = 0;
            for (int i = 0; i < length; i++)
                lrc ^= data[i];
            return lrc;
        }

        /// <summary>An event the device sent while a command waited for its reply.</summary>
        protected virtual void OnEvent(int command, int status, byte[] data)
        {
        }
    }
}
