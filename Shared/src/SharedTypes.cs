/*
 * Declares enums, a delegate and device interfaces used across the program: EMV interface flags
 * and tag numbers, transaction and certificate-slot codes, serial-line settings, barcode
 * symbologies, and the lists of device features and tests. Most enums give every member an
 * explicit number, so those values stay fixed if members are reordered. The barcode-engine,
 * feature and test lists are numbered implicitly from zero, so their declaration order fixes their
 * values. The interfaces describe each reader or engine's link as byte-array calls, with events
 * for incoming data where a device has them.
 */
using System.Windows.Forms;

namespace Shared {
    /// <summary>
    /// Each single interface is one bit, so callers can OR them together: CONTACT | CONTACTLESS
    /// gives 0x03. ALL sets all eight low bits. The enum has no Flags attribute, so ToString on a
    /// combination such as 0x03 prints the number "3" rather than member names.
    /// </summary>
    public enum EMVInterface { EMV_INTERFACE_CONTACT = 0x01, EMV_INTERFACE_CONTACTLESS = 0x02, EMV_INTERFACE_MAGNETIC = 0x04, EMV_INTERFACE_MAGNETIC_MANUAL = 0x08, EMV_INTERFACE_ALL = 0xFF };

    /// <summary>
    /// Each value is a BER tag number held as an integer. Single-byte tags such as 0x81 sit alone,
    /// while two-byte tags start with 0x9F, 0x5F or 0xDF, whose low five bits are all set, meaning
    /// another tag byte follows. 0xDF also carries class bits 11, the private class. Turning a
    /// value back into bytes therefore needs one or two bytes depending on its size.
    /// </summary>
    public enum FENSAZO_TAGS {
        TAG_81_AMOUNT_AUTHORISED = 0x81,
        TAG_9F04_AMOUNT_OTHER = 0x9F04,
        TAG_9A_TRANSACTION_DATE = 0x9A,
        TAG_9F21_TRANSACTION_TIME = 0x9F21,
        TAG_9F06_APPLICATION_IDENTIFIER = 0x9F06,
        TAG_9F1C_TERMINAL_ID = 0x9F1C,
        TAG_9F16_TERMINAL_MERCHANT_ID = 0x9F16,
        TAG_9F26_APPLICATION_CRYPTOGRAM = 0x9F26,
        TAG_5F2A_TERMINAL_CURRENCY_CODE = 0x5F2A,
        TAG_9F41_TRANSACTION_SEQUENCE_COUNTER = 0x9F41,
        TAG_5F20_CARDHOLDER_NAME = 0x5F20,
        TAG_DF00_CARD_SCHEME = 0xDF00,
        TAG_DF01_TRANSACTION_REFERENCE_NUMBER = 0xDF01,
        TAG_DF02_TRANSACTION_AUTHORIZATION_CODE = 0xDF02,
        TAG_DF03_TRANSACTION_REFERENCE = 0xDF03,
        TAG_DF04_SECONDARY_AMOUNT = 0xDF04,
        TAG_DF05_TRANSACTION_RESULT = 0xDF05,
        TAG_DF06_TRANSACTION_ERROR_CODE = 0xDF06,
        TAG_DF07_HOST_REFERENCE_NUMBER = 0xDF07,
        TAG_DF08_HOST_AUTHORIZATION_CODE = 0xDF08,
        TAG_DF09_HOST_ERROR_CODE = 0xDF09,
        TAG_DF0A_MASKED_PAN = 0xDF0A,
        TAG_DF0B_LOYALTY_POINTS = 0xDF0B,
        TAG_DF10_TRANSACTION_TYPE = 0xDF10,
        TAG_DF19_TERMINAL_SECONDARY_CURRENCY_NAME = 0xDF19,
        TAG_DF23_CVM_SIGNATURE = 0xDF23,
        TAG_DF24_CASHBACK = 0xDF24,
        TAG_DF25_PAYMENT_INTERFACE = 0xDF25,
        TAG_DF26_TERMINAL_CURRENCY_FORMAT = 0xDF26,
        TAG_DF27_TERMINAL_CURRENCY_NAME = 0xDF27,
        TAG_DF28_TERMINAL_MERCHANT_PHONE = 0xDF28,
        TAG_DF29_TERMINAL_MERCHANT_POST_CODE = 0xDF29,
        TAG_DF2A_TERMINAL_MERCHANT_TITLE_EN = 0xDF2A,
        TAG_DF2B_TERMINAL_MERCHANT_ADDRESS_EN = 0xDF2B,
        TAG_DF2C_TERMINAL_MERCHANT_CITY_EN = 0xDF2C,
        TAG_DF2D_TERMINAL_MERCHANT_NAME_EN = 0xDF2D,
        TAG_DF2E_TERMINAL_MERCHANT_TITLE_BG = 0xDF2E,
        TAG_DF2F_TERMINAL_MERCHANT_ADDRESS_BG = 0xDF2F,
        TAG_DF30_TERMINAL_MERCHANT_CITY_BG = 0xDF30,
        TAG_DF31_TERMINAL_MERCHANT_NAME_BG = 0xDF31,
        TAG_DF60_CL_CARD_SCHEME = 0xDF60,
        TAG_DF61_TRANSACTION_BATCH_NUMBER = 0xDF61,
        TAG_DF62_INTERFACE_IDENTIFIER = 0xDF62,
        TAG_DF63_SERVICE = 0xDF63,
        TAG_DF64_SECONDARY_SERVICE = 0xDF64
    };

    /// <summary>
    /// Codes run contiguously from 0x01 to 0x0F, with no gaps and no zero member.
    /// </summary>
    public enum FENSAZO_TRANSACTION_TYPE {
        PURCHASE = 0x01,
        PURCHASE_CASHBACK = 0x02,
        PURCHASE_REFERENCE = 0x03,
        CASH_ADVANCE = 0x04,
        AUTHORIZATION = 0x05,
        PURCHASE_CODE = 0x06,
        VOID_PURCHASE = 0x07,
        VOID_CASH_ADVANCE = 0x08,
        VOID_AUTHORIZATION = 0x09,
        END_OF_DAY = 0x0A,
        LOYALTY_BALANCE = 0x0B,
        LOYALTY_SPEND = 0x0C,
        VOID_LOYALTY_SPEND = 0x0D,
        TEST_CONNECTION = 0x0E,
        TERMINAL_UPDATE = 0x0F
    };
    public enum ASCCardType { ASCCardTypeMagnetic = 0, ASCCardTypeSmartCard = 1, ASCCardTypeRF = 2 };

    /// <summary>
    /// MASTER_ROOT uses 0xFF, apart from the data slots, which are numbered upward from 0x00.
    /// </summary>
    public enum CERTIFICATE_SLOTS {
        MASTER_ROOT = 0xFF,
        DATA_ROOT = 0x00,
        DATA_INTERMEDIATE = 0x01,
        DATA_KEY = 0x02,
        PARAMS = 0x03
    };

    /// <summary>
    /// All is its own value, 0, not an OR of the others; Pinpad and Linea together would be 3,
    /// which has no member.
    /// </summary>
    public enum DeviceType { All = 0, Pinpad = 1, Linea = 2 };

    /// <summary>
    /// Uses the same numbers as OpenNETCF.IO.Serial.Handshake, so a cast through int keeps the same
    /// setting.
    /// </summary>
    public enum Handshake { None = 0, XonXoff = 1, CtsRts = 2, DsrDtr = 3 };

    /// <summary>
    /// Members are declared out of numeric order: None is 0, Online 1, Handshake 2 and Gate 3.
    /// </summary>
    public enum HsOutput { Handshake = 2, Gate = 3, Online = 1, None = 0 };

    /// <summary>
    /// Win32's DCB numbers: NativeSerialPortNoOverlap hands the value to the port as it is.
    /// </summary>
    public enum Parity { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 };

    public enum StopBits { None = 0, One = 1, Two = 2, OnePointFive = 3 };

    public delegate void ProgressEventHandler(string stage, int percent);

    /// <summary>
    /// Both command methods take a byte buffer with a separate length and return the reply bytes;
    /// onEMVEvent is typed by EMV.EMVEventHandler.
    /// </summary>
    public interface EMVDevice {
        event EMV.EMVEventHandler onEMVEvent;
        byte[] emvCommand(byte[] inData, int inLength);		
		byte[] emvPECommand(byte[] inData, int inLength);
	}
    public interface EMSRDevice {
        byte[] emsrWrite(int headType, byte[] inData, int inLength);
    }
    /// <summary>The link an RC663 reader runs over: writes frames, and hands on what it receives.</summary>
    public interface RFDevice {
        event RF.RFDataEventHandler onRFData;
        void _rfWrite(byte[] data);
    }
    /// <summary>The link an OmniKey reader runs over: a CCID block out, its answer back.</summary>
    public interface OmniKeyDevice {
        byte[] _omniKeyWrite(byte[] data);
    }
    /// <summary>
    /// Only barRead returns bytes; every other member, barWrite included, returns nothing.
    /// </summary>
    public interface BarcodeDevice {
        void barEngineHold(bool on);
        void barChangeBaud(int baud);
        void barWrite(byte[] data);
        void barReset();
        void barDownloadMode(bool on);
        byte[] barRead();
    }

    /// <summary>
    /// Codes run contiguously from 0x00 to 0x21, with BAR_UNKNOWN at zero.
    /// </summary>
    public enum BarcodeType {
        BAR_UNKNOWN = 0x00,
        BAR_UPC = 0x01,
        BAR_CODABAR = 0x02,
        BAR_CODE25_NI2OF5 = 0x03,
        BAR_CODE25_I2OF5 = 0x04,
        BAR_CODE39 = 0x05,
        BAR_CODE93 = 0x06,
        BAR_CODE128 = 0x07,
        BAR_CODE11 = 0x08,
        BAR_CPCBINARY = 0x09,
        BAR_DUN14 = 0x0A,
        BAR_EAN2 = 0x0B,
        BAR_EAN5 = 0x0C,
        BAR_EAN8 = 0x0D,
        BAR_EAN13 = 0x0E,
        BAR_EAN128 = 0x0F,
        BAR_GS1DATABAR = 0x10,
        BAR_ITF14 = 0x11,
        BAR_LATENT_IMAGE = 0x12, // not supported
        BAR_PHARMACODE = 0x13, // not supported
        BAR_PLANET = 0x14,
        BAR_POSTNET = 0x15,
        BAR_INTELLIGENT_MAIL = 0x16, // not supported
        BAR_MSI = 0x17,
        BAR_POSTBAR = 0x18,
        BAR_RM4SCC = 0x19,
        BAR_TELEPEN = 0x1A,
        BAR_PLESSEY = 0x1B,
        BAR_PDF417 = 0x1C,
        BAR_MICROPDF417 = 0x1D,
        BAR_DATAMATRIX = 0x1E,
        BAR_AZTEK = 0x1F,
        BAR_QRCODE = 0x20,
        BAR_MAXICODE = 0x21
    }

    /// <summary>
    /// The values are implicit, 0 to 3 in declaration order, so inserting or reordering a member
    /// changes the numbers stored for the others.
    /// </summary>
    public enum DeviceBarcodeType {
        Newland,
        Intermec,
        Opticon,
        Motorola
    }

    /// <summary>
    /// The values are implicit and count from 0, so KB_Last is an ordinary member with value 17 and
    /// Printer is 18. Inserting a member shifts every value after it.
    /// </summary>
    public enum DeviceFeature {
        Display,
        DisplayNoTest,
        Touch,
        MSR,
		SAM,
		BT_Normal,
		BT_LE,
		WiFi_Texas,
		WiFi_Wroom,
		GPRS_M66,
		GPRS_UG96,
		GPRS_BG96,
		GPRS_EG91,
		GPRS_EG96,
        KB_Normal,
        KB_Draverel,
        KB_Torverix,
        KB_Last,
        Printer,
        Barcode,
        iOS_Serial,
        iOS_HotSync,
        Card_Present,
        MSCard_Present,
        SmartCard,
        ExternalSerial,
		ExternalSerialNB,
        NFC,
		SecondaryButton,
		NoCharge
    }
    /// <summary>
    /// The values are implicit from 0, so Last is 23, equal to the number of members declared
    /// before it. Adding a test in the middle shifts every later value, Last included.
    /// </summary>
    public enum DeviceTest {
        GetInfo,
        TestExternalSerial,
        TestTouch,
        TestSAM,
        TestWiFi,
        TestDisplay,
        TestSecondaryButton,
        ReadBarcode,
        GetHardwareInfo,
        ReadKeyboard,
        CheckBPK,
        CheckRTC,
        CheckFlash,
        CheckBT,
        CheckPrinter,
        CheckIOS,
        CheckIOSHotSync,
        ReadMSR,
        ReadSC,
        ReadCL,
        TestGPRS,
        ReadSensors,
		FinishStoreSerial,
		Last
    }
}
