using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BrareVia;

namespace Tests
{
    /// <summary>
    /// The register stand-in, started on a free port of 127.0.0.1 for one test.
    /// </summary>
    sealed class Device : IDisposable
    {
        readonly Process process;
        public readonly string Address;

        public Device()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "127.0.0.1:" + port;
            string exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Device).Assembly.Location), "../../../../stubs/FiscalDevice/bin/Debug/net48/FiscalDevice.exe"));
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The main window as the program starts it, with the user's clicks and what it shows.
    /// Message boxes are answered and their texts kept in Messages.
    /// </summary>
    sealed class Window : IDisposable
    {
        public readonly FormMain Form;
        public readonly List<string> Messages = new List<string>();
        /// <summary>Where a save dialog saves; with none, it is cancelled.</summary>
        public string SaveAs;
        public int Saved;
        /// <summary>Whether a print dialog prints, to the default printer; else it is cancelled.</summary>
        public bool Print;
        readonly Timer closer = new Timer { Interval = 50 };

        public Window()
        {
            // A new start reads the saved settings back from the user's file.
            BrareVia.Properties.Settings.Default.Reload();
            Form = new FormMain();
            closer.Tick += delegate
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Visible).ToList())
                {
                    if (dialog.Text == "Print" && Print)
                    {
                        All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                        continue;
                    }
                    var save = All(dialog).OfType<Button>().FirstOrDefault(b => b.Text == "Save");
                    if (save != null && SaveAs != null)
                    {
                        // The file name box of Mono's save dialog is its empty combo box.
                        All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = SaveAs;
                        save.PerformClick();
                        Saved++;
                        continue;
                    }
                    Messages.Add(string.Join(" ", Texts(dialog)));
                    dialog.Close();
                }
            };
            closer.Start();
            Form.Show();
            Pump(() => true);
        }

        static IEnumerable<Control> All(Control control)
        {
            yield return control;
            foreach (Control child in control.Controls)
                foreach (var c in All(child))
                    yield return c;
        }

        /// <summary>
        /// The texts of a control and of all inside it; Mono's message box draws its text itself
        /// and keeps it in a field.
        /// </summary>
        static IEnumerable<string> Texts(Control control)
        {
            foreach (var c in All(control))
            {
                yield return c.Text;
                var message = c.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (message != null)
                    yield return (string)message.GetValue(c);
            }
        }

        public T Get<T>(string name)
        {
            return (T)typeof(FormMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public string Info { get { return Get<TextBox>("tbInfo").Text; } }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Pump(() => true);
        }

        /// <summary>Lets the window work until the condition holds, or fails after a minute.</summary>
        public void Pump(Func<bool> until)
        {
            var end = DateTime.Now.AddSeconds(60);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
                if (DateTime.Now > end)
                    throw new TimeoutException("The window did not finish its work");
            } while (!until());
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public bool Downloading { get { return typeof(FormMain).GetField("downloadThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form) != null; } }

        /// <summary>Chooses the memory and the TCP port, and presses "Pobierz dane z pamięci".</summary>
        public void StartDownload(string address, int memory, bool pump = true)
        {
            Get<ComboBox>("cbMemoryType").SelectedIndex = memory;
            Get<ComboBox>("cbPortType").SelectedIndex = 1;
            Get<TextBox>("tbTCPAddress").Text = address;
            if (pump)
                Click("btDownload");
            else
                Get<Button>("btDownload").PerformClick();
        }

        public void Download(string address, int memory)
        {
            StartDownload(address, memory);
            Pump(() => !Downloading);
        }

        /// <summary>Downloads the memory from a new stand-in and opens the device under "Kasa".</summary>
        public static Window Opened(int memory)
        {
            var window = new Window();
            using (var device = new Device())
                window.Download(device.Address, memory);
            window.Get<ComboBox>("cbECRID").SelectedIndex = 0;
            window.Pump(() => true);
            return window;
        }

        /// <summary>The lines of the result list.</summary>
        public string[] Results { get { return Get<ListBox>("lbResult").Items.Cast<string>().ToArray(); } }

        /// <summary>Chooses a search type of "Dokumenty" by its name.</summary>
        public string[] Search(string type)
        {
            var types = Get<ComboBox>("cbSearchType");
            types.SelectedIndex = types.Items.IndexOf(type);
            Pump(() => true);
            return Results;
        }

        public void Check(string box, bool value = true)
        {
            Get<CheckBox>(box).Checked = value;
            Pump(() => true);
        }

        public void Dispose()
        {
            closer.Stop();
            Form.Close();
            Form.Dispose();
        }
    }
}
