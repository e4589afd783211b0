using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Shared
{
    /// <summary>
    /// Zebra scan engine driver on top of Barcode: a short command/response channel for parameters
    /// and revision, plus a checksummed packet protocol used only while flashing firmware.
    /// </summary>
    public class BarcodeZebra : Barcode
    {
        public BarcodeZebra(BarcodeDevice device) : base(device) { }

        const int MOTOROLA_CMD_ACK = 0xD0;
        const int MOTOROLA_CMD_NACK = 0xD1;
        const int MOTOROLA_CMD_PARAMS_DEFAULT = 0xC8;
        const int MOTOROLA_CMD_PARAMS_GET = 0xC7;
        const int MOTOROLA_CMD_PARAMS_SET = 0xC6;
        const int MOTOROLA_CMD_REQUEST_REVISION = 0xA3;
        const int MOTOROLA_CMD_REPLY_REVISION = 0xA4;

        /// <summary>
        /// Frame is opcode, a flag byte (0x08 when permanent, else 0x00), then the payload, written
        /// with no length or checksum added here.
        /// </summary>
        void motorolaSendCommand(int command, byte[] data, bool permanent)
        {
            List<byte> send = new List<byte>();
            send.Add((byte)command);
            send.Add((byte)(permanent ? 0x08 : 0x00));
            if (data != null)
                send.AddRange(data);
            barWrite(send.ToArray(), 0, send.Count);
        }

        /// <summary>
        /// Reads whatever arrives within 3000 ms; a null result is treated by callers as a failed
        /// command.
        /// </summary>
        byte[] motorolaReadResponse()
        {
            return barRead(0, 3000);
        }

        /// <summary>
        /// Payload is 0xFF, the permanent flag again, the parameter number, then its value. Numbers
        /// of 256 and above take two bytes, high byte first; lower ones take one byte, so 0x0123
        /// becomes 01 23 and 0x45 becomes 45.
        /// </summary>
        public void barZebraSetParam(int param, byte[] value, bool permanent)
        {
            List<byte> data = new List<byte>();
            data.Add(0xff);
            data.Add((byte)(permanent ? 0x08 : 0x00));
            // Only the low 16 bits of param are sent; anything above 0xFFFF is silently truncated.
            if (param >= 256)
            {
                data.Add((byte)(param >> 8));
            }
            data.Add((byte)(param));
            if (value != null)
                data.AddRange(value);
            motorolaSendCommand(MOTOROLA_CMD_PARAMS_SET, data.ToArray(), permanent);
        }

        /// <summary>
        /// Returns the reply text from offset 2 up to the first space. Throws if the reply is
        /// missing, has the wrong opcode, or contains no space.
        /// </summary>
        public string barZebraGetVersion()
        {
            // Download mode must be off so the engine answers ordinary commands rather than the
            // flashing protocol.
            device.barDownloadMode(false);
            motorolaSendCommand(MOTOROLA_CMD_REQUEST_REVISION, null, false);
            byte[] ver = motorolaReadResponse();
            if (ver == null || ver[0] != MOTOROLA_CMD_REPLY_REVISION)
                throw new Exception("Barcode command failed");
            for (int i = 2; i < ver.Length; i++)
                if (ver[i] == ' ')
                    return Encoding.ASCII.GetString(ver, 2, i - 2);
            throw new Exception("Barcode command failed");
        }

        private byte[] _motoFWSendCommand(byte[] data, int length, int timeout)
        {
            _motoFWSendPacket(data, length);
            return _motoFWReadPacketWithTimeout(timeout);
        }

        /// <summary>
        /// Appends a 16-bit two's-complement checksum of data[1..length-1], high byte first; the
        /// leading 0x02 start byte is excluded. Packets larger than 1022 bytes overflow the
        /// 1024-byte buffer.
        /// </summary>
        private void _motoFWSendPacket(byte[] data, int length) //also computes checksum
        {
            byte[] outbuffer = new byte[1024];
            int i, CheckSum;

            CheckSum = 0x00;

            for (i = 1; i < length; i++)
            {
                CheckSum += data[i];
            }

            // Negating the sum makes it plus the checksum equal 0 mod 65536, e.g. a sum of 0x0070
            // gives 0xFF90.
            CheckSum = ~CheckSum + 0x0001;

            Array.Copy(data, outbuffer, length);
            outbuffer[length++] = (byte)((CheckSum >> 8) & 0x00FF);
            outbuffer[length++] = (byte)((CheckSum) & 0x00FF);

            barWrite(outbuffer, 0, length);
        }

        /// <summary>
        /// Skips bytes until a 0x02 start byte, then reads a little-endian 16-bit length and that
        /// many bytes, dropping the trailing two checksum bytes. Loops until a start byte appears.
        /// </summary>
        private byte[] _motoFWReadPacketWithTimeout(int timeout)
        {
            int count;
            
            while (true)
            {
                count = barReadByte(timeout);
                if (count == 0x02)
                    break;
            }

            int length = 0;
            count = barReadByte(timeout);
            length = count;

            count = barReadByte(timeout);
            length |= count << 8;
            

            byte[] data = barRead(length, timeout);
            return data.SubArray(0, length - 2); //remove checksum
            
        }

        /// <summary>
        /// The engine is held and put into download mode for the whole flash and released
        /// afterwards. An exception leaves download mode on.
        /// </summary>
        public void barZebraUpdateFirmware(byte[] firmware, ProgressEventHandler onProgress)
        {
            device.barEngineHold(true);
            device.barDownloadMode(true);

            _barcodeZebraUpdateFirmware(firmware, onProgress);

            device.barDownloadMode(false);
        }

        /// <summary>
        /// Firmware image: an 8-byte header, then records of a 4-byte prefix whose first byte is
        /// the payload length, followed by that payload. Each payload is sent as one packet after a
        /// 0x02 byte and a length of payload+1.
        /// </summary>
        private void _barcodeZebraUpdateFirmware(byte[] firmware, ProgressEventHandler onProgress)
        {
            int totalWrite = firmware.Length - 2;
            int position;
            byte[] comm;
            byte[] response;
            // send download command
            if (onProgress != null) onProgress("Init", 0);
            // Switches the engine into its download state; the 2 s wait and the drained read give
            // it time to restart and clear the line before talking at 9600 baud.
            byte[] DFU = new byte[] { 0x06, 0xEE, 0x04, 0x00, 0x46, 0x44, 0xFE, 0x7E };
            device.barWrite(DFU);
            Thread.Sleep(2000);
            response = barRead(0, 5000);
            device.barChangeBaud(9600);
            Thread.Sleep(100);
            // test connection at default speed
            comm = new byte[] { 0x02, 0x06, 0x00, 0x05, 0x64, 0x00, 0x01 }; // Ping
            response = _motoFWSendCommand(comm, comm.Length, 1000);
            // Checks the reply opcode at offset 3 and status at offset 4; both must match for
            // success.
            if ((response[3] != 0x81) && (response[4] != 0x00))
            {
                throw new Exception("Zebra update: Ping failed");
            }
            // set new speed
            comm = new byte[] { 0x02, 0x07, 0x00, 0x06, 0x64, 0x00, 0x07, 0x05 }; // Change baud 115 2
            response = _motoFWSendCommand(comm, comm.Length, 1000);
            if ((response[3] != 0x87) || (response[4] != 0x00))
            {
                throw new Exception("Zebra update: Change baud failed");
            }
            // The host changes baud only after the engine has acknowledged the change, then pings
            // again to confirm the new speed.
            device.barChangeBaud(115200);
            Thread.Sleep(100);
            // test connection with new baud
            comm = new byte[] { 0x02, 0x06, 0x00, 0x05, 0x64, 0x00, 0x01 }; // Ping
            response = _motoFWSendCommand(comm, comm.Length, 1000);
            if ((response[3] != 0x81) && (response[4] != 0x00))
            {
                throw new Exception("Zebra update: Ping failed");
            }
            // begin firmwre update
            int lastPercentUsed = 0;
            byte[] sendDataBuffer = new byte[300];
            // use code "smart" and fast
            // we just need to send an initial 2 > that's it
            sendDataBuffer[0] = 0x02;
            // Stops 11 bytes before the end so there are no partial trailing records. Progress
            // uses Length-2 as the total, e.g. position 5000 of a 10002-byte image reports 50%.
            for (position = 0; position < (firmware.Length - 11); )
            {
                int percent = (position * 100) / totalWrite;
                if (percent != lastPercentUsed)
                {
                    lastPercentUsed = percent;
                    if (onProgress != null) onProgress("Writing", lastPercentUsed);
                }
                int length = firmware[8 + position] & 0xFF;
                sendDataBuffer[1] = (byte)((firmware[8 + position] & 0xFF) + 1);
                position += 4;
                for (int i = 0; i < length; i++)
                    sendDataBuffer[2 + i] = firmware[8 + position + i];
                position += length;
                // Packets with bytes 100 and 4 at offsets 4 and 6 get byte 7 forced to 0x03 before
                // sending.
                if ((sendDataBuffer[4] == 100) && (sendDataBuffer[6] == 4))
                {
                    sendDataBuffer[7] = 0x03;
                }
                response = _motoFWSendCommand(sendDataBuffer, length + 2, 10000);
                if (response[4] != 0x00)
                {
                    if ((response[3] == 0x84) && (response[4] != 0x02))
                    {
                        throw new Exception("Zebra update: AT response failed");
                    }
                    else
                    {
                        throw new Exception("Update failed with error: " + response[4].ToString("X2"));
                    }
                }
            }
            if (onProgress != null) onProgress("Completing", 100);
            // Waits up to 3 minutes per byte for 0x04, which the engine sends once it has finished
            // writing flash.
            while (true)
            {
                int bits = barReadByte(180000);
                if (bits == 0x04)
                    break;
            }
            if (onProgress != null) onProgress("Done", 100);
            Thread.Sleep(1000);
        }
    }
}
