using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SaveTests
    {
        static string Target()
        {
            string file = Path.GetFullPath("saved.txt");
            File.Delete(file);
            return file;
        }

        [Fact]
        public void SaveButtonsWriteTheTextShownOrTheDocumentsFound()
        {
            using (var window = Window.Opened(0))
            {
                window.SaveAs = Target();
                window.Search("Paragony");
                window.Get<ListBox>("lbResult").SelectedIndex = 0;
                window.Pump(() => true);
                window.Click("btSave");
                Assert.Equal(window.Info, File.ReadAllText(window.SaveAs));

                window.SaveAs = Target();
                window.Click("btSaveDocument");
                Assert.Equal(window.Info, File.ReadAllText(window.SaveAs));

                window.SaveAs = Target();
                window.Click("btSaveAll");
                string all = File.ReadAllText(window.SaveAs);
                Assert.Contains("0000001", all);
                Assert.Contains("0000011", all);
                Assert.DoesNotContain("A N U L O W A N Y", all);

                window.SaveAs = Target();
                window.Click("btSaveAllDocuments");
                all = File.ReadAllText(window.SaveAs);
                Assert.Contains("0000001", all);
                Assert.Contains("0000011", all);
            }
        }

        [Fact]
        public void NothingToSaveWritesNothing()
        {
            using (var window = Window.Opened(0))
            {
                window.SaveAs = Target();
                window.Search("Paragony anulowane");
                window.Get<TextBox>("tbSearch").Text = "NIE MA TAKIEGO";
                window.Pump(() => true);
                window.Click("btSaveAllDocuments");
                window.Get<TextBox>("tbInfo").Text = "";
                window.Click("btSaveDocument");
                window.Click("btSave");
                Assert.Equal(0, window.Saved);
                Assert.False(File.Exists(window.SaveAs));
            }
        }
    }
}
