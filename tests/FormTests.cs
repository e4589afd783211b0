using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrareVia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reads the form's own controls, as a user sees them.
    /// </summary>
    static class FormAccess
    {
        public static T Get<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }
    }

    [Collection("Form")]
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensAndKeepsConnectionSettings()
        {
            var form = new FormMain();
            form.Show();
            Application.DoEvents();

            Assert.Contains("Hash: ", form.Text);
            Assert.NotNull(form.Icon);
            Assert.True(Directory.Exists("Devices"));
            Assert.Equal(8, FormAccess.Get<ComboBox>(form, "cbSearchType").Items.Count);
            var events = FormAccess.Get<ComboBox>(form, "cbEventType");
            Assert.Equal(Enum.GetValues(typeof(CashRegister.tagSubClassEvent)).Length, events.Items.Count);
            Assert.Contains("Zmiana stawek PTU", events.Items.Cast<object>());

            FormAccess.Get<ComboBox>(form, "cbPortType").SelectedIndex = 1;
            FormAccess.Get<TextBox>(form, "tbTCPAddress").Text = "127.0.0.1:4000";
            form.Close();
            // A new start reads the saved settings back from the user's file.
            BrareVia.Properties.Settings.Default.Reload();

            var again = new FormMain();
            again.Show();
            Application.DoEvents();
            Assert.Equal(1, FormAccess.Get<ComboBox>(again, "cbPortType").SelectedIndex);
            Assert.Equal("127.0.0.1:4000", FormAccess.Get<TextBox>(again, "tbTCPAddress").Text);
            again.Close();
        }
    }
}
