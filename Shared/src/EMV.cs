/*
 * Wraps an EMVDevice and turns EMV kernel operations into command frames and device events into
 * public events. Each frame is a command byte, a 0x00 byte and an optional payload, mostly TLV,
 * and passes through emvCommand. emvCommand sends it on the payment-engine path or the plain
 * device path, chosen by PaymentEngine, and drops the first two bytes of the reply. emvEnable
 * probes for the payment engine, so it must run before the flag changes how later frames are sent
 * and laid out. Events from the device reach emvEvent, which merges their tags into alltags
 * through addTagsAdd and raises the matching public event. emvStartTransaction empties that
 * collection and resets the outcome flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Shared
{
	public class EMV
	{
		public const int ALG_EH_ECC = 1;
		public const int ALG_EH_AES256 = 2;
		public const int ALG_EH_IDTECH = 3; // id tech EMV
        public const int ALG_EH_IDTECH_AES128 = 11; // id tech EMV AES128
		public const int ALG_EH_MAGTEK = 4; // magtek EMV
        public const int ALG_EH_MAGTEK_AES128 = 12; // magtek EMV AES128
		public const int ALG_EH_3DES = 5; // 3DES EMV
		public const int ALG_EH_RSA_OAEP = 6; // RSA_OAEP EMV
		public const int ALG_PPAD_3DES_CBC = 7; // 3DES CBC EMV
		public const int ALG_EH_VOLTAGE = 8; // Voltage EMV
		public const int ALG_EH_AES128 = 9;
        public const int ALG_PPAD_DUKPT = 10; // DUKPT EMV
        public const int ALG_TRANSARMOR = 13; // TransArmor

		public const int KEY_AUTHENTICATION = 0;
        
        public const int KEY_EH_AES256_LOADING = 2;
        public const int KEY_EH_AES256_ENCRYPTION1 = 1;
        public const int KEY_EH_AES256_ENCRYPTION2 = 3;
        public const int KEY_EH_AES256_ENCRYPTION3 = 4;

        public const int KEY_EH_AES128_ENCRYPTION1 = 9;
        public const int KEY_EH_AES128_ENCRYPTION2 = 11;
        public const int KEY_EH_AES128_ENCRYPTION3 = 12;
        
        public const int KEY_EH_TMK_AES = 16;

        public const int KEY_EH_DUKPT_MASTER1 = 32;
        public const int KEY_EH_DUKPT_MASTER2 = 33;
        public const int KEY_EH_DUKPT_MASTER3 = 34;

		protected const int emv_load_configuration = 0x01;
		protected const int emv_get_info = 0x02;
		protected const int emv_start_transaction = 0x03;
		protected const int emv_online_response = 0x04;
		protected const int emv_stop_transaction = 0x05;
        protected const int emv_get_tracks = 0x06;
        protected const int emv_get_tags_encrypted = 0x07;
        protected const int emv_get_tags_plain = 0x08;
        protected const int emv_get_torn_log = 0x09;
        protected const int emv_clear_torn_log = 0x0A;
        protected const int emv_clean_torn_log = 0x0B;
        protected const int emv_respond_data_exchange = 0x0C;

        protected const int emv_load_start = 0x51;
        protected const int emv_load_data = 0x52;
        protected const int emv_load_end = 0x53;

		protected const int emv_enable = 0x61;
		protected const int emv_disable = 0x62;

		protected const int emv_debug_on = 0x71;
		protected const int emv_debug_off = 0x72;
        protected const int emv_kernel_checksum = 0x73;
        protected const int emv_test = 0x74;

        protected const int emv_event_online_authorization_request = 0x81;
        protected const int emv_event_user_interface = 0x82;
        protected const int emv_event_transaction_finished = 0x83;
        protected const int emv_event_outcome_data = 0x84;
        protected const int emv_event_data_exchange = 0x85;
        protected const int emv_event_app_selection = 0x86;
        protected const int emv_event_apple_vas = 0x88;
        protected const int emv_event_google_vas = 0x89;

        protected const int emv_event_card_read = 0x8C;

        public const int	CL_UI_STATUS_NOT_READY		= 0x00;
        public const int	CL_UI_STATUS_IDLE			= 0x01;
        public const int	CL_UI_STATUS_READY_TO_READ	= 0x02;
        public const int	CL_UI_STATUS_PROCESSING		= 0x03;
        public const int	CL_UI_STATUS_CARD_READ_SUCCESS = 0x04;
        public const int	CL_UI_STATUS_ERROR_PROCESSING = 0x05;

        public const int	CL_UI_NOT_WORKING				= 0x00;
        public const int	CL_UI_APPROVED					= 0x03;
        public const int	CL_UI_DECLINED					= 0x07;
        public const int	CL_UI_PLEASE_ENTER_PIN			= 0x09;
        public const int	CL_UI_ERROR_PROCESSING			= 0x0F;
        public const int	CL_UI_REMOVE_CARD				= 0x10;
        public const int	CL_UI_IDLE						= 0x14;
        public const int	CL_UI_PRESENT_CARD				= 0x15;
        public const int	CL_UI_PROCESSING				= 0x16;		
        public const int	CL_UI_CARD_READ_OK_REMOVE		= 0x17;		
        public const int	CL_UI_TRY_OTHER_INTERFACE		= 0x18;
        public const int	CL_UI_CARD_COLLISION			= 0x19;
        public const int	CL_UI_SIGN_APPROVED				= 0x1A;
        public const int	CL_UI_ONLINE_AUTHORISATION		= 0x1B;
        public const int	CL_UI_TRY_OTHER_CARD			= 0x1C;
        public const int	CL_UI_INSERT_CARD				= 0x1D;
        public const int	CL_UI_CLEAR_DISPLAY				= 0x1E;
        public const int	CL_UI_SEE_PHONE					= 0x20;
        public const int	CL_UI_PRESENT_CARD_AGAIN		= 0x21;
        public const int	CL_UI_SELECT_APPLICAITON		= 0x8001;
        public const int	CL_UI_DECLINED_PRESENT_OTHER_VISA = 0xF0;
        public const int	CL_UI_SELECT_NEXT				= 0xF1;
        public const int	CL_UI_NA						= 0xFF;

        public const int    STATUS_OK                       = 0x00; 
        public const int    STATUS_NO_DATA                  = 0x08; 
        public const int    STATUS_TIMEOUT                  = 0x09; 
        public const int    STATUS_CANCELLED                = 0x12; 
        public const int    STATUS_CONTACT_OK               = 0x17; 
        public const int    STATUS_CONTACT_FAIL             = 0x18;

        private const int PAY_CONFIG_CHIP = 0;
        private const int PAY_CONFIG_CONTACTLESS = 1;
        private const int PAY_CONFIG_CHIP_CA_KEYS = 2;
        private const int PAY_CONFIG_CL_CA_KEYS = 3;

        /// <summary>
        /// Maps a tag number to the tag number that peProcessConfig writes in its place. Lookup is
        /// by exact value, and only primitive tags are renamed.
        /// </summary>
        private static readonly Dictionary<ulong, ulong> PETable = new Dictionary<ulong, ulong>(){
                    { 0xDFDE, 0xDFC30B },
                    { 0xDFE2, 0xDFC30C },
                    { 0xDFE3, 0xDFC30D },
                    { 0xDFE4, 0xDFC30E },
                    { 0xDFE5, 0xDFC30F },
                    { 0xCFFFFF00, 0xDFC310 },
                    { 0xCFFFFF01, 0xDFC311 },
                    { 0xCFFFFF02, 0xDFC312 },
                    { 0xCFFFFF03, 0xDFC313 },
                    { 0xCFFFFF04, 0xDFC314 },
                    { 0xDFDB, 0xDFC315 },
                    { 0xDFFFDF41, 0xDFC303 },
                    { 0xDFFFDF42, 0xDFC304 },
                    { 0xDFFFDF43, 0xDFC305 },
                    { 0xDFFFDF44, 0xDFC306 },
                    { 0xDFFFDF45, 0xDFC307 },
                    { 0xDFFFDF46, 0xDFC308 },
                    { 0xCFFF8001, 0xDFC309 },
                    { 0xCFFF8002, 0xDFC30A },
                };

		public delegate void TransactionStartedEventHandler();
		public delegate void TransactionApplicationSelection(string[] appList);
		public delegate void TransactionOnlineProcessingEventHandler(byte[] data);
		public delegate void TransactionFinishedEventHandler(int status, byte[] data);
		public delegate void UserInterfaceEventHandler(int code, int status, int holdTime, byte[] tagDF8116);
        public delegate void DataExchangeEventHandler(byte[] data);
        public delegate void DeviceDebugHandler(string log);
        public delegate void EMVEventHandler(byte[] data, int status);

        public enum VASType
        {
            Apple,
            Google
        }
        public delegate void VASDataEventHandler(VASType vasType, byte[] data);
		public event TransactionStartedEventHandler onTransactionStarted;
        public event TransactionApplicationSelection onTransactionApplicationSelection;
		public event TransactionOnlineProcessingEventHandler onTransactionOnlineProcessing;
		public event TransactionFinishedEventHandler onTransactionFinished;
		public event UserInterfaceEventHandler onUserInterfaceUpdated;
        public event DataExchangeEventHandler onDataExchange;
        public event DeviceDebugHandler onDeviceDebug;
        public event VASDataEventHandler onVASData;

		protected object cmdLock = new object();
		private EMVDevice device = null;
		/// <summary>
		/// Selects emvPECommand over emvCommand for every frame. It also adds the interface and
		/// timeout bytes in emvStartTransaction, adds the config-type byte to load headers and
		/// blocks emvSetDebug. emvDetectEngine sets it inside emvEnable, and because it is public a
		/// caller can also set it.
		/// </summary>
		public bool PaymentEngine = false;

        private List<byte[]> dataExchange = null;
        private int dataExchangeIndex = 0;
        /// <summary>
        /// Tags gathered over the current transaction. emvStartTransaction replaces it with a new
        /// list, and the transaction-finished event sends it encoded to onTransactionFinished.
        /// </summary>
        private List<TLV> alltags = new List<TLV>();
       

		/// <summary>
		/// Subscribes at construction, so device events that arrive before any command still reach
		/// emvEvent.
		/// </summary>
		public EMV(EMVDevice device)
		{
			this.device = device;
			device.onEMVEvent += Device_onEMVEvent;
		}

		private void Device_onEMVEvent(byte[] data, int status)
		{
			emvEvent(data, status);
		}

		/// <summary>
		/// The two leading bytes of the reply are removed and only the payload is returned, so
		/// every caller indexes its result from zero. For example, a 6-byte reply yields a 4-byte
		/// array.
		/// </summary>
		protected byte[] emvCommand(byte[] inData, int inLength)
		{
			byte[] resp = null;

			if (PaymentEngine)
				resp = device.emvPECommand(inData, inLength);
			else
				resp = device.emvCommand(inData, inLength);

			byte[] ret = new byte[resp.Length - 2];
			Array.Copy(resp, 2, ret, 0, ret.Length);
			return ret;
		}

		protected void addTagsAdd(byte[] data)
		{
			addTagsAdd(data, false);
		}

		/// <summary>
		/// Merges decoded tags into alltags. The latest value of a tag replaces any earlier one,
		/// except DF8116, F0 and F1, which pile up so that every UI message and outcome record is
		/// kept. Undecodable data is ignored silently. emvStartTransaction starts alltags anew.
		/// </summary>
		protected void addTagsAdd(byte[] data, bool duplicate)
		{
			try
			{
				TLV[] tags = TLV.decodeTags(data);
				foreach (TLV t in tags)
				{
					if (t.tag != 0xDF8116 && t.tag != 0xF0 && t.tag != 0xF1)
					{
						for (int j = 0; j < alltags.Count; j++)
						{
							if (alltags[j].tag == t.tag)
							{
								alltags.RemoveAt(j);
								j--;
							}
						}
					}
					alltags.Add(t);
				}
			}
            catch { }
		}

        /// <summary>
        /// Byte 0 is skipped and the remaining bytes are read as ASCII, so a one-byte buffer gives
        /// an empty log line.
        /// </summary>
        protected void emvDebug(byte[] data)
		{
            string log = Encoding.ASCII.GetString(data, 1, data.Length - 1);
            onDeviceDebug(log);
		}

        /// <summary>
        /// True once an outcome record (F0) has been stored since the last F1 marker. It starts
        /// true, so the first card prompt of a transaction adds a marker.
        /// </summary>
        private bool outcome = true;
        /// <summary>
        /// Event frames put the event id in byte 0, skip byte 1 and carry the payload from byte 2
        /// on. Each id is checked in turn and at most one branch matches. A handler is called only
        /// when something is subscribed to it.
        /// </summary>
        protected void emvEvent(byte[] data, int status)
        {
            int id = data[0];
            byte[] eventData = new byte[data.Length - 2];
            Array.Copy(data, 2, eventData, 0, eventData.Length);

            if (id == emv_event_apple_vas)
            {
                if (onVASData != null)
                {
                    onVASData(VASType.Apple, eventData);
                }
            }

            if (id == emv_event_google_vas)
            {
                if (onVASData != null)
                {
                    onVASData(VASType.Google, eventData);
                }
            }

            // Tags from the authorization request are stored first, so they are part of the final
            // set even if the handler answers with emvSetOnlineResult.
            if (id == emv_event_online_authorization_request)
            {
                addTagsAdd(eventData, false);
                if (onTransactionOnlineProcessing != null)
                    onTransactionOnlineProcessing(eventData);
            }

            if (id == emv_event_user_interface)
            {
                if (eventData.Length != 0)
                {
                    TLV[] tags = TLV.decodeTags(eventData);
                    if (tags != null)
                    {
                        TLV tag = TLV.findLastTag(0xC1, tags);
                        // The first two bytes of the last C1 tag form a big-endian UI code. For
                        // example, bytes 00 15 give 0x15, which is CL_UI_PRESENT_CARD.
                        int code = ((tag.data[0] & 0xFF) << 8) | (tag.data[1] & 0xFF);
                        // When a present-card prompt follows a stored outcome, an empty F1 tag is
                        // appended to alltags as a separator between outcome groups, and the flag
                        // is cleared. The next outcome event sets it again.
                        if((code == CL_UI_PRESENT_CARD || code == CL_UI_PRESENT_CARD_AGAIN) && outcome) {
                            TLV otag = TLV.tlvWithHexString(0xF1, "");
                            addTagsAdd(TLV.encodeTag(otag), false);
                            outcome = false;
                        }

                        // Both values stay -1 when the event has no C2 tag.
                        int uiStatus = -1;
                        int holdTime = -1;
                        tag = TLV.findLastTag(0xC2, tags);
                        if (tag != null)
                        {
                            // Byte 2 of C2 is the status and bytes 5 and 6 are a big-endian hold
                            // time. For example, bytes ... 03 .. .. 01 F4 give status 3 and hold
                            // time 500.
                            uiStatus = (tag.data[2] & 0xFF);
                            holdTime = ((tag.data[5] & 0xFF) << 8) | (tag.data[6] & 0xFF);
                        }

                        byte[] tagDF8116 = null;
                        // DF8116 piles up in alltags instead of replacing earlier copies. Its raw
                        // value is also passed to the UI handler, which gets null when the tag is
                        // absent.
                        tag = TLV.findLastTag(0xDF8116, tags);
                        if (tag != null)
                        {
                            addTagsAdd(TLV.encodeTag(tag), false);
                            tagDF8116 = tag.data;
                        }
                        if (onUserInterfaceUpdated != null)
                            onUserInterfaceUpdated(code, uiStatus, holdTime, tagDF8116);
                    }
                }
            }
            if (id == emv_event_transaction_finished)
            {
                // The final tags are merged before the snapshot is taken. The handler therefore
                // receives every tag gathered since emvStartTransaction, encoded as one TLV byte
                // array, together with the device status.
                addTagsAdd(eventData, false);
                if (onTransactionFinished != null)
                    onTransactionFinished(status, TLV.encodeTags(alltags.ToArray()));
            }
            if (id == emv_event_outcome_data)
            {
                // The whole outcome payload is wrapped in one F0 tag. Because F0 is never
                // replaced, each outcome of a transaction is kept in order.
                TLV otag = TLV.tlvWithData(0xF0, eventData);
                addTagsAdd(TLV.encodeTag(otag), false);
                outcome = true;
            }
            if (id == emv_event_data_exchange)
            {
                if (onDataExchange != null)
                    onDataExchange(eventData);
            }
        }
        /// <summary>
        /// Sends get_info on the payment-engine path. Any exception means no engine, and otherwise
        /// the engine is assumed. The reply content is ignored.
        /// </summary>
        private void emvDetectEngine()
        {
            try
            {
                List<byte> inData = new List<byte>();
                inData.Add(emv_get_info);
                inData.Add(0x00);
                device.emvPECommand(inData.ToArray(), inData.Count);

                PaymentEngine = true;
            }
            catch
            {
                PaymentEngine = false;
            }
        }
        /// <summary>
        /// Detection runs first, so this enable frame and all later frames use the path the probe
        /// found.
        /// </summary>
        public void emvEnable()
        {
            emvDetectEngine();

            List<byte> inData = new List<byte>();
            inData.Add(emv_enable);
            inData.Add(0x00);
            emvCommand(inData.ToArray(), inData.Count);
        }

        /// <summary>
        /// Any exception from the device is swallowed, so callers get no sign that disabling
        /// failed.
        /// </summary>
        public void emvDisable()
        {
            try
            {
                List<byte> inData = new List<byte>();
                inData.Add(emv_disable);
                inData.Add(0x00);
                emvCommand(inData.ToArray(), inData.Count);
            }
            catch (Exception)
            {
            }
        }

        public static int TAG_FORMAT_SYBEDOR = 1;
        /// <summary>
        /// The four version numbers and their hex strings come from tags C1 to C4 of the get_info
        /// reply through cv. Tags keeps the full decoded reply.
        /// </summary>
        public class EMVInfo
        {
            public TLV[] Tags;
            public uint ContactlessConfigurationVersion;
            public uint ContactConfigurationVersion;
            public uint ContactlessCAPKVersion;
            public uint ContactCAPKVersion;

            public string ContactlessConfigurationVersionHexString;
            public string ContactConfigurationVersionHexString;
            public string ContactlessCAPKVersionHexString;
            public string ContactCAPKVersionHexString;
        }

        public static int KEY_TYPE_AES128_ECB = 1;
        public static int KEY_TYPE_AES128_CBC = 2;
        public static int KEY_TYPE_AES256_ECB = 3;
        public static int KEY_TYPE_AES256_CBC = 4;
        public static int KEY_TYPE_3DES_ECB = 5;
        public static int KEY_TYPE_3DES_CBC = 6;
        public static int KEY_TYPE_DUKPT_3DES_ECB = 7;
        public static int KEY_TYPE_DUKPT_3DES_CBC = 8;
        public static int KEY_TYPE_DUKPT_AES128_ECB = 9;
        public static int KEY_TYPE_DUKPT_AES128_CBC = 10;

        /// <summary>
        /// Takes the first matching tag and reads its first four bytes as a big-endian number, so
        /// the tag needs at least four bytes. For example, 01 02 03 04 gives 0x01020304. verstr
        /// gets Utils.HexToString of the whole value. A missing tag gives 0 and an empty string.
        /// </summary>
        internal static uint cv(TLV[] tags, uint tag, out string verstr)
        {
            verstr = "";
            TLV ctag = TLV.findFirstTag(tag, tags);
            if (ctag != null)
            {
                verstr = Utils.HexToString(ctag.data);
                return ((uint)ctag.data[0] << 24) | ((uint)ctag.data[1] << 16) | ((uint)ctag.data[2] << 8) | ctag.data[3];
            }
            return 0;
        }

        public EMVInfo emvGetInfo()
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_get_info);
            inData.Add(0x00);

            EMVInfo info = new EMVInfo();
            byte[] result = emvCommand(inData.ToArray(), inData.Count);
            info.Tags = TLV.decodeTags(result);
            // C1 and C2 carry the contactless and contact configuration versions, and C3 and C4
            // the contactless and contact CA public key versions.
            info.ContactlessConfigurationVersion = cv(info.Tags, 0xC1, out info.ContactlessConfigurationVersionHexString);
            info.ContactConfigurationVersion = cv(info.Tags, 0xC2, out info.ContactConfigurationVersionHexString);
            info.ContactlessCAPKVersion = cv(info.Tags, 0xC3, out info.ContactlessCAPKVersionHexString);
            info.ContactCAPKVersion = cv(info.Tags, 0xC4, out info.ContactCAPKVersionHexString);

            return info;
        }

        public void emvSetTransactionType(int type, int amount, int currencyCode)
        {

        }

        /// <summary>
        /// The tag collection and the outcome flag are reset before the start frame is sent. Events
        /// for this transaction therefore never mix with the previous one.
        /// </summary>
        public void emvStartTransaction(int interfaces, int timeout, int flags, byte[] initData)
        {
            alltags = new List<TLV>();

            outcome = true;

            List<byte> inData = new List<byte>();
            inData.Add(emv_start_transaction);
            inData.Add(0x00);
            if (PaymentEngine)
            {
                // Only the low byte of interfaces and of timeout is sent. For example, a timeout
                // of 300 arrives as 44.
                inData.Add((byte)interfaces);
                inData.Add((byte)timeout);
            }

            if (transactionData != null)
                inData.AddRange(transactionData);

            if (initData != null)
                inData.AddRange(initData);

            try
            {
                emvCommand(inData.ToArray(), inData.Count);
            }
            catch (PinpadException ex)
            {
                if (ex.nativeCode == 44)
                {
                    ThreadPool.QueueUserWorkItem(delegate (object a)
                    {
                    }, null);
                }
                else
                {
                    throw;
                }
            }
        }

        private byte[] transactionData = null;

        /// <summary>
        /// Failures of the stop frame are swallowed, so cancelling never throws.
        /// </summary>
        public void emvCancelTransaction()
        {
            try
            {
                List<byte> inData = new List<byte>();
                inData.Add(emv_stop_transaction);
                inData.Add(0x00);

                emvCommand(inData.ToArray(), inData.Count);
            }
            catch (Exception)
            {
            }
        }

        public void emvSelectApplication(int index)
        {
        }

        /// <summary>
        /// The frame is the command and a 0x00 byte, followed by the caller's response bytes when
        /// data is not null.
        /// </summary>
        public void emvSetOnlineResult(byte[] data)
        {

            List<byte> inData = new List<byte>();
            inData.Add(emv_online_response);
            inData.Add(0x00);
            if (data != null)
                inData.AddRange(data);

            emvCommand(inData.ToArray(), inData.Count);
        }

        private object dbglock = new object();
        private bool debugEnabled = false;

        /// <summary>
        /// Has no effect on the payment-engine path, where neither debugEnabled nor the device
        /// changes. The file flag is not used.
        /// </summary>
        public void emvSetDebug(bool on, bool file)
        {
            if (!PaymentEngine)
            {
                debugEnabled = on;
                List<byte> inData = new List<byte>();
                inData.Add((byte)(on ? emv_debug_on : emv_debug_off));
                inData.Add(0x00);
                emvCommand(inData.ToArray(), inData.Count);
            }
        }

        /// <summary>
        /// Appends CRLF before raising onDeviceDebug.
        /// </summary>
        public void debug(string line)
        {
            line += "\r\n";
            onDeviceDebug(line);
        }
 
        public byte[] emvGetTracks(int format, int keyID)
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_get_tracks);
            inData.Add(0x00);

            // Each parameter is sent as a 4-byte integer TLV: C1 is the format, C2 the key id, and
            // C3 a fixed value.
            List<TLV> tags = new List<TLV>();
            tags.Add(TLV.tlvWithInt(0xC1, format, 4));
            tags.Add(TLV.tlvWithInt(0xC2, keyID, 4));
            tags.Add(TLV.tlvWithInt(0xC3, 0x123456, 4));

            inData.AddRange(TLV.encodeTags(tags.ToArray()));

            return emvCommand(inData.ToArray(), inData.Count);
        }

        public byte[] emvGetTagsEncrypted(int format, int keyType, int keyID, byte[] tagList)
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_get_tags_encrypted);
            inData.Add(0x00);

            List<TLV> tags = new List<TLV>();
            tags.Add(TLV.tlvWithInt(0xC1, format, 4));
            // C2 packs the key type above bit 10 and the key id below it. For example, key type 3
            // and key id 5 give (3 << 10) | 5 = 0xC05. Key ids must stay within 0 to 1023 or they
            // overlap the type bits.
            tags.Add(TLV.tlvWithInt(0xC2, (keyType << 10) | keyID, 4));
            tags.Add(TLV.tlvWithData(0xC3, tagList));
            tags.Add(TLV.tlvWithInt(0xC4, 0x12345678, 4));

            inData.AddRange(TLV.encodeTags(tags.ToArray()));

            return emvCommand(inData.ToArray(), inData.Count);
        }
        /// <summary>
        /// Only the C3 tag list is sent, with no format or key tags.
        /// </summary>
        public byte[] emvGetTagsPlain(byte[] tagList)
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_get_tags_plain);
            inData.Add(0x00);

            List<TLV> tags = new List<TLV>();
            tags.Add(TLV.tlvWithData(0xC3, tagList));

            inData.AddRange(TLV.encodeTags(tags.ToArray()));

            return emvCommand(inData.ToArray(), inData.Count);
        }

        /// <summary>
        /// Loads data in three steps: a start frame of the header plus the 4-byte big-endian data
        /// length, then data frames, then an end frame. Each data frame carries up to 1022 bytes
        /// after its two-byte prefix. For example, 2500 bytes go out as 1022, 1022 and 456. Empty
        /// data sends only the start and end frames.
        /// </summary>
        private void emvLoadData(byte[] header, byte[] data)
        {
            int maxLen = 1024;
            List<byte> inData = new List<byte>();
            inData.AddRange(header);
            inData.AddRange(new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)(data.Length) });
            emvCommand(inData.ToArray(), inData.Count);

            // The buffer is reused for each chunk. Only len + 2 bytes are passed as the frame
            // length, so bytes left over from a longer earlier chunk are not counted.
            byte[] inData2 = new byte[maxLen];
            inData2[0] = emv_load_data;
            inData2[1] = 0x00;

            for (int index = 0; index < data.Length;)
            {
                int len = Math.Min(data.Length - index, maxLen - 2);
                Array.Copy(data, index, inData2, 2, len);

                emvCommand(inData2, len + 2);

                index += len;
            }

            byte[] endFrame = new byte[] { emv_load_end, 0x00 };
            emvCommand(endFrame, endFrame.Length);
        }

        /// <summary>
        /// Sends the whole configuration in one frame with no type marker. type is not part of the
        /// frame, so contact and contactless data are told apart only by their content.
        /// </summary>
        private void _emvLoadConfiguration(int type, byte[] configuration)
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_load_configuration);
            inData.Add(0x00);
            inData.AddRange(configuration);

            emvCommand(inData.ToArray(), inData.Count);
        }

        /// <summary>
        /// Walks the TLV tree recursively. Constructed tags get their children processed and
        /// re-encoded as their new value, and primitive tags are renamed through PETable. The
        /// decoded TLV objects are changed in place before each is encoded into the result. Data
        /// that does not decode throws.
        /// </summary>
        private byte[] peProcessConfig(byte[] configuration)
        {
            List<byte> inData = new List<byte>();

            TLV[] tlv = TLV.decodeTags(configuration);
            if (tlv == null) throw new Exception("kur");

            foreach (TLV tag in tlv)
            {
                if (tag.IsConstructed)
                {
                    tag.data = peProcessConfig(tag.data);
                }
                else
                {
                    if (PETable.ContainsKey(tag.tag)) tag.tag = PETable[tag.tag];
                }
                inData.AddRange(TLV.encodeTag(tag));
            }
            return inData.ToArray();
        }
        public void emvLoadContactlessConfiguration(byte[] configuration)
		{
			if (PaymentEngine)
			{
				// On the payment engine, the third header byte tells the loader which
				// configuration set is being sent.
				byte[] header = new byte[] { emv_load_start, 0x00, PAY_CONFIG_CONTACTLESS };

				emvLoadData(header, configuration);
            }
            else
            {
                _emvLoadConfiguration(0, configuration);
            }
		}

		public void emvLoadContactConfiguration(byte[] configuration)
		{
            if (PaymentEngine)
			{
				byte[] header = new byte[] { emv_load_start, 0x00, PAY_CONFIG_CHIP };

				emvLoadData(header, configuration);
            }
            else
            {
                _emvLoadConfiguration(0, configuration);
            }
		}


		public void emvLoadContactCAPK(byte[] data)
		{
            if (PaymentEngine)
            {
				byte[] header = new byte[] { emv_load_start, 0x00, PAY_CONFIG_CHIP_CA_KEYS };

				emvLoadData(header, data);
			}
			else
			{
				// Without the payment engine, the start header has no type byte, so contact and
				// contactless key data use the same header.
				byte[] header = new byte[] { emv_load_start, 0x00 };
				emvLoadData(header, data);
			}
		}

		public void emvLoadContactlessCAPK(byte[] data)
		{
            if (PaymentEngine)
            {
				byte[] header = new byte[] { emv_load_start, 0x00, PAY_CONFIG_CL_CA_KEYS };

				emvLoadData(header, data);
			}
            else
            {
				byte[] header = new byte[] { emv_load_start, 0x00 };
				emvLoadData(header, data);
            }
		}
        /// <summary>
        /// Returns the value of the first decoded tag of the reply.
        /// </summary>
        public byte[] emvGetKernelChecksum()
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_kernel_checksum);
            inData.Add(0x00);
            byte[] resp = emvCommand(inData.ToArray(), inData.Count);
            TLV[] tags = TLV.decodeTags(resp);
            return tags[0].data;
        }

        public void emvClearTornLogs()
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_clear_torn_log);
            inData.Add(0x00);
            emvCommand(inData.ToArray(), inData.Count);
        }

        /// <summary>
        /// Frame index 0 asks for the log count, which comes back in reply byte 0. Each log is then
        /// fetched with indices 1 to count. A log that does not decode is stored as an empty array,
        /// so list position i matches index i + 1.
        /// </summary>
        private List<TLV[]> _emvGetTornLogs(int command)
        {
            List<TLV[]> res = new List<TLV[]>();
            List<byte> inData = new List<byte>();
            inData.Add((byte)command);
            inData.Add(0x00);
            inData.Add(0x00);
            byte[] resp;
            resp = emvCommand(inData.ToArray(), inData.Count);
            int logs = resp[0];
            for (int i = 0; i < logs; i++)
            {
                inData.Clear();
                inData.Add((byte)command);
                inData.Add(0x00);
                inData.Add((byte)(i + 1));
                resp = emvCommand(inData.ToArray(), inData.Count);
                TLV[] log = TLV.decodeTags(resp);
                if (log == null) log = new TLV[0];
                res.Add(log);
            }
            return res;
        }

        /// <summary>
        /// Same fetch loop as emvCleanTornLogs; only the command byte differs.
        /// </summary>
        public List<TLV[]> emvGetTornLogs()
        {
            return _emvGetTornLogs(emv_get_torn_log);
        }

        public List<TLV[]> emvCleanTornLogs()
        {
            return _emvGetTornLogs(emv_clean_torn_log);
        }

        /// <summary>
        /// Sends the caller's reply to a data-exchange event, which reaches callers through
        /// onDataExchange. Null data sends just the command and 0x00.
        /// </summary>
        public void emvRespondDataExchange(byte[] data)
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_respond_data_exchange);
            inData.Add(0x00);
            if (data != null)
                inData.AddRange(data);
            emvCommand(inData.ToArray(), inData.Count);
        }
        public void emvTest()
        {
            List<byte> inData = new List<byte>();
            inData.Add(emv_test);
            inData.Add(0x00);
            emvCommand(inData.ToArray(), inData.Count);
        }
	}
}
