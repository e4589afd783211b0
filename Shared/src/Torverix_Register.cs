/*
 * Drives a device over a serial port using a byte-level request/response protocol. connect
 * configures the port and probes the device with isPresent, which sends EnterSetup. Every public
 * command goes through command, which writes a request and then waits for an echoed header and two
 * status bytes. The connected flag only records the last probe result and does not gate any
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Shared
{
    public class Torverix_Register
    {
        public SafeSerialPort com = null;
        public bool connected = false;

        public Torverix_Register(SafeSerialPort port)
        {
            com = port;
        }

        /// <summary>
        /// Sets two stop bits with no parity or handshake; later the probe and each command
        /// overwrite the read timeout.
        /// </summary>
        private void setPort(int speed, int timeout)
        {
            com.NewLine = "\r\n";
            com.BaudRate = speed;
            com.StopBits = StopBits.Two;
            com.Parity = Parity.None;
            com.Handshake = Handshake.None;
            com.WriteTimeout = 1000;
            com.ReadTimeout = timeout;
        }

        public void connect()
        {
            connected = false;
            try
            {
                setPort(115200, 300);
            }
            catch
            {
                com.Close();
                com.Open();
                setPort(115200, 300);
            }

            // Clears the flag before probing, so a failed probe leaves connected false.
            disconnect();
            if (!isPresent())
            {
                disconnect();
                throw new TimeoutException("Failed to connect to device");
            }
            connected = true;

            clearReceive();
        }

        public void disconnect()
        {
            connected = false;
        }

        public bool isPresent()
        {
            try
            {
                int timeout = com.ReadTimeout;
                com.ReadTimeout = 300;
                connected = true;

                try
                {
                    EnterSetup();
                }
                catch
                {
                    // If this second attempt also fails, the outer catch runs and the probe
                    // returns false.
                    EnterSetup();   //Retry once
                }
                com.ReadTimeout = timeout;
                clearReceive();
                return true;
            }
            catch 
            {
                disconnect();
            }

            return false;
        }

        /// <summary>
        /// Discards bytes until a read throws; the 100 ms timeout limits each wait, and the timeout
        /// stays at 100 ms afterward.
        /// </summary>
        public void clearReceive()
        {
            try
            {
                com.ReadTimeout = 100;
                while (true)
                    com.ReadByte();
            }
            catch { }
        }

        /// <summary>
        /// A request is the command byte and the subcommand byte, followed by any data. Incoming
        /// bytes are skipped until the command byte and then the subcommand byte appear. Next, two
        /// status bytes must both be zero, and exactly nreceived payload bytes follow. For example,
        /// GetSerial sends 1, 4 and expects 1, 4, 0, 0 followed by 12 serial bytes.
        /// </summary>
        private byte[] command(int command, int subcommand, byte[] data, int nreceived)
        {
            List<byte> req = new List<byte>();
            req.Add((byte)command);
            req.Add((byte)subcommand);
            if(data != null)
                req.AddRange(data);

            com.Write(req.ToArray(), 0, req.Count);

            byte[] resp = null;

            // Each byte read below waits up to one second.
            com.ReadTimeout = 1000;
            while (com.ReadByte() != command)
                ;
            while (com.ReadByte() != subcommand)
                ;
            byte result = 0;
            result = (byte)com.ReadByte();
            if (result != 0)
                throw new Exception("Operation failed with error: " + result);
            result = (byte)com.ReadByte();
            if (result != 0)
                throw new Exception("Operation failed with error: " + result);

            resp = new byte[nreceived];
            for (int i = 0; i < resp.Length; i++)
                resp[i] = (byte)com.ReadByte();

            return resp;
        }

        public void EnterSetup()
        {
            command(1, 1, new byte[] { 1 }, 0);
        }

        public void ExitSetup()
        {
            command(1, 1, new byte[] { 2 }, 0);
        }

        public void TestEPROM()
        {
            command(2, 1, null, 0);
        }

        public void SetSerial(string serial)
        {
            command(1, 2, Encoding.ASCII.GetBytes(serial), 0);
        }

        /// <summary>
        /// Sends the version high byte first, so 0x0102 goes out as 1, 2; any bits above 16 are
        /// dropped.
        /// </summary>
        public void SetHWVer(int version)
        {
            command(1, 3, new byte[] { (byte)(version >> 8), (byte)version }, 0);
        }

        public string GetSerial()
        {
            // The 12 bytes are decoded as ASCII without trimming.
            byte[] serial = command(1, 4, null, 12);
            return Encoding.ASCII.GetString(serial);
        }
    }
}
