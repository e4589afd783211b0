using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        static readonly Encoding CP1250 = Encoding.GetEncoding(1250);
        const string ID = "ABC12345678";

        static void Clear()
        {
            Directory.CreateDirectory("Devices");
            foreach (var file in Directory.GetFiles("Devices"))
                File.Delete(file);
        }

        [Fact]
        public void DownloadsProtectedMemoryAndListsTheDevice()
        {
            Clear();
            using (var device = new Device())
            using (var window = new Window())
            {
                window.StartDownload(device.Address, 0);
                Assert.True(window.Get<ProgressBar>("pbProgress").Visible);
                window.Pump(() => !window.Downloading);

                Assert.Empty(window.Messages);
                Assert.True(File.Exists(Path.Combine("Devices", ID + ".001.enc")));
                Assert.Contains(ID + ".001", window.Get<ComboBox>("cbECRID").Items.Cast<string>());
                Assert.Contains("Dane zapisano w pliku: " + ID + ".001.enc", window.Info);
            }
        }

        [Fact]
        public void DownloadsFiscalMemory()
        {
            Clear();
            using (var device = new Device())
            using (var window = new Window())
            {
                window.Download(device.Address, 1);

                Assert.Empty(window.Messages);
                Assert.True(File.Exists(Path.Combine("Devices", ID + ".fm")));
                Assert.Contains(ID, window.Get<ComboBox>("cbECRID").Items.Cast<string>());
            }
        }

        [Fact]
        public void SecondClickStopsTheDownload()
        {
            Clear();
            using (var device = new Device())
            using (var window = new Window())
            {
                window.StartDownload(device.Address, 1, false);
                Assert.Equal("Przerwij pobieranie", window.Get<Button>("btDownload").Text);
                window.Click("btDownload");
                window.Pump(() => !window.Downloading);

                Assert.Empty(window.Messages);
                Assert.False(File.Exists(Path.Combine("Devices", ID + ".fm")));
                Assert.Equal("Pobierz dane z pamięci", window.Get<Button>("btDownload").Text);
            }
        }

        [Fact]
        public void VerifiesSignaturesAndNamesAChangedDocument()
        {
            Clear();
            using (var device = new Device())
            using (var window = new Window())
            {
                window.Download(device.Address, 0);
                var devices = window.Get<ComboBox>("cbECRID");
                devices.SelectedIndex = 0;
                window.Click("btVerify");
                Assert.Empty(window.Messages);
                Assert.EndsWith("Weryfikacja poprawna", window.Info);

                // The first receipt's item line, changed in the saved file.
                string file = Path.Combine("Devices", ID + ".001.enc");
                var lines = File.ReadAllLines(file, CP1250);
                var fields = lines[1].Split('|');
                fields[6] = System.Convert.ToBase64String(CP1250.GetBytes(CP1250.GetString(System.Convert.FromBase64String(fields[6])).Replace("BULKA", "BUTLA")));
                lines[1] = string.Join("|", fields);
                File.WriteAllLines(file, lines, CP1250);
                devices.SelectedIndex = -1;
                devices.SelectedIndex = 0;
                window.Click("btVerify");
                Assert.Contains("Zweryfikowany podpis jest nieprawidłowy dla dokumentu 0000001", window.Info);
                Assert.EndsWith("Błędna weryfikacja", window.Info);
            }
        }

        [Fact]
        public void RefusedConnectionEndsInTheProgramsMessage()
        {
            Clear();
            int port;
            using (var device = new Device())
                port = int.Parse(device.Address.Split(':')[1]);
            using (var window = new Window())
            {
                window.StartDownload("127.0.0.1:" + port, 0);
                window.Pump(() => window.Messages.Count > 0);

                Assert.Contains("Fiscal device connection failed: ", window.Messages[0]);
                Assert.False(window.Downloading);
                Assert.True(window.Get<Button>("btDownload").Enabled);
            }
        }
    }
}
