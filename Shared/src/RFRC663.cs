/*
 * Drives an RF reader over a byte-packet protocol, turning reader events into card objects and
 * card commands into reader commands. Each packet has a 4-byte header: byte 0 is the channel (bit
 * 0x80 marks a reader event), byte 1 is the command or status, and bytes 2–3 give the payload
 * length, big-endian. device_onRFData appends incoming bytes to rxBuf on the receiving thread.
 * sendCommand writes a packet and then polls rxBuf for the reply. Both take rfLock around the
 * buffer. Card-detected events are cut from the buffer and handed to InitCard and then to
 * onCardDetected.
 */
using System;

namespace Shared
{
    public class RFRC663 : RF
    {

        private const int RC663_COMMAND_OPEN = 0x00;
        private const int RC663_COMMAND_CLOSE = 0x01;
        private const int RC663_COMMAND_TRANSCEIVE = 0x02;
        private const int RC663_COMMAND_RESUME = 0x03;
        private const int RC663_COMMAND_SELECT = 0x04;
        private const int RC663_COMMAND_DETECT_CARD = 0x05;
        private const int RC663_COMMAND_RESUME_DETECTION = 0x06;


        private const int RC663_COMMAND_TRANSCEIVE_TIMEOUT = 0x0A;

        private const int RC663_EVENT_CARD_DETECTED = 0x80;

        /// <summary>
        /// Packets with this bit set in byte 0 are events, which the reply loop in sendCommand
        /// skips.
        /// </summary>
        private const int RC633_EVENT_BIT = 0x80;
        private const int RC663_MAIN_INIT = 0x10;
        private const int RC663_MAIN_IDENT = 0x11;

        /// <summary>
        /// Static, so one lock guards the receive buffer of every instance.
        /// </summary>
        private static object rfLock = new object();

        private const int HDR_LEN = 4;

        public override event RFCardDetectedEventHandler onCardDetected;

        /// <summary>
        /// Holds received bytes not yet consumed; a packet starts at index 0 and rxLen counts the
        /// valid bytes.
        /// </summary>
        private byte[] rxBuf = new byte[260];
        private int rxLen = 0;

        private RFDevice device = null;

        public RFRC663(RFDevice device)
        {
            this.device = device;
            // Replies reach this class only through this handler, so sendCommand can get no reply
            // until the constructor has run.
            device.onRFData += new RFDataEventHandler(device_onRFData);
        }

        /// <summary>
        /// Returns the full length of the packet at the front of rxBuf, or 0 if it is not all
        /// there. Example: header 01 00 00 05 gives 4 + 5 = 9, but returns 0 while rxLen is 7.
        /// </summary>
        private int IsPacketComplete()
        {
            int result = 0;
            if (rxLen >= HDR_LEN)
            {
                result = HDR_LEN + (rxBuf[2] << 8 | rxBuf[3]);
                if (rxLen < result) result = 0;
            }
            return result;
        }

        private void ConsumePacket()
        {
            lock (rfLock)
            {
                int packetLength = IsPacketComplete();
                if (packetLength > 0)
                    Array.Copy(rxBuf, packetLength, rxBuf, 0, rxLen - packetLength);
                rxLen -= packetLength;
            }
        }

        public override void Init(int supportedCards, int loopTime)
        {
            // Both values go as 16-bit big-endian, so higher bits are dropped. Example: loopTime
            // 300 becomes 0x01, 0x2C.
            byte[] data = { (byte)(supportedCards >> 8), (byte)(supportedCards), (byte)(loopTime >> 8), (byte)(loopTime) };
            sendCommand(RF_CHANNEL.MAIN, RC663_MAIN_INIT, data);
        }

        public override void Close()
        {
            try
            {
                sendCommand(RF_CHANNEL.MAIN, RC663_COMMAND_CLOSE, null);
            }
            catch { }
        }

        private byte[] sendCommand(RF_CHANNEL channel, int command, byte[] data)
        {
            // Sends the whole array with a 1000 ms timeout.
            return sendCommand(channel, command, data, 0, data != null ? data.Length : 0, 1000);
        }

        private byte[] sendCommand(RF_CHANNEL channel, int command, byte[] data, int offset, int length, int timeout)
        {
            int extraLength = 0;
            int result = 0;
            // Skips a leading 0x00 byte of an ISO14443 payload before the packet is built.
            if ((channel == RF_CHANNEL.ISO1443A || channel == RF_CHANNEL.ISO1443B) &&
                length >= 1 && data[offset] == 0x00)
            {
                // Skip PCD_ID for ISO14443
                offset++;
                length--;
            }
            // For a transceive-with-timeout on a card channel, a 2-byte big-endian timeout goes
            // before the payload and is counted in the length field. Example: 3 data bytes and
            // timeout 500 give a 9-byte packet with length 0x0005 and timeout bytes 0x01 0xF4.
            if (channel != RF_CHANNEL.MAIN && command == RC663_COMMAND_TRANSCEIVE_TIMEOUT)
            {
                extraLength = 2;
            }
            byte[] packet = new byte[HDR_LEN + length + extraLength];
            int offs = 0;
            packet[offs++] = (byte)channel;
            packet[offs++] = (byte)command;
            packet[offs++] = (byte)((length + extraLength) >> 8);
            packet[offs++] = (byte)(length + extraLength);
            if (channel != RF_CHANNEL.MAIN && command == RC663_COMMAND_TRANSCEIVE_TIMEOUT)
            {
                packet[offs++] = (byte)(timeout >> 8);
                packet[offs++] = (byte)timeout;
            }
            if (length > 0)
                Array.Copy(data, offset, packet, offs, length);

            device._rfWrite(packet);

            int timeoutTick = Environment.TickCount + timeout;
            // Polls rxBuf, which device_onRFData fills on the receiving thread, until a whole
            // reply is present or the timeout passes. Card events are left to device_onRFData.
            while (Environment.TickCount < timeoutTick)
            lock (rfLock)
            {
                int packetLength = IsPacketComplete();
                if (packetLength > 0 && (rxBuf[0] & RC633_EVENT_BIT) == 0)
                {
                    byte[] response = null;
                    // A nonzero status byte makes result negative. The response stays null, so the
                    // packet is consumed and the method throws the generic Exception below.
                    result = -(rxBuf[1] & 0xFF);
                    if (result == 0)
                    {
                        int responseLength = packetLength - HDR_LEN;
                        if (responseLength < 0 || (channel == RF_CHANNEL.FELICA && responseLength <= 0))
                        {
                            /* reset buffer. seems the device did not read it.
                             * caller will retry the command.
                             */
                            rxLen = 0;
                            throw new TimeoutException();
                        }
                        else if (channel == RF_CHANNEL.FELICA)
                        {
                            // A FeliCa reply drops its first payload byte, so the copy starts at
                            // index 5 instead of HDR_LEN.
                            response = new byte[responseLength - 1];
                            Array.Copy(rxBuf, 5, response, 0, response.Length);
                        }
                        else
                        {
                            response = new byte[responseLength];
                            Array.Copy(rxBuf, HDR_LEN, response, 0, response.Length);
                        }
                    }
                    ConsumePacket();
                    if (response != null)
                        return response;
                    break;
                }
            }

            // Reached on a nonzero reply status or when the timeout passes with no reply.
            throw new Exception();
        }

        public override byte[] CardCommand(RF_CHANNEL channel, byte[] data, int offset, int length, int timeout)
        {
            // A timeout of 0 means the 1000 ms default.
            if (timeout == 0) timeout = 1000;
            return sendCommand(channel, RC663_COMMAND_TRANSCEIVE_TIMEOUT, data, offset, length, timeout);
        }

        private RFCard InitCard(RF_CHANNEL channel, byte[] data)
        {
            RFCard card = null;
            byte[] UID = null;
            if (channel == RF_CHANNEL.ISO1443A)
            {
                int offs = 0;
                // ISO14443A event data is a 2-byte big-endian ATQ, a 1-byte SAK, then the UID.
                // Example: 00 44 08 followed by 7 bytes gives atq 0x0044, sak 8 and a 7-byte UID.
                int atq = data[offs] << 8 | data[offs + 1];
                offs += 2;
                int sak = data[offs];
                offs += 1;
                UID = new byte[data.Length - offs];
                Array.Copy(data, offs, UID, 0, UID.Length);
                card = ISO14443Card.DetectCard(this, channel, UID, atq, sak);
            }

            if (channel == RF_CHANNEL.ISO1443B)
            {
                card = new ISO14443Card(this);
                card.type = RF_CARD.ISO14443B;

                UID = new byte[4];
                // The ISO14443B UID is the 4 bytes after the first data byte.
                Array.Copy(data, 1, UID, 0, UID.Length);
            }

            if (channel == RF_CHANNEL.ISO15693)
            {
                // Byte 0 is not read; byte 1 holds the response flags and the UID is everything
                // from byte 2 on.
                int responseFlags = data[1];
                UID = new byte[data.Length - 2];
                Array.Copy(data, 2, UID, 0, UID.Length);
                card = ISO15693Card.DetectCard(this, channel, 0, responseFlags, UID);
            }

            if (channel == RF_CHANNEL.FELICA)
            {
                int offs = 0;
                // FeliCa data is 2 skipped bytes, an 8-byte UID, an 8-byte PMM and an optional
                // 2-byte system code, so it needs at least 18 bytes.
                offs += 2;
                UID = new byte[8];
                Array.Copy(data, offs, UID, 0, UID.Length);
                offs += UID.Length;
                byte[] PMM = new byte[8];
                byte[] SystemCode = null;
                Array.Copy(data, offs, PMM, 0, PMM.Length);
                offs += PMM.Length;
                if (data.Length > offs)
                {
                    SystemCode = new byte[2];
                    Array.Copy(data, offs, SystemCode, 0, SystemCode.Length);
                    offs += SystemCode.Length;
                }
                card = FeliCaCard.DetectCard(this, PMM, SystemCode);
            }

            // UID and channel are set here for every channel, after the card-type factory has
            // returned.
            if (card != null)
            {
                card.UID = UID;
                card.channel = channel;
            }

            return card;
        }

        private void DetectCard(RF_CHANNEL channel)
        {
            byte[] data = { (byte)channel };
            sendCommand(RF_CHANNEL.MAIN, RC663_COMMAND_DETECT_CARD, data, 0, data.Length, 1000);
        }

        /// <summary>
        /// Unless forced, first probes the channel. A successful DetectCard means a card is still
        /// in the field, and the method throws instead of resuming. A TimeoutException from the
        /// probe is passed on. Any other error counts as no card present.
        /// </summary>
        public override void ResumeCardDetection(RF_CHANNEL channel, bool forced)
        {
            bool cardPresent = false;
            try
            {
                /*a reader returning a busy status cannot be distinguished from 
                  a disconnected antenna
                  we ignore the errormessage */
                if (!forced) { DetectCard(channel); cardPresent = true; }
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception) { }
            if (cardPresent) { throw new Exception("Card still present"); }

            sendCommand(RF_CHANNEL.MAIN, RC663_COMMAND_RESUME_DETECTION, null, 0, 0, 1000);
        }

        private void device_onRFData(byte[] data)
        {
            RF_CHANNEL channel = RF_CHANNEL.MAIN;
            byte[] eventData = null;
            lock (rfLock)
            {
                // If the new chunk does not fit after the buffered bytes, the buffered bytes are
                // dropped. A chunk larger than the whole 260-byte buffer is dropped as well.
                if (data.Length > rxBuf.Length - rxLen)
                {
                    /* the buffered bytes cannot form a packet that fits the buffer */
                    rxLen = 0;
                    if (data.Length > rxBuf.Length) return;
                }
                Array.Copy(data, 0, rxBuf, rxLen, data.Length);
                rxLen += data.Length;
                int packetLength = IsPacketComplete();
                // Only the packet at the front of the buffer is checked. The event payload is
                // copied out so that card setup and the handler run after rfLock is released.
                if (packetLength > 0 && (rxBuf[0] & RC663_EVENT_CARD_DETECTED) != 0 && !resumeInProgess)
                {
                    channel = (RF_CHANNEL)rxBuf[1];
                    eventData = new byte[packetLength - HDR_LEN];
                    Array.Copy(rxBuf, HDR_LEN, eventData, 0, eventData.Length);
                    ConsumePacket();
                }
            }
            if (eventData != null)
            {
                Console.Out.WriteLine("RF card detected");
                RFCard card = InitCard(channel, eventData);
                if (card != null)
                { /* a card is detected */
                    Console.Out.WriteLine("RF card initialized");
                    if (onCardDetected != null)
                    {
                        onCardDetected(card);
                    }
                }
                else
                {
                    // An event InitCard could not turn into a card re-arms detection on a pool
                    // thread. It retries ResumeCardDetection until one call returns without an
                    // exception.
                    System.Threading.ThreadPool.QueueUserWorkItem((a) =>
                    {
                        while (true)
                        {
                            try
                            {
                                ResumeCardDetection(channel, false);
                            }
                            catch
                            {
                                continue;
                            }
                            break;
                        }
                    }, null);
                }
            }
        }

        public void FieldOn(RF_CHANNEL channel)
        {
            byte[] data = { (byte)channel };
            // Command 0x08 with the channel as its only payload byte.
            sendCommand(RF_CHANNEL.MAIN, 0x08, data, 0, data.Length, 1000);
        }

        public void SetCustomSettings(RF_CHANNEL channel, byte[] settings)
        {
            byte[] data = new byte[2 + settings.Length];
            data[0] = (byte)channel;
            // The count byte is settings.Length / 3, so settings are taken as 3-byte entries.
            // Example: 9 bytes give count 3 and an 11-byte payload.
            data[1] = (byte)(settings.Length / 3);
            Array.Copy(settings, 0, data, 2, settings.Length);
            sendCommand(RF_CHANNEL.MAIN, 0x0C, data, 0, data.Length, 1000);
        }

        public byte[] GetDefaultSettings(RF_CHANNEL channel)
        {
            byte[] data = { (byte)channel };
            // Returns the reply payload of command 0x0E for the given channel.
            return sendCommand(RF_CHANNEL.MAIN, 0x0E, data, 0, data.Length, 1000);
        }
    }
}
