/*
 * Static helpers used across the program. A Windows Forms startup routine optionally runs an
 * update check, installs crash handlers and shows an optional login dialog before the main form.
 * Log and LogCrash append to a debug file whose name, built on first use from the entry assembly,
 * is shared through the name field. The rest covers hex, BCD and little-endian byte conversions,
 * AES-CBC, HTTP GET/POST wrappers, process launching and MD5 file comparison. HHDGetNextBlock
 * parses a text trace of send and receive blocks into byte arrays, advancing a shared line index
 * through HHDGetDataBlock and StringToHexMom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shared
{
    public class Utils
    {
        /// <summary>
        /// Serializes Log's file appends within this process; LogCrash and DebugFile do not take
        /// it.
        /// </summary>
        private static Object logLock = new Object();
        /// <summary>
        /// Log file name, set on first use by GetFileName; as a relative path it resolves against
        /// the process's current directory.
        /// </summary>
        private static string name = null;
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        private static extern void OutputDebugString(string lpOutputString);

        /// <summary>
        /// Returns true only on a foreground, non-pool STA thread whose call stack still contains
        /// the entry assembly's entry point, that is, code reached from Main on the startup thread;
        /// the walk starts at the outermost frame, where Main sits.
        /// </summary>
        public static bool IsMainThread()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA &&
                !Thread.CurrentThread.IsBackground && !Thread.CurrentThread.IsThreadPoolThread && Thread.CurrentThread.IsAlive)
            {
                var entryMethod = Assembly.GetEntryAssembly().EntryPoint;

                var stackTrace = new System.Diagnostics.StackTrace();
                var frames = stackTrace.GetFrames();

                for (var i = frames.Length - 1; i >= 0; i--)
                {
                    var method = frames[i].GetMethod();
                    if (entryMethod == method)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static void EnableConsole()
        {
            // Attaches to the parent process's console, if it has one, so console output from this
            // windowed app appears there; the success result is discarded.
            AttachConsole(ATTACH_PARENT_PROCESS);
        }

        /// <summary>
        /// Handles exceptions thrown on Windows Forms UI threads: records them as "Thread" crashes
        /// and shuts the application down.
        /// </summary>
        private static void MyCommonExceptionHandlingMethod(object sender, ThreadExceptionEventArgs t)
        {
            LogCrash("Thread", t.Exception);
            Application.Exit();
        }

        /// <summary>
        /// Last-chance handler for exceptions on any thread; it logs every one but exits only when
        /// the runtime reports the process is terminating.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogCrash("Domain", e.ExceptionObject);

            if (e.IsTerminating)
                Application.Exit();
        }

        public static void Main(Type formType, bool checkForUpdates)
        {
            Main(formType, null, checkForUpdates);
        }

        /// <summary>
        /// Startup runs in this order: optional update check, crash handlers, visual style setup,
        /// optional modal login, then the main message loop. Both form types are created with
        /// Activator, so they need public parameterless constructors.
        /// </summary>
        public static void Main(Type formType, Type formLoginType, bool checkForUpdates)
        {
            if (checkForUpdates)
            {
                // When the update routine returns true, startup stops here and no form is shown.
                if (Server.UpdateProgram())
                    return;
            }
            
            // The handlers are attached before any form exists, so exceptions from form
            // construction and from the message loop are logged.
            Application.ThreadException += new ThreadExceptionEventHandler(MyCommonExceptionHandlingMethod);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                Application.EnableVisualStyles();
                // Must run before the first window is created, or Windows Forms throws
                // InvalidOperationException, which is why it precedes the login form.
                Application.SetCompatibleTextRenderingDefault(false);

                if (formLoginType != null)
                {
                    Form f = (Form)Activator.CreateInstance(formLoginType);

                    // Any result other than OK, including closing the dialog, ends startup without
                    // showing the main form.
                    if (f.ShowDialog() != DialogResult.OK)
                    {
                        Application.Exit();
                        return;
                    }
                }
                
                // Blocks until the main form closes.
                Application.Run((Form)Activator.CreateInstance(formType));
            }
            catch (Exception ex)
            {
                Utils.LogCrash("Application", ex);
                Application.Exit();
            }
        }
        
        /// <summary>
        /// Appends a crash record with time and version; ex is an object because the domain handler
        /// may pass a non-Exception. Up to 10 attempts 100 ms apart wait out a file held open
        /// elsewhere, and if all fail the record is dropped silently.
        /// </summary>
        public static void LogCrash(string reason, Object ex)
        {
            if (String.IsNullOrEmpty(name))
                GetFileName();

            for (int i = 0; i < 10; i++)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(name, true))
                    {
                        sw.WriteLine("Date: " + DateTime.Now.ToString());
                        sw.WriteLine("Version: " + GetAssemblyVersion());
                        sw.WriteLine("=============================================");
                        sw.WriteLine(reason + " crashed, error: " + ex.ToString());
                    }
                    // Success leaves the loop before the sleep.
                    break;
                }
                catch
                {

                }
                Thread.Sleep(100);
            }
        }

        public static string GetAssemblyVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        private static void GetFileName()
        {
            name = Assembly.GetEntryAssembly().GetName().Name + "_debug.txt";
        }

        /// <summary>
        /// Writes to the debugger output, then appends a timestamped line to the log file, trying 3
        /// times 100 ms apart. The lock is held through the retries, so concurrent callers wait,
        /// and a line that fails all three attempts is lost.
        /// </summary>
        public static void Log(string data)
        {
            if (String.IsNullOrEmpty(name))
                GetFileName();

            Debug(data);

            data = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + ": " + data + "\r\n";

            lock (logLock)
            {
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        System.IO.File.AppendAllText(name, data);
                        return;
                    }
                    catch { }
                    Thread.Sleep(100);
                }
            }
        }

        public static void Debug(string data)
        {
            System.Diagnostics.Debug.WriteLine(data);
        }

        /// <summary>
        /// Appends one line to the given file with no locking or retry; exceptions reach the
        /// caller.
        /// </summary>
        public static void DebugFile(string data, string file)
        {
            using (TextWriter w = new StreamWriter(file, true))
            {
                w.WriteLine(data);
            }
        }

        /// <summary>
        /// A null array gives an empty string here; the other overloads index data directly.
        /// </summary>
        public static string HexToString(byte[] data)
        {
            if (data == null)
                return "";

            return HexToString(data, 0, data.Length);
        }

        public static string HexToString(byte[] data, int offset, int length)
        {
            return HexToString(data, offset, length, null);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, high nibble first, with the delimiter only
        /// between bytes: {0x3A, 0x05} with ":" gives "3A:05", and with null gives "3A05". offset
        /// plus length must lie within data.
        /// </summary>
        public static string HexToString(byte[] data, int offset, int length, string delimiter)
        {
            string hexLetters = "0123456789ABCDEF";
            StringBuilder str = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                str.Append(hexLetters[(data[offset + i] >> 4) & 15]);
                str.Append(hexLetters[data[offset + i] & 15]);
                if (i < length - 1 && !String.IsNullOrEmpty(delimiter))
                    str.Append(delimiter);
            }

            return str.ToString();
        }

        /// <summary>
        /// Removes colons and spaces, lowercases, and throws on an odd digit count. A character at
        /// or above 'a' is read as a letter digit and anything else as a decimal digit, so "0A:ff"
        /// becomes "0aff" and then {0x0A, 0xFF}.
        /// </summary>
        public static byte[] StringToHex(string str)
        {
            str = str.Replace(":", "");
            str = str.Replace(" ", "").ToLower();

            if ((str.Length & 1) > 0)
                throw new Exception("Invalid data");

            byte[] result = new byte[str.Length / 2];

            for (int i = 0; i < result.Length; i++)
            {
                char c = str[i* 2];

                if (c >= 'a')
                    result[i] = (byte)(((c - 'a') + 10) << 4);
                else
                    result[i] = (byte)((c - '0') << 4);

                c = str[i * 2 + 1];
                if (c >= 'a')
                    result[i] |= (byte)((c - 'a') + 10);
                else
                    result[i] |= (byte)((c - '0'));
            }
            return result;
        }

        /// <summary>
        /// Text between double quotes adds one byte per character, the low 8 bits of each char. A
        /// ';' outside quotes ends parsing, and any other non-hex character is skipped. Letters a-f
        /// count as digits wherever they appear outside quotes. Digits pair up across skipped
        /// characters, so "&gt; 01 0 2" gives {0x01, 0x02} and `&gt; 41 "hi"` gives {0x41, 0x68,
        /// 0x69}; a trailing lone digit is dropped.
        /// </summary>
        public static byte[] StringToHexMom(string str)
        {
            List<Byte> arr = new List<byte>();
            byte x = 0;
            int hex = 0;
            bool inText = false;

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];

                if (c == '"')
                {
                    inText = !inText;
                    continue;
                }

                if (inText)
                {
                    arr.Add((byte)c);
                    continue;
                }

                if (c == ';')
                    break;

                if ((c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || (c >= '0' && c <= '9'))
                {
                    x <<= 4;

                    if (c >= 'a' && c <= 'f')
                        x |= (byte)((c - 'a') + 10);
                    if (c >= 'A' && c <= 'F')
                        x |= (byte)((c - 'A') + 10);
                    if (c >= '0' && c <= '9')
                        x |= (byte)(c - '0');

                    hex++;

                    if (hex >= 2)
                    {
                        arr.Add(x);
                        x = 0;
                        hex = 0;
                    }
                }
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Builds a serial from a dash-separated format. "YY" gives the last two year digits,
        /// "YYYY" gives four, "MM" gives two month digits, a field starting and ending with X gives
        /// the serial zero-padded to that field's width, and any other field is copied as is. The
        /// format's own dashes are dropped, and with dashes set only the X field is wrapped in
        /// them. Format "MM-XXXX" with month 7 and serial 123 gives "07-0123-", or "070123" without
        /// dashes. Any exception returns null.
        /// </summary>
        public static string GenerateSerial(string format, int serial, int year, int month, bool dashes)
        {
            try
            {
                string[] fields = format.Split('-');
                if (fields.Length == 0)
                    return null;

                StringBuilder temp = new StringBuilder();
                foreach (string field in fields)
                {
                    if (field.Equals("YY"))
                    {
                        temp.Append((year % 100).ToString("D2"));
                    }
                    else if (field.Equals("YYYY"))
                    {
                        temp.Append(year.ToString("D4"));
                    }
                    else if (field.Equals("MM"))
                    {
                        temp.Append(month.ToString("D2"));
                    }
                    else if (field.StartsWith("X") && field.EndsWith("X"))
                    {
                        if (dashes)
                            temp.Append('-');
                        string seri = serial.ToString();

                        // An overlong serial keeps its low-order digits: 123456 in "XXXX" becomes
                        // "3456".
                        if (seri.Length > field.Length)
                        {
                            seri = seri.Substring(seri.Length - field.Length);
                        }

                        for (int i = 0; i < field.Length - seri.Length; i++)
                            temp.Append('0');

                        temp.Append(seri);

                        if (dashes)
                            temp.Append('-');
                    }
                    else
                        temp.Append(field);
                }

                return temp.ToString();
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Two nulls compare equal and a single null does not; a range running past either array
        /// returns false instead of throwing, and length 0 returns true.
        /// </summary>
        public static bool ArraysEqual(byte[] ar1, int ar1offset, byte[] ar2, int ar2offset, int length)
        {
            if (ar1 == null && ar2 == null)
                return true;

            if ((ar1 == null && ar2 != null) || (ar1 != null && ar2 == null))
                return false;

            if (ar1.Length < ar1offset + length || ar2.Length < ar2offset + length)
                return false;

            for (int i = 0; i < length; i++)
                if (ar1[ar1offset + i] != ar2[ar2offset + i])
                    return false;

            return true;
        }

        public static bool ArraysEqual(byte[] ar1, byte[] ar2)
        {
            if (ar1 == null && ar2 == null)
                return true;

            if ((ar1 == null && ar2 != null) || (ar1 != null && ar2 == null))
                return false;

            if (ar1.Length != ar2.Length)
                return false;

            for (int i = 0; i < ar1.Length; i++)
                if (ar1[i] != ar2[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Returns a reversed copy and leaves the input unchanged.
        /// </summary>
        public static byte[] Swap(byte[] data)
        {
            var ret = new byte[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                ret[i] = data[data.Length - i - 1];
            }

            return ret;
        }

        /// <summary>
        /// Uses a 16-byte IV of zeros; data encrypted here is read back with the two-argument
        /// AESDecrypt.
        /// </summary>
        public static byte[] AESEncrypt(byte[] data, byte[] key)
        {
            byte[] iv = new byte[16];
            return AESEncrypt(data, key, iv);
        }

        /// <summary>
        /// Uses AES-CBC with zero padding, so the output is data padded with zero bytes up to the
        /// next multiple of 16. Twenty bytes in gives 32 out, and a length already a multiple of 16
        /// gets no padding. The key must be 16, 24 or 32 bytes or the Key setter throws.
        /// </summary>
        public static byte[] AESEncrypt(byte[] data, byte[] key, byte[] iv)
        {
            AesManaged aes = new AesManaged();
            aes.IV = iv;
            aes.Key = key;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;

            ICryptoTransform crypt = aes.CreateEncryptor(aes.Key, aes.IV);
            using (var ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, crypt, CryptoStreamMode.Write))
                {
                    using (BinaryWriter sw = new BinaryWriter(cs))
                    {
                        sw.Write(data, 0, data.Length);
                    }
                    // Disposing the BinaryWriter closed the CryptoStream, which flushed the final
                    // block; MemoryStream.ToArray still works on a closed stream.
                    return ms.ToArray();
                }
            }
        }

        public static byte[] AESDecrypt(byte[] data, byte[] key)
        {
            byte[] iv = new byte[16];
            return AESDecrypt(data, key, iv);
        }

        /// <summary>
        /// Zero padding is not stripped on decryption, so the result keeps the padding bytes up to
        /// the block boundary, and callers that need the original length must track it themselves.
        /// </summary>
        public static byte[] AESDecrypt(byte[] data, byte[] key, byte[] iv)
        {
            AesManaged aes = new AesManaged();
            aes.IV = iv;
            aes.Key = key;
            aes.Padding = PaddingMode.Zeros;
            aes.Mode = CipherMode.CBC;

            ICryptoTransform crypt = aes.CreateDecryptor(aes.Key, aes.IV);
            using (var ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, crypt, CryptoStreamMode.Write))
                {
                    using (BinaryWriter sw = new BinaryWriter(cs))
                    {
                        sw.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads length bytes as a little-endian unsigned number by walking from the last byte back
        /// to the first: {0x34, 0x12} gives 0x1234. Past 8 bytes, the bytes shifted in first fall
        /// off the top of the ulong.
        /// </summary>
        public static ulong LEGetInt(byte[] buffer, int offset, int length)
        {
            ulong ret = 0;

            for (int i = 0; i < length; i++)
            {
                ret <<= 8;
                ret |= buffer[offset + length - i - 1];
            }

            return ret;
        }

        /// <summary>
        /// Adds '0' to each nibble, high nibble first, to get two characters per byte: {0x12, 0x34}
        /// gives "1234". Nibbles above 9 map to ':' through '?'.
        /// </summary>
        public static string BCD2String(byte[] data, int offset, int length)
        {
            byte[] ret = new byte[length * 2];
            for (int i = 0; i < length; i++)
            {
                ret[i * 2] = (byte)(((data[offset + i] >> 4) & 0x0F) + '0');
                ret[i * 2 + 1] = (byte)((data[offset + i] & 0x0F) + '0');
            }

            return System.Text.Encoding.ASCII.GetString(ret);
        }

        /// <summary>
        /// Starts the picker in the folder of current, when one is given; returns the chosen path,
        /// or null when the dialog is cancelled.
        /// </summary>
        public static string BrowseForFile(string filter, string current)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = filter;
            if (!string.IsNullOrEmpty(current))
            {
                fileDialog.InitialDirectory = Path.GetDirectoryName(current);
            }

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                return fileDialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Runs the program with a hidden window and waits up to 60 seconds.
        /// </summary>
        public static int ExecuteAndWait(string program, string arguments)
        {
            return ExecuteProgram(program, arguments, true, 60);
        }

        /// <summary>
        /// Returns the exit code when the process ends within timeoutSec, or -1 on timeout with the
        /// process left running. With timeoutSec at 0 or below it returns 0 right after starting,
        /// without waiting.
        /// </summary>
        public static int ExecuteProgram(string program, string arguments, bool hidden, int timeoutSec)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = program;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.ErrorDialog = true;
            process.StartInfo.WindowStyle = hidden ? System.Diagnostics.ProcessWindowStyle.Hidden : System.Diagnostics.ProcessWindowStyle.Normal;
            process.Start();
            if (timeoutSec > 0)
            {
                if (!process.WaitForExit(1000 * timeoutSec))
                    return -1;
                return process.ExitCode;
            }
            return 0;
        }

        /// <summary>
        /// Each header string goes to WebHeaderCollection.Add, so it must be in "Name: value" form,
        /// and restricted headers such as Content-Type throw. An HTTP error that carries a response
        /// is rethrown as a plain Exception whose message ends with the response body. Failures
        /// with no response, such as name resolution errors, are rethrown unchanged.
        /// </summary>
        public static string HTTPGet(string url, string[] headers)
        {
            try
            {
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.Method = "GET";

                if (headers != null)
                {
                    foreach (string hdr in headers)
                    {
                        webReq.Headers.Add(hdr);
                    }
                }

                WebResponse resp = webReq.GetResponse();
                Stream stream = resp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string Response = sr.ReadToEnd();
                System.Diagnostics.Debug.WriteLine("Response: " + Response);

                stream.Dispose();
                sr.Dispose();
                return Response;
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                string Response = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                System.Diagnostics.Debug.WriteLine("Error(" + (ex.Response as HttpWebResponse).StatusCode.ToString() + "): " + Response);

                throw new Exception(ex.Message + ": " + Response);
            }
        }

        /// <summary>
        /// Follows HTTPGet's rules for headers and errors, and contentType falls back to form
        /// encoding when null. The body is sent as UTF-8, and ContentLength is set to its byte
        /// count before the request stream is opened.
        /// </summary>
        public static string HTTPPost(string url, string contentType, string[] headers, string data)
        {
            try
            {
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.Method = "POST";

                if (headers != null)
                {
                    foreach (var hdr in headers)
                    {
                        webReq.Headers.Add(hdr);
                    }
                }

                if (contentType != null)
                    webReq.ContentType = contentType;
                else
                    webReq.ContentType = "application/x-www-form-urlencoded";

                byte[] datas = Encoding.UTF8.GetBytes(data);
                webReq.ContentLength = datas.Length;

                Stream newStream = webReq.GetRequestStream();
                newStream.Write(datas, 0, datas.Length);

                WebResponse resp = webReq.GetResponse();
                Stream stream = resp.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string Response = sr.ReadToEnd();
                System.Diagnostics.Debug.WriteLine("Response: " + Response);

                stream.Dispose();
                sr.Dispose();
                return Response;
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                string Response = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                System.Diagnostics.Debug.WriteLine("Error(" + (ex.Response as HttpWebResponse).StatusCode.ToString() + "): " + Response);

                throw new Exception(ex.Message + ": " + Response);
            }
        }

        /// <summary>
        /// Pins the array so the garbage collector cannot move it while the marshaller copies from
        /// its address, and the finally releases the pin even when marshalling throws. bytes must
        /// hold at least Marshal.SizeOf(T) bytes laid out as T expects.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            T stuff;
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
            return stuff;
        }

        /// <summary>
        /// Collects bytes from hex-dump lines starting at index. A line counts when it has at least
        /// 10 characters, starts with one space followed by a letter or digit, and contains three
        /// spaces in a row. Lines that don't match are skipped until data starts. The block ends at
        /// an empty line or at the first non-matching line after data, and index is left on that
        /// line. Finding no data throws.
        /// </summary>
        public static byte[] HHDGetDataBlock(string[] lines, ref int index)
        {
            List<byte> data = new List<byte>();

            for (; index < lines.Length; index++)
            {
                string str = lines[index];
                if (String.IsNullOrEmpty(str))
                {
                    break;
                }

                if (str.Length >= 10 && str[0] == ' ' && Char.IsLetterOrDigit(str[1]) && str.Contains("   "))
                {
                    // Only the text before the first triple space is parsed: " 0A 0B 0C   text"
                    // keeps " 0A 0B 0C", and StringToHex drops the spaces, giving {0x0A, 0x0B,
                    // 0x0C}.
                    int firstSpace = str.IndexOf("   ");
                    str = str.Substring(0, firstSpace);
                    data.AddRange(Utils.StringToHex(str));
                }
                else
                {
                    if (data.Count > 0)
                        break;
                }
            }

            if (data.Count == 0)
                throw new Exception("Invalid data in line " + index.ToString());

            return data.ToArray();
        }

        /// <summary>
        /// Scans from index for the next block and reports its direction in send. A line starting
        /// with '&gt;' is outgoing and one with '&lt;' incoming; both go through StringToHexMom,
        /// which skips the marker as a non-hex character. A '-' line gives a zero-filled incoming
        /// buffer. Write and Read Request headers hand off to HHDGetDataBlock. index ends past the
        /// lines used, and null means no block remains.
        /// </summary>
        public static byte[] HHDGetNextBlock(out bool send, string[] lines, ref int index)
        {
            send = false;

            while (index < lines.Length)
            {
                string str = lines[index].Trim();
                if (!String.IsNullOrEmpty(str))
                {
                    if (str[0] == '>')
                    {
                        send = true;
                        index++;
                        return Utils.StringToHexMom(str);
                    }
                    if (str[0] == '<')
                    {
                        send = false;
                        index++;
                        return Utils.StringToHexMom(str);
                    }
                    if (str[0] == '-')
                    {
                        send = false;
                        index++;
                        // For "-x, 16" the fields are "x" and " 16", and int.Parse accepts the
                        // leading space, giving 16 zero bytes.
                        string[] fields = str.Substring(1).Trim().Split(',');
                        return new byte[int.Parse(fields[1])];
                    }
                    else if (str.Contains("Write Request ("))
                    {
                        send = true;
                        // index still points at the header line, which HHDGetDataBlock skips
                        // unless it has the shape of a hex-dump line.
                        return Utils.HHDGetDataBlock(lines, ref index);
                    }
                    else if (str.Contains("Read Request ("))
                    {
                        send = false;
                        return Utils.HHDGetDataBlock(lines, ref index);
                    }
                }

                // Next line
                index++;
            }

            return null;
        }

        /// <summary>
        /// Two missing files count as equal and one missing as different; otherwise the result
        /// compares MD5 digests of each file's full contents, and both files are read into memory
        /// whole.
        /// </summary>
        public static bool CompareFiles(string file1, string file2)
        {
            if (System.IO.File.Exists(file1) != System.IO.File.Exists(file2))
                return false;

            if (!System.IO.File.Exists(file1))
                return true;

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            byte[] f1 = md5.ComputeHash(System.IO.File.ReadAllBytes(file1));
            byte[] f2 = md5.ComputeHash(System.IO.File.ReadAllBytes(file2));

            return ArraysEqual(f1, f2);
        }

        /// <summary>
        /// Returns the 16-byte MD5 digest of the file's contents, or null when the file doesn't
        /// exist.
        /// </summary>
        public static byte[] HashFileMD5(string file)
        {
            if (!System.IO.File.Exists(file))
                return null;

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            return md5.ComputeHash(System.IO.File.ReadAllBytes(file));
        }
    }
}
