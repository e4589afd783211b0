using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Shared;
using Xunit;

namespace Tests
{
    public class ReaderTests
    {
        /// <summary>A reader that records each card command and answers it with no data.</summary>
        sealed class RecordingRF : RF
        {
            public readonly List<byte[]> sent = new List<byte[]>();
            public readonly List<RF_CHANNEL> channels = new List<RF_CHANNEL>();
            public override event RFCardDetectedEventHandler onCardDetected { add { } remove { } }
            public override void Init(int supportedCards, int loopTime) { }
            public override void Close() { }
            public override void ResumeCardDetection(RF_CHANNEL channel, bool forced) { }
            public override byte[] CardCommand(RF_CHANNEL channel, byte[] data, int offset, int length, int timeout)
            {
                byte[] command = new byte[length];
                Array.Copy(data, offset, command, 0, length);
                sent.Add(command);
                channels.Add(channel);
                return new byte[0];
            }
        }

        /// <summary>An RC663 link that hands over the queued chunks 50 ms after each packet, or else
        /// answers at once with an empty success reply.</summary>
        sealed class RC663Link : RFDevice
        {
            public byte[] written;
            public readonly Queue<byte[]> chunks = new Queue<byte[]>();
            public event RF.RFDataEventHandler onRFData;
            public void _rfWrite(byte[] data)
            {
                written = data;
                if (chunks.Count == 0)
                {
                    onRFData(new byte[] { data[0], 0x00, 0x00, 0x00 });
                    return;
                }
                byte[] chunk = chunks.Dequeue();
                Task.Delay(50).ContinueWith(t => onRFData(chunk));
            }
        }

        /// <summary>An OmniKey reader holding one Ultralight EV1 card with UID 04 A1 B2 C3.</summary>
        sealed class OmniKeyLink : OmniKeyDevice
        {
            public byte[] _omniKeyWrite(byte[] data)
            {
                byte[] payload = data[0] == 0x62
                    ? new byte[] { 0x3B, 0x8F, 0x80, 0x01, 0x80, 0x4F, 0x0C, 0xA0, 0x00, 0x00, 0x03, 0x06, 0x03, 0x00, 0x3D, 0x00, 0x00, 0x00, 0x00, 0x68 }
                    : new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0x90, 0x00 };
                byte[] reply = new byte[10 + payload.Length];
                reply[0] = 0x80;
                reply[1] = (byte)payload.Length;
                Array.Copy(payload, 0, reply, 10, payload.Length);
                return reply;
            }
        }

        /// <summary>A hub port whose slaves below answeringSlaves reply to both probes; slave
        /// answeringSlaves replies only to the port-connection probe, and later ones stay silent.</summary>
        static MemoryPort HubPort(int answeringSlaves)
        {
            return new MemoryPort(w =>
            {
                int command = w[1], slave = w[5];
                if (slave > answeringSlaves || (slave == answeringSlaves && command != 3))
                    return null;
                return new byte[] { (byte)'<', (byte)command, 0, 0, 1, (byte)slave, 1 };
            });
        }

        [Fact]
        public void ISO15693CardsWriteEveryByteInWholeBlocks()
        {
            // UID bytes 20 16 before the last mark a card that reports no system information.
            var rf = new RecordingRF();
            byte[] uid = { 0xE0, 0x20, 0x16, 0x01 };
            var card = (ISO15693Card)ISO15693Card.DetectCard(rf, RF_CHANNEL.ISO15693, 0, 0, uid);
            Assert.Empty(rf.sent);
            card.UID = uid;
            var write = Task.Run(() => card.Write(5, new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.True(write.Wait(5000), "Write did not finish");
            Assert.Equal(2, rf.sent.Count);
            Assert.Equal(new byte[] { 0x22, 0x21, 0xE0, 0x20, 0x16, 0x01, 5, 1, 2, 3, 4 }, rf.sent[0]);
            Assert.Equal(new byte[] { 0x22, 0x21, 0xE0, 0x20, 0x16, 0x01, 6, 5, 6, 0, 0 }, rf.sent[1]);
        }

        [Fact]
        public void ISO14443BCardIsReportedAfterAttribToItsUid()
        {
            var rf = new RecordingRF();
            RFCard card = ISO14443Card.DetectCard(rf, RF_CHANNEL.ISO1443B, new byte[] { 0x11, 0x22, 0x33, 0x44 }, 0, 0);
            Assert.NotNull(card);
            Assert.Equal(RF_CARD.PAYMENT, card.type);
            Assert.Equal(new byte[] { 0x00, 0x1D, 0x11, 0x22, 0x33, 0x44, 0x00, 0x08, 0x01, 0x00 }, rf.sent[0]);
            Assert.Equal(RF_CHANNEL.ISO1443B, rf.channels[0]);
        }

        [Fact]
        public void RC663StripsThePcdIdAtTheCommandsOffset()
        {
            var link = new RC663Link();
            var reader = new RFRC663(link);
            reader.CardCommand(RF_CHANNEL.ISO1443A, new byte[] { 0xFF, 0x00, 0x30, 0x04 }, 1, 3, 100);
            Assert.Equal(new byte[] { 0x01, 0x0A, 0x00, 0x04, 0x00, 0x64, 0x30, 0x04 }, link.written);
            reader.CardCommand(RF_CHANNEL.ISO1443A, new byte[] { 0x00, 0x30, 0x04 }, 1, 2, 100);
            Assert.Equal(new byte[] { 0x01, 0x0A, 0x00, 0x04, 0x00, 0x64, 0x30, 0x04 }, link.written);
        }

        [Fact]
        public void RC663KeepsCardEventsApartFromReplies()
        {
            var link = new RC663Link();
            var reader = new RFRC663(link);
            RFCard detected = null;
            reader.onCardDetected += c => detected = c;
            // A card event comes right behind the reply to Init; the transceive's reply follows.
            link.chunks.Enqueue(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x80, 0x01, 0x00, 0x07, 0x44, 0x00, 0x08, 0x11, 0x22, 0x33, 0x44 });
            link.chunks.Enqueue(new byte[] { 0x01, 0x00, 0x00, 0x01, 0xAA });
            reader.Init(RF.CARD_SUPPORT_TYPE_A, 500);
            Assert.Equal(new byte[] { 0xAA }, reader.CardCommand(RF_CHANNEL.ISO1443A, new byte[] { 0x30, 0x04 }, 0, 2, 1000));
            Assert.True(SpinWait.SpinUntil(() => detected != null, 2000), "no card reported");
            Assert.Equal(RF_CARD.MIFARE_CLASSIC_1K, detected.type);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, detected.UID);
        }

        [Fact]
        public void OmniKeyReportsANewUltralightEV1Card()
        {
            Type type = typeof(RF).Assembly.GetType("Shared.rfOmniKey");
            object reader = Activator.CreateInstance(type, new OmniKeyLink());
            RFCard detected = null;
            type.GetEvent("onCardDetected").AddEventHandler(reader, new RF.RFCardDetectedEventHandler(c => detected = c));
            FieldInfo initComplete = type.GetField("initComplete", BindingFlags.NonPublic | BindingFlags.Static);
            initComplete.SetValue(null, true);
            try
            {
                // Tag 50, bitmap 03: slot 0 changed and now holds a card.
                type.GetMethod("checkEvents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reader, new object[] { new byte[] { 0x50, 0x03 }, 2 });
            }
            finally
            {
                initComplete.SetValue(null, false);
            }
            Assert.NotNull(detected);
            Assert.Equal(RF_CARD.MIFARE_ULTRALIGHT, detected.type);
            Assert.Equal(RF_CHANNEL.ISO1443A, detected.channel);
            Assert.Equal(new byte[] { 0x04, 0xA1, 0xB2, 0xC3 }, detected.UID);
        }

        [Fact]
        public void HubScansListEachSlaveOnceAndProbeQuickly()
        {
            var hub = new iHUB(HubPort(2));
            var time = Stopwatch.StartNew();
            hub.connect();
            Assert.True(hub.isPresent());
            Assert.True(time.ElapsedMilliseconds < 3000, "scans took " + time.ElapsedMilliseconds + " ms");
            Assert.Equal(2, hub.GetConnectedDevices());
            Assert.Equal(new[] { 1, 1 }, hub.status);
            Assert.Equal(new[] { 1, 1 }, hub.type);
        }
    }
}
