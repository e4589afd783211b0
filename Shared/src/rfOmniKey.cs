/*
 * Sends CCID messages to a USB reader and turns slot-change notifications into card-detected
 * events. ccidWriteToDevice builds each message, passes it to OmniKeyDevice._omniKeyWrite, takes
 * the reply from that call's return value and accepts only a DataBlock reply. checkEvents handles
 * a notification in several steps: it decodes the slot bitmap, powers up each newly filled slot,
 * reads the card's standard and name from the ATR, gets the UID through iClassAPDU with GET DATA,
 * records the slot, and raises onCardDetected. ccidSequence, initComplete, cardPresent and
 * cardSlotByChannel are static, so every instance shares them, and checkEvents does nothing until
 * initComplete is true.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Talks CCID to a USB smart-card reader through the device and turns slot-change notifications
    /// into card-detected events.
    /// </summary>
    internal class rfOmniKey
    {
        private const int OMNIKEY_TIMEOUT = 1000;

        /// <summary>
        /// Holds one parsed reply: status, error and level are header bytes 7, 8 and 9, and data is
        /// the payload copied from byte 10 onward, with length taken from header bytes 1-4.
        /// </summary>
        private struct CCID
        {
            public int status;
            public int error;
            public int level;
            public byte[] data;
            public int length;
        }


        // CCID command codes
        private const int PC_to_RDR_IccPowerOn = 0x62;
        private const int PC_to_RDR_IccPowerOff = 0x63;
        private const int PC_to_RDR_GetSlotStatus = 0x65;
        private const int PC_to_RDR_XfrBlock = 0x6F;
        private const int PC_to_RDR_GetParameters = 0x6C;
        private const int PC_to_RDR_ResetParameters = 0x6D;
        private const int PC_to_RDR_SetParameters = 0x61;
        private const int PC_to_RDR_Escape = 0x6B;
        private const int PC_to_RDR_IccClock = 0x6E;
        private const int PC_to_RDR_T0APDU = 0x6A;
        private const int PC_to_RDR_Secure = 0x69;
        private const int PC_to_RDR_Mechanical = 0x71;
        private const int PC_to_RDR_Abort = 0x72;
        private const int PC_to_RDR_SetDataRateAndClockFrequency = 0x73;

        // CCID response codes
        private const int RDR_to_PC_DataBlock = 0x80;
        /// <summary>
        /// ccidWriteToDevice accepts only RDR_to_PC_DataBlock. A reply with any of these other type
        /// codes makes it throw.
        /// </summary>
        private const int RDR_to_PC_SlotStatus = 0x81;
        private const int RDR_to_PC_Parameters = 0x82;
        private const int RDR_to_PC_Escape = 0x83;
        private const int RDR_to_PC_DataRateAndClockFrequency = 0x84;

        /// <summary>
        /// checkEvents reads one ATR byte and casts it to this enum. A value that matches no
        /// member, such as 0x04, passes through the channel switch unchanged, so the card keeps the
        /// defaults ISO1443A and UNKNOWN.
        /// </summary>
        private enum PCSC_CARD_TYPE
        {
            ISO_14443_A_1 = 0x01,
            ISO_14443_A_2 = 0x02,
            ISO_14443_A_3 = 0x03,
            ISO_14443_B_1 = 0x05,
            ISO_14443_B_2 = 0x06,
            ISO_14443_B_3 = 0x07,
            ISO_15693_1 = 0x09,
            ISO_15693_2 = 0x0a,
            ISO_15693_3 = 0x0b,
            ISO_15693_4 = 0x0c,
            ISO_CONTACT_7816_I = 0x0d,
            ISO_CONTACT_7816_EXTI = 0x0e,
            ISO_CONTACT_7816_2WBP = 0x0f,
            ISO_CONTACT_7816_3WBP = 0x10,
            FELICA = 0x11,
            LFC_CONTACTLESS = 0x40
        }

        /// <summary>
        /// checkEvents reads this as a 16-bit big-endian value from the ATR. Only some members
        /// change card.type in the second switch there.
        /// </summary>
        private enum PCSC_CARD_NAME
        {
            Mifare_Standard_1K = 0x01,
            Mifare_Standard_4K = 0x02,
            Mifare_Ultra_light = 0x03,
            SLE55R_X_XXX = 0x04,
            SR176 = 0x06,
            SRI_X4K = 0x07,
            AT88RF020 = 0x08,
            AT88SC0204CRF = 0x09,
            AT88SC0808CRF = 0x0A,
            AT88SC1616CRF = 0x0B,
            AT88SC3216CRF = 0x0C,
            AT88SC6416CRF = 0x0D,
            SRF55V10P = 0x0E,
            SRF55V02P = 0x0F,
            SRF55V10S = 0x10,
            SRF55V02S = 0x11,
            TAG_IT = 0x12,
            LRI512 = 0x13,
            ICODESLI = 0x14,
            TEMPSENS = 0x15,
            I_CODE1 = 0x16,
            PicoPass_2K = 0x17,
            PicoPass_2KS = 0x18,
            PicoPass_16K = 0x19,
            PicoPass_16Ks = 0x1A,
            PicoPass_16K_8x2_ = 0x1B,
            PicoPass_16KS_8x2_ = 0x1C,
            PicoPass_32KS_16_16_ = 0x1D,
            PicoPass_32KS_16_8x2_ = 0x1E,
            PicoPass_32KS_8x2_16_ = 0x1F,
            PicoPass_32KS_8x2_8x2_ = 0x20,
            LRI64 = 0x21,
            I_CODE_UID = 0x22,
            I_CODE_EPC = 0x23,
            LRI12 = 0x24,
            LRI128 = 0x25,
            Mifare_Mini = 0x26,
            my_d_move_SLE_66R01P_ = 0x27,
            my_d_NFC_SLE_66RxxP_ = 0x28,
            my_d_proximity_2_SLE_66RxxS_ = 0x29,
            my_d_proximity_enhanced_SLE_55RxxE_ = 0x2A,
            my_d_light_SRF_55V01P_ = 0x2B,
            PJM_Stack_Tag_SRF_66V10ST_ = 0x2C,
            PJM_Item_Tag_SRF_66V10IT_ = 0x2D,
            PJM_Light_SRF_66V01ST_ = 0x2E,
            Jewel_Tag = 0x2F,
            Topaz_NFC_Tag = 0x30,
            AT88SC0104CRF = 0x31,
            AT88SC0404CRF = 0x32,
            AT88RF01C = 0x33,
            AT88_RF04C = 0x34,
            i_Code_SL2 = 0x35,
            MIFARE_Plus_SL1_2K = 0x36,
            MIFARE_Plus_SL1_4K = 0x37,
            MIFARE_Plus_SL2_2K = 0x38,
            MIFARE_Plus_SL2_4K = 0x39,
            MIFARE_Ultralight_C = 0x3A,
            FeliCa = 0x3B,
            Melexis_Sensor_Tag_MLX90129_ = 0x3C,
            MIFARE_Ultralight_EV1 = 0x3D
        }

        /// <summary>
        /// Raised from checkEvents, after the UID has been read, on whatever thread called
        /// checkEvents. It is checked for null first, so having no subscriber is allowed.
        /// </summary>
        public event RF.RFCardDetectedEventHandler onCardDetected;

        /// <summary>
        /// All CCID traffic goes through this device. The constructor only stores it and subscribes
        /// to nothing.
        /// </summary>
        private OmniKeyDevice device = null;
        public rfOmniKey(OmniKeyDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Post-incremented once per message, starting at 0. The int keeps counting, and only its
        /// low byte goes into the header.
        /// </summary>
        private static int ccidSequence = 0;

        /// <summary>
        /// Maps the low 7 bits of a CCID slot error to this driver's negative result codes.
        /// Unlisted codes give -1 and zero stays 0.
        /// </summary>
        private static int translateError(int error)
        {
            // Only the low 7 bits are compared, so 0x81 and 0x01 both give -3. Codes 8 and 12-127
            // give -1. Several codes share a result: 1 and 6 give -3, and 2, 10 and 11 give -9.
            switch (error & 0x7F)
            {
                case 0: return 0;
                case 1: return -3;
                case 2: return -9;
                case 3: return -20;
                case 4: return -19;
                case 5: return -16;
                case 6: return -3;
                case 7: return -17;
                case 9: return -6;
                case 10: return -9;
                case 11: return -9;
            }
            return -1;
        }

        /// <summary>
        /// The CCID header is 10 bytes: message type, 4-byte little-endian length, slot, sequence,
        /// and 3 command-specific bytes. The sequence is static, so it is shared by all instances,
        /// and the byte cast wraps it at 256.
        /// </summary>
        private CCID ccidWriteToDevice(int command, int slot, byte[] data)
        {
            // A null or empty data array gives length 0, and then the message is the 10-byte
            // header alone.
            int dataLength = data != null ? data.Length : 0;
            List<byte> packet = new List<byte>();
            packet.Add((byte)command);
            // Length bytes go out low byte first. Example: a 5-byte APDU gives 05 00 00 00.
            packet.Add((byte)dataLength);
            packet.Add((byte)(dataLength >> 8));
            packet.Add((byte)(dataLength >> 16));
            packet.Add((byte)(dataLength >> 24));
            // Only the low 8 bits of slot are kept.
            packet.Add((byte)slot);
            packet.Add((byte)(ccidSequence++));
            /* the following 3 bytes depend on the command: 
             * see description in the CCID spec section 6.1
             * we set them to 0 */
            packet.Add((byte)0);
            packet.Add((byte)0);
            packet.Add((byte)0);
            // An empty array adds nothing, the same as null.
            if (data != null && dataLength > 0)
            {
                packet.AddRange(data);
            }
            // This call blocks until the reply comes back. The reply is the return value, so this
            // method has no separate receive path.
            byte[] reply = device._omniKeyWrite(packet.ToArray());
            CCID result;
            result = new CCID();
            // The reply must hold at least a full header and be a DataBlock. Any other reply type
            // throws.
            if (reply.Length < 10)
                throw new Exception("Omnikey return data length invalid: " + reply.Length.ToString());
            if (reply[0] != RDR_to_PC_DataBlock)
                throw new Exception("Omnikey return data invalid: " + reply[0].ToString());

            // These three bytes are stored as read. Nothing in this method throws on a nonzero
            // status or error.
            result.status = reply[7];
            result.error = reply[8];
            result.level = reply[9];

            // The length is little-endian. Example: 02 00 00 00 is 2 bytes of data, and the reply
            // must then be at least 12 bytes long.
            int length = reply[1] | reply[2] << 8 | reply[3] << 16 | reply[4] << 24;
            if (reply.Length < length + 10) throw new Exception("Omnikey return data length invalid: " + reply.Length.ToString());
            result.length = length;
            result.data = new byte[length];
            // Exactly length bytes are copied, so any bytes past length + 10 in the reply are left
            // out.
            Array.Copy(reply, 10, result.data, 0, length);
            return result;
        }

        /// <summary>
        /// The last two reply bytes are the status word, read big-endian and not included in the
        /// returned data. Example: reply ... 90 00 gives status 0x9000. The reply needs at least 2
        /// data bytes.
        /// </summary>
        private byte[] iClassAPDU(int slot, byte[] apdu, out short status)
        {
            status = 0x00;
            // The APDU goes unchanged to the given slot as the XfrBlock payload.
            CCID reply = ccidWriteToDevice(PC_to_RDR_XfrBlock, slot, apdu);
            // Example: 6 reply bytes give a 4-byte response plus 2 status bytes. With fewer than 2
            // bytes, dataLength is negative and creating the array throws.
            int dataLength = reply.length - 2;
            byte[] response = new byte[dataLength];
            Array.Copy(reply.data, response, dataLength);
            // The cast to short makes words of 0x8000 and above negative. Example: 90 00 gives
            // 0x9000, which is stored as -28672.
            status = (short)(reply.data[dataLength] << 8 | reply.data[dataLength + 1]);
            return response;
        }

        /*************************************************************/
        /// device polling
        /*************************************************************/

        private static bool initComplete = false;
        /// <summary>
        /// Indexed by slot number. An entry becomes true once a card in that slot has been powered
        /// and its UID read, and false when the slot reports removal.
        /// </summary>
        private static bool[] cardPresent = new bool[10];
        /// <summary>
        /// Indexed by the RF_CHANNEL value cast to int. Each entry holds the last slot in which a
        /// card on that channel was found.
        /// </summary>
        private static int[] cardSlotByChannel = new int[128];

        /// <summary>
        /// Handles a slot-change notification: tag 0x50 followed by 1 or 2 bitmap bytes. Before
        /// initComplete is set, nothing is handled. The returned length always equals the input
        /// length.
        /// </summary>
        private int checkEvents(byte[] buffer, int length)
        {
            // Returning the input length here means the whole buffer counts as handled, even
            // though it was skipped.
            if (!initComplete) return length;
            // A length of 2 or 3 means a tag followed by 1 or 2 bitmap bytes. Any other length, or
            // a first byte other than 0x50, falls through and returns length unchanged.
            if ((length == 2 || length == 3) && (buffer[0] == 0x50))
            {
                // With at most two bitmap bytes, x fits in 16 bits.
                int x = 0;
                int i = 1;
                // Builds the bitmap big-endian from the bytes after the tag. Example: 50 03 gives
                // x = 3.
                for (; i < length; i++)
                {
                    x <<= 8;
                    x |= buffer[i];
                }

                // Each slot uses two adjacent bits. The lower bit (present) is presence and the
                // higher bit (changed) is "changed". Example: x = 3 means slot 0 changed and now
                // holds a card.
                int slot = 0;
                // Each pass uses two bits, so the loop makes 16 passes over bits 0-31. Only bits
                // 0-15 can be set, which means only card slots 0-7 can show changes. Example: 50
                // 0C 00 gives x = 0x0C00, and the pass where slot is 10 finds card_slot 5 present
                // and changed.
                while (slot < 32)
                {
                    // card_slot is computed before slot is incremented twice, so it equals the
                    // index of the slot's presence bit divided by 2.
                    int card_slot = slot / 2;
                    bool present = (x & (1 << slot++)) != 0;
                    bool changed = (x & (1 << slot++)) != 0;

                    if (changed) /* changed */
                    {

                        if (present) /*new card detected */
                        {
                            // RFRC663 passes itself as this constructor argument, but this path
                            // passes null.
                            RFCard card = new ISO14443Card(null);

                            // These defaults remain when the ATR has 4 or fewer historical bytes,
                            // or when it names a contact standard or an unlisted one.
                            card.channel = RF_CHANNEL.ISO1443A;
                            card.type = RF_CARD.UNKNOWN;

                            // Powering on the slot returns the card's ATR as data.
                            CCID ccid = ccidWriteToDevice(PC_to_RDR_IccPowerOn, card_slot, null);

                            // The power-on status and error are not checked here, so the ATR is
                            // whatever data came back.
                            byte[] atr = ccid.data;
                            // The low nibble of ATR byte 1 is the historical byte count. Parsing
                            // assumes a fixed ATR layout.
                            int currentATRIndex = 1;
                            // Example: a second ATR byte of 0x8F gives 15 historical bytes. That
                            // is more than 4, so type and name are parsed.
                            int atrDataLength = atr[currentATRIndex++] & 0x0F;

                            // skip the init header, T0 and TD1
                            currentATRIndex += 2;

                            // 0 is not a defined member. It is only a starting value, and it is
                            // replaced before it is used.
                            PCSC_CARD_TYPE card_type = 0;
                            int card_name = 0;
                            // With more than 4 historical bytes, the standard is read at ATR index
                            // 12 and the card name at indexes 13-14 (big-endian). The index steps
                            // are 2 + 2 + 8 = 12.
                            if (atrDataLength > 4)
                            {
                                // skip historical bytes 3-10
                                currentATRIndex += 8;

                                card_type = (PCSC_CARD_TYPE)atr[currentATRIndex++];
                                // Example: name bytes 00 01 give 0x0001, which is
                                // Mifare_Standard_1K, so the type becomes MIFARE_CLASSIC_1K.
                                card_name = (atr[currentATRIndex] << 8) | atr[currentATRIndex + 1];
                                currentATRIndex += 2;

                                // Only card.channel is set here. The name switch below changes
                                // type alone, so the channel always comes from this standard byte
                                // or from the default.
                                switch (card_type)
                                {
                                    case PCSC_CARD_TYPE.ISO_14443_A_1:
                                    case PCSC_CARD_TYPE.ISO_14443_A_2:
                                    case PCSC_CARD_TYPE.ISO_14443_A_3:
                                        card.channel = RF_CHANNEL.ISO1443A;
                                        card.type = RF_CARD.ISO14443A;
                                        break;
                                    case PCSC_CARD_TYPE.ISO_14443_B_1:
                                    case PCSC_CARD_TYPE.ISO_14443_B_2:
                                    case PCSC_CARD_TYPE.ISO_14443_B_3:
                                        card.channel = RF_CHANNEL.ISO1443B;
                                        card.type = RF_CARD.ISO14443B;
                                        break;
                                    case PCSC_CARD_TYPE.ISO_15693_1:
                                    case PCSC_CARD_TYPE.ISO_15693_2:
                                    case PCSC_CARD_TYPE.ISO_15693_3:
                                    case PCSC_CARD_TYPE.ISO_15693_4:
                                        card.channel = RF_CHANNEL.ISO15693;
                                        card.type = RF_CARD.ISO15693;
                                        break;
                                    // The four contact standards leave both defaults unchanged, so
                                    // such a card is reported as ISO1443A and UNKNOWN unless the
                                    // name switch below sets a type.
                                    case PCSC_CARD_TYPE.ISO_CONTACT_7816_I:
                                    case PCSC_CARD_TYPE.ISO_CONTACT_7816_EXTI:
                                    case PCSC_CARD_TYPE.ISO_CONTACT_7816_2WBP:
                                    case PCSC_CARD_TYPE.ISO_CONTACT_7816_3WBP:
                                        break;
                                    case PCSC_CARD_TYPE.FELICA:
                                        card.channel = RF_CHANNEL.FELICA;
                                        card.type = RF_CARD.FELICA;
                                        break;
                                    case PCSC_CARD_TYPE.LFC_CONTACTLESS:
                                        card.channel = RF_CHANNEL.LFC;
                                        card.type = RF_CARD.LFC;
                                        break;
                                }

                                // A recognised name overrides the type taken from the standard.
                                // Unlisted names keep the type set by the first switch.
                                switch ((PCSC_CARD_NAME)card_name)
                                {
                                    case PCSC_CARD_NAME.Mifare_Standard_1K:
                                        card.type = RF_CARD.MIFARE_CLASSIC_1K;
                                        break;
                                    case PCSC_CARD_NAME.Mifare_Standard_4K:
                                        card.type = RF_CARD.MIFARE_CLASSIC_4K;
                                        break;
                                    case PCSC_CARD_NAME.Mifare_Ultra_light:
                                        card.type = RF_CARD.MIFARE_ULTRALIGHT;
                                        break;
                                    // These empty cases and any unlisted value keep the type from
                                    // the standard switch above.
                                    case PCSC_CARD_NAME.SLE55R_X_XXX:
                                        break;
                                    case PCSC_CARD_NAME.SR176:
                                        break;
                                    case PCSC_CARD_NAME.SRI_X4K:
                                        card.type = RF_CARD.ST_SRI;
                                        break;
                                    case PCSC_CARD_NAME.AT88RF020:
                                        break;
                                    case PCSC_CARD_NAME.AT88SC0204CRF:
                                        break;
                                    case PCSC_CARD_NAME.AT88SC0808CRF:
                                        break;
                                    case PCSC_CARD_NAME.AT88SC1616CRF:
                                        break;
                                    case PCSC_CARD_NAME.AT88SC3216CRF:
                                        break;
                                    case PCSC_CARD_NAME.AT88SC6416CRF:
                                        break;
                                    case PCSC_CARD_NAME.SRF55V10P:
                                        break;
                                    case PCSC_CARD_NAME.SRF55V02P:
                                        break;
                                    case PCSC_CARD_NAME.SRF55V10S:
                                        break;
                                    case PCSC_CARD_NAME.SRF55V02S:
                                        break;
                                    case PCSC_CARD_NAME.TAG_IT:
                                        break;
                                    case PCSC_CARD_NAME.LRI512:
                                        break;
                                    case PCSC_CARD_NAME.ICODESLI:
                                        // Only the type changes here. The channel stays as the
                                        // standard byte set it.
                                        card.type = RF_CARD.ISO15693;
                                        break;
                                    case PCSC_CARD_NAME.TEMPSENS:
                                        break;
                                    case PCSC_CARD_NAME.I_CODE1:
                                    // I_CODE1 and every PicoPass name share one result, the
                                    // ISO15693 type.
                                    case PCSC_CARD_NAME.PicoPass_2K:
                                    case PCSC_CARD_NAME.PicoPass_2KS:
                                    case PCSC_CARD_NAME.PicoPass_16K:
                                    case PCSC_CARD_NAME.PicoPass_16Ks:
                                    case PCSC_CARD_NAME.PicoPass_16K_8x2_:
                                    case PCSC_CARD_NAME.PicoPass_16KS_8x2_:
                                    case PCSC_CARD_NAME.PicoPass_32KS_16_16_:
                                    case PCSC_CARD_NAME.PicoPass_32KS_16_8x2_:
                                    case PCSC_CARD_NAME.PicoPass_32KS_8x2_16_:
                                    case PCSC_CARD_NAME.PicoPass_32KS_8x2_8x2_:
                                        card.type = RF_CARD.ISO15693;
                                        break;
                                    case PCSC_CARD_NAME.LRI64:
                                        break;
                                    case PCSC_CARD_NAME.I_CODE_UID:
                                        card.type = RF_CARD.ISO15693;
                                        break;
                                    case PCSC_CARD_NAME.I_CODE_EPC:
                                        card.type = RF_CARD.ISO15693;
                                        break;
                                    case PCSC_CARD_NAME.LRI12:
                                        break;
                                    case PCSC_CARD_NAME.LRI128:
                                        break;
                                    case PCSC_CARD_NAME.Mifare_Mini:
                                        card.type = RF_CARD.MIFARE_MINI;
                                        break;
                                    case PCSC_CARD_NAME.MIFARE_Plus_SL1_2K:
                                    case PCSC_CARD_NAME.MIFARE_Plus_SL1_4K:
                                    case PCSC_CARD_NAME.MIFARE_Plus_SL2_2K:
                                    case PCSC_CARD_NAME.MIFARE_Plus_SL2_4K:
                                        card.type = RF_CARD.MIFARE_PLUS;
                                        break;
                                    case PCSC_CARD_NAME.MIFARE_Ultralight_C:
                                        card.type = RF_CARD.MIFARE_ULTRALIGHT_C;
                                        break;
                                    case PCSC_CARD_NAME.FeliCa:
                                        card.type = RF_CARD.FELICA;
                                        break;
                                    case PCSC_CARD_NAME.Melexis_Sensor_Tag_MLX90129_:
                                        break;
                                    // The EV1 name is given the same type as plain Ultralight.
                                    case PCSC_CARD_NAME.MIFARE_Ultralight_EV1:
                                        card.type = RF_CARD.MIFARE_ULTRALIGHT;
                                        break;
                                }
                            }

                            // GET DATA with P1 = 0 asks for the card UID. Le = 0 requests the full
                            // length.
                            byte[] cmd = { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
                            short apduStatus;
                            // The UID is all reply data before the two status bytes. apduStatus is
                            // not read after this call.
                            card.UID = iClassAPDU(card_slot, cmd, out apduStatus);
                            // Records which slot serves this channel, so later commands can find
                            // the card by channel.
                            cardSlotByChannel[(int)card.channel] = card_slot;
                            // This is set only once the power-on and the UID read have both
                            // returned. If either throws, the slot's entry and the channel map
                            // stay as they were.
                            cardPresent[card_slot] = true;
                            // Subscribers run on this thread, and checkEvents does not return
                            // until they finish.
                            if (onCardDetected != null) onCardDetected(card);
                        }
                        else
                        {
                            // On removal, only the presence flag is cleared. cardSlotByChannel
                            // keeps its old slot, and no event is raised.
                            cardPresent[card_slot] = false;
                        }
                    }
                }
                // Both exits return the input length unchanged.
                return length;
            }
            return length;
        }
    }
}
