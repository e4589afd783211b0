/*
 * Drives a hardware security module through the serial transport inherited from Pinpad. It lays
 * out command payloads for command/subcommand pairs and sends them under one process-wide lock,
 * writing multi-byte integers big-endian. Bulk transfers use start/data/stop sequences in chunks
 * of at most 512 bytes, checked with a SHA-256 hash. The key list comes back as 48-byte records
 * that are parsed and cached in keyInfo; delete, generate, temp-add and set calls clear that cache
 * so the next lookup reads it again. Higher-level calls load keys into encrypted heads, audio
 * readers and pinpads, and hsmSignFWApp chains a public-key fetch, AES encryption and an HSM
 * private-key operation to build a signed firmware image.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.Linq;

namespace Shared
{
    /// <summary>
    /// Framing, sending and receiving are handled by the inherited sendCommand; the methods here
    /// build payload bytes, choose the command, subcommand and timeout, and parse or pass on the
    /// response.
    /// </summary>
    public class HSM : Pinpad
    {
        /// <summary>
        /// hsmSignFWApp writes the numeric value into the signed header as a four-byte
        /// little-endian field, so renumbering a member changes the produced image.
        /// </summary>
        public enum PinpadFileType { Firmware_RSA_SHA256 = 3, Application_RSA_SHA256 = 4, TMP_RSA_SHA256 = 5, CAPKBD_RSA_SHA256 = 6, EMSR_RSA_SHA256 = 7, Loader_RSA_SHA256 = 9 };
        /// <summary>
        /// Key type codes as carried in the two-byte big-endian type field of each 48-byte key
        /// record and of the key-loading payloads built below.
        /// </summary>
        public const int HSM_KEY_TYPE_PASS_GEN_HEAD = 1; /* password protected generation head */
        public const int HSM_KEY_TYPE_FWENC_HEAD = 2; /* firmware encryption head */
        public const int HSM_KEY_TYPE_AES_KFA_HEAD = 3; /* AES protected mode configurator head */
        public const int HSM_KEY_TYPE_TMK_TDES_HEAD = 4; /* banking base key for configuration head */
        public const int HSM_KEY_TYPE_BDK_DUKPT = 5; /* BDK for TDES DUKPT */
        public const int HSM_KEY_TYPE_AES256_AUTH = 6; /* authentication key for head generation, changes each time inside the HSM (type, index, key) */
        public const int HSM_KEY_TYPE_AES256_DATA = 7; /* data encryption/decryption (type, index, ...) */
        public const int HSM_KEY_TYPE_AES256_KEK = 8; /* wrapping (type, index, key) */
        public const int HSM_KEY_TYPE_AES128_AUTH = 9; /* authentication key for head generation, changes each time inside the HSM (type, index, key) */
        public const int HSM_KEY_TYPE_AES128_DATA = 10; /* data encryption/decryption (type, index, ...) */
        public const int HSM_KEY_TYPE_AES128_KEK = 11; /* wrapping (type, index, key) */
        public const int HSM_KEY_TYPE_RSA = 12; /* RSA key */
        public const int HSM_KEY_TYPE_PPAD_HMK = 13; /* HMK */
        public const int HSM_KEY_TYPE_KBPK_TR31_PINPAD = 14; /* KBPK */
        public const int HSM_KEY_TYPE_KEK_DUKPT_PINPAD = 15; /* TR-31 KEK for DUKPT type keys (D0/0006) */
        public const int HSM_KEY_TYPE_KEK_DATA_ENCRYPT_PINPAD = 16; /* TR-31 KEK for DATA_ENCRYPT type keys (E0/0008) */
        public const int HSM_KEY_TYPE_KEK_DATA_DECRYPT_PINPAD = 17; /* TR-31 KEK for DATA_DECRYPT type keys (E1/0009) */
        public const int HSM_KEY_TYPE_KEK_PIN_PINPAD = 18; /* TR-31 KEK for PIN type keys (P0/0010) */
        public const int HSM_KEY_TYPE_KEK_MAC_9797_1_PINPAD = 19; /* TR-31 KEK for MAC ALG 1 type keys (M0/0011) */
        public const int HSM_KEY_TYPE_KEK_MAC_9797_3_PINPAD = 20; /* TR-31 KEK for MAC ALG 3 type keys (M3/0012) */
        public const int HSM_KEY_TYPE_KEK_MAC_16609_1_PINPAD = 21; /* TR-31 KEK for MAC ALG 17.11 / ANSI X9.24 type keys (M1/0013) */
        public const int HSM_KEY_TYPE_DUKPT_PINPAD = 22; /* TYPE D0 key - DUKPT key for encryption of PIN (D0/0006) */
        public const int HSM_KEY_TYPE_DATA_ENCRYPT_PINPAD = 23; /* TYPE E0 key - payment key for data encryption (E0/0008) */
        public const int HSM_KEY_TYPE_DATA_DECRYPT_PINPAD = 24; /* TYPE E1 key - payment key for data decryption (E1/0009) */
        public const int HSM_KEY_TYPE_PIN_PINPAD = 25; /* TYPE P0 key - PIN encryption key (P0/0010) */
        public const int HSM_KEY_TYPE_MAC_9797_1_PINPAD = 26; /* TYPE M0 key - key for computing a message authentication code with ISO 9797-1 MAC algorithm 1 (M0/0011) */
        public const int HSM_KEY_TYPE_MAC_9797_3_PINPAD = 27; /* TYPE M3 key - key for computing a message authentication code with ISO 9797-1 MAC algorithm 3 (M3/0012) */
        public const int HSM_KEY_TYPE_MAC_16609_1_PINPAD = 28; /* TYPE M1 key - key for computing a message authentication code with ISO 16609 MAC algorithm 1 (M1/0013) */
        public const int HSM_KEY_TYPE_FULL_LENGTH_3DES_KEK = 29;
        public const int HSM_KEY_TYPE_FULL_LENGTH_3DES_KEY = 30;
        public const int HSM_KEY_TYPE_FULL_LENGTH_BDK_DUKPT = 31;
        public const int HSM_KEY_TYPE_AUDIO_3DES_KEK = 32;
        public const int HSM_KEY_TYPE_AUDIO_DUKPT_BDK = 33;
        public const int HSM_KEY_TYPE_HSM_3DES_KEK = 34;
        public const int HSM_KEY_TYPE_PPAD_HMK_AES = 35;
        public const int HSM_KEY_TYPE_AES_KEK = 36;
        public const int HSM_KEY_TYPE_DUKPT_AES_PINPAD = 37;
        public const int HSM_KEY_TYPE_DATA_ENCRYPT_AES_PINPAD = 38;
        public const int HSM_KEY_TYPE_DATA_DECRYPT_AES_PINPAD = 39;
        public const int HSM_KEY_TYPE_PIN_AES_PINPAD = 40;
        public const int HSM_KEY_TYPE_HSM_AES_KEK = 41;
        public const int HSM_KEY_TYPE_HMAC_SHA256_BOTH = 48; /* HMAC-SHA256 generation key */
        public const int HSM_KEY_TYPE_HMAC_SHA256_GEN = 49; /* HMAC-SHA256 generation only key */
        public const int HSM_KEY_TYPE_HMAC_SHA256_VER = 50; /* HMAC-SHA256 verify only key */
        public const int HSM_KEY_TYPE_RSA_PUBLIC_BE = 128; /* RSA public key (big endian), for both encryption and verification */
        public const int HSM_KEY_TYPE_RSA_PRIVATE_BE = 129; /* RSA private key (big endian), for both decryption and signing */
        public const int HSM_KEY_TYPE_RSA_MODULE_BE = 130; /* RSA modulus (big endian), could be used both for private and public key operations - doesn't contain any sensitive data, could be exported */
        public const int HSM_KEY_TYPE_RSA_PUBLIC_LE = 131; /* RSA public key (little endian), for both encryption and verification */
        public const int HSM_KEY_TYPE_RSA_PRIVATE_LE = 132; /* RSA private key (little endian), for both decryption and signing */
        public const int HSM_KEY_TYPE_RSA_MODULE_LE = 133; /* RSA modulus (little endian), could be used both for private and public key operations - doesn't contain any sensitive data, could be exported */
        /// <summary>
        /// Temporary slot indexes sit at the top of the 16-bit index range; when written as two
        /// big-endian bytes, 65535 goes out as FF FF.
        /// </summary>
        public const int HSM_KEY_INDEX_TMP1 = 65535; /* TMP_1 index - static RAM, could be used for loading, not preserved after power off */
        public const int HSM_KEY_INDEX_TMP2 = 65534; /* TMP_2 index - static RAM, could be used for loading, not preserved after power off */
        public const int HSM_KEY_INDEX_TMP3 = 65533; /* TMP_3 index - static RAM, could be used for loading, not preserved after power off */

        /// <summary>
        /// Key type codes gathered in a non-numeric order; the trailing comments give each numeric
        /// value, because the list order is not sorted.
        /// </summary>
        public static int[] EDITABLE_KEYS = {
                HSM_KEY_TYPE_RSA,                   /* 12 */
                HSM_KEY_TYPE_BDK_DUKPT,             /*  5 */
                HSM_KEY_TYPE_AES256_AUTH,           /*  6 */
                HSM_KEY_TYPE_AES256_DATA,           /*  7 */
                HSM_KEY_TYPE_AES256_KEK,            /*  8 */
                HSM_KEY_TYPE_AES128_AUTH,           /*  9 */
                HSM_KEY_TYPE_AES128_DATA,           /* 10 */
                HSM_KEY_TYPE_AES128_KEK,            /* 11 */
                HSM_KEY_TYPE_KBPK_TR31_PINPAD,      /* 14 */
                HSM_KEY_TYPE_KEK_DUKPT_PINPAD,      /* 15 */
                HSM_KEY_TYPE_KEK_DATA_ENCRYPT_PINPAD,/*16*/
                HSM_KEY_TYPE_KEK_DATA_DECRYPT_PINPAD,/*17*/
                HSM_KEY_TYPE_KEK_PIN_PINPAD,        /* 18 */
                HSM_KEY_TYPE_DUKPT_PINPAD,          /* 22 */
                HSM_KEY_TYPE_DATA_ENCRYPT_PINPAD,   /* 23 */
                HSM_KEY_TYPE_DATA_DECRYPT_PINPAD,   /* 24 */
                HSM_KEY_TYPE_PIN_PINPAD,            /* 25 */
                HSM_KEY_TYPE_AUDIO_3DES_KEK,        /* 32 */
                HSM_KEY_TYPE_AUDIO_DUKPT_BDK,       /* 33 */
                HSM_KEY_TYPE_HSM_3DES_KEK,          /* 34 */
                HSM_KEY_TYPE_RSA_PUBLIC_BE,         /* 128 */
                HSM_KEY_TYPE_RSA_PRIVATE_BE,        /* 129 */
                HSM_KEY_TYPE_RSA_MODULE_BE,         /* 130 */
                HSM_KEY_TYPE_RSA_PUBLIC_LE,         /* 131 */
                HSM_KEY_TYPE_RSA_PRIVATE_LE,        /* 132 */
                HSM_KEY_TYPE_RSA_MODULE_LE,         /* 133 */
                HSM_KEY_TYPE_PPAD_HMK_AES,          /* 35 */
                HSM_KEY_TYPE_AES_KEK,               /* 36 */
                HSM_KEY_TYPE_DUKPT_AES_PINPAD,      /* 37 */
                HSM_KEY_TYPE_DATA_ENCRYPT_AES_PINPAD,/*38 */
                HSM_KEY_TYPE_DATA_DECRYPT_AES_PINPAD,/*39 */
                HSM_KEY_TYPE_PIN_AES_PINPAD,        /* 40 */
                HSM_KEY_TYPE_HSM_AES_KEK,           /* 41 */
                HSM_KEY_TYPE_HMAC_SHA256_BOTH,      /* 48 */
                HSM_KEY_TYPE_HMAC_SHA256_GEN,       /* 49 */
                HSM_KEY_TYPE_HMAC_SHA256_VER,       /* 50 */
            };

        /// <summary>
        /// Each block is a command byte followed by its subcommand numbers. Subcommand values are
        /// only unique within their block: 1 is a data packet under CMD_KEYMNG but firmware signing
        /// under CMD_GENERATE_HEAD.
        /// </summary>
        public const int CMD_KEYMNG = 0x10;
        public const int CMD_KEYMNG_START = 0;
        public const int CMD_KEYMNG_DATA = 1;
        public const int CMD_KEYMNG_STOP = 2;
        public const int CMD_KEYMNG_LIST_START = 3;
        public const int CMD_KEYMNG_LIST_DATA = 4;
        public const int CMD_KEYMNG_DEL = 5;
        public const int CMD_KEYMNG_EXPORT_START = 6;
        public const int CMD_KEYMNG_EXPORT_DATA = 7;
        public const int CMD_KEYMNG_ADD_KEY = 8;
        public const int CMD_KEYMNG_GENERATE_KEY = 9;
        public const int CMD_KEYMNG_GENERATE_TEMP_KEY = 10;
        public const int CMD_KEYMNG_DERIVE_TEMP_KEY = 11;
        public const int CMD_KEYMNG_ADD_KEY_ENCRYPTED = 12;
        public const int CMD_KEYMNG_GET_PUBLIC_RSA = 14;
        public const int CMD_KEYMNG_ADD_TEMP_KEY_ENCR = 27;

        public const int CMD_GENERATE_HEAD = 0x11;
        public const int CMD_GENERATE_HEAD_PASS = 0;
        public const int CMD_GENERATE_HEAD_FW_SIGN = 1;
        public const int CMD_GENERATE_HEAD_FW_START = 2;
        public const int CMD_GENERATE_HEAD_FW_DATA_REQ = 3;
        public const int CMD_GENERATE_HEAD_REENABLE = 5;
        public const int CMD_GENERATE_HEAD_TMK_TR31 = 6;
        public const int CMD_GENERATE_HEAD_DUKPT_TR31 = 7;
        public const int CMD_GENERATE_HEAD_AES_UNENCR = 8;
        public const int CMD_GENERATE_HEAD_AES_ENCR = 9;
        public const int CMD_GENERATE_HEAD_DUKPT_UNECR = 10;
        public const int CMD_GENERATE_HEAD_DUKPT_ENCR = 11;

        public const int CMD_LOAD_DATA = 0x12;
        public const int CMD_LOAD_DATA_START = 0;
        public const int CMD_LOAD_DATA_DATA = 1;
        public const int CMD_LOAD_DATA_STOP = 2;
        public const int CMD_LOAD_DATA_INFO = 3;

        public const int CMD_GENERATE_AUDIO_READER = 0x13;
        public const int CMD_RSA_ENCRYPT_KEY = 1;
        public const int CMD_GENERATE_AUDIO_PLAIN = 2;
        public const int CMD_GENERATE_AUDIO_ENCRYPTED = 3;

        public const int CMD_GENERATE_PINPAD = 0x14;
        public const int CMD_GENERATE_PINPAD_TR31 = 0;
        public const int CMD_GENERATE_PINPAD_PUBLIC_RSA = 2;
        public const int CMD_GENERATE_PINPAD_SIGN_HMK = 3;
        public const int CMD_GENERATE_PINPAD_RSA_ENC_PRV = 6;
        public const int CMD_GENERATE_PINPAD_INJECT_HMK = 19;

        public const int CMD_SETTINGS = 0x20;
        public const int CMD_SETTINGS_DEVICE_NAME = 1;
        public const int CMD_SETTINGS_AUTOOFF = 2;
        public const int CMD_SETTINGS_CHECKSUM_VARIANT = 4;

        public const int CMD_MISC = 0x30;
        public const int CMD_MISC_PASS_THROUGH = 0;

        /// <summary>
        /// Size of one key record: type 2, id 10, version 4, length 2, data 26, level 1 and KCV 3
        /// bytes, which adds up to 48. hsmGetKeyInfo parses this layout and hsmSetKey rebuilds it.
        /// </summary>
        private const int HEADER_KEY_SIZE = 48;

        /// <summary>
        /// Used both as the chunk size for bulk writes and as the scratch buffer size for payload
        /// builders, which then send only the bytes they filled.
        /// </summary>
        private const int MAX_PACKET_SIZE = 512;

        /// <summary>
        /// Subcommand used by hsmAddTempKey for loading a plaintext key into a temporary slot.
        /// </summary>
        private const int CMD_KEYMNG_ADD_TEMP_KEY = 26;

        /// <summary>
        /// Cached permanent key list. Null means stale, and hsmGetKeyInfo(false, false) reloads it.
        /// Position in the array equals each entry's index field, because the parser assigns index
        /// from the position.
        /// </summary>
        public hsmKeyInfo[] keyInfo = null;

        /// <summary>
        /// Cached device-reported hash of the last uploaded data block. hsmUploadData resets it to
        /// null before a new upload so the next query asks the device.
        /// </summary>
        public byte[] loadedDataHash = null;

        /// <summary>
        /// Both constructors leave port setup to Pinpad.
        /// </summary>
        public HSM(SafeSerialPort port)
            : base(port)
        {
        }

        public HSM(String portName)
            : base(portName)
        {
        }
        /// <summary>
        /// Static, so commands from every HSM instance in the process are serialized, not just
        /// those of one object.
        /// </summary>
        private static readonly Object _commandLock = new Object();

        /// <summary>
        /// Passes -1 as the subcommand for commands that are sent without a distinct one.
        /// </summary>
        protected byte[] hsmCommand(int command, byte[] data)
        {
            return hsmCommand(command, -1, data);
        }

        /// <summary>
        /// A null payload is sent with length 0.
        /// </summary>
        protected byte[] hsmCommand(int command, int subCommand, byte[] data)
        {
            int length = 0;
            if (data != null)
                length = data.Length;
            return hsmCommand(command, subCommand, data, length);
        }

        /// <summary>
        /// Holding the lock across the whole sendCommand keeps one request and its response from
        /// interleaving with another thread's request.
        /// </summary>
        protected byte[] hsmCommand(int command, int subCommand, byte[] data, int length)
        {
            lock (_commandLock)
            {
                return sendCommand(command, subCommand, data, length);
            }
        }

        /// <summary>
        /// Same as the overload above, with an explicit timeout; callers use 15000 or 60000 for
        /// operations expected to run long.
        /// </summary>
        protected byte[] hsmCommand(int command, int subCommand, byte[] data, int length, int timeout)
        {
            lock (_commandLock)
            {
                return sendCommand(command, subCommand, data, length, timeout);
            }
        }

        /// <summary>
        /// Sends a block of any length as one start packet, then data packets of up to
        /// MAX_PACKET_SIZE bytes, then a stop packet. The start packet carries the 4-byte
        /// big-endian total length followed by the optional dummy bytes. The stop packet carries
        /// the SHA-256 of the whole block followed by optional stopData, so the device can check
        /// what it received.
        /// </summary>
        private void hsmWriteData(byte[] data, int _command, int _cmdStart, int _cmdData, int _cmdStop,
            byte[] dummy, byte[] stopData)
        {
            int dummyLength = 0;
            if (dummy != null)
                dummyLength = dummy.Length;
            // Example: a 1000-byte block with a 2-byte dummy gives a start payload of 00 00 03 E8
            // followed by the two dummy bytes.
            byte[] buf = new byte[4 + dummyLength];
            int i = 0;
            buf[i++] = (byte)(data.Length >> 24);
            buf[i++] = (byte)(data.Length >> 16);
            buf[i++] = (byte)(data.Length >> 8);
            buf[i++] = (byte)(data.Length >> 0);

            if (dummyLength > 0)
                Array.Copy(dummy, 0, buf, i, dummyLength);

            hsmCommand(_command, _cmdStart, buf);

            // Example: 1200 bytes go out as chunks of 512, 512 and 176. An empty block sends no
            // data packets at all, only start and stop.
            for (int j = 0; j < data.Length; j += MAX_PACKET_SIZE)
            {
                int segSize = data.Length - j;
                if (segSize > MAX_PACKET_SIZE)
                    segSize = MAX_PACKET_SIZE;
                byte[] seg = new byte[segSize];
                Array.Copy(data, j, seg, 0, segSize);

                hsmCommand(_command, _cmdData, seg);
            }

            // The hash is taken over the full original block, not over individual chunks, so
            // chunking does not change it.
            SHA256Managed sha = new SHA256Managed();
            byte[] hash = sha.ComputeHash(data, 0, data.Length);
            List<byte> tmp = new List<byte>(hash);
            if (stopData != null)
                tmp.AddRange(stopData);

            // The stop packet gets a longer timeout than the default, since the device checks the
            // whole block at that point.
            hsmCommand(_command, _cmdStop, tmp.ToArray(), tmp.Count, 15000);
        }

        /// <summary>
        /// Compares two arrays element by element. The same reference, including both null, counts
        /// as equal; one null and one non-null do not.
        /// </summary>
        private static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            if (a1 == a2)
                return true;
            if (a1 == null || a2 == null)
                return false;
            if (a1.Length != a2.Length)
                return false;

            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i], a2[i]))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Reads a block from the device. The start response holds the total length in bytes 0–3,
        /// big-endian. Data responses are then requested until that many bytes have arrived, each
        /// carrying payload from offset 5. A final request returns the device's SHA-256 of the
        /// block at offsets 1–32, and it must match the locally computed hash.
        /// </summary>
        private byte[] hsmReadData(int _command, int _cmdStart, int _cmdData, byte[] dummy)
        {
            byte[] data = hsmCommand(_command, _cmdStart, dummy);

            // Example: a start response beginning 00 00 02 10 announces 528 bytes, which typically
            // arrive as two data responses.
            int length = ((data[0] & 0xFF) << 24) |
                ((data[1] & 0xFF) << 16) |
                ((data[2] & 0xFF) << 8) |
                (data[3] & 0xFF);

            byte[] buf = new byte[length];

            // With a zero length, no data or hash request is made and an empty array is returned.
            if (length > 0)
            {
                for (int i = 0; i < length; )
                {
                    data = hsmCommand(_command, _cmdData, null);
                    // A response of five bytes or fewer carries no payload, so the loop would
                    // never advance; it is reported as a timeout instead.
                    if (!(data.Length > 5))
                        throw new TimeoutException("Timeout getting data");
                    // If the device sends more bytes than announced, the copy runs past the end of
                    // buf and Array.Copy throws.
                    Array.Copy(data, 5, buf, i, data.Length - 5);
                    i += (data.Length - 5);
                }

                SHA256Managed sha = new SHA256Managed();
                byte[] hash = sha.ComputeHash(buf, 0, buf.Length);

                // This extra data request returns the hash packet instead of payload. It is sent
                // only after exactly the announced length has been read.
                data = hsmCommand(_command, _cmdData, null);
                byte[] tmp = new byte[hash.Length];
                Array.Copy(data, 1, tmp, 0, tmp.Length);

                // A hash mismatch is also raised as TimeoutException, so callers see transfer and
                // integrity failures as the same exception type.
                if (!ArraysEqual(hash, tmp))
                    throw new TimeoutException("Invalid sign");
            }

            return buf;
        }

        /// <summary>
        /// Fetches the raw 48-byte key records. A single 0x01 byte in the start packet selects the
        /// temporary keys; no start payload selects the permanent list.
        /// </summary>
        private byte[] hsmGetKeyInfoHeader(bool tempKeys)
        {
            byte[] dummy = null;

            if (tempKeys)
            {
                dummy = new byte[1];
                dummy[0] = 0x01;
            }

            return hsmReadData(CMD_KEYMNG, CMD_KEYMNG_LIST_START, CMD_KEYMNG_LIST_DATA, dummy);
        }

        /// <summary>
        /// The key index goes out as two big-endian bytes. The raw response is returned unchanged;
        /// hsmSignFWApp reverses it before use.
        /// </summary>
        public byte[] hsmGetRSAPublicKey(int keyIndex)
        {
            byte[] indexes = new byte[2]
                {(byte)(keyIndex >> 8), (byte)keyIndex};

            return hsmCommand(CMD_KEYMNG, CMD_KEYMNG_GET_PUBLIC_RSA, indexes);
        }

        /// <summary>
        /// Uploads a data block only when the device does not already hold the same bytes. It
        /// compares a local SHA-256 against the hash the device reports for a block of the same
        /// length. After an upload, loadedDataHash stays null, so the next check queries the device
        /// again.
        /// </summary>
        public void hsmUploadData(byte[] data, int ver, int encryptionKeyIndex)
        {
            SHA256Managed sha = new SHA256Managed();
            byte[] hash = sha.ComputeHash(data, 0, data.Length);
            byte[] curHash = hsmUploadDataGetHash(data.Length, false);

            // A null hash means the device reports a different length (or nothing was cached), so
            // the upload goes ahead.
            if (curHash == null || !ArraysEqual(hash, curHash))
            {
                // Clearing the cache first makes the next hsmUploadDataGetHash ask the device
                // instead of returning the old hash.
                loadedDataHash = null;
                // These bytes follow the length that hsmWriteData prepends: four zero bytes, then
                // the 4-byte big-endian version, then, in this variant only, the 2-byte key index.
                byte[] dummy = new byte[]
                {
                    0, 0, 0, 0,
                    (byte)(ver >> 24), (byte)(ver >> 16), (byte)(ver >> 8), (byte)ver,
                    (byte)(encryptionKeyIndex >> 8), (byte)(encryptionKeyIndex),
                };
                byte[] buffer = new byte[]
                {
                    0, 0, 0, 0,
                    (byte)(ver >> 24), (byte)(ver >> 16), (byte)(ver >> 8), (byte)ver,
                };
                // An encryptionKeyIndex of -1 selects the shorter start payload without a key
                // index.
                hsmWriteData(data, CMD_LOAD_DATA, CMD_LOAD_DATA_START, CMD_LOAD_DATA_DATA,
                    CMD_LOAD_DATA_STOP, encryptionKeyIndex != -1 ? dummy : buffer, null);
            }
        }

        /// <summary>
        /// Returns the device's hash of the loaded block, querying it only when forced or when
        /// nothing is cached. A cached hash is returned without checking it against length.
        /// </summary>
        public byte[] hsmUploadDataGetHash(int length, bool force)
        {
            if (force || loadedDataHash == null)
            {
                byte[] data = hsmCommand(CMD_LOAD_DATA, CMD_LOAD_DATA_INFO, null);
                int read_length = ((data[0] & 0xFF) << 24) |
                                   ((data[1] & 0xFF) << 16) |
                                   ((data[2] & 0xFF) << 8) |
                                   (data[3] & 0xFF);
                // On a length mismatch, null is returned and the cache is left as it was, so a
                // forced call can still leave an earlier hash cached.
                if (!(read_length == length))
                    return null; // Invalid data length
                loadedDataHash = new byte[32];
                // In the info response the 32-byte hash starts at offset 12, after the 4-byte
                // length at offset 0.
                Array.Copy(data, 12, loadedDataHash, 0, loadedDataHash.Length);
            }
            return loadedDataHash;
        }


        /// <summary>
        /// Reads an encrypted block through the head-generation firmware start/data subcommands.
        /// The 2-byte big-endian key index is the start payload.
        /// </summary>
        public byte[] hsmDownloadEncryptedData(int keyIndex)
        {
            byte[] indexes = new byte[2]
                {(byte)(keyIndex >> 8), (byte)keyIndex};

            return hsmReadData(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_FW_START, CMD_GENERATE_HEAD_FW_DATA_REQ, indexes);
        }

        public void hsmCacheKeyData(String dir)
        {
            foreach (String f in Directory.GetFiles("./", "*.bin"))
            {

            }
        }

        /// <summary>
        /// Streams the block through the key-management start/data/stop sequence. The start packet
        /// carries only the length, and the stop packet carries only the hash, since the list
        /// appended to it is empty.
        /// </summary>
        public void hsmLoadKeyData(byte[] data, bool storeToFlash, int[] indexes)
        {
            List<byte> tmp = new List<byte>();

            hsmWriteData(data, CMD_KEYMNG, CMD_KEYMNG_START, CMD_KEYMNG_DATA, CMD_KEYMNG_STOP, null, tmp.ToArray());
        }

        /// <summary>
        /// Builds an export package: 2 zero type bytes, a 4-byte big-endian header length, the
        /// selected 48-byte key records, then the exported data read from the device. The header
        /// list is always read fresh here, not taken from the keyInfo cache.
        /// </summary>
        public byte[] hsmGetKeyEncryptedData(bool standalonePacket, List<int> keys)
        {
            byte[] allInfo = hsmGetKeyInfoHeader(false);
            byte[] indexes = null;

            if (keys != null)
            {
                // Each entry in keys is taken as a position in the full record list; that position
                // also equals the index field hsmGetKeyInfo assigns. A position past the end makes
                // Array.Copy throw.
                byte[] tmpInfo = new byte[keys.Count * HEADER_KEY_SIZE];
                int p = 0;
                foreach (int key in keys)
                {
                    Array.Copy(allInfo, key * HEADER_KEY_SIZE, tmpInfo, p, HEADER_KEY_SIZE);
                    p += HEADER_KEY_SIZE;
                }

                allInfo = tmpInfo;

                p = 0;
                // Example: keys {0, 3} produce 96 header bytes and the index payload 00 00 00 03.
                // An empty list gives an empty header and an empty, non-null index payload.
                indexes = new byte[keys.Count * 2];
                foreach (int key in keys)
                {
                    indexes[p++] = (byte)(key >> 8);
                    indexes[p++] = (byte)(key);
                }
            }

            // Subcommand 22 is used for a standalone packet, otherwise CMD_KEYMNG_EXPORT_START. A
            // null index payload (keys == null) means nothing follows the start command.
            byte[] data = hsmReadData(CMD_KEYMNG, standalonePacket ? 22 : CMD_KEYMNG_EXPORT_START, CMD_KEYMNG_EXPORT_DATA, indexes);

            // Example: 96 header bytes and 200 data bytes give 6 + 96 + 200 = 302 bytes, with the
            // length field 00 00 00 60.
            byte[] buf = new byte[6 + allInfo.Length + data.Length];
            int i = 0;
            buf[i++] = 0x00; // Data type
            buf[i++] = 0x00;
            buf[i++] = (byte)(allInfo.Length >> 24);
            buf[i++] = (byte)(allInfo.Length >> 16);
            buf[i++] = (byte)(allInfo.Length >> 8);
            buf[i++] = (byte)(allInfo.Length >> 0);

            Array.Copy(allInfo, 0, buf, i, allInfo.Length);
            i += allInfo.Length;
            Array.Copy(data, 0, buf, i, data.Length);

            return buf;
        }

        /// <summary>
        /// Filters the cached list, so keyInfo must already be loaded (for example by hsmGetKeys);
        /// a null cache makes the foreach throw. A type of 0, a null or empty company and a version
        /// of 0 each match anything. The company is compared case-insensitively with the record id.
        /// </summary>
        public hsmKeyInfo[] hsmFilterKeys(int keyType, String company, UInt64 version)
        {
            List<hsmKeyInfo> retVal = new List<hsmKeyInfo>();
            foreach (hsmKeyInfo key in keyInfo)
            {
                if (keyType != 0 && key.type != keyType)
                    continue;
                if (!String.IsNullOrEmpty(company) && !company.ToLower().Equals(key.id.ToLower()))
                    continue;
                if (version != 0 && key.version != version)
                    continue;
                retVal.Add(key);
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Parses consecutive 48-byte records; trailing bytes short of a full record are ignored.
        /// For example, 100 bytes give 2 records.
        /// </summary>
        public static hsmKeyInfo[] hsmGetKeyInfo(byte[] rawData)
        {
            int qty = rawData.Length / HEADER_KEY_SIZE;
            hsmKeyInfo[] d = new hsmKeyInfo[qty];

            for (int i = 0, j = 0; i < qty; i++)
            {
                d[i] = new hsmKeyInfo();
                d[i].index = i;
                d[i].type = ((rawData[j] & 0xFF) << 8) | (rawData[j + 1] & 0xFF);
                j += 2;

                int k;
                // The id is read up to the first NUL within its 10 bytes and then trimmed, so both
                // NUL and space padding disappear. The cursor still advances a full 10 bytes.
                for (k = 0; k < 10; k++)
                    if (rawData[j + k] == '\0')
                        break;

                d[i].id = Encoding.ASCII.GetString(rawData, j, k).Trim();
                j += 10;
                // The 0xFFu masks make this an unsigned assembly, so versions with the top bit set
                // do not turn negative.
                d[i].version = ((rawData[j] & 0xFFu) << 24) |
                    ((rawData[j + 1] & 0xFFu) << 16) |
                    ((rawData[j + 2] & 0xFFu) << 8) |
                    (rawData[j + 3] & 0xFFu);
                j += 4;
                d[i].keyLen = ((rawData[j] & 0xFF) << 8) |
                    (rawData[j + 1] & 0xFF);
                j += 2;
                d[i].data = new byte[26];
                Array.Copy(rawData, j, d[i].data, 0, d[i].data.Length);
                j += d[i].data.Length;

                d[i].level = rawData[j++];

                d[i].kcv = new byte[3];
                Array.Copy(rawData, j, d[i].kcv, 0, d[i].kcv.Length);
                j += d[i].kcv.Length;
            }

            return d;
        }

        /// <summary>
        /// Temporary keys are always read from the device and never cached. The permanent list is
        /// read only when no cache exists or when forced, and is then stored in keyInfo.
        /// </summary>
        public hsmKeyInfo[] hsmGetKeyInfo(bool tempKeys, bool forced)
        {
            // This lock guards the cache check and reload; it is separate from the static lock
            // that serializes each individual command.
            lock (this)
            {
                if (keyInfo == null || forced || tempKeys)
                {
                    byte[] hdr = hsmGetKeyInfoHeader(tempKeys);
                    hsmKeyInfo[] keys = hsmGetKeyInfo(hdr);

                    // We want to cache our normal key-list,
                    // but not any temporary keys
                    if (!tempKeys)
                        keyInfo = keys;
                    else
                        return keys;
                }
            }

            return keyInfo;
        }

        private String toString(byte[] data)
        {
            return toString(data, 0, data.Length);
        }

        /// <summary>
        /// Formats bytes as uppercase hex, two characters per byte; for example, {0x1F, 0xA0}
        /// becomes "1FA0".
        /// </summary>
        private String toString(byte[] data, int offset, int length)
        {
            String hexChars = "0123456789ABCDEF";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                sb.Append(hexChars[(data[(offset + i)] >> 4) & 0xF]);
                sb.Append(hexChars[(data[(offset + i)]) & 0xF]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each index goes out as two big-endian bytes. An empty array still sends the command,
        /// with an empty payload.
        /// </summary>
        public void hsmDeleteKeys(int[] indexes)
        {
            byte[] data = new byte[indexes.Length * 2];
            for (int i = 0; i < indexes.Length; i++)
            {
                data[i * 2] = (byte)(indexes[i] >> 8);
                data[i * 2 + 1] = (byte)(indexes[i]);
            }

            hsmCommand(CMD_KEYMNG, CMD_KEYMNG_DEL, data);
            // Dropping the cache makes the next lookup re-read the list, since the positions of
            // the remaining keys may have changed.
            keyInfo = null;
        }

        public bool hsmCheckAuthenticated()
        {
            return true;
        }

        /// <summary>
        /// Sends a 48-byte descriptor: type, 10-byte id, version, requested length and the 26-byte
        /// data field; the bytes after the data field stay zero. The device's response is returned
        /// unchanged.
        /// </summary>
        public byte[] hsmGenerateKey(hsmKeyInfo info, int length)
        {
            byte[] bytes = new byte[48];
            int i = 0;
            bytes[i++] = (byte)(info.type >> 8);                        // Type
            bytes[i++] = (byte)(info.type);
            // Ids longer than 10 characters are cut at 10, and the padding loop below then runs
            // zero times, because 10 minus the length is not positive.
            for (int j = 0; j < info.id.Length && j < 10; j++)      // Company ID
                bytes[i++] = (byte)info.id[j];              // Make sure it is ASCII and just remove the decimals
            for (int j = 0; j < (10 - info.id.Length); j++)         // Pad with ' ' to 10 characters
                bytes[i++] = (byte)' ';
            bytes[i++] = (byte)(info.version >> 24);                // Version
            bytes[i++] = (byte)(info.version >> 16);                // Version
            bytes[i++] = (byte)(info.version >> 8);                // Version
            bytes[i++] = (byte)(info.version);                // Version
            // A length of 0 asks hsmKeyInfo.getKeyLength for the default length of this key type.
            if (length == 0)
                length = hsmKeyInfo.getKeyLength(info.type);
            bytes[i++] = (byte)(length >> 8);                       // Length
            bytes[i++] = (byte)(length);                       // Length
            // The whole 48-byte array is sent regardless of i, so a data field shorter than 26
            // bytes leaves zero bytes before the end.
            Array.Copy(info.data, 0, bytes, i, info.data.Length);
            i += info.data.Length;
            keyInfo = null;
            return hsmCommand(CMD_KEYMNG, CMD_KEYMNG_GENERATE_KEY, bytes);
        }

        /// <summary>
        /// Payload: 2-byte slot index, 2-byte type, 4-byte version, then the raw key; for example,
        /// slot HSM_KEY_INDEX_TMP1 starts FF FF. Only the filled i bytes are sent.
        /// </summary>
        public void hsmAddTempKey(hsmKeyInfo info, int tempIndex)
        {
            byte[] bytes = new byte[MAX_PACKET_SIZE];
            int i = 0;
            bytes[i++] = (byte)(tempIndex >> 8);
            bytes[i++] = (byte)(tempIndex);
            bytes[i++] = (byte)(info.type >> 8);                        // Type
            bytes[i++] = (byte)(info.type);
            bytes[i++] = (byte)(info.version >> 24);                // Version
            bytes[i++] = (byte)(info.version >> 16);                // Version
            bytes[i++] = (byte)(info.version >> 8);                // Version
            bytes[i++] = (byte)(info.version);                // Version

            // The 512-byte buffer leaves 504 bytes for the key; a longer key makes Array.Copy
            // throw.
            Array.Copy(info.key, 0, bytes, i, info.key.Length);
            i += info.key.Length;
            keyInfo = null;
            hsmCommand(CMD_KEYMNG, CMD_KEYMNG_ADD_TEMP_KEY, bytes, i);
        }

        /// <summary>
        /// -1 selects the plaintext add command, so the 'c' decryption type is not written.
        /// </summary>
        public byte[] hsmSetKey(hsmKeyInfo info)
        {
            return hsmSetKey(info, -1, 'c');
        }
        /// <summary>
        /// Rebuilds a full 48-byte key record, with the KCV bytes zeroed, followed by the key
        /// material. When decryptionKeyID is not -1, a 2-byte key index and a one-byte decryption
        /// type go in front, and the encrypted-add subcommand is used.
        /// </summary>
        public byte[] hsmSetKey(hsmKeyInfo info, int decryptionKeyID, char decryptionType)
        {
            byte[] bytes = new byte[MAX_PACKET_SIZE];
            int i = 0;

            if (decryptionKeyID != -1)
            {
                bytes[i++] = (byte)(decryptionKeyID >> 8); /* Decryption Key*/
                bytes[i++] = (byte)(decryptionKeyID);
                bytes[i++] = (byte)decryptionType;
            }

            bytes[i++] = (byte)(info.type >> 8);                        // Type
            bytes[i++] = (byte)(info.type);
            for (int j = 0; j < info.id.Length && j < 10; j++)      // Company ID
                bytes[i++] = (byte)info.id[j];              // Make sure it is ASCII and just remove the decimals
            for (int j = 0; j < (10 - info.id.Length); j++)         // Pad with ' ' to 10 characters
                bytes[i++] = (byte)' ';
            bytes[i++] = (byte)(info.version >> 24);                // Version
            bytes[i++] = (byte)(info.version >> 16);                // Version
            bytes[i++] = (byte)(info.version >> 8);                // Version
            bytes[i++] = (byte)(info.version);                // Version
            // The length field is taken from the actual key bytes, not from info.keyLen.
            bytes[i++] = (byte)(info.key.Length >> 8);              // Length
            bytes[i++] = (byte)(info.key.Length);              // Length
            Array.Copy(info.data, 0, bytes, i, info.data.Length);
            i += info.data.Length;
            bytes[i++] = (byte)info.level;
            // These three zero bytes occupy the KCV position of the 48-byte record layout.
            bytes[i++] = 0x00;
            bytes[i++] = 0x00;
            bytes[i++] = 0x00;
            Array.Copy(info.key, 0, bytes, i, info.key.Length);
            i += info.key.Length;
            keyInfo = null;
            return hsmCommand(CMD_KEYMNG, decryptionKeyID == -1 ? CMD_KEYMNG_ADD_KEY : CMD_KEYMNG_ADD_KEY_ENCRYPTED, bytes, i);
        }

        /// <summary>
        /// Loads the cache if needed, then searches by the stored index field. An unknown index
        /// throws KeyNotFoundException instead of returning null.
        /// </summary>
        public hsmKeyInfo hsmFindKeyByIndex(int index)
        {
            hsmGetKeyInfo(false, false);
            for (int i = 0; i < keyInfo.Length; i++)
                if (keyInfo[i].index == index)
                {
                    return keyInfo[i];
                }
            throw new KeyNotFoundException("Key not found (index: " + index + ")");
        }

        /// <summary>
        /// Returns the cached array itself, so callers share the instance that the next
        /// invalidation replaces.
        /// </summary>
        public hsmKeyInfo[] hsmGetKeys()
        {
            hsmGetKeyInfo(false, false);
            return keyInfo;
        }

        /// <summary>
        /// Matches on type, case-insensitive id and version, and returns the position in keyInfo.
        /// As a side effect, it copies the device's KCV into the caller's info object.
        /// </summary>
        public int hsmFindKey(hsmKeyInfo info)
        {
            hsmGetKeyInfo(false, false);
            for (int i = 0; i < keyInfo.Length; i++)
                if (keyInfo[i].type == info.type && keyInfo[i].id.ToUpper().Equals(info.id.ToUpper()) && keyInfo[i].version == info.version)
                {
                    info.kcv = keyInfo[i].kcv;
                    return i;
                }
            throw new KeyNotFoundException("Key not found (type: " + hsmKeyInfo.getKeyName(info.type) + "(" + info.type + "), id: " + info.id + ", ver: " + info.version + ")");
        }

        /// <summary>
        /// Three 2-byte big-endian indexes, in the order public key, modulus, key to encrypt.
        /// </summary>
        public byte[] hsmAudioRSAEncryptKey(int rsaPubKeyIndex, int rsaModKeyIndex, int encryptKeyIndex)
        {
            byte[] bytes = new byte[]
                {
                    (byte)(rsaPubKeyIndex >> 8), (byte)(rsaPubKeyIndex),
                    (byte)(rsaModKeyIndex >> 8), (byte)(rsaModKeyIndex),
                    (byte)(encryptKeyIndex >> 8), (byte)(encryptKeyIndex)
                };

            return hsmCommand(CMD_GENERATE_AUDIO_READER, CMD_RSA_ENCRYPT_KEY, bytes);
        }

        /// <summary>
        /// The 2-byte key index comes first; the KSN bytes are appended only when one is given.
        /// </summary>
        public byte[] hsmAudioLoadKeyPlain(int keyIndex, byte[] ksn)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)(keyIndex >> 8));
            data.Add((byte)keyIndex);

            if (ksn != null)
                data.AddRange(ksn);

            return hsmCommand(CMD_GENERATE_AUDIO_READER, CMD_GENERATE_AUDIO_PLAIN, data.ToArray());
        }

        /// <summary>
        /// The KEK index precedes the key index, the reverse of the parameter order; the KSN is
        /// optional as in the plain variant.
        /// </summary>
        public byte[] hsmAudioLoadKeyEncrypted(int keyIndex, int kekIndex, byte[] ksn)
        {
            List<byte> data = new List<byte>();
            data.Add((byte)(kekIndex >> 8));
            data.Add((byte)kekIndex);
            data.Add((byte)(keyIndex >> 8));
            data.Add((byte)keyIndex);

            if (ksn != null)
                data.AddRange(ksn);

            return hsmCommand(CMD_GENERATE_AUDIO_READER, CMD_GENERATE_AUDIO_ENCRYPTED, data.ToArray());
        }

        /// <summary>
        /// Payload: 2-byte destination slot, 2-byte type, a fixed four-byte value and the 2-byte
        /// default key length for the type. The response is discarded.
        /// </summary>
        public void hsmGenerateTempKey(int index, int type)
        {
            int keyLen = hsmKeyInfo.getKeyLength(type);
            byte[] bytes = new byte[]
                {
                    (byte)(index>>8), (byte)index, // Destination
                    (byte)(type >> 8), (byte)type, // Algorithm
                    0x00, 0x00, 0x00, 0x01,
                    (byte)(keyLen >> 8) , (byte)keyLen,
                };

            hsmCommand(CMD_KEYMNG, CMD_KEYMNG_GENERATE_TEMP_KEY, bytes);
        }


        // Encrypted Head Commands

        public byte[] hsmEHGenerateFwSignature(int kfaKeyIndex, byte[] serial)
        {
            // A fixed 18-byte payload: 2-byte key index followed by the serial. A serial shorter
            // than 16 bytes leaves zeros at the end; a longer one makes Array.Copy throw.
            byte[] data = new byte[18];
            data[0] = (byte)(kfaKeyIndex >> 8);
            data[1] = (byte)kfaKeyIndex;
            Array.Copy(serial, 0, data, 2, serial.Length);

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_FW_SIGN, data);
        }

        public byte[] hsmEHUntamper(int keyIndex, byte[] serial)
        {
            // Same 18-byte layout as the firmware signature request, sent with the re-enable
            // subcommand.
            byte[] data = new byte[18];
            data[0] = (byte)(keyIndex >> 8);
            data[1] = (byte)keyIndex;
            Array.Copy(serial, 0, data, 2, serial.Length);

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_REENABLE, data);
        }

        public byte[] hsmEHChangeTMK(int currentKeyIndex, int newKeyIndex, byte[] serial)
        {
            // A 20-byte payload: current and new key indexes (2 bytes each), then a serial of up
            // to 16 bytes, zero-filled if shorter.
            byte[] data = new byte[20];

            int p = 0;
            data[p++] = (byte)(currentKeyIndex >> 8);
            data[p++] = (byte)currentKeyIndex;
            data[p++] = (byte)(newKeyIndex >> 8);
            data[p++] = (byte)newKeyIndex;
            Array.Copy(serial, 0, data, p, serial.Length);

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_TMK_TR31, data);
        }

        public byte[] hsmEHChangeDUKPTTMK(int currentKeyIndex, int newKeyIndex, byte[] ksn, byte[] serial)
        {
            // A 30-byte payload: two indexes, the serial, then the KSN right after it. A 16-byte
            // serial and a 10-byte KSN fill it exactly; shorter inputs leave trailing zeros.
            byte[] data = new byte[30];

            int p = 0;
            data[p++] = (byte)(currentKeyIndex >> 8);
            data[p++] = (byte)currentKeyIndex;
            data[p++] = (byte)(newKeyIndex >> 8);
            data[p++] = (byte)newKeyIndex;
            Array.Copy(serial, 0, data, p, serial.Length);
            p += serial.Length;
            Array.Copy(ksn, 0, data, p, ksn.Length);
            p += ksn.Length;

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_DUKPT_TR31, data);
        }

        /// <summary>
        /// Maps a key's type and a slot number 0–2 to the encrypted-head key position. For example,
        /// an AES128_DATA key with keyPosition 1 maps to 11. DATA and BDK types with a keyPosition
        /// outside 0–2 return -1; unsupported types throw ArgumentException.
        /// </summary>
        public int hsmEHKeyType2KeyPos(int keyIndex, int keyPosition)
        {
            int keyPos = -1;
            // keyIndex is a position in the cached keyInfo array, so the cache must be loaded
            // before this call.
            switch (keyInfo[keyIndex].type)
            {
                case HSM_KEY_TYPE_AES256_AUTH:
                    keyPos = 0;
                    break;
                case HSM_KEY_TYPE_AES256_DATA:
                    if (keyPosition == 0) keyPos = 1;
                    if (keyPosition == 1) keyPos = 3;
                    if (keyPosition == 2) keyPos = 4;
                    break;
                case HSM_KEY_TYPE_AES256_KEK:
                    keyPos = 2;
                    break;
                case HSM_KEY_TYPE_BDK_DUKPT:
                    if (keyPosition == 0) keyPos = 32;
                    if (keyPosition == 1) keyPos = 33;
                    if (keyPosition == 2) keyPos = 34;
                    break;
                case HSM_KEY_TYPE_AES128_DATA:
                    if (keyPosition == 0) keyPos = 9;
                    if (keyPosition == 1) keyPos = 11;
                    if (keyPosition == 2) keyPos = 12;
                    break;
                default:
                    throw new ArgumentException("Key type " + keyInfo[keyIndex].type + " is invalid for the encrypted head");
            }
            return keyPos;
        }

        /// <summary>
        /// Payload: 2-byte HSM key index, the position byte, then a zero byte. keyPos is cast to a
        /// byte, so only its low 8 bits are sent.
        /// </summary>
        public byte[] hsmEHLoadKeyPlain(int keyIndex, int keyPos)
        {
            byte[] data = new byte[]
            {
                    (byte)(keyIndex>>8), (byte)(keyIndex), // Key index in HSM
                    (byte)(keyPos), 0x00, // Key position in configurator mode - lower 7 bits -> key position in configurator mode (ex. AUTH_KEY, DATA_KEY, PAN_KEY - different areas), set 8'th bit to 1 to enable storing of the loaded key in the NVR area of the device. In this way after power cycle of the device, loaded key is preserved automatically. This is normally used for TMK, ZMK
            };
            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_AES_UNENCR, data);
        }

        /// <summary>
        /// Payload: KEK index, key index, position byte and derived flag, six bytes in all; the
        /// response is returned unchanged.
        /// </summary>
        public byte[] hsmEHLoadKeyEncrypted(int kekIndex, int keyIndex, int keyPos, bool derived)
        {
            byte[] data = new byte[]
            {
                    (byte)(kekIndex>>8), (byte)(kekIndex), // Key index in HSM
                    (byte)(keyIndex>>8), (byte)(keyIndex), // Key index in HSM
                    (byte)(keyPos), // Key position in configurator mode - lower 7 bits -> key position in configurator mode (ex. AUTH_KEY, DATA_KEY, PAN_KEY - different areas), set 8'th bit to 1 to enable storing of the loaded key in the NVR area of the device. In this way after power cycle of the device, loaded key is preserved automatically. This is normally used for TMK, ZMK
                    (byte)(derived ? 1 : 0), // Derived -> 1 if the AES CBC derive data is present at the end (before the ciphertext)
            };

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_AES_ENCR, data);
        }

        /// <summary>
        /// Payload: 2-byte key index, KSN, a zero byte, then the position byte; a 10-byte KSN gives
        /// 14 bytes.
        /// </summary>
        public byte[] hsmEHLoadDUKPTKeyPlain(int keyIndex, byte[] ksn, int keyPos)
        {
            int p = 0;
            byte[] data = new byte[2 + ksn.Length + 2];

            data[p++] = (byte)(keyIndex >> 8);
            data[p++] = (byte)keyIndex;
            Array.Copy(ksn, 0, data, p, ksn.Length);
            p += ksn.Length;
            data[p++] = 0;
            data[p++] = (byte)keyPos;

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_DUKPT_UNECR, data);
        }

        /// <summary>
        /// Same layout as the plain DUKPT load, with the 2-byte KEK index in front; a 10-byte KSN
        /// gives 16 bytes.
        /// </summary>
        public byte[] hsmEHLoadDUKPTKeyEncrypted(int kekIndex, int keyIndex, byte[] ksn, int keyPos)
        {
            int p = 0;
            byte[] data = new byte[4 + ksn.Length + 2];

            data[p++] = (byte)(kekIndex >> 8);
            data[p++] = (byte)kekIndex;
            data[p++] = (byte)(keyIndex >> 8);
            data[p++] = (byte)keyIndex;
            Array.Copy(ksn, 0, data, p, ksn.Length);
            p += ksn.Length;
            data[p++] = 0;
            data[p++] = (byte)keyPos;

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_DUKPT_ENCR, data);
        }

        /// <summary>
        /// Same layout as hsmEHLoadDUKPTKeyEncrypted but sent under the same subcommand as
        /// hsmEHChangeDUKPTTMK, whose 30-byte payload is laid out differently.
        /// </summary>
        public byte[] hsmEHLoadDUKPTKeyEncryptedTR31(int kekIndex, int keyIndex, byte[] ksn, int keyPos)
        {
            int p = 0;
            byte[] data = new byte[4 + ksn.Length + 2];

            data[p++] = (byte)(kekIndex >> 8);
            data[p++] = (byte)kekIndex;
            data[p++] = (byte)(keyIndex >> 8);
            data[p++] = (byte)keyIndex;
            Array.Copy(ksn, 0, data, p, ksn.Length);
            p += ksn.Length;
            data[p++] = 0;
            data[p++] = (byte)keyPos;

            return hsmCommand(CMD_GENERATE_HEAD, CMD_GENERATE_HEAD_DUKPT_TR31, data);
        }



        /* Header Signing Methods */

        public byte[] hsmDeriveTempKey(byte[] serial, int keyIndex, int tmpKeyIndex, char cbc)
        {
            // Payload: source key index, temporary slot index, the cbc selector as one byte (low 8
            // bits of the char), then the serial; its length is 5 plus the serial length.
            byte[] data = new byte[5 + serial.Length];
            int p = 0;
            data[p++] = (byte)(keyIndex >> 8);
            data[p++] = (byte)keyIndex;
            data[p++] = (byte)(tmpKeyIndex >> 8);
            data[p++] = (byte)tmpKeyIndex;
            data[p++] = (byte)cbc;
            Array.Copy(serial, 0, data, p, serial.Length);
            p += serial.Length;
            return hsmCommand(CMD_KEYMNG, CMD_KEYMNG_DERIVE_TEMP_KEY, data);
        }

        /// <summary>
        /// Here the decrypting key index and the cbc byte come first, then the temporary slot,
        /// type, 4-byte version and the encrypted data. This order differs from hsmDeriveTempKey.
        /// </summary>
        public byte[] hsmAddEncryptedTempKey(int tmpKeyIndex, int type, int version, int decKeyIndex, char cbc, byte[] data)
        {
            List<byte> buf = new List<byte>();
            buf.Add((byte)(decKeyIndex >> 8));
            buf.Add((byte)decKeyIndex);
            buf.Add((byte)cbc);
            buf.Add((byte)(tmpKeyIndex >> 8));
            buf.Add((byte)tmpKeyIndex);
            buf.Add((byte)(type >> 8));
            buf.Add((byte)type);
            buf.Add((byte)(version >> 24));
            buf.Add((byte)(version >> 16));
            buf.Add((byte)(version >> 8));
            buf.Add((byte)version);
            buf.AddRange(data);
            
            return hsmCommand(CMD_KEYMNG, CMD_KEYMNG_ADD_TEMP_KEY_ENCR, buf.ToArray());
        }


        /* Pinpad Key Loading */

        public byte[] hsmPinpadLoadKeyTR31(int hmkKeyIndex, int keyIndex, byte[] dukptSerial, out byte[] kcv)
        {
            // Payload: HMK index, key index, then the optional DUKPT serial; only the filled bytes
            // are sent.
            byte[] data = new byte[MAX_PACKET_SIZE];
            int i = 0;

            data[i++] = (byte)(hmkKeyIndex >> 8);
            data[i++] = (byte)hmkKeyIndex;
            data[i++] = (byte)(keyIndex >> 8);
            data[i++] = (byte)keyIndex;

            if (dukptSerial != null)
            {
                Array.Copy(dukptSerial, 0, data, i, dukptSerial.Length);
                i += dukptSerial.Length;
            }

			byte[] resp = hsmCommand(CMD_GENERATE_PINPAD, CMD_GENERATE_PINPAD_TR31, data, i);
			
            // The first three response bytes are split off as the KCV; a response shorter than 3
            // bytes makes Array.Copy throw.
            kcv = new byte[3];
            Array.Copy(resp, kcv, 3);

            // Everything after the KCV is copied into a result array that is one byte longer, so
            // its last byte stays zero.
            byte[] result = new byte[resp.Length - 3 + 1];
            Array.Copy(resp, 3, result, 0, result.Length - 1);

            return result;
        }

        /// <summary>
        /// Six bytes of indexes (KEK, public key, modulus); the response is returned unchanged.
        /// </summary>
        public byte[] hsmPinpadLoadRSAKey(int kekKeyIndex, int pubKeyIndex, int modKeyIndex)
        {
            byte[] data = new byte[MAX_PACKET_SIZE];
            int i = 0;

            data[i++] = (byte)(kekKeyIndex >> 8);
            data[i++] = (byte)kekKeyIndex;
            data[i++] = (byte)(pubKeyIndex >> 8);
            data[i++] = (byte)pubKeyIndex;
            data[i++] = (byte)(modKeyIndex >> 8);
            data[i++] = (byte)modKeyIndex;

            return hsmCommand(CMD_GENERATE_PINPAD, CMD_GENERATE_PINPAD_PUBLIC_RSA, data, i);
        }

        /// <summary>
        /// The modulus index is written before the private key index, the reverse of the parameter
        /// order. Serial and random follow and together must fit in 506 bytes.
        /// </summary>
        public byte[] hsmPinpadGenerateSignHMK(int privKeyIndex, int modKeyIndex, int hmkKeyIndex, byte[] serial, byte[] random)
        {
            byte[] data = new byte[MAX_PACKET_SIZE];
            int i = 0;

            data[i++] = (byte)(modKeyIndex >> 8);
            data[i++] = (byte)modKeyIndex;
            data[i++] = (byte)(privKeyIndex >> 8);
            data[i++] = (byte)privKeyIndex;
            data[i++] = (byte)(hmkKeyIndex >> 8);
            data[i++] = (byte)hmkKeyIndex;
            Array.Copy(serial, 0, data, i, serial.Length);
            i += serial.Length;
            Array.Copy(random, 0, data, i, random.Length);
            i += random.Length;

			return hsmCommand(CMD_GENERATE_PINPAD, CMD_GENERATE_PINPAD_SIGN_HMK, data, i, 60000);
        }

        /// <summary>
        /// Same index layout as hsmPinpadGenerateSignHMK without serial or random; the response is
        /// discarded.
        /// </summary>
        public void hsmPinpadLoadHMK(int privKeyIndex, int modKeyIndex, int hmkKeyIndex)
        {
            byte[] data = new byte[MAX_PACKET_SIZE];
            int i = 0;

            data[i++] = (byte)(modKeyIndex >> 8);
            data[i++] = (byte)modKeyIndex;
            data[i++] = (byte)(privKeyIndex >> 8);
            data[i++] = (byte)privKeyIndex;
            data[i++] = (byte)(hmkKeyIndex >> 8);
            data[i++] = (byte)hmkKeyIndex;

            hsmCommand(CMD_GENERATE_PINPAD, CMD_GENERATE_PINPAD_INJECT_HMK, data, i, 60000);
        }

        /// <summary>
        /// Modulus index, private key index, then the data, which must fit in 508 bytes.
        /// hsmSignFWApp uses this for its signature.
        /// </summary>
        public byte[] hsmEncryptDataRSA(int privKeyIndex, int modKeyIndex, byte[] data)
        {
            byte[] buf = new byte[MAX_PACKET_SIZE];
            int i = 0;

            buf[i++] = (byte)(modKeyIndex >> 8);
            buf[i++] = (byte)modKeyIndex;
            buf[i++] = (byte)(privKeyIndex >> 8);
            buf[i++] = (byte)privKeyIndex;
            Array.Copy(data, 0, buf, i, data.Length);
            i += data.Length;

            return hsmCommand(CMD_GENERATE_PINPAD, CMD_GENERATE_PINPAD_RSA_ENC_PRV, buf, i, 60000);
        }
        /// <summary>
        /// Copies the requested slice so only those bytes are forwarded. An offset and length
        /// outside data make Array.Copy throw.
        /// </summary>
        public byte[] hsmPassThrough(byte[] data, int offset, int length)
        {
            byte[] buf = new byte[length];
            Array.Copy(data, offset, buf, 0, length);

            return hsmCommand(CMD_MISC, CMD_MISC_PASS_THROUGH, buf, length, 60000);
        }

        /// <summary>
        /// The whole response is read as ASCII, so any padding bytes the device returns end up in
        /// the string.
        /// </summary>
        public String hsmGetName()
        {
            byte[] bytes = hsmCommand(CMD_SETTINGS, CMD_SETTINGS_DEVICE_NAME, null);
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Only the low byte of method is sent.
        /// </summary>
        public void hsmSetKCVGenerationMethod(int method /* 0: old, 1: new */)
        {
            try
            {
                hsmCommand(CMD_SETTINGS, CMD_SETTINGS_CHECKSUM_VARIANT, new byte[] { (byte)method });
            }
            catch { /* This command was not supported in some versions of firmware */ }
        }


        // Secure FW/App

        public static byte[] Encrypt(byte[] key, byte[] input)
        {
            // AES in ECB mode without padding, so input must be a whole number of 16-byte blocks
            // and key must be 16, 24 or 32 bytes; otherwise the cipher throws.
            MemoryStream outStream = new MemoryStream();
            Aes aes = new AesManaged();
            aes.Key = key;
            aes.Padding = PaddingMode.None;
            aes.Mode = CipherMode.ECB;
            CryptoStream encrypt = new CryptoStream(outStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            encrypt.Write(input, 0, input.Length);
            // Closing the CryptoStream flushes the final block into outStream, so it must come
            // before ToArray.
            encrypt.Close();

            return outStream.ToArray();
        }

        /// <summary>
        /// Little-endian, unlike the big-endian fields sent to the HSM; 0x01020304 becomes 04 03 02
        /// 01.
        /// </summary>
        private byte[] GetVersionBytes(uint version)
        {
            byte[] ret = new byte[4];
            ret[0] = (byte)version;
            ret[1] = (byte)(version >> 8);
            ret[2] = (byte)(version >> 16);
            ret[3] = (byte)(version >> 24);

            return ret;
        }


        /// <summary>
        /// Returns a reversed copy and leaves the input unchanged; {1, 2, 3} becomes {3, 2, 1}.
        /// </summary>
        private byte[] swap(byte[] data)
        {
            byte[] result = new byte[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                result[i] = data[data.Length - i - 1];
            }

            return result;
        }


        /// <summary>
        /// Builds a signed image: RSA private-key result, then a 256-byte header, then the firmware
        /// encrypted with AES under a key taken from the reversed public key response. The signed
        /// value covers the header and the plaintext firmware, not the ciphertext.
        /// </summary>
        public byte[] hsmSignFWApp(byte[] fw, int privIndex, int modIndex, PinpadFileType fileType)
        {
            // Encrypt with firmware key
            byte[] mod = swap(hsmGetRSAPublicKey(modIndex));
            // The first 16 bytes of the reversed response become an AES-128 key.
            byte[] key = new byte[16];
            Array.Copy(mod, key, key.Length);
            // fw length must be a multiple of 16, since Encrypt uses no padding.
            byte[] encrypted = Encrypt(key, fw);

            // Read the version from the firmware
            List<byte> d = new List<byte>();
            // 236 zero bytes start the header; the five 4-byte fields below bring it to 256 bytes.
            for (int i = 0; i < 236; i++) d.Add(0x00);

            int version = 0;

            // The version is read little-endian from bytes 16–19 of the firmware.
            version = (fw[19] << 24) | (fw[18] << 16) | (fw[17] << 8) | fw[16];
            // A version of exactly 1 is written as 6, and values above 256 keep only their low 16
            // bits. For example, bytes 05 00 02 00 read as 0x00020005, which becomes 5.
            if (version == 1)
            {
                version = 6;
            }
            else
            {
                if (version > 256)
                {
                    version &= 0xFFFF;
                }
            }

            d.AddRange(GetVersionBytes((uint)version));
            d.AddRange(GetVersionBytes((uint)fw.Length));

            int p = 20;
            // Bytes 20–23 of the firmware are copied into the header unchanged.
            for (int i = 0; i < 4; i++) d.Add(fw[p++]);

            // The file type goes in as a 4-byte little-endian value; for example,
            // Application_RSA_SHA256 gives 04 00 00 00.
            d.AddRange(GetVersionBytes((uint)fileType));

            // Four fixed bytes complete the header: 236 + 4×5 = 256.
            d.Add(31);
            d.Add(219);
            d.Add(38);
            d.Add(214);

            // The input to the digest step is the header followed by the plaintext firmware.
            byte[] ds = new byte[d.Count + fw.Length];
            Array.Copy(d.ToArray(), ds, d.Count);
            Array.Copy(fw, 0, ds, d.Count, fw.Length);
            // The result of x509.MakePKCS1v15_SHA256 is what the HSM processes with the private
            // key, so it must fit in the 508 bytes that hsmEncryptDataRSA allows.
            byte[] finalData = x509.MakePKCS1v15_SHA256(ds);

            // Sign the hash with the HSM
            List<byte> signedFileData = new List<byte>();
            // This long-running HSM call is where the private key index and modulus index take
            // effect.
            var signedHash = hsmEncryptDataRSA(privIndex, modIndex, finalData);
            signedFileData.AddRange(signedHash);
            // The same header bytes are placed after the signature so the reader can rebuild the
            // signed input from the file.
            signedFileData.AddRange(d);
            signedFileData.AddRange(encrypted);
            return signedFileData.ToArray();
        }
    }
}
