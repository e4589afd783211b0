/*
 * Drives a hub over a serial port with a request/reply protocol. A request is a six-byte header
 * ('>', command, 0, 16-bit big-endian length, slave index) followed by the payload. A reply has a
 * six-byte header whose byte 2 holds an error code and whose bytes 3–4 give the payload length.
 * connect sets the line parameters and probes slaves through GetConnectedDevices, which refills
 * the shared status and type lists. The other getters and setters each address one slave, or slave
 * 0, and go through sendCommand. UpdateFirmware streams an image in offset-tagged blocks between
 * start/erase and end commands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;

namespace Shared
{
	public class iHUBException : Exception
	{
		public iHUBException(string message, int code) :
			base(message)
		{
			errorCode = code;
		}

		public int errorCode { get; private set; }
	}

	public class iHUB
	{
		#region Protocol
		private const int HDR_SIZE_IHUB		= 6;

		protected enum COMMANDS
		{
			CMD_WRITE_INS				= 1,
			CMD_PORT_TYPE_INS			= 2,
			CMD_PORT_CONN_INS			= 3,
			CMD_SET_CONFIG				= 4,
			CMD_GET_CONFIG				= 5,
			CMD_GET_IDENT				= 6,
			CMD_SETGET_SERIAL			= 7,
			CMD_GET_DEVICE_DESC_INS		= 16,
			CMD_GET_STRING_DESC_INS		= 17,
			CMD_SETGET_APPLE_CHARGE		= 18,
			CMD_SET_USB_CHARGE			= 20,
			CMD_CONFIG_RS_INS			= 32,
			
			CMD_FWUPDATE_START			= 240,
			CMD_FWUPDATE_ERASE			= 241,
			CMD_FWUPDATE_WRITE			= 242,
			CMD_FWUPDATE_END			= 243
		}

		private const int EVENT_CONNECT_ID		= 1;
		private const int EVENT_DISCONNECT_ID	= 2;
		private const int EVENT_RECEIVE_ID		= 3;
		private const int EVENT_OVERCURENT_ID	= 4;
		#endregion

		#region Error codes
		private const int errInvLen				= 2;		// invalid length
		private const int errInvVal				= 3;		// invalid value
		private const int errInvCmd				= 4;		// invalid command
		private const int errTimeOut			= 5;
		private const int errComError			= 13;

		private const int USB_MAX_DEVICES		= 10;

		public const int PORT_TYPE_USB			= 1;
		public const int PORT_TYPE_RS232		= 2;
		#endregion

		public int firmwareVersion;
		public string firmwareName;
		public byte[] serial = null;
		public SafeSerialPort com = null;
		public bool connected = false;

		/// <summary>
		/// Number of slaves found by the last scan. After GetConnectedDevices returns, status and
		/// type both have this many entries.
		/// </summary>
		int nDevices = 0;

		/* Device attributes */
		public List<int> status = new List<int>();
		public List<int> type = new List<int>();

		public event ProgressEventHandler onProgress;

		public iHUB(SafeSerialPort port)
		{
			com = port;
		}

		void setPort(int speed, int timeout)
		{
			com.NewLine = "\r\n";
			com.BaudRate = speed;
			com.StopBits = StopBits.One;
			com.Parity = Parity.None;
			com.Handshake = Handshake.None;
			com.WriteTimeout = 1000;
			// Only the read timeout varies between calls. sendCommand overwrites it with its own
			// timeout argument on every call.
			com.ReadTimeout = timeout;
		}

		public void connect()
		{
			connected = false;
			serial = null;
			setPort(115200, 300);

			try
			{
				GetConnectedDevices();
			}
			catch
			{
				disconnect();
				throw new TimeoutException("Failed to connect to device");
			}

			connected = true;

			// Clear the pipe
			clearReceive();
		}

		public void disconnect ()
		{
			connected = false;
		}

        public bool isPresent()
        {
            try
            {
                int timeout = com.ReadTimeout;
                com.ReadTimeout = 100;
                GetConnectedDevices();
                com.ReadTimeout = timeout;
                return true;
            }
            catch (Exception)
            {
                disconnect();
            }
            return false;
        }

		public void clearReceive ()
		{
			try
			{
				// Reads and discards bytes until a read throws. The empty catch ends the loop,
				// whatever the error was.
				com.ReadTimeout = 50;
				while ( true ) com.ReadByte ();
			}
			catch {}
		}

        protected byte[] sendCommand(
			int slave,
			COMMANDS command,
			byte[] data)
		{
			int length = data != null ? data.Length : 0;
			return sendCommand(slave, command, data, length, 5000);
		}

		protected byte[] sendCommand(
			int slave,
			COMMANDS command,
			byte[] data,
            int length,
			int timeout)
        {
			// For example, CMD_SET_USB_CHARGE (20) to slave 2 with the single byte 1 builds the
			// packet '>' 14 00 00 01 02 01.
			byte[] packet = new byte[HDR_SIZE_IHUB + length];
			int ptr = 0, total = length;

			// Command header
			packet[ptr++] = (byte)'>';
			packet[ptr++] = (byte)command;
			packet[ptr++] = (byte)0;
			packet[ptr++] = (byte)(length >> 8);
			packet[ptr++] = (byte)(length);
			packet[ptr++] = (byte)slave;

			if (length > 0) {
				Array.Copy(data, 0, packet, ptr, length);
				ptr += length;
			}

			com.Write(packet, 0, ptr);

			// Receiver header
			byte[] rxHdr = new byte[HDR_SIZE_IHUB];
			com.ReadTimeout = timeout;

			// Infinite retry
			while ( true ) {
				for (int i = 0; i < HDR_SIZE_IHUB; i++)
					rxHdr[i] = (byte)com.ReadByte();

				// The reply length is big-endian in header bytes 3–4, so 0x01 0x02 means 258
				// payload bytes.
				total = (rxHdr[3] & 0xff) << 8 | (rxHdr[4] & 0xff);

				byte[] rxData = new byte[total];
				for ( int i = 0; i < rxData.Length; i++)
					rxData[i] = (byte)com.ReadByte();

				// A reply whose command byte is 0 is dropped after its payload has been consumed,
				// and the loop waits for another reply with the same timeout.
				if ( rxHdr[1] == 0 ) 
                {
					continue;
				}
				// A nonzero status in header byte 2 becomes a PinpadException carrying that code.
				if ( rxHdr[2] != 0 ) 
                {
					throw new PinpadException(rxHdr[2] & 0xFF);
                }
				return rxData;
			}
		}

		public int GetConnectedDevices ()
		{
			try
			{
				// The status and type lists are cleared, so each scan lists only what it finds.
				nDevices = 0;
				status.Clear();
				type.Clear();
				byte[] data;

				// Probes slaves 0 through 9 in turn, asking each for its connection status and
				// then its port type. The loop stops at USB_MAX_DEVICES or at the first command
				// that fails.
				while (nDevices < USB_MAX_DEVICES)
				{
					// Each probe keeps the read timeout set by connect or isPresent.
					data = sendCommand(nDevices, COMMANDS.CMD_PORT_CONN_INS, null, 0, com.ReadTimeout);
					status.Add(data[0]);

					data = sendCommand(nDevices, COMMANDS.CMD_PORT_TYPE_INS, null, 0, com.ReadTimeout);
					type.Add(data[0]);
					nDevices++;
				}
			}
			catch (Exception e)
			{
				// A failure after at least one device is taken as the end of the list; only a
				// failure on slave 0 propagates, which connect and isPresent rely on. A status
				// read for the slave that then failed is dropped.
				if (status.Count > nDevices) status.RemoveAt(nDevices);
				if (nDevices == 0) throw e;
			}

			return nDevices;
		}

		public string GetConfig(int slave)
		{
			try
			{
				// Returns "" on any failure instead of throwing. GetSerial and GetIdent behave the
				// same way.
				byte[] data = sendCommand(slave, COMMANDS.CMD_GET_CONFIG, null);
				return Encoding.ASCII.GetString(data);
			}
			catch { }

			return "";
		}

		public void SetUSBCharge(int slave, bool charge)
		{
			// The payload is a single byte: 1 to enable charging, 0 to disable it.
			byte[] data = { (byte)(charge ? 1 : 0) };
			sendCommand(slave, COMMANDS.CMD_SET_USB_CHARGE, data);
		}

		public void SetConfig(int slave, string config)
		{
			sendCommand(slave, COMMANDS.CMD_SET_CONFIG, Encoding.ASCII.GetBytes(config));
		}

		public void SetSerial(string serial)
		{
			sendCommand(0, COMMANDS.CMD_SETGET_SERIAL, Encoding.ASCII.GetBytes(serial));
		}

		public string GetSerial()
		{
			try
			{
				byte[] data = sendCommand(0, COMMANDS.CMD_SETGET_SERIAL, null);
				return Encoding.ASCII.GetString(data);
			}
			catch { }

			return "";
		}

		public string GetIdent()
		{
			try
			{
				byte[] data = sendCommand(0, COMMANDS.CMD_GET_IDENT, null);
				return Encoding.ASCII.GetString(data);
			}
			catch { }

			return "";
		}

		public void SetAppleCharge(int charge)
		{
			// The value is sent as two bytes, big-endian; GetAppleCharge decodes it the same way,
			// so 0x01 0xF4 is 500.
			byte[] data = { (byte)(charge >> 8), (byte)charge };
			sendCommand(0, COMMANDS.CMD_SETGET_APPLE_CHARGE, data);
		}

		public int GetAppleCharge()
		{
			try
			{
				byte[] data = sendCommand(0, COMMANDS.CMD_SETGET_APPLE_CHARGE, null);
				return data[0] << 8 | data[1];
			}
			catch { }

			return 0;
		}

		public string GetDeviceInfo()
		{
			string info = "";

			// Each line appears only when its getter returned a non-empty or nonzero value. The
			// getters return "" or 0 on failure, so an unreachable hub gives an empty string.
			string ident = GetIdent();
			if (!string.IsNullOrEmpty(ident))
				info += "Ident: " + ident + "\r\n";

			string serial = GetSerial();
			if (!string.IsNullOrEmpty(serial))
				info += "Serial: " + serial + "\r\n";

			int charge = GetAppleCharge();
			if (charge != 0)
				info += "Charge: " + charge + "\r\n";

			return info;
		}

		public void UpdateFirmware(byte[] fw)
		{
			sendCommand(0, COMMANDS.CMD_FWUPDATE_START, null);
			// Erase gets a 10-second read timeout. The other firmware commands use the default
			// 5000 ms.
			sendCommand(0, COMMANDS.CMD_FWUPDATE_ERASE, null, 0, 10000);

			// Each block is a 4-byte big-endian image offset followed by up to 2038 data bytes,
			// 2042 bytes in all. The last block is zero-padded to full size. A 5000-byte image is
			// sent at offsets 0, 2038 and 4076, and the last block holds 924 bytes.
			int chuncksize = 2038;
			int pos = 0;

			while (pos < fw.Length)
			{
				int len = fw.Length - pos;
				if (len > chuncksize) len = chuncksize;

				byte[] fwBlock = new byte[chuncksize + 4];
				Array.Copy(fw, pos, fwBlock, 4, len);
				fwBlock[0] = (byte)(pos >> 24);
				fwBlock[1] = (byte)(pos >> 16);
				fwBlock[2] = (byte)(pos >> 8);
				fwBlock[3] = (byte)(pos);

				sendCommand(0, COMMANDS.CMD_FWUPDATE_WRITE, fwBlock);
				pos += len;
			}

			sendCommand(0, COMMANDS.CMD_FWUPDATE_END, null);
		}
	}
}
