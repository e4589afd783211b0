using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The printer is CUPS's PDF printer, the default one, which writes each job to a PDF in ~/PDF.
    /// </summary>
    public class PrintTests
    {
        static readonly string Folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        static string Printed(Window window, Action print)
        {
            Directory.CreateDirectory(Folder);
            foreach (var old in Directory.GetFiles(Folder))
                File.Delete(old);
            window.Print = true;
            print();
            window.Pump(() => Directory.GetFiles(Folder, "*.pdf").Any(f => new FileInfo(f).Length > 0));
            System.Threading.Thread.Sleep(500);
            var pdf = Directory.GetFiles(Folder, "*.pdf").Single();
            var text = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            return text.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void PrintAndPrintAllSendTheLinesToThePrinter()
        {
            using (var window = Window.Opened(0))
            {
                window.Search("Paragony");
                window.Get<ListBox>("lbResult").SelectedIndex = 0;
                window.Pump(() => true);
                string one = Printed(window, () => window.Click("btPrint"));
                Assert.Contains("MLEKO 2%", one);
                Assert.Contains("Strona 1", one);

                string all = Printed(window, () => window.Click("btPrintAll"));
                Assert.Contains("0000003", all);
                Assert.Contains("NIP NABYWCY:", all);
                Assert.Contains("Strona 2", all);
            }
        }
    }
}
