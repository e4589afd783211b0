/*
 * Frames messages over a Stream. Each frame is a command byte, then a byte whose high nibble is an
 * error code and whose low nibble is the top four bits of a 20-bit payload length, then two more
 * length bytes, then the payload. SendCommand writes a frame with error code 0, and SendError
 * writes code 1 with an ASCII message. ReadCommand parses one frame and returns its payload, or
 * throws HSMServerException when the error nibble is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Shared
{
	public class HSMServerException : Exception
	{
		public HSMServerException(int command, int code, string message) :
			base(ErrorMessage(command, code, message))
		{
			errorCode = code;
		}

		static string ErrorMessage(int command, int code, string message)
		{
			// Both numbers are printed as two hex digits, so command 1 with code 1 and message
			// "bad" gives "command 01 failed with error 01 (bad)".
			return "command " + command.ToString("X2") + " failed with error " + code.ToString("X2") + " (" + message + ")";
		}

		public int errorCode { get; private set; }
	}

	public class HSMServer
	{
		public HSMServer() {}

		public const int SECURED = 1;

		public const int COMMAND_TEST = 0x00;
		public const int COMMAND_LOGIN = 0x01;
		public const int COMMAND_PINPAD_UNTAMPER = 0x02;
		public const int COMMAND_EH_GET_FIRMWARE = 0x03;
		public const int COMMAND_EH_GET_SIGNATURE = 0x04;
		public const int COMMAND_LINEA_GET_FIRMWARE = 0x05;
	    public const int COMMAND_PINPAD_LOAD_KEY = 0x06;
		public const int COMMAND_BYE = 99;

		public static void SendCommand(Stream io, int command, byte[] data)
		{
			SendCommand(io, command, 0, data);
		}

		public static void SendError(Stream io, int command, string message)
		{
			SendCommand(io, command, 1, Encoding.ASCII.GetBytes(message));
		}

		static void SendCommand(Stream io, int command, int errCode, byte[] data)
		{
			List<byte> buffer = new List<byte>();
			int length = 0;
			if (data != null) length = data.Length;
			buffer.Add((byte)command);
			// For example, SendError on command 0x01 with "bad" writes 01 10 00 03 followed by the
			// three ASCII bytes.
			buffer.Add((byte)((errCode << 4) | (length >> 16))); // length msb
			buffer.Add((byte)(length >> 8));
			buffer.Add((byte)length);
			if (length > 0)
				buffer.AddRange(data);

			io.Write(buffer.ToArray(), 0, buffer.Count);
		}

		public static byte[] ReadCommand(Stream io, out int command)
		{
			command = io.ReadByte();

			int b = io.ReadByte();
			// The length is rebuilt from the low nibble and the next two bytes, so header bytes 01
			// 10 00 03 give length 3 and error code 1.
			int length = (b & 0x0F) << 16 | io.ReadByte() << 8 | io.ReadByte();
			int errCode = b >> 4;
			// ReadByte returns -1 at end of stream, so a header cut short gives a negative length
			// and a payload cut short a negative byte; both throw.
			if (length < 0)
				throw new EndOfStreamException();

			byte[] buffer = new byte[length];
			for (int i = 0; i < length; i++)
			{
				int c = io.ReadByte();
				if (c < 0)
					throw new EndOfStreamException();
				buffer[i] = (byte)c;
			}

			if (errCode != 0)
			{
				// The whole error payload is read before throwing, so the stream is left at the
				// start of the next frame.
				throw new HSMServerException(command, errCode, Encoding.ASCII.GetString(buffer));
			}
			else
			{
				return buffer;
			}
		}
	}
}
