/*
 * Drives a pinpad over a serial port using framed commands protected by an XOR checksum. connect
 * sets 115200 baud and calls isPresent, which first sends getInfo wrapped in an extra outer frame
 * (newProtocol) and, if that fails, sends it bare. Whichever format answers stays set for every
 * later sendCommand. The public commands all go through sendCommand, which writes one frame and
 * blocks until a non-event reply arrives, throwing PinpadException when the reply's status byte is
 * non-zero.
 */
using System;
using System.Management;
using System.IO.Ports;

namespace Shared
{
    /// <summary>
    /// Exception that carries a numeric errorCode alongside its message.
    /// </summary>
    public class PinpadDraverelException : Exception
    {
        public PinpadDraverelException(String message, int code)
            : base(message)
        {
            this.errorCode = code;
        }
        public int errorCode { get; private set; }
    }

	public class PinpadDraverel
	{
        public int firmwareVersion;
        public string firmwareName;
        public byte[] serial;

        private const int HDR_SIZE_PPAD = 6;
        private const byte Sequence = 0x02;
        private const byte Event = 0x00;

        public event ProgressEventHandler onProgress = null;
        /// <summary>
        /// Applies fixed framing (two stop bits, no parity, no handshake, 1 s write timeout); only
        /// the speed and the read timeout vary per call.
        /// </summary>
        private void setPort(int speed, int timeout)
        {
            this.com.NewLine = "\r\n";
            this.com.BaudRate = speed;
            this.com.StopBits = StopBits.Two;
            this.com.Parity = Parity.None;
            this.com.Handshake = Handshake.None;
            this.com.WriteTimeout = 1000;
            this.com.ReadTimeout = timeout;
        }



        public SafeSerialPort com = null;
        /// <summary>
        /// Selects the wire format in sendCommand: true wraps every frame in an extra 6-byte header
        /// and a trailing LRC. isPresent sets it to whichever format the device answered.
        /// </summary>
        private bool newProtocol = false;
        public bool connected = false;
        public PinpadDraverel(SafeSerialPort port)
		{
			this.com = port;
		}   
        /// <summary>
        /// Resets state before probing, so a failed probe leaves connected false and serial null;
        /// on success the receive buffer is drained of anything left over from the probe.
        /// </summary>
        public void connect()                           // throws No timeout
        {
            connected = false;
            serial = null;
            this.setPort(115200, 300);
            if (!this.isPresent())                      // Device not present
            {
                this.disconnect();
                throw new TimeoutException("Failed to connect to device");
            }
            connected = true;
            this.clearReceive();
			
        }
		public void disconnect()
		{
			connected = false;
		}
        public bool isPresent()								// throws No timeout
        {
            int t = this.com.ReadTimeout;
            // sendCommand overwrites ReadTimeout before reading, so the probe's reads actually use
            // getInfo's 200 ms; the saved value is restored in finally on every path.
            com.ReadTimeout = 100;
            try
            {
                this.newProtocol = true;
                getInfo();
                return true;
            }
            catch (Exception)
            {
                // Fallback: retry with the bare frame. If this also fails, newProtocol stays
                // false.
                try
                {
                    this.newProtocol = false;
                    getInfo();
                    return true;
                }
                catch
                {
                    disconnect();
                }
            }
            finally
            {
                this.com.ReadTimeout = t;
            }
            return false;
        }
        /// <summary>
        /// Reads and discards bytes until a read throws, which ends the loop through the empty
        /// catch. ReadTimeout is left at 50 ms, but sendCommand sets its own timeout before it
        /// reads.
        /// </summary>
        public void clearReceive()			            // clean the receive buffer
        {
            try
            {
                this.com.ReadTimeout = 50;
                while (true) this.com.ReadByte();
            }
            catch
            {
            }
        }
        // Sends the command to the object and returns its response, TLV or binary
        protected byte[] sendCommand(int commandType, int commandNumber, byte[] data)
        {
            int length = (data != null ? data.Length : 0);
            return sendCommand(commandType, commandNumber, data, length, 1500);
        }
        /// <summary>
        /// The inner frame is 6 header bytes, the payload, then an XOR of all preceding bytes.
        /// Example: 10 data bytes give a 17-byte frame; with newProtocol it becomes 24 bytes
        /// (6-byte outer header + 17 + outer LRC). length must not exceed data.Length and must fit
        /// in 16 bits.
        /// </summary>
        protected byte[] sendCommand(int commandType, int commandNumber, byte[] data, int length, int timeout)
        {
            byte[] ba = new byte[HDR_SIZE_PPAD + length + 1];
            int pos = 0;
            ba[pos++] = Sequence;
            ba[pos++] = (byte)commandType;
            ba[pos++] = (byte)commandNumber;
            ba[pos++] = Event;			                    // Event byte , 0 for Command
            ba[pos++] = (byte)((length) >> 8);
            ba[pos++] = (byte)((length));
            if (length > 0)
            {
                Array.Copy(data, 0, ba, pos, length);
                pos += length;
            }
            byte crc = 0;
            for (int i = 0; i < pos; i++) crc ^= ba[i];	    // calculate LRC
            ba[pos++] = crc;
            // Outer frame: 0x11, three zero bytes, the big-endian inner length, the inner frame,
            // then an XOR over all of these bytes.
            if (this.newProtocol)
            {

                byte[] buffer = new byte[pos + 7];
                buffer[0] = 0x11;
                buffer[1] = 0x00;
                buffer[2] = 0x00;
                buffer[3] = 0x00;
                buffer[4] = (byte)(pos >> 8);
                buffer[5] = (byte)(pos);
                Array.Copy(ba, 0, buffer, HDR_SIZE_PPAD, pos);
                pos += HDR_SIZE_PPAD;
                byte lrc = 0;
                for (int i = 0; i < pos; i++) lrc ^= buffer[i];	// calculate LRC
                buffer[pos++] = lrc;
                this.com.Write(buffer, 0, pos);		            // write packet
            }
            else
            {
                this.com.Write(ba, 0, pos);		                // write packet
            }
            // Reads replies until one starts with 0x02. Packets starting with 0x00 are read in
            // full and dropped as events.
            while (true)                                        // = Wait for response until we get STX
            {
                byte[] header = new byte[HDR_SIZE_PPAD];
                this.com.ReadTimeout = timeout;
                if (this.newProtocol)                           // New protocol
                {
                    // In the wrapped format the reply's 6-byte outer header is read and discarded.
                    for (int i = 0; i < HDR_SIZE_PPAD; i++) this.com.ReadByte();

                }
                // Bytes other than 0x02 or 0x00 are discarded until a frame start appears, so
                // stray bytes do not shift the header.
                while (true)
                {
                    header[0] = (byte)this.com.ReadByte();		// Read the header
                    if (header[0] == 0x02 || header[0] == 0x00)
                    {
                        break;
                    }

                }
                for (int i = 1; i < HDR_SIZE_PPAD; i++) header[i] = (byte)this.com.ReadByte();
                // Payload length is big-endian in header bytes 4-5. The trailing LRC is read but
                // not compared.
                length = ((header[4] & 0xFF) << 8) | (header[5] & 0xFF);
                byte[] response = new byte[length];
                for (int i = 0; i < response.Length; i++) response[i] = (byte)this.com.ReadByte();
                this.com.ReadByte();		                // Skip LRC
                if (this.newProtocol)
                {
                    this.com.ReadByte();                    // Skip 0x03
                }
                if (header[0] != 0x02) continue;            // event packet (skip)
                // Header byte 3 is the status.
                if (header[3] != 0) throw new PinpadException(header[3] & 0xFF);	// Non zero status - raise exception
                return response;
            }
        }

        // ================= Public functions as defined in external documentation ================

        public Shared.TLV[] getInfo()
        {
            // Tag list requested from the device, with the reply parsed as TLV. The 200 ms timeout
            // keeps the isPresent probe short.
            byte[] cmd = { 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC6, 0xC9, 0xCA, 0xCB, 0xCC };
            byte[] resp = this.sendCommand(0x01, 0x01, cmd, cmd.Length, 200);
            return Shared.TLV.decodeTags(resp);
        }
        public void masterReset()
        {
            // Allows up to 10 s for the reply, far longer than the 1.5 s used by the default
            // overload.
            this.sendCommand(1, 0xF0, null, 0, 10000);
        }
        public void restartPinpad()
        {
            // Any error, including no reply within 200 ms, is swallowed, so the caller gets no
            // confirmation that the restart happened.
            try
            {
                this.sendCommand(1, 0x00, null, 0, 200);
            }
            catch { }

        }

    }
}
