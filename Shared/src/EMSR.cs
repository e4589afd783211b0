using System;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace Shared
{
    public class EMSR
    {
        public const int KEY_AES256_AUTH = 0x00;
        public const int KEY_AES256_ENC1 = 0x01;
        public const int KEY_AES256_ENC2 = 0x03;
        public const int KEY_AES256_ENC3 = 0x04;
        public const int KEY_AES256_LOADING = 0x02;
        public const int KEY_TMK = 0x10;
        public const int KEY_DUKPT_MASTER1 = 0x20;
        public const int KEY_DUKPT_MASTER2 = 0x21;
        public const int KEY_DUKPT_MASTER3 = 0x22;
        public const int KEY_AES128_LOADING = 0x0a;
        public const int KEY_AES128_ENC1 = 0x09;
        public const int KEY_AES128_ENC2 = 0x0b;
        public const int KEY_AES128_ENC3 = 0x0c;
        public const int ALG_EH_ECC = 0x01;
        public const int ALG_EH_AES256 = 0x02;
        public const int ALG_EH_IDTECH = 0x03;

        public event MagneticCardEventHandler onMagneticCardRead;
        public delegate void MagneticCardEventHandler(MagneticTracks tracks);

        public const int HDR_SIZE_EMSR = 4;
        public const int TIMEOUT_EMSR = 1000;

        // Command types
        private const int EMSR_INFO = 1;
        private const int EMSR_COMMON = 2;
        private const int EMSR_SUB_RESTART = 6;
        private const int EMSR_SUB_GET_SERIAL = 12;

        private const int EMSR_EMSR = 81;
        // EMSR Subcommands
        private const int EMSR_SUB_ENABLE = 1;
        private const int EMSR_SUB_CHECK = 2;
        private const int EMSR_SUB_GET_ENCRYPTED = 3;
        private const int EMSR_SUB_GET_READ_TRACKS = 4;
        private const int EMSR_SUB_TAMPER = 5;

        private const int EMSR_SUB_GENERATE_SYMETRIC = 0x10;
        private const int EMSR_SUB_GET_INFO_OLD = 0x11;
        private const int EMSR_SUB_LOAD_PUBLIC_KEY = 0x12;
        private const int EMSR_SUB_GENERATE_RANDOM = 0x13;
        private const int EMSR_SUB_SECURE_CMD_ECC = 0x15;
        private const int EMSR_SUB_SECURE_CMD_AES = 0x16;

        private const int EMSR_SUB_GET_ENCRYPTED_DATA = 0x22;
        private const int EMSR_SUB_GET_SECURITY_INFO = 0x28;
        private const int EMSR_SET_INITIAL_KEY = 0x29;
        private const int EMSR_SET_KEY = 0x2a;
        private const int EMSR_GET_SUPPORTED_ENCRYPTIONS = 0x30;
        private const int EMSR_SET_ENCRYPTION = 0x31;
        private const int EMSR_DUKPT_GET_SERIAL = 0x32;

        private const int EMSR_SUB_FW_UPDATE_START = 0xf0;
        private const int EMSR_SUB_FW_UPDATE_WRITE = 0xf1;
        private const int EMSR_SUB_FW_UPDATE_END = 0xf2;

        private const int EMSR_KEY_SERVICE = 0;
        private const int EMSR_KEY_DATA = 1;

        public const int HEAD_REAL = 0x00;
        public const int HEAD_EMULATED = 0x01;

        protected byte[] emsrSerial = null;
        public int activeHead = HEAD_REAL;

        private EMSRDevice device = null;
        private bool emsrThreadActive = false;
        private bool emsrThreadShouldClose = false;
        private Thread emsrThreadH = null;

        public EMSR(EMSRDevice device) { this.device = device; }

        private byte[] emsrCommand(int command, byte[] inData)
        {
            // A null payload sends a header-only frame with length 0.
            return emsrCommand(command, inData, inData != null ? inData.Length : 0);
        }

        private byte[] emsrCommand(int command, byte[] inData, int inLength)
        {
            // The frame is a 4-byte header (command, zero, length high byte, length low byte)
            // followed by the payload, all in a fixed 512-byte buffer, so inLength must not exceed
            // 508 or Array.Copy throws. Example: inLength 257 gives header bytes 0x01 and 0x01.
            byte[] buffer = new byte[512];
            int bufferPos = 0;

            // Build command header.
            buffer[bufferPos++] = (byte)command;
            buffer[bufferPos++] = 0;
            buffer[bufferPos++] = (byte)(inLength >> 8);
            buffer[bufferPos++] = (byte)(inLength);

            // Copy input data.
            if (inLength > 0) Array.Copy(inData, 0, buffer, bufferPos, inLength);
            bufferPos += inLength;

            // Process command and read response.
            return device.emsrWrite(activeHead, buffer, bufferPos);
        }

        /// <summary>
        /// Polls every 100 ms until emsrThreadShouldClose is set; an exception in one poll or in
        /// the handler is written to the debug output and polling goes on. A failure to enable
        /// reading ends the thread and clears emsrThreadActive.
        /// </summary>
        private void emsrThreadFunc()
        {
            System.Threading.Thread.CurrentThread.Name = "EMSR:emsrThreadFunc";
            System.Threading.Thread.CurrentThread.IsBackground = true;

            emsrThreadActive = true;
            try
            {
                // Reading is enabled once on thread start and never disabled when the loop exits.
                emsrEnable(true);

                while (!emsrThreadShouldClose)
                {
                    try
                    {
                        int tracksRead = emsrGetReadTracks();
                        if (tracksRead != 0) 
                        {
                            MagneticTracks tracks = new MagneticTracks();
                            tracks.TracksRead = tracksRead;
                            if (onMagneticCardRead != null) onMagneticCardRead(tracks);
                        }
                    }
                    catch (Exception except)
                    {
                        Debug.WriteLine("EMSR poll failed: " + except.Message);
                    }

                    Thread.Sleep(100);
                }                
            }   
            catch (Exception except)
            {
                Debug.WriteLine("EMSR read thread failed: " + except.Message);
            }

            emsrThreadActive = false;
        }

        public void emsrStopThreads()
        {
            emsrThreadShouldClose = true;
            // Waits at most TIMEOUT_EMSR (1000 ms) for the poll loop to notice the flag, sleeping
            // in steps of 10 ms.
            int endTime = Environment.TickCount + TIMEOUT_EMSR;
            while (Environment.TickCount - endTime < 0 && emsrThreadActive)
            {
                Thread.Sleep(10);
            }

            // emsrThreadH is never assigned in this class, so this only has an effect if it is set
            // elsewhere.
            if (emsrThreadH != null) emsrThreadH.Abort();
            emsrThreadH = null;
        }

        // Start or stop the emsr read thread. This thread will call pending emsrGetReadTracks() calls 
        // which will invoke onMagneticCardRead() to notify of tracks read.
        public void emsrEnableReadThread(bool enabled)
        {
            if (enabled)
            {
                // A second enable while the loop is still running does not start another thread;
                // clearing the flag keeps that loop polling.
                emsrThreadShouldClose = false;
                if (!emsrThreadActive)
                {
                    new Thread(emsrThreadFunc).Start();
                }
            }
            else
            {
                // Disabling only sets the flag; the thread finishes its current poll and up to 100
                // ms of sleep before exiting.
                emsrThreadShouldClose = true;
            }
        }

        public static string getKeyName(int id)
        {
            switch (id)
            {
                case KEY_AES256_AUTH:
                    return "AES256 Authentication";
                case KEY_AES256_ENC1:
                    return "AES256 Encryption 1";
                case KEY_AES256_ENC2:
                    return "AES256 Encryption 2";
                case KEY_AES256_ENC3:
                    return "AES256 Encryption 3";
                case KEY_AES256_LOADING:
                    return "AES256 KEK";
                case KEY_TMK:
                    return "TMK";
                case KEY_DUKPT_MASTER1:
                    return "DUKPT 1";
                case KEY_DUKPT_MASTER2:
                    return "DUKPT 2";
                case KEY_DUKPT_MASTER3:
                    return "DUKPT 3";
                case KEY_AES128_ENC1:
                    return "AES128 Encryption 1";
                case KEY_AES128_ENC2:
                    return "AES128 Encryption 2";
                case KEY_AES128_ENC3:
                    return "AES128 Encryption 3";
                default:
                    return "Unknown";
            }
        }

        // Returns tamper pin state. If true EMSR was tampered.
        public bool emsrIsTampered()
        {
            byte[] commandData = new byte[] { EMSR_SUB_GET_SECURITY_INFO, KEY_TMK };
            byte[] response = emsrCommand(EMSR_EMSR, commandData);
            // Byte 0 of the security info response is the tamper flag; any nonzero value counts as
            // tampered.
            return response[0] != 0;
        }

        // Get version of specific key if stored in EMSR.
        public int emsrGetKeyVersion(int keyID)
        {
            byte[] commandData = new byte[] { EMSR_SUB_GET_SECURITY_INFO, (byte)keyID };
            byte[] response = emsrCommand(EMSR_EMSR, commandData);
            // The response is a flag byte, then a 1-byte key ID, then a 4-byte big-endian version;
            // reads bytes 2..5. Example: 00 00 00 01 = version 1.
            return (response[2] << 24) | (response[3] << 16) | (response[4] << 8) | response[5];
        }

        // Get info about EMSR firmware. Both common info from EMSR and info from EMSR.bin subsystem.
        public EMSRDeviceInfo emsrGetInfo()
        {
            EMSRDeviceInfo info = new EMSRDeviceInfo();
            byte[] response = emsrCommand(EMSR_INFO, null);
            int i;
            // The model string is at most 16 bytes and stops at the first zero byte.
            for (i = 0; i < 16; i++) { if (response[i] == 0) break; }
            info.ident = Encoding.ASCII.GetString(response, 0, i).Trim();
            // Byte 16 is the major part and byte 17 the minor part. Example:
            // bytes 1 and 7 give 107, shown as "1.07".
            info.firmwareVersion = response[16] * 100 + response[17];
            info.firmwareVersionString = (info.firmwareVersion / 100).ToString() + "." +
                (info.firmwareVersion % 100).ToString("D2");
            info.serial = emsrGetSerialNumber();
            return info;
        }

        // Gets info about keys stored in EMSR and tamper pin state.
        public EMSRKeysInfo emsrGetKeysInfo()
        {
            byte[] commandData = new byte[] { EMSR_SUB_GET_SECURITY_INFO };
            byte[] response = emsrCommand(EMSR_EMSR, commandData);
            EMSRKeysInfo info = new EMSRKeysInfo();
            info.tampered = response[0] == 0 ? false : true;

            // Count stored keys first to size the array.
            int i = 0;
            // The response is a 1-byte tamper flag followed by 5-byte entries (ID plus big-endian
            // version); entries with version 0 are empty slots and are skipped. A response whose
            // length is not 1 plus a multiple of 5 throws IndexOutOfRangeException.
            for (int offset = 1; offset < response.Length; offset += 5)
            {
                int keyVersion = (response[offset + 1] << 24) | (response[offset + 2] << 16) |
                    (response[offset + 3] << 8) | response[offset + 4];

                if (keyVersion != 0) i++;
            }
            info.keys = new EMSRKeyInfo[i];

            // The second pass repeats the first pass's filter so the array sized there is filled
            // exactly.
            i = 0;
            for (int offset = 1; offset < response.Length; offset += 5)
            {
                int keyVersion = (response[offset + 1] << 24) | (response[offset + 2] << 16) |
                    (response[offset + 3] << 8) | response[offset + 4];

                if (keyVersion != 0)
                {
                    info.keys[i] = new EMSRKeyInfo();
                    info.keys[i].id = response[offset] & 0xff;
                    info.keys[i].version = keyVersion;
                    i++;
                }
            }
            return info;
        }

        // Loads a raw ID (1 byte) + 32 (bytes) key from high level COM.
        public void emsrLoadKeyRaw(byte[] keyData)
        {
            // keyData is sent unchanged under EMSR_EMSR, so its first byte must be the subcommand.
            emsrCommand(EMSR_EMSR, keyData);
        }

        // Gets DUKPT serial.
        public byte[] emsrGetDUKPTSerial()
        {
            byte[] commandData = new byte[] { EMSR_DUKPT_GET_SERIAL };
            byte[] response = emsrCommand(EMSR_EMSR, commandData);
            // This copies the first 10 bytes of the response.
            byte[] serialOut = new byte[10];
            Array.Copy(response, serialOut, serialOut.Length);
            return serialOut;
        }

        // Enter tamper mode. This will render EMSR completely useless.
        public void emsrEnterTamperMode()
        {
            byte[] commandData = new byte[] { EMSR_SUB_TAMPER };
            emsrCommand(EMSR_EMSR, commandData);
        }

        // Get model string. For example T3.
        public string emsrGetModel()
        {
            byte[] response = emsrCommand(EMSR_INFO, null);
            return Encoding.ASCII.GetString(response, 0, 16).Split('\0')[0].Trim();
        }

        // Get firmware version as integer number. For example 0107 for 1.07.
        public int emsrGetFWVersion()
        {
            byte[] response = emsrCommand(EMSR_INFO, null);
            return response[16] * 100 + response[17];
        }

        // Get EMSR serial number in 16 ASCII char form.
        public byte[] emsrGetSerialNumber()
        {
            // The serial is cached after the first read and is not re-read later, even after a
            // firmware update.
            if (emsrSerial == null)
            {
                byte[] request = new byte[] { EMSR_SUB_GET_SERIAL };
                byte[] response = emsrCommand(EMSR_COMMON, request);
                emsrSerial = new byte[16];
                Array.Copy(response, emsrSerial, emsrSerial.Length);
            }

            return emsrSerial;
        }

        // Fast version of emsrGetModel that reads from firmware array instead of actual device firmware.
        public string emsrGetFirmwareModel(byte[] firmware)
        {
            // Assumes the image starts with the same 16-byte model field and bytes 16/17 version
            // layout as the info response.
            return Encoding.ASCII.GetString(firmware, 0, 16).Split('\0')[0].Trim();
        }

        // Fast version of emsrGetFWVersion that reads from firmware array instead of actual device firmware.
        public int emsrGetFirmwareVersion(byte[] firmware)
        {
            return firmware[16] * 100 + firmware[17];
        }

        // Update EMSR firmware using provided firmware data. Optionally report progress through callback.
        // Note: This function will automatically restart EMSR if updated successfully otherwise EMSR might 
        //       become unusable until successful firmware update.
        public void emsrUpdateFirmware(byte[] fwSign, byte[] firmware, ProgressEventHandler onProgress)
        {
            const int BLOCK_SIZE = 256;
            if (onProgress != null) onProgress("Initializing", 0);

            // Manually attempt EMSR entering FW update mode. This will abort current operation
            // and restart EMSR subsystem.
            emsrCommand(EMSR_EMSR, fwSign);

            // The whole sequence (start, all blocks, end) is retried from the beginning, up to 4
            // attempts in total, before the last exception is rethrown.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // Initiate EMSR lock and prepare for FW update.
                    byte[] commandData = new byte[] { EMSR_SUB_FW_UPDATE_START };
                    emsrCommand(EMSR_EMSR, commandData);

                    // The buffer is reused across blocks; only 1 + sizeToRead bytes are sent, so
                    // leftover data from a previous block never goes out on a short final block.
                    byte[] writeBlockData = new byte[BLOCK_SIZE + 1];
                    writeBlockData[0] = EMSR_SUB_FW_UPDATE_WRITE;

                    // Write FW in chunks of 256 bytes
                    for (int pos = 0; pos < firmware.Length;)
                    {
                        int sizeToRead = firmware.Length - pos;
                        if (sizeToRead > BLOCK_SIZE) sizeToRead = BLOCK_SIZE;
                        Array.Copy(firmware, pos, writeBlockData, 1, sizeToRead);

                        // Each block is retried up to 4 times in total before the failure
                        // propagates to the outer attempt loop.
                        for (int retries = 0; ; retries++)
                        {
                            try
                            {
                                emsrCommand(EMSR_EMSR, writeBlockData, 1 + sizeToRead);
                                break; // Break if operation completed successfully without errors.
                            }
                            catch (Exception except)
                            {
                                Debug.WriteLine("Write block " + pos + " failed: " + except.Message);
                                // "throw except" resets the stack trace of the original exception.
                                if (retries >= 3) throw except;
                            }
                        }
                        pos += sizeToRead;
                        // Progress is an integer percentage. Example: 512 of 1000 bytes gives 51.
                        if (onProgress != null) onProgress("Writing", (pos * 100) / firmware.Length);
                    }

                    // End firmware update and restart EMSR subsystem. EMSR will then process new firmware.
                    commandData = new byte[] { EMSR_SUB_FW_UPDATE_END };
                    emsrCommand(EMSR_EMSR, commandData);
                }
                catch (Exception except)
                {
                    Debug.WriteLine("Write operation failed: " + except.Message);
                    if (attempt >= 3) throw except;
                    else continue;
                }

                break; // Break if operation completed successfully without errors.
            }

            if (onProgress != null) onProgress("Finalizing", 100);

            // Restart EMSR subsystem to process new code.
            byte[] restartData = new byte[] { EMSR_SUB_RESTART };
            // The restart runs only after a successful update, because exhausted retries throw
            // before this point.
            emsrCommand(EMSR_COMMON, restartData);
            if (onProgress != null) onProgress("Complete", 100);
        }

        // Check if some encryption is supported.
        public bool emsrIsEncryptionSupported(int encryption)
        {
            byte[] commandData = new byte[] { EMSR_GET_SUPPORTED_ENCRYPTIONS };
            byte[] response = emsrCommand(EMSR_EMSR, commandData);

            // Each response byte is one supported algorithm ID, such as ALG_EH_AES256.
            for (int i = 0; i < response.Length; i++)
                if (encryption == response[i]) return true;
            return false;
        }

        // Sets active encryption for card data and load initial key.
        public void emsrSetEncryption(int encryption, byte[] param)
        {
            int paramSize = (param != null ? param.Length : 0);

            // Layout: subcommand, algorithm byte, then optional param bytes holding the initial
            // key.
            byte[] commandData = new byte[2 + paramSize];
            int commandDataPos = 0;
            commandData[commandDataPos++] = EMSR_SET_ENCRYPTION;
            commandData[commandDataPos++] = (byte)encryption;

            if (paramSize > 0)
            {
                Array.Copy(param, 0, commandData, commandDataPos, paramSize);
                commandDataPos += paramSize;
            }

            emsrCommand(EMSR_EMSR, commandData);
        }

        // Enable or disable card reading.
        public void emsrEnable(bool enabled)
        {
            byte[] commandData = new byte[] { EMSR_SUB_ENABLE, (byte)(enabled ? 1 : 0) };
            emsrCommand(EMSR_EMSR, commandData);
        }

        // Gets encrypted card data.
        public byte[] emsrGetEncryptedCardData()
        {
            byte[] commandData = new byte[2];
            int commandDataPos = 0;
            commandData[commandDataPos++] = EMSR_SUB_GET_ENCRYPTED_DATA;
            // The second byte sent is 167.
            commandData[commandDataPos++] = EMSR_KEY_DATA + 166;

            return emsrCommand(EMSR_EMSR, commandData);
        }

        // Get read tracks if EMSR is enabled. Used to check if card swiped.
        public int emsrGetReadTracks()
        {
            byte[] commandData = new byte[1];
            int commandDataPos = 0;
            commandData[commandDataPos++] = EMSR_SUB_GET_READ_TRACKS;

            try
            {
                byte[] response = emsrCommand(EMSR_EMSR, commandData);
                // A nonzero first response byte means a card was swiped; EMSRException counts as
                // "no swipe", while any other exception propagates to the caller.
                return response[0];
            }
            catch (EMSRException)
            {
            }

            return 0;
        }
    }
}
