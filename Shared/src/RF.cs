/*
 * Card objects here wrap an abstract reader, RF, and turn each card operation into byte frames
 * sent through RF.CardCommand on the card's channel, returning the reader's raw reply. The static
 * DetectCard methods build the matching card subclass from data gathered at detection, and the ISO
 * 15693 one also queries the card's memory layout. ISO14443Card frames commands in one of two
 * ways, switched per object by iso14GetATS, with a toggle counter shared by all instances.
 * MifareDesfireCard builds native commands on that layer and runs AES authentication through
 * Aes128KeepIV. RF.RemoveCard resumes detection on a pool thread, then raises onCardRemoved.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

namespace Shared
{
#pragma warning disable 0612, 0618
    /// <summary>
    /// Reader failure carrying a numeric code beside its message; errorCode can only be set by this
    /// class or its subclasses.
    /// </summary>
    [Serializable]
    public class RFException : Exception
    {
        public RFException(string message, int code) : base(message)
        {
            errorCode = code;
        }

        public int errorCode { get; protected set; }
    }


    /// <summary>
    /// The reader's channel: its byte on the RC663 link, and the index of an OmniKey card slot.
    /// </summary>
    public enum RF_CHANNEL { MAIN = 0, ISO1443A = 1, ISO1443B = 2, ISO15693 = 3, FELICA = 4, LFC = 5 };

    /// <summary>
    /// In the order of RFCard's CARD_NAMES, which typeStr indexes by the value.
    /// </summary>
    public enum RF_CARD
    {
        UNKNOWN, MIFARE_MINI, MIFARE_CLASSIC_1K, MIFARE_CLASSIC_4K, MIFARE_ULTRALIGHT, MIFARE_ULTRALIGHT_C,
        ISO14443A, MIFARE_PLUS, ISO15693, MIFARE_DESFIRE, ISO14443B, FELICA, ST_SRI, PAYMENT,
        PICOPASS_15693, PICOPASS_14443B, LFC
    };

    /// <summary>
    /// Base of every card object: it holds the reader it talks through and the data found at
    /// detection, while subclasses add the commands. The constructor leaves the public fields at
    /// their defaults, and the DetectCard methods fill only the ones they know.
    /// </summary>
    public abstract class RFCard
    {
        protected RF rf;
        public RF_CARD type;
        public byte[] UID;
        public int capacity;
        public RF_CHANNEL channel;

        /// <summary>
        /// Looks up the name by the enum's integer value, so CARD_NAMES must keep the enum's order;
        /// MIFARE_DESFIRE (9) gives "Mifare Desfire".
        /// </summary>
        public string typeStr 
        {
            get
            {
                return CARD_NAMES[(int)type];
            }
        }

        static string[] CARD_NAMES =
        {
            "Unknown",   
            "Mifare Mini",
            "Mifare Classic 1K",
            "Mifare Classic 4K",
            "Mifare Ultralight",
            "Mifare Ultralight C",
            "ISO 14443A",
            "Mifare Plus",
            "ISO 15693",
            "Mifare Desfire",
            "ISO 14443B",
            "FeliCa",
            "ST SRI",
            "EMV Payment",
            "PicoPass 15693",
            "PicoPass 14443B"
        };

        public RFCard(RF rf)
        {
            this.rf = rf;
        }
    }
        

    /// <summary>
    /// Each command frame starts with the value of ISO15_LOCK_BLOCK, then the command code and the
    /// full UID, so every request addresses the card by UID.
    /// </summary>
    public class ISO15693Card : RFCard
    {
        protected const int ISO15_FLAG_SUB_CARRIER = 0x01;
        protected const int ISO15_FLAG_LOW_DATA_RATE = 0x02;
        protected const int ISO15_FLAG_INVENTORY = 0x04;
        protected const int ISO15_FLAG_EXTENDED_PROTOCOL = 0x08;
        protected const int ISO15_FLAG_CARD_SELECTED = 0x10;
        protected const int ISO15_FLAG_CARD_ADDRESSED = 0x20;
        protected const int ISO15_FLAG_OPTIONS = 0x40;
        protected const int ISO15_FLAG_RESERVED = 0x80;
        protected const int ISO15_FLAG_IV_AFI_PRESENT = 0x10;
        protected const int ISO15_FLAG_IV_16_SLOTS = 0x20;

        protected const int ISO15_HALT = 0x02;
        protected const int ISO15_READ_BLOCK = 0x20;
        protected const int ISO15_WRITE_BLOCK = 0x21;
        protected const int ISO15_LOCK_BLOCK = 0x22;
        protected const int ISO15_READ = 0x23;
        protected const int ISO15_WRITE = 0x24;
        protected const int ISO15_SELECT = 0x25;
        protected const int ISO15_RESET = 0x26;
        protected const int ISO15_WRITE_AFI = 0x27;
        protected const int ISO15_LOCK_AFI = 0x28;
        protected const int ISO15_WRITE_DSFID = 0x29;
        protected const int ISO15_LOCK_DSFID = 0x2a;
        protected const int ISO15_GET_SYSTEM_INFO = 0x2b;
        protected const int ISO15_GET_MULTIPLE_BLOCK_SECURITY_STATUS = 0x2c;

        /// <summary>
        /// With one block per command, Write issues a separate command for each block.
        /// </summary>
        protected const int ISO15_MAX_BLOCKS = 1;

        public int AFI;
        public int DSFID;
        public int blockSize;
        public int nBlocks;

        /// <summary>
        /// Set by Write after the first failed write on this object and never cleared, so every
        /// later write also carries ISO15_FLAG_OPTIONS.
        /// </summary>
        bool brisavan64Card = false;

        public ISO15693Card(RF rf) : base(rf) {}

        /// <summary>
        /// UID must have at least three bytes, because the test reads the second and third bytes
        /// from the end. The UID and channel are used for the query but are not stored on the
        /// returned card.
        /// </summary>
        static public RFCard DetectCard(RF rf, RF_CHANNEL channel, int AFI, int DSFID, byte[] UID)
        {
            ISO15693Card card = new ISO15693Card(rf);
            card.type = RF_CARD.ISO15693;

			// When these two UID bytes match, AFI, DSFID and block count are left at their
			// defaults, the block size is 4 and no system information is requested.
			if (UID[UID.Length - 2] == 0x16 && UID[UID.Length - 3] == 0x20) // for BRISAVAN 64KB-4096*4byte
			{
				card.blockSize = 4;
			}
			else
			{

				card.AFI = AFI;
				card.DSFID = DSFID;
				GetSystemInformation(rf, channel, card, UID);
			}
            return card;
        }

        /// <summary>
        /// Parses the reply from index 1: a flags byte, eight skipped bytes, then each optional
        /// field only when its bit is set, in the order DSFID (0x01), AFI (0x02) and memory size
        /// (0x04). With flags 0x07 and bytes 0x3F and 0x03 at indexes 12 and 13, nBlocks is 64 and
        /// blockSize is 4. With flags 0x01, DSFID is at index 10 and the size falls back to 0
        /// blocks of 4 bytes.
        /// </summary>
        static void GetSystemInformation(RF rf, RF_CHANNEL channel, ISO15693Card card, byte[] UID)
        {
            var list = new System.Collections.Generic.List<byte>();

            list.Add(ISO15_LOCK_BLOCK);
            list.Add(ISO15_GET_SYSTEM_INFO);
            list.AddRange(UID);

            byte[] response = rf.CardCommand(channel, list.ToArray(), 0);
            int i = 1;
            int flags = response[i++];
            i += 8; // skip over UID and info flags
            if ((flags & 0x01) != 0) card.DSFID = response[i++];
            else card.DSFID = 0;
            if ((flags & 0x02) != 0) card.AFI = response[i++];
            else card.AFI = 0;
            if ((flags & 0x04) != 0)
            {
                card.nBlocks = response[i++] + 1;
                // Only the low five bits hold the size, stored minus one, so 0x03 gives 4 bytes
                // and the largest possible size is 32.
                card.blockSize = (response[i++] & 0x1f) + 1;
            }
            else
            {
                card.nBlocks = 0;
                card.blockSize = 4;
            }
        }

        /// <summary>
        /// The count goes out minus one, so counts from 1 to 256 fit the byte. The reply is
        /// returned raw, without parsing.
        /// </summary>
        public byte[] GetBlockSecurity(int startBlock, int nBlocks)
        {
            var list = new System.Collections.Generic.List<byte>();

            list.Add(ISO15_LOCK_BLOCK);
            list.Add(ISO15_GET_MULTIPLE_BLOCK_SECURITY_STATUS);
            list.AddRange(UID);
            list.Add((byte)startBlock);
            list.Add((byte)(nBlocks - 1));

            return rf.CardCommand(channel, list.ToArray(), 0);
        }

        /// <summary>
        /// Reads one block per command and appends each reply without its first byte, so three
        /// blocks with 4-byte payloads give 12 bytes. Only the low 8 bits of each block number are
        /// sent, and an nBlocks of zero or less returns an empty array without talking to the card.
        /// </summary>
        public byte[] Read(int startBlock, int nBlocks)
        {
            var result = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < nBlocks; i++)
            {
                var list = new System.Collections.Generic.List<byte>();
                list.Add(ISO15_LOCK_BLOCK);
                list.Add(ISO15_READ_BLOCK);
                list.AddRange(UID);
                list.Add((byte)startBlock);

                byte[] response = rf.CardCommand(channel, list.ToArray(), 0);

                for (int j = 1; j < response.Length; j++)
                    result.Add(response[j]);

                startBlock++;
            }

            return result.ToArray();
        }

		/// <summary>
		/// blockSize must be set before this runs, as DetectCard does, because a zero size makes
		/// the rounding divide by zero. Empty data sends nothing.
		/// </summary>
		public void Write(int startBlock,  byte[] data)
        {
            int blocksWritten = 0;
			int bytes = 0;
            // Rounded up, so trailing bytes short of a full block go out in a last block padded
            // with zeros.
            int blocksToWrite = (data.Length + blockSize - 1) / blockSize;
			byte cmdPrefix = ISO15_LOCK_BLOCK; // ISO 15693 command

            while (bytes < data.Length)
            {
				var list = new System.Collections.Generic.List<byte>();
                int n = blocksToWrite - blocksWritten;
                if (n > ISO15_MAX_BLOCKS) n = ISO15_MAX_BLOCKS;

				// cmdPrefix is declared outside the loop, so once the flag is ORed in it stays in
				// every remaining frame of this call.
				if (brisavan64Card)
				{
					// For BRISAVAN 16-bit block address (not supported by ICODE SLI-SI)
					cmdPrefix |= ISO15_FLAG_OPTIONS;
				}
				list.Add(cmdPrefix);
                list.Add(ISO15_WRITE_BLOCK);
                list.AddRange(UID);

				list.Add((byte)(startBlock));

                // For 10 bytes in 4-byte blocks, three frames carry bytes 0-3, 4-7, and 8-9
                // followed by two zeros.
                for (int j = 0; j < n * blockSize; j++)
                     list.Add(bytes + j < data.Length ? data[bytes + j] : (byte)0);

                // The first failure on an object that has not yet switched retries the same block
                // with the options flag, without advancing the counters. A second failure, or any
                // failure after the switch, is rethrown.
                try{
                    rf.CardCommand(channel, list.ToArray(), 0);
                }catch (Exception e)
				{
                    if(!brisavan64Card)
                    {
						brisavan64Card = true;
						//try again
						continue;
                    }
                    throw e;
                }
                bytes += n * blockSize;
                blocksWritten += n;
                startBlock += n;            
            }
        }

    }    

    /// <summary>
    /// Holds what FeliCa polling returned and defines no commands. DetectCard stores the given
    /// array references and leaves UID and channel unset.
    /// </summary>
    public class FeliCaCard : RFCard
    {
        public byte[] PMm;
        public byte[] requestData;

        public FeliCaCard(RF rf) : base(rf)
        {
        }

        static public RFCard DetectCard(RF rf, byte[] PMm, byte[] requestData)
        {
            FeliCaCard card = new FeliCaCard(rf);
            card.type = RF_CARD.FELICA;
            card.PMm = PMm;
            card.requestData = requestData;
            return card;
        }
    }    

    public class MifareClassicCard : ISO14443Card
    {
        protected const int MF_SELECT = 0x93;
        protected const int MF_SETKEY = 0x01;
        protected const int MF_AUTH_BYKEY = 0x02;
        protected const int MF_AUTHENTA = 0x60;
        protected const int MF_AUTHENTB = 0x61;
        protected const int MF_READ16 = 0x30;
        protected const int MF_WRITE16 = 0xa0;
        protected const int MF_WRITE4 = 0xa2;
        protected const int MF_INC = 0xc1;
        protected const int MF_DEC = 0xc0;
        protected const int MF_TRANSFER = 0xb0;
        protected const int MF_RESTORE = 0xc2;
        protected const int MF_READSECTOR = 0x38;
        protected const int MF_WRITESECTOR = 0xa8;
        protected const int MF_HALT = 0x50;
        protected const int MF_WUPA = 0x52;

        /// <summary>
        /// Cleared only after a select command returns, so a select that throws is tried again by
        /// the next operation. It is never set back to true on this object.
        /// </summary>
        private bool selectNeeded = true;

        public MifareClassicCard(RF rf) : base(rf)
        {
        }

        void SelectCard()
        {
            if(!selectNeeded) return;
            byte[] cmd = new byte[1 + UID.Length]; //MF_SELECT + UID
            cmd[0] = MF_SELECT;
            Array.Copy(this.UID, 0, cmd, 1, UID.Length);
            rf.CardCommand(channel, cmd, 0);
            selectNeeded = false;
        }

        /// <summary>
        /// The frame holds the key-A or key-B code, the low byte of address, the UID and the key
        /// bytes. Any type other than 'A' selects key B.
        /// </summary>
        public void Authenticate(char type, int address, byte[] key)
        {
            SelectCard();

            var data = new System.Collections.Generic.List<byte>();
            data.Add((byte)((type == 'A') ? MF_AUTHENTA : MF_AUTHENTB));
            data.Add((byte)address);
            data.AddRange(UID);
            data.AddRange(key);
            rf.CardCommand(channel, data.ToArray(), 0);
        }

        /// <summary>
        /// The first 16 reply bytes form the block and any extra bytes are dropped. A shorter reply
        /// is reported as a timeout.
        /// </summary>
        public byte[] Read16(int address)
        {
            SelectCard();

            var data = new System.Collections.Generic.List<byte>();
            data.Add(MF_READ16);
            data.Add((byte)address);
            byte[] result = rf.CardCommand(channel, data.ToArray(), 0);
            if (result.Length < 16) throw new System.TimeoutException();
            byte[] ret = new byte[16];
            Array.Copy(result, ret, ret.Length);
            return ret;
        }

        /// <summary>
        /// The frame holds MF_WRITE16, the low byte of address, and then every byte of data as
        /// given.
        /// </summary>
        public void Write16(int address, byte[] data)
        {
            SelectCard();
            var cmd = new System.Collections.Generic.List<byte>();
            cmd.Add(MF_WRITE16);
            cmd.Add((byte)address);
            cmd.AddRange(data);
            rf.CardCommand(channel, cmd.ToArray(), 0);
        }

        /// <summary>
        /// Uses the same framing as Write16 but with the MF_WRITE4 code.
        /// </summary>
        public void Write4(int address, byte[] data)
        {
            SelectCard();
            var cmd = new System.Collections.Generic.List<byte>();
            cmd.Add(MF_WRITE4);
            cmd.Add((byte)address);
            cmd.AddRange(data);
            rf.CardCommand(channel, cmd.ToArray(), 0);
        }
    }

    /// <summary>
    /// Adds nothing to MifareClassicCard; only the type that DetectCard assigns differs.
    /// </summary>
    public class MifareUltralightCard : MifareClassicCard
    {
        public MifareUltralightCard(RF rf) : base(rf)
        {
        }
    }

    /// <summary>
    /// Uses MifareClassicCard's commands unchanged; DetectCard gives it a capacity of 2048.
    /// </summary>
    public class MifarePlusCard : MifareClassicCard
    {
        public MifarePlusCard(RF rf) : base(rf)
        {
        }
    }

    /// <summary>
    /// Native commands go through iso14Transieve with the card's status byte returned separately.
    /// Status 0x00 means done and 0xAF means more frames follow, and each command method here
    /// checks it.
    /// </summary>
    public class MifareDesfireCard : ISO14443Card
    {
        /// <summary>
        /// The application ID goes out as three bytes, least significant first, so 0x123456 is sent
        /// as 56 34 12 and any bits above 24 are ignored. Any nonzero status throws.
        /// </summary>
        public void selectApplication(UInt32 app)
        {
            byte status;
            byte[] cmd = new byte[] { 0x5a, (byte)((app >> 0) & 0xff), (byte)((app >> 8) & 0xff), (byte)((app >> 16) & 0xff) };
            iso14Transieve(cmd, out status);
            if(status != 0)
                throw new System.Exception("Operation failed, status: " + status.ToString("X2"));
        }

        /// <summary>
        /// Reads from offset 0, with the length sent as three bytes, least significant first. While
        /// the status is 0xAF, each follow-up request is the single byte 0xAF and its reply is
        /// appended; status 0x00 returns the whole result, and any other status throws and discards
        /// what was gathered.
        /// </summary>
        public byte[] readFile(int fileID, int length)
        {
            var cmd = new byte[] { 0xbd, (byte)fileID, 0, 0, 0, (byte)((length >> 0) & 0xff), (byte)((length >> 8) & 0xff), (byte)((length >> 16) & 0xff) };
            byte status;
            var result = new System.Collections.Generic.List<byte>();
            for(;;) {
                var resp = iso14Transieve(cmd, out status);
                if(status != 0xAF && status != 0x00)
                    throw new System.Exception("Operation failed, status: " + status.ToString("X2"));
                result.AddRange(resp);
                if(status == 0)
                    return result.ToArray();
                cmd = new byte[] { 0xaf };
            }
        }

        /// <summary>
        /// The first frame carries the header (code, file ID, offset 0, 3-byte length) plus up to
        /// 52 data bytes, and later frames carry 0xAF plus up to 52 bytes. For 120 bytes the chunks
        /// are 52, 52 and 16, and empty data sends nothing. The loop stops when the data runs out,
        /// whether the last status was 0x00 or 0xAF.
        /// </summary>
        void writeFile(int fileID, byte[] data)
        {
            byte status;
            var cmd = new byte[] { 0x3d, (byte)fileID, 0, 0, 0, (byte)((data.Length >> 0) & 0xff), (byte)((data.Length >> 8) & 0xff), (byte)((data.Length >> 16) & 0xff) };
            var offset = 0;
            while (offset < data.Length)
            {
                var ncopy = data.Length - offset;
                if (ncopy > 52) ncopy = 52;
                var dataWithCmd = new byte[cmd.Length + ncopy];
                Array.Copy(cmd, dataWithCmd, cmd.Length);
                Array.Copy(data, offset, dataWithCmd, cmd.Length, ncopy);
                offset += ncopy;
                var ret = iso14Transieve(dataWithCmd, out status);
                if (status != 0xAF && status != 0x00)
                    throw new System.Exception("Operation failed, status: " + status.ToString("X2"));
                cmd = new byte[] { 0xaf };
            }
        }

        /// <summary>
        /// The frame holds the create code and file ID, then isoID's four bytes least significant
        /// first only when isoID is nonzero, then the type, the permissions as two bytes low first,
        /// and the size as three bytes low first. Permissions 0x1234 and size 256 end the frame
        /// with 34 12 00 01 00.
        /// </summary>
        void createFile(int fileID, byte type, int permissions, int size, int isoID) 
        {
            byte status;
            var cmd = new System.Collections.Generic.List<byte>();
            cmd.Add(0xcd);                  //create data file
            cmd.Add((byte)fileID);
            if (isoID != 0)
            {
                cmd.Add((byte)((isoID >> 0) & 0xff));
                cmd.Add((byte)((isoID >> 8) & 0xff));
                cmd.Add((byte)((isoID >> 16) & 0xff));
                cmd.Add((byte)((isoID >> 24) & 0xff));
            }
            cmd.Add(type);
            cmd.Add((byte)permissions);
            cmd.Add((byte)((permissions >> 8) & 0xff));
            cmd.Add((byte)((size >> 0) & 0xff));
            cmd.Add((byte)((size >> 8) & 0xff));
            cmd.Add((byte)((size >> 16) & 0xff));
            byte[] ret = iso14Transieve(cmd.ToArray(), out status);
           
            if (status != 0)
                throw new System.Exception("Operation failed, status: " + status.ToString("X2"));
        }

        //Rotate a data buffer 1 byte left.
        void rol( byte[] data)
        {
            // Works in place, so [1,2,3] becomes [2,3,1]; an empty array throws when the first
            // byte is read.
            byte first_byte = data[0];
            for (int p_index = 0; p_index < data.Length - 1; p_index++)
            {
                data[p_index] = data[p_index + 1];
            }
            data[data.Length - 1] = first_byte;
        }

        //Rotate a data buffer 1 byte right.
        void ror(byte[] data)
        {
            // Works in place, so [1,2,3] becomes [3,1,2]; this undoes rol, which the step-3 check
            // of RndA relies on.
            byte last_byte = data[data.Length - 1];
            for (int p_index = data.Length - 1; p_index > 0; p_index--)
            {
                data[p_index] = data[p_index - 1];                
            }
            data[0] = last_byte;
        }

        /// <summary>
        /// Returns true for the same reference, including both null. Otherwise it compares the
        /// lengths and then each element with the type's default equality.
        /// </summary>
        static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            if (ReferenceEquals(a1,a2)) return true;
            else if (a1 == null || a2== null || (a1.Length != a2.Length)) return false;

            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i],a2[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Runs three-pass AES authentication with key number keyIndex and returns a 16-byte
        /// session key. One Aes128KeepIV object carries the CBC IV across all three crypto steps.
        /// Decrypting the challenge leaves its last block as the IV that chains the encryption of
        /// the answer, and the last block sent becomes the IV for decrypting the card's reply.
        /// Since padding is off, the card's replies must be multiples of 16 bytes.
        /// </summary>
        byte[] authByFixedAESKey(byte[] key, int keyIndex)
        {
            byte status;
            var aes = new Aes128KeepIV(key);            
            byte[] cmdAuth = new byte[] { 0xaa, (byte)keyIndex };
            byte[] authResp = iso14Transieve(cmdAuth, out status);
            if(status != 0xAF)
                throw new System.Exception("Authentication step 1 failed, status: " + status.ToString("X2"));
            // RndB is the card's random number; it goes back rotated left by one byte, placed
            // after a freshly generated RndA.
            byte[] RndB = aes.DecryptFinal(authResp);
            byte[] RndB_rot = new byte[16];
            Array.Copy(RndB, RndB_rot, RndB.Length);
            rol(RndB_rot);
            var rnd = new RNGCryptoServiceProvider();
            byte[] RndA = new byte[16];
            rnd.GetBytes(RndA);
            byte[] Tknm = new byte[32];
            Array.Copy(RndA, 0, Tknm, 0, RndA.Length);
            Array.Copy(RndB_rot, 0, Tknm, 16, RndB_rot.Length);
            // The 32 encrypted bytes, RndA followed by the rotated RndB, are sent after the 0xAF
            // continuation code.
            byte[] encTknm = aes.EncryptFinal(Tknm);
            byte[] cmdTknm = new byte[33];
            cmdTknm[0] = 0xAF;
            Array.Copy(encTknm, 0, cmdTknm, 1, encTknm.Length);
            byte[] resp3 = iso14Transieve(cmdTknm, out status);
            if (status != 0x00)
                throw new System.Exception("Authentication step 2 failed, status: " + status.ToString("X2")); 
            // The card replies with RndA rotated left, and rotating it right must reproduce RndA
            // exactly, or step 3 fails.
            var respTknm = aes.DecryptFinal(resp3);
            byte[] rndA_rot = new byte[16];
            Array.Copy(respTknm, rndA_rot, respTknm.Length);
            ror(rndA_rot);
            if (!ArraysEqual(rndA_rot, RndA))
                throw new System.Exception("Authentication step 3 failed");
            // With RndA = A0..A15 and RndB = B0..B15, the key is A0-A3, B0-B3, A12-A15, B12-B15.
            byte[] SesAuthKey = new byte[16];
            Array.Copy(RndA, 0, SesAuthKey, 0, 4);      //First 4 bytes of RndA
            Array.Copy(RndB, 0, SesAuthKey, 4, 4);      //First 4 bytes of RndB
            Array.Copy(RndA, 12, SesAuthKey, 8, 4);     //Last 4 bytes of RndA
            Array.Copy(RndB, 12, SesAuthKey, 12, 4);    //Last 4 bytes of RndB
            return SesAuthKey;
        }

        public MifareDesfireCard(RF rf) : base(rf)
        {
        }
    }

    /// <summary>
    /// Adds nothing to ISO14443Card. DetectCard picks it for type B cards that accept ATTRIB and
    /// for certain type A SAK and ATQA pairs.
    /// </summary>
    public class RFFinancialCard : ISO14443Card
    {
        public RFFinancialCard(RF rf) : base(rf)
        {
        }
    }

    /// <summary>
    /// Before iso14GetATS succeeds, iso14Transieve sends data behind a 0 byte and can split off the
    /// first reply byte as the status. After it succeeds, data is wrapped in a block header with an
    /// alternating bit, and the status is always split off.
    /// </summary>
    public class ISO14443Card : RFCard
    {
        public const int ISO14_TRANSIEVE = 0x00;

        public int ATQA;
        public int SAK;

        /// <summary>
        /// Static, so one counter is shared by every ISO14443Card instance. iso14GetATS resets it,
        /// and each block-framed call increments it, with its low bit alternating the header
        /// between 0x02 and 0x03.
        /// </summary>
        static int blockChain = 0;

        /// <summary>
        /// Set per object by a successful iso14GetATS and never cleared.
        /// </summary>
        bool iso14Protocol = false;

        public ISO14443Card(RF rf) : base(rf) {}

        /// <summary>
        /// Builds the ISO 14443B ATTRIB frame: 0, 0x1D, the first four UID bytes and the four
        /// parameters. Only these 10 bytes of the 256-byte buffer are sent, and UID needs at least
        /// four bytes.
        /// </summary>
        public byte[] Attrib(int p1, int p2, int p3, int p4)
        {
            byte[] data = new byte[256];

            int i = 0;
            data[i++] = 0;
            data[i++] = 0x1d;
            data[i++] = UID[0];
            data[i++] = UID[1];
            data[i++] = UID[2];
            data[i++] = UID[3];
            data[i++] = (byte)p1;
            data[i++] = (byte)p2;
            data[i++] = (byte)p3;
            data[i++] = (byte)p4;

            return rf.CardCommand(channel, data, 0, i, 0);
        }

        /// <summary>
        /// In unframed mode this keeps every reply byte except the trailing two, since it asks for
        /// no status. In framed mode the status is still split off and discarded.
        /// </summary>
        public byte[] iso14Transieve(byte[] data)
        {
            byte status;
            return iso14Transieve(data, out status, false);
        }

        public byte[] iso14Transieve(byte[] data, out byte status)
        {
            return iso14Transieve(data, out status, true);
        }

        byte[] iso14Transieve(byte[] data, out byte status, bool getStatus)
        {
            int i = 0;
            status = 0;

            if (iso14Protocol)
            {
                byte[] frame = new byte[2 + data.Length];
                frame[i++] = 0;
                frame[i++] = (byte)(0x02 | (blockChain & 1)); // High rate transieve
                Array.Copy(data, 0, frame, i, data.Length);
                i += data.Length;

                // Incremented before the reply arrives, so a command that fails still flips the
                // bit for the next one.
                blockChain++;

                byte[] resp = rf.CardCommand(channel, frame, 0);
                if (resp.Length < 4) throw new TimeoutException("Card timeout");
                // The reply needs at least four bytes. The status is at index 1 and the payload
                // lies between the first two and the last two bytes, so a 20-byte reply yields 16
                // payload bytes.
                status = resp[1];
                byte[] ret = new byte[resp.Length - 4];
                Array.Copy(resp, 2, ret, 0, ret.Length);
                return ret;
            }

            else
            {
                byte[] frame = new byte[1 + data.Length];
                frame[i++] = 0;
                Array.Copy(data, 0, frame, i, data.Length);
                i += data.Length;

                byte[] resp = rf.CardCommand(channel, frame, 0);
                if (resp.Length < 1) throw new TimeoutException("Card timeout");
                i = 0;
                // Without getStatus the payload starts at index 0; with it, byte 0 is the status.
                // Either way the last two bytes are dropped, so a 5-byte reply gives 3 or 2
                // payload bytes.
                if(getStatus)
                {
                    status = resp[0];
                    i = 1;
                }

                byte[] ret = new byte[resp.Length - i - 2];
                Array.Copy(resp, i, ret, 0, ret.Length);
                return ret;
            }
        }

        /// <summary>
        /// Sends the ISO 14443-4 RATS command (0xE0) and returns the raw answer. The shared counter
        /// is reset even if the command fails, and only a reply of at least one byte switches this
        /// object to block framing.
        /// </summary>
        public byte[] iso14GetATS()
        {
            blockChain = 0;
            byte[] frame = new byte[] { 0x00, 0xE0, 0x80 };
            byte[] resp = rf.CardCommand(channel, frame, 0);
            if (resp.Length < 1) throw new TimeoutException("Card timeout");

            iso14Protocol = true;
            return resp;
        }

        /// <summary>
        /// bit is 1-based, so bit 6 tests 0x20 and bit 2 tests 0x02.
        /// </summary>
        static bool SAKB(int SAK, int bit)
        {
            return ((SAK & (1 << (bit-1))) != 0);
        }

        /// <summary>
        /// The type A tests overlap and run in order, so the first match wins. SAK 0x20 gives
        /// DESFire with ATQA 0x4403, payment with 0x0400, and Mifare Plus with 0x4400. SAK 0x08
        /// gives Classic 1K with ATQA 0x0400 but Plus with 0x4200. Channels other than A and B
        /// return null.
        /// </summary>
        static public RFCard DetectCard(RF rf, RF_CHANNEL channel, byte[] UID, int ATQA, int SAK)
        {
            if (channel == RF_CHANNEL.ISO1443B)
            {
                RFFinancialCard card = new RFFinancialCard(rf);
                card.type = RF_CARD.PAYMENT;
                card.UID = UID;
                card.channel = channel;
                // A type B card counts only if ATTRIB goes through; any exception makes detection
                // return null. Only this branch stores UID and channel on the new card.
                try
                {                 
                    card.Attrib(0, 0x08, 0x01, 0);
                }
                catch
                {
                    return null;
                }
                return card;                
            }

            if (channel == RF_CHANNEL.ISO1443A)
            {
                if ((SAK == 0x24 || SAK == 0x20) && ATQA == 0x4403) // mifare desfire
                {
                    var card = new MifareDesfireCard(rf);
                    card.type = RF_CARD.MIFARE_DESFIRE;
                    return card;
                }

                if (SAK == 0x00 && ATQA == 0x4400)
                {
                    var card = new MifareUltralightCard(rf);
                    card.type = RF_CARD.MIFARE_ULTRALIGHT;
                    return card;
                }

                if (SAK == 0x09 && (ATQA & 0x0f00) == 0x400)
                {
                    var card = new MifareClassicCard(rf);
                    card.type = RF_CARD.MIFARE_MINI;
                    card.capacity = 320;
                    return card;
                }

                if (SAK == 0x08 && (ATQA & 0x0f00) == 0x400)
                {
                    var card = new MifareClassicCard(rf);
                    card.type = RF_CARD.MIFARE_CLASSIC_1K;
                    card.capacity = 1024;
                    return card;
                }

                if (SAK == 0x18 && (ATQA & 0x0f00) == 0x200)
                {
                    var card = new MifareClassicCard(rf);
                    card.type = RF_CARD.MIFARE_CLASSIC_4K;
                    card.capacity = 4096;
                    return card;
                }

                if (SAK == 0x28 || (SAK == 0x20 && (ATQA == 0x0400 || ATQA == 0x4800 || ATQA == 0x0800)))
                {
                    var card = new RFFinancialCard(rf);
                    card.type = RF_CARD.PAYMENT;
                    return card;
                }

                if ((SAK == 0x20 || SAK == 0x10 || SAK == 0x11 || SAK == 0x08 || SAK == 0x18) && (ATQA == 0x4400 || ATQA == 0x4200 || ATQA == 0x0400 || ATQA == 0x0200))
                {
                    var card = new MifarePlusCard(rf);
                    card.type = RF_CARD.MIFARE_PLUS;
                    card.capacity = 2048;
                    return card;
                }

                // Bits 2, 4 and 5 must be clear and bit 6 set. The block after this builds the
                // same card for any other values, so channel A never returns null.
                if (!SAKB(SAK, 2) && !SAKB(SAK, 4) && !SAKB(SAK, 5) && SAKB(SAK, 6))
                {
                    var card = new ISO14443Card(rf);
                    card.type = RF_CARD.ISO14443A;
                    return card;
                }

                {
                    var card = new ISO14443Card(rf);
                    card.type = RF_CARD.ISO14443A;
                    return card;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Subclasses supply the transport, detection and its resumption; card objects reach the
    /// hardware only through CardCommand.
    /// </summary>
    public abstract class RF
    {
        public delegate void RFCardDetectedEventHandler(RFCard card);
        public abstract event RFCardDetectedEventHandler onCardDetected;
        public delegate void RFCardRemovedEventHandler(RFCard card);
        public event RFCardRemovedEventHandler onCardRemoved;
        public delegate void RFDataEventHandler(byte[] data);
        /// <summary>
        /// Each constant is a distinct bit, so several can be combined with OR into one int, such
        /// as Init's supportedCards.
        /// </summary>
        public const int CARD_SUPPORT_TYPE_A = 0x01;
        public const int CARD_SUPPORT_TYPE_B = 0x02;
        public const int CARD_SUPPORT_FELICA = 0x04;
        public const int CARD_SUPPORT_NFC = 0x08;
        public const int CARD_SUPPORT_JEWEL = 0x10;
        public const int CARD_SUPPORT_ISO15 = 0x20;
        public const int CARD_SUPPORT_STSRI = 0x40;
        public const int CARD_SUPPORT_PICOPASS_ISO14 = 0x80;
        public const int CARD_SUPPORT_PICOPASS_ISO15 = 0x100;

        /// <summary>
        /// While set, RemoveCard returns at once. RemoveCard's worker clears it when done, and
        /// being protected, subclasses can read and set it.
        /// </summary>
        protected bool resumeInProgess = false;

        public abstract void Init(int supportedCards, int loopTime);
        public abstract void Close();
        /// <summary>
        /// Sends all of data; null data is passed on with length 0.
        /// </summary>
        public byte[] CardCommand(RF_CHANNEL channel, byte[] data, int timeout)
        {
            return CardCommand(channel, data, 0, data != null ? data.Length : 0, timeout);
        }
        public abstract byte[] CardCommand(RF_CHANNEL channel, byte[] data, int offset, int length, int timeout);
        /// <summary>
        /// Returns immediately and waits for the card to leave on a pool thread.
        /// ResumeCardDetection is retried every 100 ms after any exception except TimeoutException
        /// or MissingMemberException, which end the wait like a normal return. Afterwards
        /// resumeInProgess is cleared and onCardRemoved is raised on that pool thread, with
        /// dontWait passed as forced.
        /// </summary>
        public void RemoveCard(RFCard card, bool dontWait)
        {
            if (resumeInProgess) return;
            ThreadPool.QueueUserWorkItem((object o) =>
            {
                for (;;)
                {
                    try
                    {
                        ResumeCardDetection(card.channel, dontWait);
                    }
                    catch (TimeoutException)
                    {
                    }
                    catch (MissingMemberException)
                    {
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    break;
                }
                resumeInProgess = false;
                if (onCardRemoved != null) onCardRemoved(card);
            }, null);
        }

        public abstract void ResumeCardDetection(RF_CHANNEL channel, bool forced);
    }
#pragma warning restore
}
