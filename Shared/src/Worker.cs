/*
 * Provisions one serial-connected device per cycle, loading keys, certificates and firmware
 * through a shared HSM according to an XML task. doWork or doSingle opens the port. _doSingle then
 * disconnects everything and calls _detectDevice to connect the device kind chosen by the static
 * setTask. After that, ehUpdateFirmware may refresh encrypted-head firmware, and processTask feeds
 * each element of the task file to processCommand, which maps element names to HSM and device
 * calls. hsm, taskFile, device, ehFile and workerLock are static, so every Worker shares them, and
 * setTask must run before any work. Progress reaches the caller through the four events.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.Security.Cryptography;

namespace Shared
{
    public class Worker
    {
        
        /// <summary>
        /// Raised with no null check from ppadWait, _detectDevice, setMode, doWork and _doSingle,
        /// so a handler must be attached before any of these run.
        /// </summary>
        public event StatusChangedEventHandler onStatus;
        /// <summary>
        /// index is the workerIndex given to the constructor, and status is one of the STATUS_
        /// constants below.
        /// </summary>
        public delegate void StatusChangedEventHandler(int index, int status, string message);

        public event KeyLoadedEventHandler onKeyLoaded;
        public delegate void KeyLoadedEventHandler(string message);
        /// <summary>
        /// Raised by _detectDevice right after a Linea, Pinpad, Audio or Printer connects. Values a
        /// device kind cannot supply are passed as null; Linea, for example, passes only name,
        /// serial and firmware version.
        /// </summary>
        public event DeviceConnectedInfoEventHandler onDeviceConnected;
        public delegate void DeviceConnectedInfoEventHandler(string name, string serial, string cpuserial, string appver, string fwver, string ldver);

        /// <summary>
        /// Raised by _doSingle with true after ehUpdateFirmware and processTask both return, and
        /// with false after either throws. Both calls pass an empty log string.
        /// </summary>
        public event OperationCompleteEventHandler onOperationComplete;
        public delegate void OperationCompleteEventHandler(bool success, string log);
        
        public const int STATUS_IDLE = 0;
        public const int STATUS_WAITING = 1;
        public const int STATUS_WORKING = 2;
        public const int STATUS_COMPLETE = 3;
        public const int STATUS_ERROR = 4;
        public const int STATUS_QUESTION = 5;

        /// <summary>
        /// Selects which connect branch _detectDevice tries. LP4 and LP5 both use the Linea branch.
        /// The values are not in declaration order: WALLE is 4 and PINPAD is 5.
        /// </summary>
        public const int DEVICE_LP4 = 0;
        public const int DEVICE_LP5 = 1;
        public const int DEVICE_AUDIO = 2;
        public const int DEVICE_PRINTER = 3;
        public const int DEVICE_PINPAD = 5;
        public const int DEVICE_WALLE = 4;

        /// <summary>
        /// Set only by stop(). ppadWait and _waitDisconnect read it on each pass; volatile lets the
        /// worker thread see the change without taking a lock.
        /// </summary>
        private volatile bool _shouldStop;
        /// <summary>
        /// Text built by _detectDevice describing the connected device and, when a head answers,
        /// its model, firmware, serial and tamper state. Cleared at the start of every _doSingle.
        /// </summary>
        public volatile string info;

        /// <summary>
        /// Assigned by setTask and shared by all workers. getKeyInfo, processCommand,
        /// ehUpdateFirmware and doWork's port comparison all dereference it, so it must be set
        /// first.
        /// </summary>
        public static HSM hsm;

        /// <summary>
        /// Appends one line to log.txt: a timestamp, the serial of each connected Linea, Pinpad or
        /// Audio, then the formatted message. The message also goes to debug output.
        /// </summary>
        void log(string format, params Object[] args)
        {
            // File.AppendText creates log.txt if missing, and the using block closes it after
            // every call, so each line is flushed on its own.
            using (TextWriter tW = File.AppendText("log.txt"))
            {
                tW.Write(DateTime.Now.ToString());
                if (linea.connected)
                {
                    tW.Write(",Linea," + linea.getSerial(false));
                }
                if (pinpad.connected)
                {
                    tW.Write(",Pinpad," + toString(pinpad.cpuSerial));
                }
                if (audio.connected)
                {
                    tW.Write(",Audio," + audio.getSerial(false));
                }
                // format and args follow String.Format rules. No separator is written between the
                // last serial field and the message.
                tW.WriteLine(String.Format(format, args));
            }

            Debug.WriteLine(String.Format(format, args));
        }

        /// <summary>
        /// Writes a separator line, timestamp, connected Linea and Pinpad serials and the full
        /// exception text to error.txt. When Linea is connected it also writes the head
        /// communication log kept by the Linea object.
        /// </summary>
        void err(Exception ex)
        {
            using (TextWriter tW = File.AppendText("error.txt"))
            {
                tW.WriteLine("=======================================================================================");
                tW.Write(DateTime.Now.ToString());
                if (linea.connected)
                {
                    tW.Write(",Linea," + linea.getSerial(false));
                }
                if (pinpad.connected)
                {
                    tW.Write(",Pinpad," + toString(pinpad.cpuSerial));
                }
                tW.WriteLine("\n" + ex.ToString());
                if (linea.connected)
                {
                    // linea.log holds the exchanged traffic, which places the device conversation
                    // next to the exception that ended it.
                    tW.WriteLine("\nEMSR Communication:\n" + linea.log.ToString());
                }
            }
            Debug.WriteLine(ex.ToString());
        }

        /// <summary>
        /// Converts the whole array by delegating to the ranged overload.
        /// </summary>
        public static string hexToString(byte[] value)
        {
            return hexToString(value, 0, value.Length);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, high nibble first. For example {0x0A,
        /// 0xFF} gives "0AFF". A null array yields an empty string, and offset plus length must
        /// stay inside the array.
        /// </summary>
        public static string hexToString(byte[] value, int offset, int length)
        {
            if (value == null)
                return "";
            string scArrHexChar = "0123456789ABCDEF";
            StringBuilder str = new StringBuilder();
            for (int index = 0; index < length; index++)
            {
                // Shifting right by 4 picks the high nibble, which indexes the digit table; the
                // next line takes the low nibble.
                str.Append(scArrHexChar[(value[index + offset] & 0xff) >> 4]);
                str.Append(scArrHexChar[(value[index + offset] & 0x0f)]);
            }
            return str.ToString();
        }

        /// <summary>
        /// Parses hex text into bytes, case-insensitively after ToLower. Any non-hex character
        /// throws away a half-built byte, so separators may sit between pairs. "0a 1b" gives {0x0A,
        /// 0x1B}. "1 23" gives {0x23}, because the space drops the pending '1'. A trailing odd
        /// digit is dropped as well.
        /// </summary>
        byte[] stringToHex(String str)
        {
            str = str.Trim().ToLower();
            List<byte> result = new List<byte>();
            int length = 0;
            byte b = 0;
            for (int i = 0; i < str.Length; i++)
            {
                // Shifting before adding the new digit moves the first digit of a pair into the
                // high nibble. b is reset after every full byte, so at most one nibble is carried.
                b <<= 4;
                char ch = str[i];
                if ((ch < '0' || ch > '9') && (ch < 'a' || ch > 'f'))
                {
                    b = 0;
                    length = 0;
                    continue;
                }
                else if (ch >= '0' && ch <= '9')
                    b |= (byte)(ch - '0');
                else
                    b |= (byte)(ch - 'a' + 10);
                // length counts digits in the current pair. A byte is only emitted once two valid
                // digits arrive in a row.
                length++;
                if (length == 2)
                {
                    result.Add(b);
                    b = 0;
                    length = 0;
                }
            }
            return result.ToArray();
        }

        int workerIndex = 0;
        /// <summary>
        /// One port object shared by every device object the constructor builds. Only one of them
        /// is connected at a time.
        /// </summary>
        SafeSerialPort com = null;

        Linea linea = null;
        Pinpad pinpad = null;
        Audio audio = null;
        Printer printer = null;
        /// <summary>
        /// Encrypted-head accessor, created by _detectDevice over a Linea, Audio or Printer
        /// connection. The Pinpad and WallE branches leave it null, and _doSingle clears it at the
        /// start of each cycle.
        /// </summary>
        EMSR emsr = null;
        PinpadWallE walle = null;
        /// <summary>
        /// Holds TerminalID, which some KSN methods read. settingsChanged tells processTask to
        /// increment and save TerminalID once the whole task has finished.
        /// </summary>
        _WorkerSettings settings = null;
        bool settingsChanged = false;
        /// <summary>
        /// Static, so all Worker instances serialize their use of the HSM temporary key slots and
        /// key check value setting, even though each worker runs its own device.
        /// </summary>
        static object workerLock = new object();

        /// <summary>
        /// Static task parameters set through setTask and read by every worker. _waitDisconnect
        /// compares taskFile by reference to notice when a new task has been set.
        /// </summary>
        static String taskFile = null;
        static int device = DEVICE_LP4;
        static String ehFile = null;
        public Thread _thread = null;

        public int lastStatus = STATUS_IDLE;
        public string lastStatusMessage = "";
        /// <summary>
        /// Human-readable session text. It is replaced when a pinpad connects, and gains one line
        /// per key or certificate loaded while an onKeyLoaded handler is attached.
        /// </summary>
        public string Log = "";

        /// <summary>
        /// Together these collect "cpuid=KSN" lines during one task for keys whose KSN algorithm is
        /// melnevik. processTask writes them to ksn.txt at the end and resets them at the start.
        /// </summary>
        bool melnevik = false;
        string melneVikLog = "";

        /// <summary>
        /// doWork runs one cycle for any non-idle mode and keeps repeating only while the mode
        /// equals MODE_AUTOMATIC.
        /// </summary>
        public const int MODE_IDLE = 0;
        public const int MODE_SINGLE = 1;
        public const int MODE_AUTOMATIC = 3;
        int _mode = 0;

        /// <summary>
        /// Builds every device object on the same port without connecting any of them. doPinpad may
        /// later replace the pinpad object.
        /// </summary>
        public Worker(int index, SafeSerialPort com, _WorkerSettings settings)
        {
            this.settings = settings;
            this.workerIndex = index;
            this.com = com;
            linea = new Linea(com);
            pinpad = new Pinpad(com);
            audio = new Audio(com);
            printer = new Printer(com);
            walle = new PinpadWallE(com);
        }

        /// <summary>
        /// Sets the static HSM, task file path, head firmware file and device kind for all workers
        /// at once. It must run before processTask loads taskFile and before getKeyInfo or doWork
        /// touch hsm.
        /// </summary>
        public static void setTask(HSM _hsm, string _task, string _ehFile, int _device)
        {
            hsm = _hsm;
            taskFile = _task;
            device = _device;
            ehFile = _ehFile;
        }

        /// <summary>
        /// Case-insensitive: "true", "yes" and "1" give true, and any other text gives false. A
        /// null string throws from ToLower.
        /// </summary>
        bool CheckBool(string val)
        {
            val = val.ToLower();
            if (val.Equals("true") || val.Equals("yes") || val.Equals("1"))
                return true;
            return false;
        }

        /// <summary>
        /// Reads the Derive child of node, or of node's child named key. The text is lowercased.
        /// "true" or "yes" map to "default", "false" or "no" to null, and other text such as "ECB"
        /// comes back as "ecb". A missing Derive child gives null, while a missing key child throws
        /// when dereferenced.
        /// </summary>
        string getDerive(XmlNode node, string key)
        {
            string derive = null;
            if (key != null && key.Length > 0)
                node = node.SelectSingleNode(key);
            if (node.SelectSingleNode("Derive") != null)
                derive = node.SelectSingleNode("Derive").InnerText.ToLower();
            if (!string.IsNullOrEmpty(derive))
            {
                if (derive.Equals("true") || derive.Equals("yes"))
                    derive = "default";
                if (derive.Equals("false") || derive.Equals("no"))
                    derive = null;
            }
            return derive;
        }

        /// <summary>
        /// Builds key identity from the XML ID, Version and, when type is -1, Type elements, then
        /// resolves the HSM slot. A missing key child returns null. A missing ID or Version throws,
        /// and Version must parse as an unsigned integer.
        /// </summary>
        hsmKeyInfo getKeyInfo(XmlNode node, string key, int type)
        {
            if (key != null && key.Length > 0)
                node = node.SelectSingleNode(key);
            if (node != null)
            {
                hsmKeyInfo ki = new hsmKeyInfo();
                if (type == -1)
                    ki.type = hsmKeyInfo.getKeyType(node.SelectSingleNode("Type").InnerText);
                else
                    ki.type = type;
                ki.id = node.SelectSingleNode("ID").InnerText;
                ki.version = uint.Parse(node.SelectSingleNode("Version").InnerText);
                // index comes from the HSM lookup, and keyLen is copied from the HSM's own key
                // table at that index rather than read from the XML.
                ki.index = hsm.hsmFindKey(ki);
                ki.keyLen = hsm.keyInfo[ki.index].keyLen;
                return ki;
            }
            else
                return null;
        }

        /// <summary>
        /// Passing -1 makes the overload read the type from the element's Type child.
        /// </summary>
        hsmKeyInfo getKeyInfo(XmlNode node, string key)
        {
            return getKeyInfo(node, key, -1);
        }

        /// <summary>
        /// Resolves the key through getKeyInfo and then looks up the resulting key info in the HSM
        /// again.
        /// </summary>
        int getKeyIndex(XmlNode node, string key)
        {
            return hsm.hsmFindKey(getKeyInfo(node, key));
        }

        int getKeyIndex(XmlNode node, string key, int type)
        {
            return hsm.hsmFindKey(getKeyInfo(node, key, type));
        }

        /// <summary>
        /// Maps a head-reported TMK version of 1 or 2 to a fixed head TMK identity, and returns
        /// null for any other version. EH_UNTAMPER uses it to find the TMK the head currently
        /// holds.
        /// </summary>
        hsmKeyInfo getTMKInfo(uint version)
        {
            hsmKeyInfo ki = new hsmKeyInfo();
            ki.type = HSM.HSM_KEY_TYPE_TMK_TDES_HEAD;
            ki.version = version;
            if (version == 1) ki.id = "Calvira";
            if (version == 2) ki.id = "Sybedor";
            if (ki.id == null)
                return null;
            return ki;
        }

        /// <summary>
        /// Blocks until the pinpad reports mode1, or mode2 when that is not None. About every 100
        /// ms it asks the operator through a STATUS_QUESTION and re-reads device info, ignoring
        /// read errors so a pinpad changing mode just leads to another poll. stop() ends the wait
        /// with a TimeoutException.
        /// </summary>
        void ppadWait(Pinpad.FirmwareType mode1, Pinpad.FirmwareType mode2)
        {
            if (pinpad == null)
                throw new TimeoutException("No PinPad attached!");
            while (true)
            {
                // The check comes before the prompt, so a pinpad already in the wanted mode
                // returns without any status event.
                if (pinpad.firmwareType == mode1 || (mode2 != Pinpad.FirmwareType.None && pinpad.firmwareType == mode2))
                    return;

                if (_shouldStop) throw new TimeoutException("bye");

                string textMode = "";
                switch (mode1) {
                    case Pinpad.FirmwareType.Application: textMode = "application"; break;
                    case Pinpad.FirmwareType.Firmware: textMode = "firmware"; break;
                    case Pinpad.FirmwareType.Loader: textMode = "bootloader"; break;
                }
                if (mode2 != Pinpad.FirmwareType.None) {
                    switch (mode1) {
                        case Pinpad.FirmwareType.Application: textMode += "or application"; break;
                        case Pinpad.FirmwareType.Firmware: textMode += "or firmware"; break;
                        case Pinpad.FirmwareType.Loader: textMode += "or bootloader"; break;
                    }
                }
                

                // With mode1 Firmware and mode2 None, the operator sees "Please go to firmware
                // mode".
                onStatus(workerIndex, STATUS_QUESTION, "Please go to " + textMode + " mode");
                Thread.Sleep(100);
                try {
                    // Re-reads device info so the next pass checks a fresh firmwareType. Any
                    // exception is swallowed and the loop keeps polling.
                    pinpad.getDeviceInfo(true);
                } catch (Exception ex) {
                    /* ignore */
                }
            }
        }

        /// <summary>
        /// Returns int.Parse(s), or defval when parsing fails for any reason, including null. "7"
        /// gives 7 and "x" gives defval.
        /// </summary>
        int toIntDef(string s, int defval)
        {
            int d;
            try {
                d = int.Parse(s);
            } catch (Exception ex) {
                d = defval;
            }
            return d;
        }

        /// <summary>
        /// Requires a head, otherwise it throws TimeoutException. The active head starts as real
        /// and becomes emulated only when the HeadType attribute reads "emulated" in any case; any
        /// other value leaves it real.
        /// </summary>
        void selectHeadType(XmlNode node)
        {
            if (emsr == null)
                throw new TimeoutException("No Encrypted Head present!");
            emsr.activeHead = EMSR.HEAD_REAL;

            string emsrHeadType = "real";
            if (node.Attributes["HeadType"] != null)
                emsrHeadType = node.Attributes["HeadType"].InnerText.ToLower();

            if (emsrHeadType.Equals("real"))
                emsr.activeHead = EMSR.HEAD_REAL;
            if (emsrHeadType.Equals("emulated"))
                emsr.activeHead = EMSR.HEAD_EMULATED;
        }

        /// <summary>
        /// Returns the six characters starting at index 3, so the serial needs at least 9
        /// characters or it throws. "ABC123456X" gives "123456".
        /// </summary>
        string ExtractSerialNumber(string sn) {
            if (sn == null || sn.Length < 9)
                throw new Exception("Device has no serial number set or in wrong format: " + sn);
            return sn.Substring(3, 6);
        }

        /// <summary>
        /// Builds a KSN from KSN/Algorithm under keyNode. For methods that use a device serial,
        /// each connected device is checked in turn, Linea, then Audio, then Pinpad, and a later
        /// match overwrites an earlier one. An algorithm no branch handles returns null.
        /// </summary>
        byte[] dukptDeriveKSN(XmlNode keyNode, int keyVersion) {
            XmlNode ksnNode = keyNode.SelectSingleNode("KSN");
            string derive = ksnNode.SelectSingleNode("Algorithm").InnerText.ToLower();
            byte[] ksn = null;
            if (derive.Equals("ipc-tgate"))
                ksn = dukpt.ksnIPC_TGATE();
            if (derive.Equals("generic")) {
                byte[] serialNumber = null;
                // Without a head, a fresh 16-byte array is passed in place of the head serial.
                if (emsr != null)
                    serialNumber = emsr.emsrGetSerialNumber();
                else {
                    serialNumber = new byte[16];
                }
                ksn = dukpt.ksnGeneric(keyVersion, serialNumber);
            }
            // This method takes the Audio serial whether or not Audio is connected.
            if (derive.Equals("calmenex"))
                ksn = dukpt.ksnGeneric(keyVersion, Encoding.ASCII.GetBytes(audio.getSerial(false)));
            if (derive.Equals("fixed"))
                ksn = dukpt.ksnFixed(ksnNode.SelectSingleNode("KSN").InnerText);
            if (derive.Equals("fenrera")) {
                if (linea.connected)
                    ksn = dukpt.ksnFenrera(ExtractSerialNumber(linea.getSerial(false)));
                if (audio.connected)
                    ksn = dukpt.ksnFenrera(ExtractSerialNumber(audio.getSerial(false)));
            }
            if (derive.Equals("ansi")) {
                if (linea.connected)
                    ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, ExtractSerialNumber(linea.getSerial(false)));
                if (audio.connected)
                    ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, ExtractSerialNumber(audio.getSerial(false)));
                if (pinpad.connected)
                    ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, pinpad.serial.ToString());
            }
            if (derive.Equals("ansi")) {
                if (linea.connected)
                    ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, ExtractSerialNumber(linea.getSerial(false)));
                if (audio.connected)
                    ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, ExtractSerialNumber(audio.getSerial(false)));
                if (pinpad.connected)
                    ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, pinpad.serial.ToString());
            }
            // For masked KSNs, the six serial characters taken from Linea or Audio must parse as
            // an int, while the pinpad's numeric serial is cast to int. TerminalID comes from
            // settings as they were last loaded.
            if (derive.Equals("masked")) {
                if (linea.connected)
                    ksn = dukpt.ksnMasked(ksnNode.SelectSingleNode("Mask").InnerText, int.Parse(ExtractSerialNumber(linea.getSerial(false))), settings.TerminalID);
                if (audio.connected)
                    ksn = dukpt.ksnMasked(ksnNode.SelectSingleNode("Mask").InnerText, int.Parse(ExtractSerialNumber(audio.getSerial(false))), settings.TerminalID);
                if (pinpad.connected)
                    ksn = dukpt.ksnMasked(ksnNode.SelectSingleNode("Mask").InnerText, (int)pinpad.serial, settings.TerminalID);
            }
            // Only a connected pinpad gives a norvitia KSN; with other devices ksn stays null.
            if (derive.Equals("norvitia")) {
                if (pinpad.connected)
                    ksn = dukpt.ksnMyPinpad(pinpad.serial, true, false, 0xFF);
            }

            return ksn;
        }

        /// <summary>
        /// Dispatches one task element by its uppercase name, so "eh_tamper" matches EH_TAMPER.
        /// Each command is a separate if, so a name matching none does nothing. Exceptions are not
        /// caught here and reach _doSingle, which logs them and reports an error.
        /// </summary>
        void processCommand(XmlNode node)
        {
            string command = node.Name.ToUpper();

            // Any failure clearing the Linea key is swallowed, so the task continues.
            if (command.Equals("LINEA_UNTAMPER"))
            {
                try
                {
                    linea.sysSetBPK(null);
                }
                catch
                {
                }
            }

            // A fresh AES-256 temporary key in TMP1 is exported as a plain head key block and
            // loaded into the real head. Bytes 7 to 38 of that block go to Linea, so both hold the
            // same key. The lock keeps another worker from replacing TMP1 between generation and
            // export.
            if (command.Equals("TRANSARMOR_UNTAMPER"))
            {
                lock (workerLock) {
                    hsm.hsmGenerateTempKey(HSM.HSM_KEY_INDEX_TMP1, HSM.HSM_KEY_TYPE_AES256_DATA);
                    byte[] keyBlock = hsm.hsmEHLoadKeyPlain(HSM.HSM_KEY_INDEX_TMP1, 1);
                    emsr.activeHead = EMSR.HEAD_REAL;
                    emsr.emsrLoadKeyRaw(keyBlock);

                    byte[] bpk = new byte[32];
                    Array.Copy(keyBlock, 7, bpk, 0, bpk.Length);
                    linea.firstDataSetKey(bpk);
                }
            }

            // Same key split as TRANSARMOR_UNTAMPER but for the voltage key. The active head is
            // not reset here, so the head chosen by earlier commands or detection is used. The
            // Linea clock is updated afterwards.
            if (command.Equals("VOLTAGE_UNTAMPER"))
            {
                lock (workerLock) {
                    hsm.hsmGenerateTempKey(HSM.HSM_KEY_INDEX_TMP1, HSM.HSM_KEY_TYPE_AES256_DATA);
                    byte[] voltageKeyBlock = hsm.hsmEHLoadKeyPlain(HSM.HSM_KEY_INDEX_TMP1, 1);
                    emsr.emsrLoadKeyRaw(voltageKeyBlock);
                    byte[] bpk = new byte[32];
                    Array.Copy(voltageKeyBlock, 7, bpk, 0, bpk.Length);
                    linea.voltageSetKey(bpk);
                    linea.rtcUpdateDateTime();
                }
            }

            // Uses a built-in file name unless the element has children, in which case a File
            // child is required. The file is read from the voltage folder under the working
            // directory.
            if (command.Equals("VOLTAGE_LOAD_CONFIG"))
            {
                string fileName = "LINEA_VOLTAGE_PARAMS_TEST_1_S2.0.0.0.BIN";
                if (node.HasChildNodes) {
                    fileName = node.SelectSingleNode("File").InnerText;
                }
                linea.voltageSetConfig(File.ReadAllBytes("voltage\\" + fileName));
            }



            // After the head enters tamper mode, an emulated head on a connected Linea also has
            // the Linea key cleared.
            if (command.Equals("EH_TAMPER"))
            {
                selectHeadType(node);
                emsr.emsrEnterTamperMode();
                if ((emsr.activeHead == EMSR.HEAD_EMULATED) && linea.connected)
                {
                    linea.sysSetBPK(null);
                }
            }

            // Moves the head to the TMK named by KEY. The head's reported version is trusted only
            // when it is 1 or 2; otherwise it is assumed to already be the target. For example, a
            // tampered head reporting 1 with KEY version 2 is untampered under TMK 1, then changed
            // from TMK 1 to TMK 2.
            if (command.Equals("EH_UNTAMPER"))
            {
                selectHeadType(node);
                hsmKeyInfo tmkInfo = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_TMK_TDES_HEAD);
                tmkInfo.type = HSM.HSM_KEY_TYPE_TMK_TDES_HEAD;
                bool tampered = emsr.emsrIsTampered();
                uint keyVersion = (uint)emsr.emsrGetKeyVersion(16);

                if (keyVersion != 1 && keyVersion != 2)
                    keyVersion = tmkInfo.version;

                // tmkIndex is the TMK the head holds now, and both the untamper and the change
                // blocks are built from it.
                int tmkIndex = hsm.hsmFindKey(getTMKInfo(keyVersion));
                if (tampered)
                {
                    byte[] buf = hsm.hsmEHUntamper(tmkIndex, emsr.emsrGetSerialNumber());
                    emsr.emsrLoadKeyRaw(buf);
                }
                // Changing the TMK happens after any untamper, so the change is made on a head
                // that is no longer tampered.
                if (keyVersion != tmkInfo.version)
                {
                    int tmkIndex2 = hsm.hsmFindKey(tmkInfo);
                    byte[] tmk = hsm.hsmEHChangeTMK(tmkIndex, tmkIndex2, emsr.emsrGetSerialNumber());
                    emsr.emsrLoadKeyRaw(tmk);
                }
            }

            // Handles each KEY child in document order, building one block and loading it into the
            // head before moving to the next. A failure partway leaves earlier keys already
            // loaded.
            if (command.Equals("EH_LOAD_KEY") || command.Equals("EH_LOAD_KEY_TR31"))
            {
                bool tr31 = command.Equals("EH_LOAD_KEY_TR31");
                selectHeadType(node);
                // Derived keys go through the HSM's shared temporary slot, so the keys are built
                // under the shared static lock.
                lock (workerLock) {
                    foreach (XmlNode keyNode in node.ChildNodes)
                    {
                        if (!keyNode.Name.Equals("KEY"))
                            continue;
                        hsmKeyInfo keyInfo = getKeyInfo(keyNode, null);
                        int keyIndex = getKeyIndex(keyNode, null);
                        // Position must exist or InnerText throws, and non-numeric text becomes 0.
                        // The HSM then maps the key type and this number to the head's key
                        // position.
                        int keyPos = toIntDef(keyNode.SelectSingleNode("Position").InnerText, 0);
                        keyPos = hsm.hsmEHKeyType2KeyPos(getKeyIndex(keyNode, null), keyPos);
                        byte[] keyBlock = null;

                        // For DUKPT keys the KSN comes from the key's KSN element. The TR31 form
                        // requires a KEK of head TMK type, and the plain form encrypts under KEK
                        // only when a KEK child exists.
                        if (dukpt.isDUKPTKey(hsm, keyIndex))
                        {
                            byte[] ksn = dukptDeriveKSN(keyNode, (int)keyInfo.version);
                            if (tr31) // EH_LOAD_KEY_TR31 { KEK }
                            {
                                keyBlock = hsm.hsmEHChangeDUKPTTMK(getKeyIndex(node, "KEK", HSM.HSM_KEY_TYPE_TMK_TDES_HEAD), keyIndex, ksn, emsr.emsrGetSerialNumber());
                            }
                            else // EH_LOAD_KEY
                            {
                                if (getKeyInfo(node, "KEK") != null)
                                {
                                    hsmKeyInfo kekInfo = getKeyInfo(node, "KEK");
                                    keyBlock = hsm.hsmEHLoadDUKPTKeyEncrypted(getKeyIndex(node, "KEK"), keyIndex, ksn, keyPos);
                                }
                                else
                                    keyBlock = hsm.hsmEHLoadDUKPTKeyPlain(keyIndex, ksn, keyPos);
                            }
                        }
                        else
                        {
                            // When Derive is set, a key unique to this head is derived into TMP1
                            // from the SHA-256 of the head serial. That derived key is loaded
                            // instead of the base key.
                            if (getDerive(keyNode, null) != null)
                            {
                                SHA256Managed sha256 = new SHA256Managed();
                                byte[] hash = sha256.ComputeHash(emsr.emsrGetSerialNumber());
                                hsm.hsmDeriveTempKey(hash, keyIndex, HSM.HSM_KEY_INDEX_TMP1, 'c');
                                keyIndex = HSM.HSM_KEY_INDEX_TMP1;
                            }
                            if (tr31)
                            {
                                keyBlock = hsm.hsmEHChangeTMK(getKeyIndex(node, "KEK"), keyIndex, emsr.emsrGetSerialNumber());
                            }
                            else // EH_LOAD_KEY
                            {
                                if (getKeyInfo(node, "KEK") != null)
                                {
                                    hsmKeyInfo kekInfo = getKeyInfo(node, "KEK");
                                    // The last argument tells the HSM whether the KEK element
                                    // itself is marked Derive.
                                    keyBlock = hsm.hsmEHLoadKeyEncrypted(getKeyIndex(node, "KEK"), keyIndex, keyPos, getDerive(node, "KEK") != null);
                                }
                                else
                                    keyBlock = hsm.hsmEHLoadKeyPlain(keyIndex, keyPos);
                            }
                        }
                        emsr.emsrLoadKeyRaw(keyBlock);
                    }
                }
            }

            // Runs only when the head sits on a Linea, Printer or Audio. The firmware is uploaded
            // under the fixed head firmware key before the version check. A signature for this
            // head's serial is made, and the update sent, only when the head's version differs
            // from the Version element.
            if (command.Equals("EH_UPDATE_FIRMWARE"))
            {
                selectHeadType(node);
                
                if (linea.connected || printer.connected || audio.connected) {
                    byte[] fw = File.ReadAllBytes("eh\\" + node.SelectSingleNode("File").InnerText);
                    int keyfwIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_FWENC_HEAD, "Sybedor", 1, null));
                    hsm.hsmUploadData(fw, 0, keyfwIndex);

                    int fwVersion = emsr.emsrGetFWVersion();
                    int requestedVersion = int.Parse(node.SelectSingleNode("Version").InnerText);
                    if (requestedVersion != fwVersion)
                    {
                        int keySignIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_AES_KFA_HEAD, "Sybedor", 1, null));
                        byte[] sig = hsm.hsmEHGenerateFwSignature(keySignIndex, emsr.emsrGetSerialNumber());
                        emsr.emsrUpdateFirmware(sig, fw, null);
                    }
                }
            }

            // Needs no device. The plain file is uploaded with key index -1 and read back
            // encrypted under the head firmware key. It is written as <name>_encrypted<ext> in the
            // working directory, because newName carries no folder.
            if (command.Equals("EH_ENCRYPT_FIRMWARE")) {
                string fileName = "eh" + "\\" + node.SelectSingleNode("File").InnerText;
                byte[] fw = File.ReadAllBytes(fileName);
                hsm.hsmUploadData(fw, 0, -1);

                int keyfwIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_FWENC_HEAD, "Sybedor", 1, null));
                byte[] encrypted = hsm.hsmDownloadEncryptedData(keyfwIndex);

                string newName = Path.GetFileNameWithoutExtension(fileName) + "_encrypted" + Path.GetExtension(fileName);
                // The old output is deleted first, since FileMode.CreateNew throws if the file
                // already exists.
                File.Delete(newName);
                BinaryWriter bw = new BinaryWriter(new FileStream(newName, FileMode.CreateNew));
                bw.Write(encrypted);
                bw.Close();
            }

            // Builds per-head firmware images offline. Every line of every .txt file in the ehsn
            // folder is a head serial in hex. Each serial gets ehfw\<Version>\<serial>.bin, named
            // with spaces removed and in lowercase, holding its signature followed by the
            // firmware.
            if (command.Equals("EH_GENERATE_FIRMWARE")) {

                List<string> serials = new List<string>();

                foreach (string file in Directory.GetFiles("ehsn", "*.txt")) {
                    String[] ss = File.ReadAllLines(file);
                    foreach (String s in ss)
                        serials.Add(s.Trim());
                }

                Directory.CreateDirectory("ehfw");

                string outputFolder = "ehfw\\" + node.SelectSingleNode("Version").InnerText;

                Directory.CreateDirectory(outputFolder);

                byte[] fw = File.ReadAllBytes("eh\\" + node.SelectSingleNode("File").InnerText);
                int keyfwIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_FWENC_HEAD, "Sybedor", 1, null));
                hsm.hsmUploadData(fw, 0, keyfwIndex);
                int keySignIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_AES_KFA_HEAD, "Sybedor", 1, null));

                foreach (String s in serials) {
                    // stringToHex skips spaces, so serials such as "0A 1B" are accepted.
                    byte[] sn = stringToHex(s);
                    byte[] sig = hsm.hsmEHGenerateFwSignature(keySignIndex, sn);

                    // Image layout is the signature bytes, then the unchanged firmware bytes.
                    byte[] result = new byte[sig.Length + fw.Length];
                    Array.Copy(sig, 0, result, 0, sig.Length);
                    Array.Copy(fw, 0, result, sig.Length, fw.Length);

                    File.WriteAllBytes(outputFolder + "\\" + s.Replace(" ", "").ToLower() + ".bin", result);
                }
            }

            // A fresh AES-128 key in TMP1 is RSA-encrypted with KEY's public exponent and modulus
            // and also exported as a plain key block. The reader gets the 4-byte big-endian KEY
            // version, then the ciphertext, then that block; version 3 starts 00 00 00 03. The
            // lock covers TMP1 from generation to export.
            if (command.Equals("AUDIO_LOAD_RSA_AES128_BLOCK"))
            {
                lock (workerLock) {
                    hsmKeyInfo info = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_RSA_PUBLIC_BE);
                    hsmKeyInfo infoEPP = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_RSA_MODULE_BE);
                    int keyIndex = hsm.hsmFindKey(info);
                    int keyIndexEPP = hsm.hsmFindKey(infoEPP);
                    const int BDKIndex = HSM.HSM_KEY_INDEX_TMP1;
                    hsm.hsmGenerateTempKey(BDKIndex, HSM.HSM_KEY_TYPE_AES128_DATA);
                    byte[] bdkRSACipher = hsm.hsmAudioRSAEncryptKey(keyIndex, keyIndexEPP, BDKIndex);
                    // Writes the ciphertext to debug output as a ",0x.." byte list.
                    Debug.WriteLine(toCString(bdkRSACipher));
                    byte[] bdk = hsm.hsmEHLoadKeyPlain(BDKIndex, 1);
                    byte[] keyBlock = new byte[4 + bdkRSACipher.Length + bdk.Length];
                    keyBlock[0] = (byte)(info.version >> 24);
                    keyBlock[1] = (byte)(info.version >> 16);
                    keyBlock[2] = (byte)(info.version >> 8);
                    keyBlock[3] = (byte)(info.version);
                    Array.Copy(bdkRSACipher, 0, keyBlock, 4, bdkRSACipher.Length);
                    Array.Copy(bdk, 0, keyBlock, 4 + bdkRSACipher.Length, bdk.Length);
                    audio.getIdent(true);
                    audio.setRSAKeyBlock(keyBlock);
                }
            }

            // The KEK is loaded in plain only when the reader reports KEK version 0. The IPEK is
            // loaded plain when its reported version is 0, and otherwise wrapped under the KEK. A
            // KSN is built only for DUKPT IPEKs; otherwise null is passed.
            if (command.Equals("AUDIO_LOAD_SMARTCARD_KEYS"))
            {
                if (audio == null || !audio.connected)
                    throw new TimeoutException("No Audio Reader attached!");

                hsmKeyInfo kekKey = getKeyInfo(node, "KEK");
                hsmKeyInfo ipekKey = getKeyInfo(node, "KEY");
                byte[] ksn = null;

                if (audio.kmGetKEKVersion() == 0) {
                    byte[] kekBlock = hsm.hsmAudioLoadKeyPlain(kekKey.index, null);
                    audio.kmLoadKEK(kekBlock);
                }
                if (dukpt.isDUKPTKey(hsm, ipekKey.index)) {
                    ksn = dukptDeriveKSN(node.SelectSingleNode("KEY"), (int)ipekKey.version);
                }
                byte[] keyBlock;
                if (audio.kmGetIPEKVersion() == 0) {
                    keyBlock = hsm.hsmAudioLoadKeyPlain(ipekKey.index, ksn);
                } else {
                    keyBlock = hsm.hsmAudioLoadKeyEncrypted(ipekKey.index, kekKey.index, ksn);
                }

                audio.kmLoadIPEK(keyBlock);
            }

            // Position must be an integer; a missing or invalid value is reported as a plain
            // Exception.
            if (command.Equals("PPAD_DELETE_KEY")) {
                if (pinpad == null || !pinpad.connected)
                    throw new TimeoutException("No PinPad attached!");

                int keyPos = 0;
                try {
                    keyPos = int.Parse(node.SelectSingleNode("Position").InnerText);
                } catch (Exception exPos) {
                    throw new Exception("Position is invalid or missing");
                }

                pinpad.deleteKey(keyPos);
            }

            // Loads TR-31 key blocks into the pinpad. A CPU or SN element overrides the device
            // identity and sets forceLoad. In that case blocks are written to files and nothing is
            // sent to the pinpad.
            if (command.Equals("PPAD_LOAD_KEY")) {
                if (pinpad == null || !pinpad.connected)
                    throw new TimeoutException("No PinPad attached!");

                byte[] cpuid = pinpad.cpuSerial;
                uint cpuserial = pinpad.serial;
                bool forceLoad = false;

                XmlNode cpuNode = node.SelectSingleNode("CPU");
                if (cpuNode != null) {
                    cpuid = stringToHex(cpuNode.InnerText);
                    // With CPU but no SN, the serial is a random number seeded from the tick
                    // count. Only the serial-based KSN methods and fensazo derivation read it.
                    cpuserial = (uint)(new Random(Environment.TickCount).Next());
                    forceLoad = true;
                }
                cpuNode = node.SelectSingleNode("SN");
                if (cpuNode != null) {
                    cpuserial = uint.Parse(cpuNode.InnerText);
                    forceLoad = true;
                }

                // The HSM's temporary key slots and check-value method are shared by every worker,
                // so the keys are derived and wrapped under the shared static lock.
                lock (workerLock) {
                    hsmKeyInfo kekInfo = getKeyInfo(node, "KEK");
                    int kekIndex = hsm.hsmFindKey(kekInfo);
                    // Derivation mode defaults to 'c', or 'e' for an HMK KEK, and an explicit c,
                    // e, cbc or ecb uses its first letter. The data is SHA-256 of cpuid for
                    // 32-byte KEKs and cpuid itself otherwise. The result in TMP1 replaces the
                    // KEK.
                    string derive = getDerive(node, "KEK");
                    if (derive != null) {
                        derive = derive.ToLower();
                        char ch = 'c';
                        if (kekInfo.type == HSM.HSM_KEY_TYPE_PPAD_HMK)
                            ch = 'e';
                        if (derive == "c" || derive == "e" || derive == "cbc" || derive == "ecb")
                            ch = derive[0];

                        if (kekInfo.keyLen == 32) {
                            SHA256Managed sha256 = new SHA256Managed();
                            hsm.hsmDeriveTempKey(sha256.ComputeHash(cpuid), kekIndex, HSM.HSM_KEY_INDEX_TMP1, ch);
                        }
                        else {
                            hsm.hsmDeriveTempKey(cpuid, kekIndex, HSM.HSM_KEY_INDEX_TMP1, ch);
                        }
                        kekIndex = HSM.HSM_KEY_INDEX_TMP1;
                    }

                    // KEK/Position is optional; if it is missing or not a number, kekPos stays 0.
                    int kekPos = 0;
                    try {
                        kekPos = int.Parse(node.SelectSingleNode("KEK/Position").InnerText);
                    } catch (Exception ex1) {
                        /* ignore */
                    }

                    foreach (XmlNode keyNode in node.ChildNodes) {
                        if (!keyNode.Name.Equals("KEY"))
                            continue;
                        hsmKeyInfo varInfo = getKeyInfo(keyNode, null);
                        int varIndex = hsm.hsmFindKey(varInfo);
                        byte[] ksn = null;
                        string derivation = "";

                        // DUKPT KSN methods. The TerminalID-based ones reload settings first so
                        // they see the last saved counter, and set settingsChanged so processTask
                        // increments it once per task, not once per key. An algorithm with no
                        // branch throws, and the derived key lands in TMP2.
                        if (dukpt.isDUKPTKey(varInfo)) {
                            XmlNode ksnNode = keyNode.SelectSingleNode("KSN");
                            derivation = ksnNode.SelectSingleNode("Algorithm").InnerText.ToLower();
                            if (derivation.Equals("calranix"))
                                ksn = dukpt.ksnSolrivex(cpuserial, int.Parse(ksnNode.SelectSingleNode("BDKIndex").InnerText));
                            if (derivation.Equals("generic"))
                                ksn = dukpt.ksnGeneric((int)varInfo.version, cpuid);
                            if (derivation.Equals("generic12"))
                                ksn = dukpt.ksnGeneric12((int)varInfo.version, cpuid);
                            if (derivation.Equals("fixed"))
                                ksn = dukpt.ksnFixed(ksnNode.SelectSingleNode("KSN").InnerText);
                            if (derivation.Equals("fixed12"))
                                ksn = dukpt.ksnFixed12(ksnNode.SelectSingleNode("KSN").InnerText);
                            if (derivation.Equals("melnevik")) {
                                settings.Load();
                                ksn = dukpt.ksnMelnevik((int)varInfo.version, settings.TerminalID);
                                settingsChanged = true;
                            }
                            if (derivation.Equals("ansicounter")) {
                                settings.Load();
                                ksn = dukpt.ksnAnsiCounter(ksnNode.SelectSingleNode("ID").InnerText, settings.TerminalID);
                                settingsChanged = true;
                            }
                            if (derivation.Equals("calrobex"))
                                ksn = dukpt.ksnCalrobex(1, cpuid);
                            if (derivation.Equals("globalpayment"))
                                ksn = dukpt.ksnGlobalPayment(ksnNode.SelectSingleNode("KSI").InnerText, cpuid);
                            if (derivation.Equals("ansi"))
                                ksn = dukpt.ksnANSI(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, cpuserial.ToString());
                            if (derivation.Equals("ansi12"))
                                ksn = dukpt.ksnANSI12(ksnNode.SelectSingleNode("IIN").InnerText, ksnNode.SelectSingleNode("CID").InnerText, ksnNode.SelectSingleNode("GID").InnerText, cpuserial.ToString());
                            if (derivation.Equals("quanorio")) {
                                settings.Load();
                                ksn = dukpt.ksnQuanorio(settings.TerminalID, ksnNode.SelectSingleNode("bdkID").InnerText, ksnNode.SelectSingleNode("customID").InnerText);
                                settingsChanged = true;
                            }
                            if (derivation.Equals("masked")) {
                                ksn = dukpt.ksnMasked(ksnNode.SelectSingleNode("Mask").InnerText, (int)pinpad.serial, settings.TerminalID);
                            }
                            if (derivation.Equals("norvitia")) {
                                ksn = dukpt.ksnMyPinpad(pinpad.serial, CheckBool(ksnNode.SelectSingleNode("Development").InnerText), CheckBool(ksnNode.SelectSingleNode("Factory").InnerText), 0xff);
                            }
                            if (ksn == null)
                                throw new ArgumentException("Derive method invalid");
                            // TMP2 is used so a KEK derived into TMP1 above stays intact for
                            // wrapping.
                            hsm.hsmDeriveTempKey(ksn, varIndex, HSM.HSM_KEY_INDEX_TMP2, 'c');
                            varIndex = HSM.HSM_KEY_INDEX_TMP2;
                        }
                        else {
                            // For non-DUKPT keys, an optional KeyID is passed to the HSM as ASCII
                            // bytes in the ksn argument.
                            XmlNode nodeKeyID = keyNode.SelectSingleNode("KeyID");
                            if (nodeKeyID != null)
                                ksn = Encoding.ASCII.GetBytes(nodeKeyID.InnerText);
                            // derive is reused for the key's own Derive value; the KEK value is no
                            // longer needed at this point.
                            derive = getDerive(keyNode, null);
                            if (derive != null) {
                                derive = derive.ToLower();
                                char ch = 'c';
                                // HMAC-SHA256 key types use mode value 1 in place of a letter.
                                if (varInfo.type == HSM.HSM_KEY_TYPE_HMAC_SHA256_BOTH || varInfo.type == HSM.HSM_KEY_TYPE_HMAC_SHA256_GEN || varInfo.type == HSM.HSM_KEY_TYPE_HMAC_SHA256_VER)
                                    ch = (char)1;
                                byte[] derivationVariant = new byte[16];
                                if (varInfo.keyLen == 32) {
                                    SHA256Managed sha256 = new SHA256Managed();
                                    derivationVariant = sha256.ComputeHash(cpuid);
                                }
                                else {
                                    // For 16-byte keys the derivation data is the first 16 bytes
                                    // of cpuid, so cpuid must be at least that long.
                                    Array.Copy(cpuid, derivationVariant, derivationVariant.Length);
                                    if (derive.Equals("fensazo")) {
                                        // Serial 42 gives "0000000042" plus the fixed text, and
                                        // only its first 16 bytes are kept as derivation data.
                                        string header = cpuserial.ToString("D10") + "Sybedor Ltd.";
                                        Array.Copy(Encoding.ASCII.GetBytes(header), derivationVariant, derivationVariant.Length);
                                    }
                                    else {
                                        if (derive == "c" || derive == "e" || derive == "cbc" || derive == "ecb")
                                            ch = derive[0];
                                    }
                                }
                                hsm.hsmDeriveTempKey(derivationVariant, varIndex, HSM.HSM_KEY_INDEX_TMP2, ch);

                                varIndex = HSM.HSM_KEY_INDEX_TMP2;
                            }
                        }

                        // Each KEY needs an integer Position, or the command fails.
                        int keyPos = 0;
                        try {
                            keyPos = int.Parse(keyNode.SelectSingleNode("Position").InnerText);
                        } catch (Exception ex1) {
                            throw new Exception("Position is invalid or missing");
                        }

                        byte[] cs = null;
                        byte[] cs2 = null;

                        // The block is built twice, with key check method 0 and then 1, to get
                        // both check values cs and cs2. The second block is discarded, and the
                        // method stays at 1 afterwards. The lock keeps this pair from interleaving
                        // with another worker.
                        hsm.hsmSetKCVGenerationMethod(0);
                        byte[] keyblock = hsm.hsmPinpadLoadKeyTR31(kekIndex, varIndex, ksn, out cs);
                        Debug.WriteLine("TR31: " + Encoding.ASCII.GetString(keyblock));

                        hsm.hsmSetKCVGenerationMethod(1);
                        hsm.hsmPinpadLoadKeyTR31(kekIndex, varIndex, ksn, out cs2);

                        // With forceLoad, each key's block is saved as TR31_<id>_<cpuid hex>.txt
                        // in the working directory.
                        if (forceLoad) {
                            File.WriteAllText("TR31_" + varInfo.id + "_" + hexToString(cpuid) + ".txt", Encoding.ASCII.GetString(keyblock));
                            Debug.WriteLine("TR31: " + Encoding.ASCII.GetString(keyblock));
                        }

                        // Before loading, a non-DUKPT key is deleted at its position unless that
                        // is the KEK's position. DUKPT keys are loaded without a delete.
                        if (!forceLoad && !dukpt.isDUKPTKey(varInfo) && kekPos != keyPos)
                            pinpad.deleteKey(keyPos);
                        if (!forceLoad)
                            pinpad.loadKeyTR31(keyblock, kekPos, keyPos, cs, cs2);
                    
                    
                        if (derivation.Equals("melnevik")) {
                            melnevik = true;
                            melneVikLog = melneVikLog + toString(cpuid) + "=" + toString(ksn) + "\r\n";
                        }

                        // Builds a description from the key info plus either every KSN child and
                        // the KSN hex, or the derive flag. Log only grows when an onKeyLoaded
                        // handler is attached.
                        if (onKeyLoaded != null) {
                            string key_info_str = varInfo.ToString();
                            if (ksn != null && keyNode.SelectSingleNode("KSN") != null) {
                                foreach (XmlNode xn in keyNode.SelectSingleNode("KSN").ChildNodes) {
                                    key_info_str += ", ksn" + xn.Name + ": " + xn.InnerText;
                                }
                                key_info_str += ", ksn: " + hexToString(ksn);
                            } else {
                                key_info_str = key_info_str + ", derive: " + (getDerive(keyNode, null) != null ? "true" : "false");
                            }
                            Log = Log + "- key loaded: " + key_info_str + ", position: " + keyPos.ToString() + "\r\n";
                            onKeyLoaded(key_info_str + ", position: " + keyPos.ToString());
                        }
                    }
                }
            }

            // KEY/Position must be an integer, or a plain Exception is thrown.
            if (command.Equals("PPAD_LOAD_RSA_KEY")) {
                if (pinpad == null)
                    throw new TimeoutException("No PinPad attached!");

                int keyKEKIndex = getKeyIndex(node, "KEK");
                hsmKeyInfo keyInfo = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_RSA_PUBLIC_BE);
                hsmKeyInfo keyInfo1 = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_RSA_MODULE_BE);
                int keyIndex = hsm.hsmFindKey(keyInfo);
                int keyIndex1 = hsm.hsmFindKey(keyInfo1);

                byte[] keyblock = hsm.hsmPinpadLoadRSAKey(keyKEKIndex, keyIndex, keyIndex1);

                int keyPos = 0;
                try {
                    keyPos = int.Parse(node.SelectSingleNode("KEY/Position").InnerText);
                }
                catch (Exception exPos) {
                    throw new Exception("keyIndex invalid or missing");
                }

                pinpad.loadRSAKey(keyblock, keyPos);
            }

            // Waits for firmware mode first. The signing and modulus keys come from the fixed
            // identity at the pinpad's reported RSA key version. The HMK block is built with the
            // pinpad's CPU serial and a random value the pinpad generates, then loaded.
            if (command.Equals("PPAD_LOAD_HMK")) {
                ppadWait(Pinpad.FirmwareType.Firmware, Pinpad.FirmwareType.None);

                int keyHMKIndex = getKeyIndex(node, "KEY", HSM.HSM_KEY_TYPE_PPAD_HMK);

                hsmKeyInfo signInfo = new hsmKeyInfo(HSM.HSM_KEY_TYPE_RSA_PRIVATE_BE, "DTPINPAD", pinpad.rsaKeyKeyVersion, null);
                hsmKeyInfo encInfo = new hsmKeyInfo(HSM.HSM_KEY_TYPE_RSA_MODULE_BE, "DTPINPAD", pinpad.rsaKeyKeyVersion, null);
                int signKeyIndex = hsm.hsmFindKey(signInfo);
                int encKeyIndex = hsm.hsmFindKey(encInfo);
                byte[] random = pinpad.generateRandom();
                byte[] keyblock = hsm.hsmPinpadGenerateSignHMK(signKeyIndex, encKeyIndex, keyHMKIndex, pinpad.cpuSerial, random);
                pinpad.loadHMK(keyblock);
            }

            // Waits until the pinpad reports bootloader mode, then sends the named file from the
            // pinpad folder.
            if (command.Equals("PPAD_LOAD_FILE"))
            {
                ppadWait(Pinpad.FirmwareType.Loader, Pinpad.FirmwareType.None);

                byte[] fw = File.ReadAllBytes("pinpad\\" + node.SelectSingleNode("File").InnerText);

                pinpad.loadFileLoader(fw, null);
            }

            if (command.Equals("PPAD_SAVE_KEYS"))
            {
                if (pinpad == null || !pinpad.connected)
                    throw new TimeoutException("No PinPad attached!");

                pinpad.saveKeysToFlash();
            }

            if (command.Equals("PPAD_TURNOFF"))
            {
                if (pinpad == null || !pinpad.connected)
                    throw new TimeoutException("No PinPad attached!");

                pinpad.turnOff();
            }

            // Loads a certificate read from the certificates folder at Position under
            // RootPosition, and reports the returned check value as 8 hex digits.
            if (command.Equals("PPAD_LOAD_CERTIFICATE"))
            {
                if (pinpad == null || !pinpad.connected)
                    throw new TimeoutException("No PinPad attached!");

                lock (workerLock) {
                    string fileName = node.SelectSingleNode("File").InnerText;
                    uint version = uint.Parse(node.SelectSingleNode("Version").InnerText);
                    int position = int.Parse(node.SelectSingleNode("Position").InnerText);
                    int rootPosition = int.Parse(node.SelectSingleNode("RootPosition").InnerText);
                    uint kcv = pinpad.loadCertificate(File.ReadAllText("certificates\\" + fileName), version, position, rootPosition);
                    if (onKeyLoaded != null) {
                        string key_info_str = "id: " + fileName + ", type: certificate, version: " + version.ToString() + ", kcv: " + kcv.ToString("X8");
                        Log = Log + "- key loaded: " + key_info_str + ", position: " + position.ToString() + ", root: " + rootPosition.ToString() + "\r\n";
                        onKeyLoaded(key_info_str + ", position: " + position.ToString() + ", root: " + rootPosition.ToString());
                    }
                }
            }

            // Requires a connected Pinpad or Linea. The TLV data is decoded from the File path
            // exactly as given, without a folder prefix, and sent between emvEnable and emvDisable
            // under the shared lock.
            if (command.Equals("EMV_LOAD_CONTACTLESS_CONFIG"))
            {
                EMV emv = null;
                if (pinpad != null && pinpad.connected)
                    emv = new EMV(pinpad);
                if (linea != null && linea.connected)
                    emv = new EMV(pinpad);
                if (emv == null)
                    throw new TimeoutException("No EMV device attached!");

                lock (workerLock) {
                    string fileName = node.SelectSingleNode("File").InnerText;
                    byte[] buf = TLV.decodeTagsFromXML(fileName);
                    emv.emvEnable();
                    emv.emvLoadContactlessConfiguration(buf);
                    emv.emvDisable();
                }
            }

            if (command.Equals("EMV_LOAD_CONTACTLESS_CAPK"))
            {
                EMV emv = null;
                if (pinpad != null && pinpad.connected)
                    emv = new EMV(pinpad);
                if (linea != null && linea.connected)
                    emv = new EMV(pinpad);
                if (emv == null)
                    throw new TimeoutException("No EMV device attached!");

                lock (workerLock) {
                    string fileName = node.SelectSingleNode("File").InnerText;
                    byte[] buf = TLV.decodeTagsFromXML(fileName);
                    emv.emvEnable();
                    emv.emvLoadContactlessCAPK(buf);
                    emv.emvDisable();
                }
            }

            if (command.Equals("EMV_LOAD_CONTACT_CONFIG"))
            {
                EMV emv = null;
                if (pinpad != null && pinpad.connected)
                    emv = new EMV(pinpad);
                if (linea != null && linea.connected)
                    emv = new EMV(pinpad);
                if (emv == null)
                    throw new TimeoutException("No EMV device attached!");

                lock (workerLock) {
                    string fileName = node.SelectSingleNode("File").InnerText;
                    byte[] buf = TLV.decodeTagsFromXML(fileName);
                    emv.emvEnable();
                    emv.emvLoadContactConfiguration(buf);
                    emv.emvDisable();
                }
            }

            if (command.Equals("EMV_LOAD_CONTACT_CAPK"))
            {
                EMV emv = null;
                if (pinpad != null && pinpad.connected)
                    emv = new EMV(pinpad);
                if (linea != null && linea.connected)
                    emv = new EMV(pinpad);
                if (emv == null)
                    throw new TimeoutException("No EMV device attached!");

                lock (workerLock) {
                    string fileName = node.SelectSingleNode("File").InnerText;
                    byte[] buf = TLV.decodeTagsFromXML(fileName);
                    emv.emvEnable();
                    emv.emvLoadContactCAPK(buf);
                    emv.emvDisable();
                }
            }

            // The pinpad is disconnected before WallE connects, since both use the same port
            // object. The three hex fields are parsed before the try block, so a parse error there
            // is not wrapped with the certificate message.
            if (command.Equals("WALLETE_LOAD_CERTIFICATE"))
            {
                if (pinpad.connected)
                    pinpad.Disconnect();
                walle.connect();
                if (!walle.connected)
                    throw new TimeoutException("No WallE attached!");

                hsmKeyInfo keyCertInfo = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_RSA_PRIVATE_BE);
                hsmKeyInfo keyCertInfo2 = getKeyInfo(node, "KEY", HSM.HSM_KEY_TYPE_RSA_MODULE_BE);
                int keyCertIndex = hsm.hsmFindKey(keyCertInfo);
                int keyCertIndex2 = hsm.hsmFindKey(keyCertInfo2);

                byte[] modulus = Utils.StringToHex(node.SelectSingleNode("PKCAkeyMod").InnerText);
                byte[] certF = Utils.StringToHex(node.SelectSingleNode("certF").InnerText);
                byte[] modulus2 = Utils.StringToHex(node.SelectSingleNode("PKFkeyMod").InnerText);

                // A failure during certificate generation or loading stops the command before the
                // remaining data is loaded and logged.
                try {
                    byte[] publicKey = walle.getPublicKey();
                    byte[] serialNumber = walle.getSerial(true);
                    // Month and the value read from ExpireYear are each stored as one byte of the
                    // expiry passed to the certificate generator.
                    int expireMon = int.Parse(node.SelectSingleNode("ExpireMonth").InnerText);
                    int expireDay = int.Parse(node.SelectSingleNode("ExpireYear").InnerText);

                    byte[] exp = new byte[] { (byte)expireMon, (byte)expireDay };
                    byte[] cert = WalletECertGenerator.GenerateCert(publicKey, exp, serialNumber, new byte[] { 0x00, 0x00, 0x01 });
                    // The generated certificate goes through the HSM RSA operation with KEY's
                    // private key and modulus before loading.
                    byte[] cert2 = hsm.hsmEncryptDataRSA(keyCertIndex, keyCertIndex2, cert);
                    walle.loadCertificate(cert2);
                }
                catch (Exception ex) {
                    throw new Exception("Certificate loading failed: " + ex.Message, ex);
                }
                walle.loadAdditionalStuff(modulus, certF, modulus2);

                // Appends a record of time, WallE serial and key identity to walle.txt, which only
                // happens after the certificate and extra data have loaded.
                File.AppendAllText("walle.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "|" + walle.serial + "|" + keyCertInfo + "\r\n");
            }

            // Uploads the file from the hsm folder with key index -1.
            if (command.Equals("HSM_UPDATE_FIRMWARE"))
            {
                byte[] fw = File.ReadAllBytes("hsm\\" + node.SelectSingleNode("File").InnerText);
                hsm.hsmUploadData(fw, 0, -1);
            }
        }

        /// <summary>
        /// Reads the version from the static ehFile name: its first '_' part, from the first digit
        /// to the end. "EH123_x.bin" gives 123, while "v12a" makes int.Parse throw. It returns true
        /// whenever a file is set and a head host is connected, updated or not, and false
        /// otherwise.
        /// </summary>
        bool ehUpdateFirmware()
        {
            if (ehFile != null && (linea.connected || printer.connected || audio.connected))
            {
                int ehVersion = 0;
                string ehVersionNameStr = Path.GetFileNameWithoutExtension(ehFile).Split('_')[0];
                for (int i = 0; i < ehVersionNameStr.Length; i++)
                {
                    if (Char.IsDigit(ehVersionNameStr[i]))
                    {
                        ehVersion = int.Parse(ehVersionNameStr.Substring(i));
                        break;
                    }
                }

                // The head's version is read before the zero check, so a file name with no digits
                // still queries the head first.
                int fwVersion = emsr.emsrGetFWVersion();

                if (ehVersion == 0)
                    throw new ArgumentException("Invalid EH firmware file");
                if (ehVersion != fwVersion)
                {
                    byte[] fw = File.ReadAllBytes("eh\\" + ehFile);
                    int keyfwIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_FWENC_HEAD, "Sybedor", 1, null));
                    hsm.hsmUploadData(fw, 0, keyfwIndex);
                    int keySignIndex = hsm.hsmFindKey(new hsmKeyInfo(HSM.HSM_KEY_TYPE_AES_KFA_HEAD, "Sybedor", 1, null));
                    byte[] sig = hsm.hsmEHGenerateFwSignature(keySignIndex, emsr.emsrGetSerialNumber());
                    emsr.emsrUpdateFirmware(sig, fw, null);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads taskFile on every call, so edits to it apply on the next device. A null
        /// XmlResolver keeps external entities and DTDs from being fetched. Root children run in
        /// document order, and comments, named "#comment", match no command.
        /// </summary>
        public void processTask()
        {
            melnevik = false;
            melneVikLog = "";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(taskFile);
            XmlElement root = doc.DocumentElement;
            foreach (XmlNode node in root.ChildNodes)
            {
                System.Console.WriteLine("Command:" + node.Name);
                processCommand(node);
            }
            // TerminalID is incremented once, after all commands succeed. An exception earlier
            // leaves it unsaved and settingsChanged still set.
            if (settingsChanged)
            {
                settings.TerminalID++;
                settings.Save();
            }
            // Appends the collected melnevik cpuid=KSN lines to ksn.txt.
            if (melnevik)
            {
                using (System.IO.StreamWriter file = System.IO.File.AppendText("ksn.txt"))
                {
                    file.Write(melneVikLog);
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Uppercase hex for the whole array, as in hexToString, but a null array throws.
        /// </summary>
        string toString(byte[] data)
        {
            return toString(data, 0, data.Length);
        }

        string toString(byte[] data, int offset, int length)
        {
            string scArrHexChar = "0123456789ABCDEF";
            StringBuilder str = new StringBuilder();
            for (int index = 0; index < length; index++)
            {
                str.Append(scArrHexChar[data[offset + index] >> 4 & 0x0f]);
                str.Append(scArrHexChar[data[offset + index] & 0x0f]);
            }
            return str.ToString();
        }

        /// <summary>
        /// Prefixes each byte with ",0x", so {0x01, 0xAB} gives ",0x01,0xAB" with a leading comma.
        /// </summary>
        string toCString(byte[] data)
        {
            return toCString(data, 0, data.Length);
        }

        string toCString(byte[] data, int offset, int length)
        {
            string scArrHexChar = "0123456789ABCDEF";
            StringBuilder str = new StringBuilder();
            for (int index = 0; index < length; index++)
            {
                str.Append(",0x");
                str.Append(scArrHexChar[data[offset + index] >> 4 & 0x0f]);
                str.Append(scArrHexChar[data[offset + index] & 0x0f]);
            }
            return str.ToString();
        }

        /// <summary>
        /// Connects only the device kind selected by the static device, and only if it is not
        /// already connected. A connect failure is swallowed and that object disconnected. When a
        /// head object exists it is probed; a failed probe clears emsr but keeps the device
        /// connected. The result is true when any device is connected.
        /// </summary>
        bool _detectDevice()
        {
            // l marks the start of each timing step written to debug output.
            long l = Environment.TickCount; 

            l = Environment.TickCount;

            if ((device == DEVICE_LP4 || device == DEVICE_LP5) && linea.connected == false)
            {
                try
                {
                    linea.Connect();
                    emsr = new EMSR(linea);
                    if (onDeviceConnected != null)
                        onDeviceConnected("Linea", linea.getSerial(false), null, null, linea.firmwareVersionString, null);
                    info = "Linea connected\nSerial: " + linea.getSerial(false);
                    onStatus(workerIndex, STATUS_WAITING, "Linea: Connected");
                }
                catch (Exception ex)
                {
                    emsr = null;
                    linea.Disconnect();
                }
            }
            Debug.WriteLine("Linea5 taken " + (Environment.TickCount - l));
            l = Environment.TickCount;
            if (device == DEVICE_PINPAD && pinpad.connected == false)
            {
                try
                {
                    pinpad.Connect();

                    if (onDeviceConnected != null)
                        onDeviceConnected("Pinpad", pinpad.serial.ToString(), pinpad.cpuSerialString, pinpad.appVersionString, pinpad.firmwareVersionString, pinpad.loaderVersionString);
                    // Log is replaced here, so a session's key log starts at the pinpad connection
                    // line. D9 pads the serial to nine digits.
                    Log = "Pinpad connected, serial: " + pinpad.serial.ToString("D9") + ", cpu: " + pinpad.cpuSerialString + ", fw ver: " + pinpad.firmwareVersionString + ", app ver: " + pinpad.appVersionString + ", ld ver: " + pinpad.loaderVersionString + "\r\n";
                    info = "Pinpad connected\nSerial: " + toString(pinpad.cpuSerial) + "\nEMS FW ver: " + pinpad.firmwareVersion.ToString();
                    onStatus(workerIndex, STATUS_WAITING, "Pinpad: Connected");
                }
                catch (Exception ex)
                {
                    emsr = null;
                    pinpad.Disconnect();
                }
            }
            Debug.WriteLine("Pinpad taken " + (Environment.TickCount - l));
            l = Environment.TickCount;


            if (device == DEVICE_AUDIO && audio.connected == false)
            {
                try
                {
                    audio.connect();
                    emsr = new EMSR(audio);
                    string audioType = audio.getIdent(false);
                    string audioSerial = audio.getSerial(false);

                    if (onDeviceConnected != null)
                        onDeviceConnected(audioType, audioSerial, null, null, null, null);
                    info = "Audio connected\n" + audioType + "\nSerial: " + audioSerial;
                    onStatus(workerIndex, STATUS_WAITING, "Audio: Connected");
                }
                catch (Exception ex)
                {
                    emsr = null;
                    audio.disconnect();
                }
            }

            Debug.WriteLine("Audio taken " + (Environment.TickCount - l));

            if (device == DEVICE_PRINTER && printer.connected == false)
            {
                try
                {
                    printer.connect();
                    emsr = new EMSR(printer);
                    if (onDeviceConnected != null)
                        onDeviceConnected(printer.info.name, printer.GetSerial(), null, null, printer.info.version.ToString(), null);
                    info = "Printer connected";
                    onStatus(workerIndex, STATUS_WAITING, "Printer: Connected");
                }
                catch (Exception ex)
                {
                    emsr = null;
                    printer.disconnect();
                }
            }

            Debug.WriteLine("Printer taken " + (Environment.TickCount - l));

            if (device == DEVICE_WALLE && walle.connected == false)
            {
                try
                {
                    walle.connect();
                    info = "WallE connected";
                    onStatus(workerIndex, STATUS_WAITING, "WalletE: Connected");
                }
                catch (Exception ex)
                {
                    emsr = null;
                    walle.disconnect();
                }
            }

            Debug.WriteLine("Walle taken " + (Environment.TickCount - l));


            // The head is probed as the real head, and any exception drops emsr so commands
            // needing a head fail in selectHeadType.
            if (emsr != null)
            {
                try
                {
                    emsr.activeHead = EMSR.HEAD_REAL;
                    emsr.emsrGetFWVersion();
                    byte[] serial = emsr.emsrGetSerialNumber();
                    info += "\nEMSR Name: " + emsr.emsrGetModel() + "\nEMSR FW ver: " + emsr.emsrGetFWVersion() + "\nEMSR serial: " + toString(serial);
                    EMSRKeysInfo keysInfo = emsr.emsrGetKeysInfo();
                    if (keysInfo != null)
                        info += "\nEMSR tampered: " + (keysInfo.tampered ? "true" : "false");
                }
                catch (Exception ex)
                {
                    emsr = null;
                }
            }

            // Counts every device object, so one left connected from an earlier call also gives
            // true.
            if (!linea.connected && !pinpad.connected && !audio.connected && !printer.connected && !walle.connected)
                return false;
            return true;
        }

        /// <summary>
        /// Setting any non-idle mode also reports STATUS_IDLE, with the text "Detecting device";
        /// doWork picks the mode up on its next poll.
        /// </summary>
        public void setMode(int mode)
        {
            _mode = mode;
            if (_mode == MODE_IDLE)
                onStatus(workerIndex, STATUS_IDLE, "Idle");
            else
                onStatus(workerIndex, STATUS_IDLE, "Detecting device");
        }

        public int getMode()
        {
            return _mode;
        }

        /// <summary>
        /// Thread loop that checks _mode every 100 ms. For a non-idle mode it opens the port if
        /// needed, runs _doSingle once, or repeatedly while automatic, then returns to idle. The
        /// port is closed only if it was closed when doWork began. A port with the same name as the
        /// HSM port is never used.
        /// </summary>
        public void doWork()
        {
            bool openedCom = false;
            if (com != null)
            {
                openedCom = !com.IsOpen;
            }
            
            try
            {
                while (true)
                {
                    if (_mode != MODE_IDLE)
                    {
                        // Comparing with hsm.com.PortName requires hsm to be set through setTask.
                        if (com == null || com != null && !com.PortName.Equals(hsm.com.PortName))
                        {
                            try
                            {
                                if (com != null)
                                {
                                    if (!com.IsOpen)
                                        com.Open();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A port that fails to open is reported as an error, and the mode
                                // drops to idle so the loop waits for a new setMode.
                                onStatus(workerIndex, STATUS_ERROR, "Error: " + ex.Message);
                                _mode = MODE_IDLE;
                                continue;
                            }
                            do
                            {
                                _doSingle();
                            } while (_mode == MODE_AUTOMATIC);

                            if (com != null)
                            {
                                if (openedCom)
                                    com.Close();
                            }
                            _mode = MODE_IDLE;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (ThreadAbortException ex)
            {
                /* ignore */
            }
            if (com != null)
            {
                if (com != null)
                {
                    if (openedCom)
                        com.Close();
                }
            }

        }

        /// <summary>
        /// In automatic mode it waits until each device is either not connected or no longer
        /// present, or until setTask has swapped taskFile, and then disconnects every device. It
        /// returns early without disconnecting when stop() is called or the mode leaves automatic.
        /// </summary>
        void _waitDisconnect()
        {
            bool allDisconnected;
            string initialTask = taskFile;
            do
            {
                if (_shouldStop || _mode != MODE_AUTOMATIC)
                    return;

                if (taskFile != initialTask)
                    allDisconnected = true;
                else
                {
                    allDisconnected = !linea.connected || !linea.CheckPresent();
                    if (allDisconnected)
                        allDisconnected = !pinpad.connected || !pinpad.isPresent();
                    if (allDisconnected)
                        allDisconnected = !audio.connected || !audio.isPresent();
                    if (allDisconnected)
                        allDisconnected = !walle.connected || !walle.isPresent();
                    if (allDisconnected)
                        allDisconnected = !printer.connected || printer.isPresent() == null;
                }

                if (allDisconnected)
                {
                    // device disconnected
                    linea.Disconnect();
                    pinpad.Disconnect();
                    audio.disconnect();
                    walle.disconnect();
                    printer.disconnect();
                    return;
                }
                Thread.Sleep(100);
            } while (true);
        }

        /// <summary>
        /// Runs one detection and task cycle on the caller's thread. The port is opened if closed
        /// and closed again afterwards only in that case, whether _doSingle returns or throws.
        /// </summary>
        public bool doSingle()
        {
            bool openedCom = false;
            if (com != null)
            {
                openedCom = !com.IsOpen;
                if (!com.IsOpen)
                {
                    com.Open();
                }
            }

            try
            {
                bool result = _doSingle();
                if (com != null)
                {
                    if (openedCom)
                        com.Close();
                }
                return result;
            }
            catch (Exception ex)
            {
                if (com != null)
                {
                    if (openedCom)
                        com.Close();
                }
                throw ex;
            }

        }

        /// <summary>
        /// Swaps in the given pinpad, then runs detection and the task directly. It skips head
        /// firmware, status events and the error logging of _doSingle. Detection connects the
        /// pinpad only when the static device is DEVICE_PINPAD.
        /// </summary>
        public void doPinpad(Pinpad _pinpad)
        {
            this.pinpad = _pinpad;

            if (!_detectDevice())
                throw new Exception("Pinpad not connected");

            processTask();
        }

        /// <summary>
        /// One full cycle: disconnect every device, detect, update head firmware, run the task.
        /// With a task it returns true after reporting completion; without one it reports idle and
        /// returns false. Errors are written to a log file and reported with STATUS_ERROR, and the
        /// method then returns false.
        /// </summary>
        bool _doSingle()
        {
            emsr = null;
            linea.Disconnect();
            pinpad.Disconnect();
            audio.disconnect();
            printer.disconnect();
            walle.disconnect();
            info = "";

            onStatus(workerIndex, STATUS_IDLE, "Detecting device");
            bool result = _detectDevice();
            // In automatic mode a failed detection sends no Idle status, since doWork calls again
            // at once.
            if (!result && _mode != MODE_AUTOMATIC)
                onStatus(workerIndex, STATUS_IDLE, "Idle");

            if (!result)
                return false;
            onStatus(workerIndex, STATUS_WORKING, "Working...");
            try
            {
                bool selfUpdated = ehUpdateFirmware();
                if (taskFile != null)
                    processTask();
                if (onOperationComplete != null)
                    onOperationComplete(true, "");
                if (taskFile != null)
                {
                    onStatus(workerIndex, STATUS_COMPLETE, "Complete, please remove device");
                    return true;
                }
                else
                {
                    onStatus(workerIndex, STATUS_IDLE, "Idle");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                DateTime t = DateTime.Now;
                // Each error gets its own file named log_ plus the date as yyyyMMdd and the time
                // as HHmmss, so one second holds one error file.
                string fileName = "log_" + t.Year.ToString("D4") + t.Month.ToString("D2") + t.Day.ToString("D2") + "_" + t.Hour.ToString("D2") + t.Minute.ToString("D2") + t.Second.ToString("D2") + ".txt";
    
                using (TextWriter tW = File.AppendText(fileName))
                {
                    // The communication log of the device kind chosen by setTask is written before
                    // the exception, which ties the failure to the device exchange.
                    if (device == Worker.DEVICE_LP4 || device == Worker.DEVICE_LP5)
                    {
                        tW.Write(linea.log);
                        tW.WriteLine("----------------------------------------------------------------------------");
                    }
                    if (device == Worker.DEVICE_AUDIO)
                    {
                        tW.Write(audio.log);
                        tW.WriteLine("----------------------------------------------------------------------------");
                    }
                    tW.WriteLine(ex.ToString());
                }
                onStatus(workerIndex, STATUS_ERROR, "Error: " + ex.Message);
                if (onOperationComplete != null)
                    onOperationComplete(false, "");
            }
            finally
            {
                Thread.Sleep(100);
                // The wait for device removal sits in finally, so automatic mode waits after
                // errors too, not only after success.
                if (_mode == MODE_AUTOMATIC)
                    _waitDisconnect();

                if (linea != null)
                    linea.Disconnect();
            }
            return false;
        }

        /// <summary>
        /// Only sets the flag. ppadWait and _waitDisconnect check it; doWork's loop does not.
        /// </summary>
        public void stop()
        {
            _shouldStop = true;
        }

    }
}
