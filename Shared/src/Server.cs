/*
 * Builds an XML report about a machine, a device and a program run, then writes it to a file or
 * posts it over HTTP to one of four addresses chosen by ServerType. It also holds static helpers
 * for login and serial checks, hashing, file download, self-update and crash logging. Property
 * setters append escaped elements to xmlBase in the order they are called, while Add, AddSequental
 * and AddEMSR fill addData. Save and Send both wrap these in a <finfo> document, with the addData
 * entries inside <add_info>. Hex2String and the double-MD5 GeneratePassHash are shared by
 * passwords, file-name hashes and download keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Shared
{
    /// <summary>
    /// Index into Server's address list: the production and test servers, each by name and by address.
    /// </summary>
    public enum ServerType { Production = 0, ProductionIP = 1, Test = 2, TestIP = 3 };

    /// <summary>
    /// Each instance collects one report. Every setter call appends a new element, so setting the
    /// same property twice yields two elements with the same name.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Read only by Save to name the output file.
        /// </summary>
        private string uid;
        /// <summary>
        /// Indexes Servers when Send picks its target address.
        /// </summary>
        private ServerType serverType;

        /// <summary>
        /// Element lines in call order, written verbatim right after the &lt;finfo&gt; opening tag.
        /// </summary>
        private StringBuilder xmlBase = new StringBuilder();
        private StringBuilder xmlInfo = new StringBuilder();

        /// <summary>
        /// Extra values keyed by element name; they are written in the dictionary's enumeration
        /// order inside &lt;add_info&gt;.
        /// </summary>
        private Dictionary<string, object> addData = new Dictionary<string, object>();

        /// <summary>
        /// comp_name and date are appended here, so they are always the first two elements of
        /// xmlBase; machine PC1 with user bob gives "PC1(bob)".
        /// </summary>
        public Server(ServerType type)
        {
            serverType = type;
            xmlBase = new StringBuilder();
            xmlInfo = new StringBuilder();
            AddBase("comp_name", Environment.MachineName + "(" + Environment.UserName + ")");
            AddBase("date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        #region PROPERTIES

        public object User
        {
            set { AddBase("user", value); }
        }

        public object Pass
        {
            // The value is hashed with GeneratePassHash before storing; a value that is not a
            // string throws at the cast.
            set { AddBase("pass", GeneratePassHash((string)value)); }
        }

        public object User2
        {
            set { AddBase("user2", value); }
        }

        public object Pass2
        {
            set { AddBase("pass2", GeneratePassHash((string)value)); }
        }

        /// <summary>
        /// Stores the value unchanged under the same pass element that Pass uses; setting both
        /// produces two pass elements.
        /// </summary>
        public object PassDirect
        {
            set { AddBase("pass", value); }
        }

        public object PassDirect2
        {
            set { AddBase("pass2", value); }
        }

        public object Company
        {
            set { AddBase("company", value); }
        }

        public object Device
        {
            set { AddBase("device", value); }
        }

        public object Model
        {
            set { AddBase("model", value); }
        }

        public object Order
        {
            set { AddBase("order", value); }
        }

        public object Note
        {
            set { AddBase("note", value); }
        }

        public object Serial
        {
            set { AddBase("serial", value); }
        }

        public object UID
        {
            set
            {
                // The cast requires a string; the same value also becomes the file name in Save.
                uid = (string)value;
                AddBase("uid", value);
            }
        }

        public object Program
        {
            set { AddBase("program", value); }
        }

        public object Success
        {
            set { AddBase("success", value); }
        }

        public object ErrorType
        {
            set { AddBase("error_type", value); }
        }

        public object ErrorMessage
        {
            set { AddBase("error_message", value); }
        }
        #endregion

        #region ADDXML
        /// <summary>
        /// Only the text is escaped (&amp;, &lt;, &gt;, quotes); the key is inserted as given, and
        /// a null value throws NullReferenceException at ToString.
        /// </summary>
        private void AddXML(StringBuilder xml, string key, object text)
        {
            xml.AppendLine("<" + key + ">" + System.Security.SecurityElement.Escape(text.ToString()) + "</" + key + ">");
        }

        private void AddBase(string key, object text)
        {
            AddXML(xmlBase, key, text);
        }

        /// <summary>
        /// A later call with the same key replaces the earlier value.
        /// </summary>
        public void Add(string key, object value)
        {
            addData[key] = value;
        }

        /// <summary>
        /// Picks the lowest unused numeric suffix starting at 1; with k_1 and k_2 present, key "k"
        /// is stored as k_3, and if only k_2 exists it is stored as k_1.
        /// </summary>
        public void AddSequental(string key, object value)
        {
            int cnt = 1;
            while (true)
            {
                string newKey = key + "_" + cnt.ToString();
                if (!addData.ContainsKey(newKey))
                {
                    addData[newKey] = value;
                    break;
                }
                cnt++;
            }
        }

        /// <summary>
        /// Nothing is added when emsrInfo is null, and keys are listed only when emsrKeysInfo is
        /// also given; each key lands in prefix_key_1, prefix_key_2 and so on, in array order.
        /// </summary>
        public void AddEMSR(string prefix, EMSRDeviceInfo emsrInfo, EMSRKeysInfo emsrKeysInfo)
        {
            if (emsrInfo != null)
            {
                Add(prefix + "_version", emsrInfo.firmwareVersionString);
                Add(prefix + "_serial", Hex2String(emsrInfo.serial));
                Add(prefix + "_name", emsrInfo.ident);
                if (emsrKeysInfo != null)
                {
                    Add(prefix + "_tampered", emsrKeysInfo.tampered ? "true" : "false");
                    for (int k = 0; k < emsrKeysInfo.keys.Length; k++)
                    {
                        AddSequental(prefix + "_key", "type: " + Shared.EMSR.getKeyName(emsrKeysInfo.keys[k].id) + ", version: " + emsrKeysInfo.keys[k].version);
                    }
                }
            }
        }
        #endregion

        public void Save(string directory)
        {
            Save(directory, false);
        }

        public void Save(string directory, bool hashed)
        {
            // If UID was never set, the null uid concatenates as empty and the file is named just
            // ".xml".
            string fileName = directory + "/" + uid + ".xml";
            try
            {
                // Failure here is ignored; the StreamWriter below then throws if the directory is
                // still missing.
                System.IO.Directory.CreateDirectory(directory);
            }
            catch { };

            // StreamWriter's default encoding is UTF-8, which matches the declared header.
            using (System.IO.TextWriter textWriter = new System.IO.StreamWriter(fileName))
            {
                textWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                textWriter.WriteLine("<finfo>");
                textWriter.Write(xmlBase);
                textWriter.WriteLine("<add_info>");
                // Same layout as the body built in Send; keys become element names unescaped,
                // values are escaped.
                foreach (string k in addData.Keys)
                {
                    textWriter.WriteLine("<" + k + ">" + System.Security.SecurityElement.Escape(addData[k].ToString()) + "</" + k + ">");
                }
                textWriter.WriteLine("</add_info>");
                textWriter.WriteLine("</finfo>");
            }

            // The hash is taken over the bytes just written, and the file is renamed to
            // uid_hash.xml; File.Move throws if that name already exists.
            if (hashed)
            {
                string hash = GeneratePassHash(System.IO.File.ReadAllBytes(fileName));
                string hashedFileName = directory + "/" + uid + "_" + hash + ".xml";
                System.IO.File.Move(fileName, hashedFileName);
            }
        }

        /// <summary>
        /// Recomputes the content hash and compares it to the last underscore-separated part of the
        /// file name, lowercased. For "A1_3f9c….xml" the part after the last underscore is
        /// compared; a name with no underscore leaves hash2 empty and returns false.
        /// </summary>
        public static bool VerifyFileHash(string file)
        {
            string hash = GeneratePassHash(System.IO.File.ReadAllBytes(file));
            string hash2 = "";
            string fileName = System.IO.Path.GetFileNameWithoutExtension(file);
            string[] parts = fileName.Split('_');
            if (parts.Length > 1)
                hash2 = parts[parts.Length - 1].ToLower();

            return hash.Equals(hash2);
        }

        /// <summary>
        /// Order must match the ServerType values, since the enum is cast to an index into this
        /// array.
        /// </summary>
        private static string[] Servers = new string[] { 
                                                "https://finfo.example/post.php", 
                                                "https://203.0.113.198/finfo/post.php",
                                                "https://finfo.example/post_test.php",
                                                "https://203.0.113.198/finfo/post_test.php"};

        /// <summary>
        /// Two lowercase hex digits per byte, high nibble first: 0xA5 gives "a5", and an empty
        /// array gives "".
        /// </summary>
        private static string Hex2String(byte[] data)
        {
            string hex = "0123456789abcdef";
            StringBuilder sb = new StringBuilder();
            foreach (byte d in data)
            {
                sb.Append(hex[(d >> 4) & 0x0F]);
                sb.Append(hex[d & 0x0F]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The backreference forces the closing tag to match, so both &lt;pass&gt; and
        /// &lt;pass2&gt; contents become ***; only log text is masked, not what is sent.
        /// </summary>
        private static string HidePasswords(string xml)
        {
            return System.Text.RegularExpressions.Regex.Replace(xml, "<(pass2?)>[^<]*</\\1>", "<$1>***</$1>");
        }

        /// <summary>
        /// ASCII encoding turns each non-ASCII character into '?' before hashing.
        /// </summary>
        public static string GeneratePassHash(string pass)
        {
            return GeneratePassHash(Encoding.ASCII.GetBytes(pass));
        }

        /// <summary>
        /// MD5 of the input, then MD5 of that digest's 32-character lowercase hex text, returned as
        /// 32 lowercase hex characters.
        /// </summary>
        public static string GeneratePassHash(byte[] inputBytes)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(inputBytes);
            hash = md5.ComputeHash(Encoding.ASCII.GetBytes(Hex2String(hash)));
            return Hex2String(hash);
        }

        /// <summary>
        /// Maps the enum to its address and delegates to the private overload.
        /// </summary>
        public static bool CheckLoginAndSerial(ServerType server, string user, string pass, string serial)
        {
            return CheckLoginAndSerial(Servers[(int)server], user, pass, serial);
        }

        private string GetServerAddress()
        {
            return Servers[(int)serverType];
        }

        private static bool CheckLoginAndSerial(string server, string user, string pass, string serial)
        {
            StringBuilder xmlStatus = new StringBuilder();
            xmlStatus.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlStatus.AppendLine("<finfo_state>");
            xmlStatus.AppendLine("<user>" + System.Security.SecurityElement.Escape(user) + "</user>");
            // The password is sent only as its GeneratePassHash value; the serial element is
            // omitted when the serial is null or empty.
            xmlStatus.AppendLine("<pass>" + GeneratePassHash(pass) + "</pass>");
            if (!String.IsNullOrEmpty(serial))
                xmlStatus.AppendLine("<serial>" + System.Security.SecurityElement.Escape(serial) + "</serial>");
            xmlStatus.AppendLine("</finfo_state>");

            // The logged copy has the password masked; the posted copy does not.
            Utils.Log("Login send: " + HidePasswords(xmlStatus.ToString()));
            string response = HTTPPost(server, xmlStatus.ToString());
            Utils.Log("Login received: " + response);

            Console.Out.WriteLine("Serial sent, server response: " + response);
            System.Xml.XmlDocument xrd = new System.Xml.XmlDocument();
            // LoadXml throws on a response that is not well-formed XML.
            xrd.LoadXml(response);
            System.Xml.XmlNode errNode = xrd.SelectSingleNode("/error");
            // A root <error> element is turned into an exception carrying its err_text content.
            if (errNode != null)
            {
                errNode = errNode.SelectSingleNode("err_text");
                throw new Exception(errNode.InnerText);
            }

            // Returns true only when a serial was sent and /result/text is exactly "EXIST"; a
            // login-only check always returns false unless an error is thrown.
            errNode = xrd.SelectSingleNode("/result/text");
            if (errNode != null)
            {
                if (!String.IsNullOrEmpty(serial) && errNode.InnerText.Equals("EXIST"))
                    return true;
            }

            return false;
        }

        /* Sends data to the Server in XML format */
        public void Send()
        {
            // Send uses the address selected by the constructor's ServerType.
            string server = GetServerAddress();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<finfo>");
            sb.Append(xmlBase);
            sb.AppendLine("<add_info>");

            foreach (string k in addData.Keys)
            {
                sb.AppendLine("<" + k + ">" + System.Security.SecurityElement.Escape(addData[k].ToString()) + "</" + k + ">");
            }
            sb.AppendLine("</add_info>");
            sb.AppendLine("</finfo>");
            string response = null;
            try
            {
                Utils.Log("Send send: " + HidePasswords(sb.ToString()));

                // An unmasked copy is written to result.xml in the current directory before
                // posting, overwriting the previous one.
                System.IO.File.WriteAllText("result.xml", sb.ToString());
                response = HTTPPost(server, sb.ToString());

                Utils.Log("Send received: " + response);
                Console.Out.WriteLine("XML sent, server response: " + response);
            }
            catch (Exception ex)
            {
                // Transport failures are appended to debug.txt, then rethrown with their original
                // stack.
                using (System.IO.TextWriter tw = new System.IO.StreamWriter("debug.txt", true))
                {
                    tw.WriteLine("Server send failed: " + ex.ToString());
                }
                throw;
            }

            System.Xml.XmlDocument xrd = new System.Xml.XmlDocument();
            xrd.LoadXml(response);
            // A server rejection is also appended to debug.txt and thrown with the err_text
            // content; any response without a root <error> counts as success.
            System.Xml.XmlNode errNode = xrd.SelectSingleNode("/error");
            if (errNode != null)
            {
                errNode = errNode.SelectSingleNode("err_text");
                using (System.IO.TextWriter tw = new System.IO.StreamWriter("debug.txt", true))
                {
                    tw.WriteLine("Server rejected: " + response);
                }
                throw new Exception(errNode.InnerText);
            }
        }

        /// <summary>
        /// The body is the raw UTF-8 XML text, not form fields. Content length is set from the
        /// encoded byte count, and the whole response body is returned as one string.
        /// </summary>
        private static string HTTPPost(string url, string data)
        {
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            req.Method = "POST";

            req.ContentType = "application/x-www-form-urlencoded";
            byte[] sentData = Encoding.UTF8.GetBytes(data);
            req.ContentLength = sentData.Length;

            System.IO.Stream sendStream = req.GetRequestStream();
            sendStream.Write(sentData, 0, sentData.Length);

            System.Net.WebResponse res = req.GetResponse();
            System.IO.Stream ReceiveStream = res.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(ReceiveStream);

            string resultBack = sr.ReadToEnd();

            ReceiveStream.Dispose();
            sr.Dispose();

            return resultBack;
        }

        /// <summary>
        /// Single MD5, unlike GeneratePassHash. Only string (ASCII-encoded) and byte[] are handled;
        /// any other T leaves d null and ComputeHash throws.
        /// </summary>
        public static string MD5<T>(T data)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] d = null;
            if (typeof(T) == typeof(string))
                d = Encoding.ASCII.GetBytes(data as string);
            if (typeof(T) == typeof(Byte[]))
                d = data as Byte[];
            byte[] hash = md5.ComputeHash(d);
            return Hex2String(hash);
        }

        private static string GenerateKey()
        {
            // Hashes a fixed text followed by the local date in dd.MM.yyyy, so the key changes at
            // local midnight.
            return GeneratePassHash("DOWNLOAD_KEY_SALT_PLACEHOLDER" + DateTime.Now.ToString("dd.MM.yyyy"));
        }

        /// <summary>
        /// Moves any existing file to file.bak after deleting an older .bak, ignoring each step's
        /// failure. info.url must already carry a query string because the key is appended with
        /// "&amp;". Any download failure is printed and returns false, leaving the .bak in place.
        /// </summary>
        public static bool DownloadFile(ServerFileInfo info, string file)
        {
            try
            {
                try { System.IO.File.Delete(file + ".bak"); }
                catch { }
                try { System.IO.File.Move(file, file + ".bak"); }
                catch { }
                try { System.IO.File.Delete(file); }
                catch { }

                string url = info.url + "&key=" + GenerateKey();

                System.Net.WebClient client = new System.Net.WebClient();
                client.DownloadFile(url, file);
                return true;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Download failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// This overload performs no update and always reports false.
        /// </summary>
        public static bool UpdateProgram()
        {
            return false;
        }

        /// <summary>
        /// Program name is the assembly FullName up to the first comma or underscore, so "Tool_v2,
        /// Version=…" gives "Tool". Updates are looked up in baseDir\Tool\.
        /// </summary>
        public static bool UpdateProgram(string baseDir)
        {
            try
            {
                string[] EXE_DLL = new string[] { ".exe", ".dll" };
                bool shouldUpdate = false;
                var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();

                string dir = System.IO.Path.GetDirectoryName(entryAssembly.Location) + "\\";

                string programName = entryAssembly.FullName.Split(',', '_')[0];
                
                baseDir = baseDir + "\\" + programName + "\\";
                string exeName = entryAssembly.Location;

                //Get rid of backup files
                foreach (string file in System.IO.Directory.GetFiles(dir, "*.bak"))
                {
                    // Each .bak is retried every 100 ms for about 10 seconds; a file still locked
                    // after that rethrows into the outer catch.
                    int tickStart = Environment.TickCount + 10000;
                    while (true)
                    {
                        try
                        {
                            System.IO.File.Delete(file);
                            break;
                        }
                        catch
                        {
                            if (Environment.TickCount > tickStart)
                                throw;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }

                //Update
                if (System.IO.Directory.Exists(baseDir))
                {
                    List<string> files = new List<string>();

                    files.AddRange(System.IO.Directory.GetFiles(baseDir));

                    //Sort files by descending version
                    files.Sort(delegate(string f1, string f2) { return f1.CompareTo(f2) * -1; });

                    /* Keep only the first file whose name starts with the program name
                     * files are sorted by version, so first file is latest
                     */
                    bool hadExe = false;
                    // Only the first file whose name starts with the program name survives,
                    // whatever its extension; later matches are removed and i is stepped back to
                    // stay on the shifted item.
                    for (int i = 0; i < files.Count; i++)
                    {
                        string fileName = System.IO.Path.GetFileName(files[i]).ToLower();
                        string ext = System.IO.Path.GetExtension(files[i]).ToLower();
                        if (fileName.StartsWith(programName.ToLower()))
                        {
                            if (hadExe)
                            {
                                files.RemoveAt(i);
                                i--;
                            }
                            else
                                hadExe = true;
                        }
                    }

                    bool hadNewExe = false;
                    foreach (string file in files)
                    {
                        string fileName = System.IO.Path.GetFileName(file);
                        string ext = System.IO.Path.GetExtension(file).ToLower();
                        string oldFile = dir + fileName;
                        // The first matching .exe that differs from the running one causes the
                        // running executable to be renamed to .bak, and the restart target is set
                        // to the copy in the program directory.
                        if (!hadNewExe && fileName.ToLower().StartsWith(programName.ToLower()) && ext.Equals(".exe"))
                        {
                            if (!Utils.CompareFiles(entryAssembly.Location, file))
                            {
                                System.IO.File.Move(entryAssembly.Location, System.IO.Path.ChangeExtension(entryAssembly.Location, ".bak"));
                                exeName = oldFile;
                                hadNewExe = true;
                            }
                        }
                        
                        // Every remaining file, the new exe included, is copied in when its
                        // content differs or it is absent locally; an existing copy is first
                        // renamed to .bak.
                        if (!Utils.CompareFiles(oldFile, file))
                        {
                            // Only .exe and .dll changes trigger a restart; other files are
                            // replaced silently.
                            if (EXE_DLL.Contains(ext))
                                shouldUpdate = true;
                            if (System.IO.File.Exists(oldFile))
                                System.IO.File.Move(oldFile, System.IO.Path.ChangeExtension(oldFile, ".bak"));
                            System.IO.File.Copy(file, oldFile);
                        }
                    }
                }

                // After launching the new executable, true is returned so the caller can close.
                if (shouldUpdate)
                {
                    System.Windows.Forms.MessageBox.Show("Update needed, program will restart now");
                    Utils.ExecuteProgram(exeName, "", false, 0);
                }
                return shouldUpdate;
            }
            catch (Exception ex)
            {
                // Any failure also returns true, matching the message that the program will close.
                System.Windows.Forms.MessageBox.Show("Update error: " + ex.Message + "\r\nProgram will close.");
            }
            return true;
        }

        /// <summary>
        /// Appends the report to program_version_crash.txt in the working directory and writes a
        /// timestamped copy on a network share; failures of either write are ignored.
        /// </summary>
        public static void ReportCrash(string program, string version, string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Program: " + program + " " + version);
            sb.AppendLine("Date: " + DateTime.Now.ToString());
            sb.AppendLine("From: " + Environment.MachineName + "(" + Environment.UserName + "), OS: " + Environment.OSVersion);
            sb.AppendLine("=============================================");
            sb.AppendLine(message);
            sb.AppendLine();

            try
            {
                System.IO.File.AppendAllText(program + "_" + version + "_crash.txt", sb.ToString());
            }
            catch { }
            try
            {
                // "hh" is the 12-hour clock, so a morning and an evening crash at the same clock
                // time produce the same digits.
                System.IO.File.AppendAllText(@"\\storage.example\Work\crash\" + program + "_" + version + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + "_crash.txt", sb.ToString());
            }
            catch { }
        }
    }
}
