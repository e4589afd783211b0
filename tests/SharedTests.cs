using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Shared;
using Xunit;

namespace Tests
{
    public class SharedTests
    {
        static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ChecksumsGiveTheStandardCheckValues()
        {
            byte[] check = Encoding.ASCII.GetBytes("x123456789");
            Assert.Equal(0x31C3, new crc16ccit(InitialCrcValue.Zeros).ComputeChecksum(check, 1, 9));
            Assert.Equal(0x29B1, new crc16ccit(InitialCrcValue.NonZero1).ComputeChecksum(check, 1, 9));
            var tool = new CRCTool();
            tool.Init(CRCTool.CRCCode.CRC32);
            Assert.Equal(0xCBF43926UL, tool.crcbitbybitfast(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void HttpRequestsWithoutAResponsePassOnTheNetworkError()
        {
            string url = "http://127.0.0.1:" + ClosedPort() + "/";
            Assert.Throws<WebException>(() => Utils.HTTPGet(url, null));
            Assert.Throws<WebException>(() => Utils.HTTPPost(url, null, null, "a=1"));
        }

        [Fact]
        public void ServerSavesEveryKeyAndEscapesValuesInItsXml()
        {
            string dir = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
            var server = new Server(ServerType.Test);
            server.UID = "device";
            server.Note = "A & B <new>";
            server.AddEMSR("emsr", new EMSRDeviceInfo { firmwareVersionString = "1.0", serial = new byte[] { 1 }, ident = "EMSR" },
                new EMSRKeysInfo { keys = new[] { new EMSRKeyInfo { id = 1, version = 1 }, new EMSRKeyInfo { id = 2, version = 2 } } });
            server.Save(dir);

            var xml = new XmlDocument();
            xml.Load(Path.Combine(dir, "device.xml"));
            Assert.Equal("A & B <new>", xml.SelectSingleNode("/finfo/note").InnerText);
            Assert.EndsWith("version: 1", xml.SelectSingleNode("/finfo/add_info/emsr_key_1").InnerText);
            Assert.EndsWith("version: 2", xml.SelectSingleNode("/finfo/add_info/emsr_key_2").InnerText);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FailedDownloadKeepsTheOldFileAsBackup()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "old");
            Assert.False(Server.DownloadFile(new ServerFileInfo { url = "http://127.0.0.1:" + ClosedPort() + "/get?file=1" }, file));
            Assert.Equal("old", File.ReadAllText(file + ".bak"));
            File.Delete(file);
            File.Delete(file + ".bak");
        }

        [Fact]
        public void OutcomeErrorIndicatorNamesTheApplication()
        {
            // Transaction 1 holds outcome data F0: application id 9F06, then error indicator DF8115 last.
            byte[] outcome = { 0x9F, 0x06, 0x07, 0xA0, 0x00, 0x00, 0x00, 0x04, 0x10, 0x10, 0xDF, 0x81, 0x15, 0x06, 0, 0, 0, 0, 0, 0 };
            var data = new byte[4 + outcome.Length];
            data[0] = 0xF1;
            data[2] = 0xF0;
            data[3] = (byte)outcome.Length;
            outcome.CopyTo(data, 4);
            string text = new Transaction { tagData = data }.ToString();
            Assert.Contains("Error Indicator ERI (DF8115) - A0000000041010 - MasterCard", text);
        }

        [Fact]
        public void KsnMaskTakesTwoYearDigitsForEachYearPair()
        {
            string yy = DateTime.Now.ToString("yy");
            Assert.Equal("FFFFFF" + yy + yy + "0001000000", Utils.HexToString(dukpt.ksnMasked("YYYYRRRR", 0, 1)));
            Assert.Equal("FFFFFFF" + yy + yy[1] + "0001000000", Utils.HexToString(dukpt.ksnMasked("YYYRRRR", 0, 1)));
        }

        [Fact]
        public void IniKeysAreFoundWithSpacesAroundTheEqualsSign()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[Port]\nName = COM1\nSpeed=9600\n");
            var ini = new INIFile(file);
            Assert.Equal("COM1", ini.GetValue("Port", "Name", "none"));
            Assert.Equal("9600", ini.GetValue("Port", "Speed", "none"));
            File.Delete(file);
        }
    }
}
