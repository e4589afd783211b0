using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareVia;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensAndKeepsConnectionSettings()
        {
            using (var window = new Window())
            {
                Assert.Contains("Hash: ", window.Form.Text);
                Assert.NotNull(window.Form.Icon);
                Assert.True(Directory.Exists("Devices"));
                Assert.Equal(8, window.Get<ComboBox>("cbSearchType").Items.Count);
                var events = window.Get<ComboBox>("cbEventType");
                Assert.Equal(Enum.GetValues(typeof(CashRegister.tagSubClassEvent)).Length, events.Items.Count);
                Assert.Contains("Zmiana stawek PTU", events.Items.Cast<object>());

                window.Get<ComboBox>("cbPortType").SelectedIndex = 1;
                window.Get<TextBox>("tbTCPAddress").Text = "127.0.0.1:4000";
            }
            using (var again = new Window())
            {
                Assert.Equal(1, again.Get<ComboBox>("cbPortType").SelectedIndex);
                Assert.Equal("127.0.0.1:4000", again.Get<TextBox>("tbTCPAddress").Text);
            }
        }
    }
}
