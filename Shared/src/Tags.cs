/*
 * Names BER-TLV tag numbers for EMV chip-card data objects, plus private-class tags for terminal
 * and application configuration, as public int constants so code that builds or parses TLV data
 * can refer to tags by name. Each value is the tag's bytes read as a big-endian number: the
 * one-byte tag 4F stays 0x4F, and the two bytes 5F 20 become 0x5F20. The class holds no state and
 * has no methods, and callers read the constants directly as Tags.NAME. Several values are given
 * to more than one name, so a value does not always map back to a single name.
 */
using System.Management;

namespace Shared
{
    /// <summary>
    /// Because these are const, every value is copied into the calling code at compile time, so
    /// changing a value here reaches another assembly only after that assembly is rebuilt. An int
    /// holds tags of up to three bytes: a four-byte tag whose first byte is 0x80 or higher, such as
    /// one starting 9F or DF, is above int.MaxValue, and its hex literal is a uint that a const int
    /// rejects without an unchecked cast.
    /// </summary>
    public class Tags
    {
        
        /// <summary>
        /// 0x42 is a single-byte tag. Its low five bits are 00010, not 11111, so no further tag
        /// byte follows. Its top two bits, 01, mark the application class, and bit 0x20 is clear,
        /// so the value is primitive.
        /// </summary>
        public const int TAG_42_ISSUER_IDENTIFICATION_NUMBER = 0x42;
        public const int TAG_4F_APPLICATION_IDENTIFIER = 0x4F;
        public const int TAG_50_APPLICATION_LABEL = 0x50;
        public const int TAG_52_COMMAND_TO_PERFORM = 0x52;
        public const int TAG_56_TRACK_1_DATA = 0x56;
        public const int TAG_57_TRACK_2_EQUIVALENT_DATA = 0x57;
        public const int TAG_5A_APPLICATION_PRIMARY_ACCOUNT_NUMBER = 0x5A;
        public const int TAG_5D_DELETED = 0x5D;
        /// <summary>
        /// Here the first byte 0x5F has its low five bits all set (0x5F &amp; 0x1F = 0x1F), which
        /// in BER means a second tag byte follows. Because 0x20 has its top bit clear, the tag ends
        /// at two bytes. Code that writes this tag emits 5F then 20, taking the byte count from the
        /// highest non-zero byte of the int; none of these tags begins with a zero byte.
        /// </summary>
        public const int TAG_5F20_CARDHOLDER_NAME = 0x5F20;
        public const int TAG_5F24_APPLICATION_EXPIRATION_DATE = 0x5F24;
        public const int TAG_5F25_APPLICATION_EFFECTIVE_DATE = 0x5F25;
        public const int TAG_5F28_ISSUER_COUNTRY_CODE = 0x5F28;
        public const int TAG_5F2A_TRANSACTION_CURRENCY_CODE = 0x5F2A;
        public const int TAG_5F2D_LANGUAGE_PREFERENCE = 0x5F2D;
        public const int TAG_5F30_SERVICE_CODE = 0x5F30;
        public const int TAG_5F34_APPLICATION_PRIMARY_ACCOUNT_NUMBER_SEQUENCE_NUMBER = 0x5F34;
        public const int TAG_5F36_TRANSACTION_CURRENCY_EXPONENT = 0x5F36;
        public const int TAG_5F3C_TRANSACTION_REFERENCE_CURRENCY_CODE = 0x5F3C;
        public const int TAG_5F3D_TRANSACTION_REFERENCE_CURRENCY_EXPONENT = 0x5F3D;
        public const int TAG_5F50_ISSUER_URL = 0x5F50;
        public const int TAG_5F53_INTERNATIONAL_BANK_ACCOUNT_NUMBER = 0x5F53;
        public const int TAG_5F54_BANK_IDENTIFIER_CODE = 0x5F54;
        /// <summary>
        /// 0x5F55 and 0x5F56 carry the same descriptive name as 0x5F28 above but are three separate
        /// tag numbers.
        /// </summary>
        public const int TAG_5F55_ISSUER_COUNTRY_CODE = 0x5F55;
        public const int TAG_5F56_ISSUER_COUNTRY_CODE = 0x5F56;
        public const int TAG_5F57_ACCOUNT_TYPE = 0x5F57;
        /// <summary>
        /// Bit 0x20 of the first byte marks a constructed tag, whose value is itself a sequence of
        /// TLV objects. 0x61 is 0110 0001, so the bit is set, as it is for 0x62, 0x6F, 0x70 through
        /// 0x73 and 0x77. A parser descends into these values rather than treating them as raw
        /// bytes.
        /// </summary>
        public const int TAG_61_APPLICATION_TEMPLATE = 0x61;
        public const int TAG_62_FILE_CONTROL_PARAMETERS_TEMPLATE = 0x62;
        public const int TAG_6F_FILE_CONTROL_INFORMATION_TEMPLATE = 0x6F;
        public const int TAG_70_READ_RECORD_RESPONSE_MESSAGE_TEMPLATE = 0x70;
        public const int TAG_71_ISSUER_SCRIPT_TEMPLATE_1 = 0x71;
        public const int TAG_72_ISSUER_SCRIPT_TEMPLATE_2 = 0x72;
        public const int TAG_73_DIRECTORY_DISCRETIONARY_TEMPLATE = 0x73;
        public const int TAG_77_RESPONSE_MESSAGE_TEMPLATE_FORMAT_2 = 0x77;
        /// <summary>
        /// 0x80 is 1000 0000, which is context-specific class with bit 0x20 clear. So, unlike 0x77
        /// above, its value is one primitive byte string that holds the response fields back to
        /// back without tags of their own.
        /// </summary>
        public const int TAG_80_RESPONSE_MESSAGE_TEMPLATE_FORMAT_1 = 0x80;
        /// <summary>
        /// 0x81 and 0x9F02 below carry the same descriptive name but different values, as do
        /// 0x9F03/0x9F04 and 0x9F08/0x9F09, so the constant has to be chosen by the tag number
        /// wanted, not by the wording of its name.
        /// </summary>
        public const int TAG_81_AMOUNT_AUTHORISED = 0x81;
        public const int TAG_82_APPLICATION_INTERCHANGE_PROFILE = 0x82;
        public const int TAG_83_COMMAND_TEMPLATE = 0x83;
        public const int TAG_84_DEDICATED_FILE_NAME = 0x84;
        public const int TAG_86_ISSUER_SCRIPT_COMMAND = 0x86;
        public const int TAG_87_APPLICATION_PRIORITY_INDICATOR = 0x87;
        public const int TAG_88_SHORT_FILE_IDENTIFIER = 0x88;
        public const int TAG_89_AUTHORISATION_CODE = 0x89;
        public const int TAG_8A_AUTHORISATION_RESPONSE_CODE = 0x8A;
        public const int TAG_8C_CARD_RISK_MANAGEMENT_DATA_OBJECT_LIST_1 = 0x8C;
        public const int TAG_8D_CARD_RISK_MANAGEMENT_DATA_OBJECT_LIST_2 = 0x8D;
        public const int TAG_8E_CARDHOLDER_VERIFICATION_METHOD_LIST = 0x8E;
        public const int TAG_8F_CERTIFICATION_AUTHORITY_PUBLIC_KEY_INDEX = 0x8F;
        public const int TAG_90_ISSUER_PUBLIC_KEY_CERTIFICATE = 0x90;
        public const int TAG_91_ISSUER_AUTHENTICATION_DATA = 0x91;
        public const int TAG_92_ISSUER_PUBLIC_KEY_REMAINDER = 0x92;
        public const int TAG_93_SIGNED_APPLICATION_DATA = 0x93;
        public const int TAG_94_APPLICATION_FILE_LOCATOR = 0x94;
        public const int TAG_95_TERMINAL_VERIFICATION_RESULTS = 0x95;
        public const int TAG_97_TRANSACTION_CERTIFICATE_DATA_OBJECT_LIST = 0x97;
        public const int TAG_98_TRANSACTION_CERTIFICATE_HASH_VALUE = 0x98;
        public const int TAG_99_TRANSACTION_PERSONAL_IDENTIFICATION_NUMBER_DATA = 0x99;
        public const int TAG_9A_TRANSACTION_DATE = 0x9A;
        public const int TAG_9B_TRANSACTION_STATUS_INFORMATION = 0x9B;
        public const int TAG_9C_TRANSACTION_TYPE = 0x9C;
        public const int TAG_9D_DIRECTORY_DEFINITION_FILE_NAME = 0x9D;
        /// <summary>
        /// Tags that begin with 0x9F are context-specific (top bits 10), primitive and two bytes
        /// long. For example, 0x9F01 is sent as the bytes 9F 01 and held as the int 40705.
        /// </summary>
        public const int TAG_9F01_ACQUIRER_IDENTIFIER = 0x9F01;
        public const int TAG_9F02_AMOUNT_AUTHORISED = 0x9F02;
        public const int TAG_9F03_AMOUNT_OTHER = 0x9F03;
        public const int TAG_9F04_AMOUNT_OTHER = 0x9F04;
        public const int TAG_9F05_APPLICATION_DISCRETIONARY_DATA = 0x9F05;
        public const int TAG_9F06_APPLICATION_IDENTIFIER__TERMINAL = 0x9F06;
        public const int TAG_9F07_APPLICATION_USAGE_CONTROL = 0x9F07;
        public const int TAG_9F08_APPLICATION_VERSION_NUMBER = 0x9F08;
        public const int TAG_9F09_APPLICATION_VERSION_NUMBER = 0x9F09;
        public const int TAG_9F0B_CARDHOLDER_NAME_EXTENDED = 0x9F0B;
        public const int TAG_9F0D_ISSUER_ACTION_CODE_DEFAULT = 0x9F0D;
        public const int TAG_9F0E_ISSUER_ACTION_CODE_DENIAL = 0x9F0E;
        public const int TAG_9F0F_ISSUER_ACTION_CODE_ONLINE = 0x9F0F;
        public const int TAG_9F10_ISSUER_APPLICATION_DATA = 0x9F10;
        public const int TAG_9F11_ISSUER_CODE_TABLE_INDEX = 0x9F11;
        public const int TAG_9F12_APPLICATION_PREFERRED_NAME = 0x9F12;
        public const int TAG_9F13_LAST_ONLINE_APPLICATION_TRANSACTION_COUNTER_REGISTER = 0x9F13;
        public const int TAG_9F14_LOWER_CONSECUTIVE_OFFLINE_LIMIT = 0x9F14;
        public const int TAG_9F15_MERCHANT_CATEGORY_CODE = 0x9F15;
        public const int TAG_9F16_MERCHANT_IDENTIFIER = 0x9F16;
        public const int TAG_9F17_PERSONAL_IDENTIFICATION_NUMBER_TRY_COUNTER = 0x9F17;
        public const int TAG_9F18_ISSUER_SCRIPT_IDENTIFIER = 0x9F18;
        public const int TAG_9F19_DELETED = 0x9F19;
        public const int TAG_9F1A_TERMINAL_COUNTRY_CODE = 0x9F1A;
        public const int TAG_9F1B_TERMINAL_FLOOR_LIMIT = 0x9F1B;
        public const int TAG_9F1C_TERMINAL_IDENTIFICATION = 0x9F1C;
        public const int TAG_9F1D_TERMINAL_RISK_MANAGEMENT_DATA = 0x9F1D;
        public const int TAG_9F1E_INTERFACE_DEVICE_SERIAL_NUMBER = 0x9F1E;
        public const int TAG_9F1F_TRACK_1_DISCRETIONARY_DATA = 0x9F1F;
        public const int TAG_9F20_TRACK_2_DISCRETIONARY_DATA = 0x9F20;
        public const int TAG_9F21_TRANSACTION_TIME = 0x9F21;
        public const int TAG_9F22_CERTIFICATION_AUTHORITY_PUBLIC_KEY_INDEX = 0x9F22;
        public const int TAG_9F23_UPPER_CONSECUTIVE_OFFLINE_LIMIT = 0x9F23;
        public const int TAG_9F26_APPLICATION_CRYPTOGRAM = 0x9F26;
        public const int TAG_9F27_CRYPTOGRAM_INFORMATION_DATA = 0x9F27;
        public const int TAG_9F29_EXTENDED_SELECTION = 0x9F29;
        public const int TAG_9F2A_KERNEL_IDENTIFIER = 0x9F2A;
        public const int TAG_9F2D_INTEGRATED_CIRCUIT_CARD_PIN_ENCIPHERMENT_PUBLIC_KEY_CERTIFICATE = 0x9F2D;
        public const int TAG_9F2E_INTEGRATED_CIRCUIT_CARD_PIN_ENCIPHERMENT_PUBLIC_KEY_EXPONENT = 0x9F2E;
        public const int TAG_9F2F_INTEGRATED_CIRCUIT_CARD_PIN_ENCIPHERMENT_PUBLIC_KEY_REMAINDER = 0x9F2F;
        public const int TAG_9F32_ISSUER_PUBLIC_KEY_EXPONENT = 0x9F32;
        public const int TAG_9F33_TERMINAL_CAPABILITIES = 0x9F33;
        public const int TAG_9F34_CARDHOLDER_VERIFICATION_METHOD_RESULTS = 0x9F34;
        public const int TAG_9F35_TERMINAL_TYPE = 0x9F35;
        public const int TAG_9F36_APPLICATION_TRANSACTION_COUNTER = 0x9F36;
        public const int TAG_9F37_UNPREDICTABLE_NUMBER = 0x9F37;
        public const int TAG_9F38_PROCESSING_OPTIONS_DATA_OBJECT_LIST = 0x9F38;
        public const int TAG_9F39_POINTOFSERVICE_ENTRY_MODE = 0x9F39;
        public const int TAG_9F3A_AMOUNT_REFERENCE_CURRENCY = 0x9F3A;
        public const int TAG_9F3B_APPLICATION_REFERENCE_CURRENCY = 0x9F3B;
        public const int TAG_9F3C_TRANSACTION_REFERENCE_CURRENCY_CODE = 0x9F3C;
        public const int TAG_9F3D_TRANSACTION_REFERENCE_CURRENCY_EXPONENT = 0x9F3D;
        public const int TAG_9F40_ADDITIONAL_TERMINAL_CAPABILITIES = 0x9F40;
        public const int TAG_9F41_TRANSACTION_SEQUENCE_COUNTER = 0x9F41;
        public const int TAG_9F42_APPLICATION_CURRENCY_CODE = 0x9F42;
        public const int TAG_9F43_APPLICATION_REFERENCE_CURRENCY_EXPONENT = 0x9F43;
        public const int TAG_9F44_APPLICATION_CURRENCY_EXPONENT = 0x9F44;
        public const int TAG_9F45_DATA_AUTHENTICATION_CODE = 0x9F45;
        public const int TAG_9F46_INTEGRATED_CIRCUIT_CARD_PUBLIC_KEY_CERTIFICATE = 0x9F46;
        public const int TAG_9F47_INTEGRATED_CIRCUIT_CARD_PUBLIC_KEY_EXPONENT = 0x9F47;
        public const int TAG_9F48_INTEGRATED_CIRCUIT_CARD_PUBLIC_KEY_REMAINDER = 0x9F48;
        public const int TAG_9F49_DYNAMIC_DATA_AUTHENTICATION_DATA_OBJECT_LIST = 0x9F49;
        public const int TAG_9F4A_STATIC_DATA_AUTHENTICATION_TAG_LIST = 0x9F4A;
        public const int TAG_9F4B_SIGNED_DYNAMIC_APPLICATION_DATA = 0x9F4B;
        public const int TAG_9F4C_ICC_DYNAMIC_NUMBER = 0x9F4C;
        public const int TAG_9F4D_LOG_ENTRY = 0x9F4D;
        public const int TAG_9F4E_MERCHANT_NAME_AND_LOCATION = 0x9F4E;
        public const int TAG_9F4F_LOG_FORMAT = 0x9F4F;
        public const int TAG_9F50_OFFLINE_ACCUMULATOR_BALANCE = 0x9F50;
        public const int TAG_9F51_APPLICATION_CURRENCY_CODE = 0x9F51;
        public const int TAG_9F52_APPLICATION_DEFAULT_ACTION = 0x9F52;
        public const int TAG_9F53_CONSECUTIVE_TRANSACTION_COUNTER_INTERNATIONAL_LIMIT = 0x9F53;
        public const int TAG_9F54_CUMULATIVE_TOTAL_TRANSACTION_AMOUNT_LIMIT = 0x9F54;
        public const int TAG_9F55_GEOGRAPHIC_INDICATOR = 0x9F55;
        public const int TAG_9F56_ISSUER_AUTHENTICATION_INDICATOR = 0x9F56;
        public const int TAG_9F57_ISSUER_COUNTRY_CODE = 0x9F57;
        public const int TAG_9F58_CONSECUTIVE_TRANSACTION_COUNTER_LIMIT = 0x9F58;
        public const int TAG_9F59_CONSECUTIVE_TRANSACTION_COUNTER_UPPER_LIMIT = 0x9F59;
        public const int TAG_9F5A_APPLICATION_PROGRAM_IDENTIFIER = 0x9F5A;
        public const int TAG_9F5B_ISSUER_SCRIPT_RESULTS = 0x9F5B;
        public const int TAG_9F5C_CUMULATIVE_TOTAL_TRANSACTION_AMOUNT_UPPER_LIMIT = 0x9F5C;
        public const int TAG_9F5D_AVAILABLE_OFFLINE_SPENDING_AMOUNT = 0x9F5D;
        public const int TAG_9F5E_CONSECUTIVE_TRANSACTION_INTERNATIONAL_UPPER_LIMIT = 0x9F5E;
        public const int TAG_9F5F_DS_SLOT_AVAILABILITY = 0x9F5F;
        /// <summary>
        /// 0x9F60 and 0x9F61 share a name, as do 0x9F62 and 0x9F65, yet each is a separate tag
        /// number with its own bytes.
        /// </summary>
        public const int TAG_9F60_CVC3 = 0x9F60;
        public const int TAG_9F61_CVC3 = 0x9F61;
        public const int TAG_9F62_PCVC3 = 0x9F62;
        public const int TAG_9F63_OFFLINE_COUNTER_INITIAL_VALUE = 0x9F63;
        public const int TAG_9F64_NATC = 0x9F64;
        public const int TAG_9F65_PCVC3 = 0x9F65;
        public const int TAG_9F66_TERMINAL_TRANSACTION_QUALIFIERS = 0x9F66;
        public const int TAG_9F67_MSD_OFFSET = 0x9F67;
        public const int TAG_9F68_CARD_ADDITIONAL_PROCESSES = 0x9F68;
        public const int TAG_9F69_CARD_AUTHENTICATION_RELATED_DATA = 0x9F69;
        public const int TAG_9F6A_UNPREDICTABLE_NUMBER = 0x9F6A;
        public const int TAG_9F6B_CARD_CVM_LIMIT = 0x9F6B;
        public const int TAG_9F6C_CARD_TRANSACTION_QUALIFIERS = 0x9F6C;
        public const int TAG_9F6D_VLP_RESET_THRESHOLD = 0x9F6D;
        public const int TAG_9F6E_THIRD_PARTY_DATA = 0x9F6E;
        public const int TAG_9F6F_DS_SLOT_MANAGEMENT_CONTROL = 0x9F6F;
        public const int TAG_9F70_PROTECTED_DATA_ENVELOPE_1 = 0x9F70;
        public const int TAG_9F71_PROTECTED_DATA_ENVELOPE_2 = 0x9F71;
        public const int TAG_9F72_PROTECTED_DATA_ENVELOPE_3 = 0x9F72;
        public const int TAG_9F73_PROTECTED_DATA_ENVELOPE_4 = 0x9F73;
        public const int TAG_9F74_PROTECTED_DATA_ENVELOPE_5 = 0x9F74;
        public const int TAG_9F75_UNPROTECTED_DATA_ENVELOPE_1 = 0x9F75;
        public const int TAG_9F76_UNPROTECTED_DATA_ENVELOPE_2 = 0x9F76;
        public const int TAG_9F77_UNPROTECTED_DATA_ENVELOPE_3 = 0x9F77;
        public const int TAG_9F78_UNPROTECTED_DATA_ENVELOPE_4 = 0x9F78;
        public const int TAG_9F79_UNPROTECTED_DATA_ENVELOPE_5 = 0x9F79;
        public const int TAG_9F7A_VLP_TERMINAL_SUPPORT_INDICATOR = 0x9F7A;
        public const int TAG_9F7B_VLP_TERMINAL_TRANSACTION_LIMIT = 0x9F7B;
        public const int TAG_9F7C_CUSTOMER_EXCLUSIVE_DATA = 0x9F7C;
        public const int TAG_9F7D_DS_SUMMARY_1 = 0x9F7D;
        public const int TAG_9F7E_MOBILE_SUPPORT_INDICATOR = 0x9F7E;
        public const int TAG_9F7F_DS_UNPREDICTABLE_NUMBER = 0x9F7F;
        /// <summary>
        /// 0xA5 is 1010 0101: context-specific class, constructed, single byte. Its value is
        /// therefore parsed as nested TLV objects.
        /// </summary>
        public const int TAG_A5_FILE_CONTROL_INFORMATION_PROPRIETARY_TEMPLATE = 0xA5;
        /// <summary>
        /// 0xBF0C is a constructed two-byte tag. 0xBF has bit 0x20 set and its low five bits all
        /// set, so 0x0C follows as the second and last tag byte.
        /// </summary>
        public const int TAG_BF0C_FILE_CONTROL_INFORMATION_ISSUER_DISCRETIONARY_DATA = 0xBF0C;
        public const int TAG_BF50_VISA_FLEET_CDO = 0xBF50;
        public const int TAG_BF60_INTEGRATED_DATA_STORAGE_RECORD_UPDATE_TEMPLATE = 0xBF60;
        /// <summary>
        /// From 0xC3 onward the tags use the private class (top bits 11). 0xC3 is also given to
        /// TAG_C3_PAYMENT_INTERFACE further down, and 0xC4 to TAG_C4_TRANSACTION_FAILURE_REASON.
        /// The two names in each pair therefore compare equal and cannot both appear as case labels
        /// in one switch.
        /// </summary>
        public const int TAG_C3_CARD_ISSUER_ACTION_CODE_DECLINE = 0xC3;
        public const int TAG_C4_CARD_ISSUER_ACTION_CODE_DEFAULT = 0xC4;
        public const int TAG_C5_CARD_ISSUER_ACTION_CODE_ONLINE = 0xC5;
        public const int TAG_C6_PIN_TRY_LIMIT = 0xC6;
        public const int TAG_C7_CDOL_1_RELATED_DATA_LENGTH = 0xC7;
        public const int TAG_C8_CARD_RISK_MANAGEMENT_COUNTRY_CODE = 0xC8;
        public const int TAG_C9_CARD_RISK_MANAGEMENT_CURRENCY_CODE = 0xC9;
        public const int TAG_CA_LOWER_CUMMULATIVE_OFFLINE_TRANSACTION_AMOUNT = 0xCA;
        public const int TAG_CB_UPPER_CUMULATIVE_OFFLINE_TRANSACTION_AMOUNT = 0xCB;
        /// <summary>
        /// The names with a doubled underscore, 0xCD to 0xCF, resemble 0xC3 to 0xC5 above but have
        /// distinct values.
        /// </summary>
        public const int TAG_CD_CARD_ISSUER_ACTION_CODE__DEFAULT = 0xCD;
        public const int TAG_CE_CARD_ISSUER_ACTION_CODE__ONLINE = 0xCE;
        public const int TAG_CF_CARD_ISSUER_ACTION_CODE__DECLINE = 0xCF;
        public const int TAG_D1_CURRENCY_CONVERSION_TABLE = 0xD1;
        public const int TAG_D2_INTEGRATED_DATA_STORAGE_DIRECTORY = 0xD2;
        public const int TAG_D3_ADDITIONAL_CHECK_TABLE = 0xD3;
        public const int TAG_D5_APPLICATION_CONTROL = 0xD5;
        public const int TAG_D6_DEFAULT_ARPC_RESPONSE_CODE = 0xD6;
        public const int TAG_D7_APPLICATION_CONTROL = 0xD7;
        /// <summary>
        /// 0xD8 and 0xD9 are private-class single-byte tags. They differ from the context-specific
        /// 0x82 and 0x94, whose names they echo.
        /// </summary>
        public const int TAG_D8_AIP = 0xD8;
        public const int TAG_D9_AFL = 0xD9;
        public const int TAG_DA_STATIC_CVC3TRACK1 = 0xDA;
        public const int TAG_DB_STATIC_CVC3TRACK2 = 0xDB;
        public const int TAG_DC_IVCVC3TRACK1 = 0xDC;
        public const int TAG_DD_IVCVC3TRACK2 = 0xDD;
        /// <summary>
        /// 0xDF is 1101 1111: private class, primitive, with the low five bits all set. So each DF
        /// constant in this run is a two-byte tag; for example, 0xDF01 is sent as DF 01.
        /// </summary>
        public const int TAG_DF01_ENCRYPTED_PIN_BLOCK_IN_TAG_9F62_ISO_95641_FORMAT_0 = 0xDF01;
        public const int TAG_DF02_PEK_VERSION_NUMBER = 0xDF02;
        public const int TAG_DF03_PIN_TRY_LIMIT = 0xDF03;
        public const int TAG_DF04_PIN_TRY_COUNTER = 0xDF04;
        public const int TAG_DF05_AIP_FOR_VISA_CONTACTLESS = 0xDF05;
        public const int TAG_DF06_PRODUCTS_PERMITTED = 0xDF06;
        public const int TAG_DF07_OFFLINE_CHECKS_MANDATED = 0xDF07;
        public const int TAG_DF08_UDKMAC = 0xDF08;
        public const int TAG_DF09_UDKENC = 0xDF09;
        public const int TAG_DF0B_RETRIES_PERMITTED_LIMIT = 0xDF0B;
        public const int TAG_DF0C_SCRIPT_MESSAGE_UPDATE = 0xDF0C;
        public const int TAG_DF0D_FLEET_ISSUER_ACTION_CODE_DEFAULT = 0xDF0D;
        public const int TAG_DF0E_FLEET_ISSUER_ACTION_CODE_DENIAL = 0xDF0E;
        public const int TAG_DF0F_FLEET_ISSUER_ACTION_CODE_ONLINE = 0xDF0F;
        public const int TAG_DF12_VEHICLE_REGISTRATION_NUMBER = 0xDF12;
        public const int TAG_DF13_DDA_PUBLIC_MODULUS = 0xDF13;
        public const int TAG_DF14_DRIVER_NAME = 0xDF14;
        public const int TAG_DF15_DRIVER_ID = 0xDF15;
        public const int TAG_DF16_MAX_FILL_VOLUME = 0xDF16;
        public const int TAG_DF17_DDA_PUBLIC_MODULUS_LENGTH = 0xDF17;
        public const int TAG_DF18_MILEAGE = 0xDF18;
        public const int TAG_DF20_ISSUER_PROPRIETARY_BITMAP = 0xDF20;
        public const int TAG_DF21_INTERNET_AUTHENTICATION_FLAG = 0xDF21;
        public const int TAG_DF22_ENCRYPTED_PEK_RFU = 0xDF22;
        public const int TAG_DF23_PEK_KEY_CHECK_VALUE_RFU = 0xDF23;
        public const int TAG_DF24_MDK_KEY_DERIVATION_INDEX = 0xDF24;
        public const int TAG_DF25_VISA_DPA_MDK_KEY_DERIVATION_INDEX = 0xDF25;
        public const int TAG_DF26_ENCRYPTED_PIN_BLOCK_ISO_95641_FORMAT_1_PIN_BLOCK = 0xDF26;
        public const int TAG_DF40_QVSDC_AIP = 0xDF40;
        public const int TAG_DF41_VSDC_AIP = 0xDF41;
        public const int TAG_DF42_UDKAC = 0xDF42;
        public const int TAG_DF43_UDKMAC = 0xDF43;
        public const int TAG_DF44_UDKENC = 0xDF44;
        public const int TAG_DF47_UDKCVC = 0xDF47;
        public const int TAG_DF48_UDKAC_KCV = 0xDF48;
        public const int TAG_DF49_UDKMAC_KCV = 0xDF49;
        public const int TAG_DF4A_UDKENC_KCV = 0xDF4A;
        public const int TAG_DF4B_UDKCVC_KCV = 0xDF4B;
        public const int TAG_DF51_GRAND_PARENT_AC = 0xDF51;
        public const int TAG_DF52_PARENT_AC = 0xDF52;
        public const int TAG_DF53_GRAND_PARENT_MAC = 0xDF53;
        public const int TAG_DF54_PARENT_MAC = 0xDF54;
        public const int TAG_DF55_GRAND_PARENT_ENC = 0xDF55;
        public const int TAG_DF56_PARENT_ENC_TERMINAL_ACTION_CODE_DEFAULT = 0xDF56;
        public const int TAG_DF57_TERMINAL_ACTION_CODE_DECLINE = 0xDF57;
        public const int TAG_DF60_DS_INPUT = 0xDF60;
        public const int TAG_DF61_DDA_COMPONENT_Q = 0xDF61;
        public const int TAG_DF62_DS_ODS_INFO = 0xDF62;
        public const int TAG_DF63_DDA_COMPONENT_D2 = 0xDF63;
        public const int TAG_DF64_DDA_COMPONENT_Q_MINUS_1_MOD_P = 0xDF64;
        public const int TAG_DF65_DDA_PRIVATE_EXPONENT = 0xDF65;
        public const int TAG_DF6B_PAYPASS_CONTACTLESS = 0xDF6B;
        public const int TAG_DF79_DYNAMIC_DATA_AUTHENTICATION_KEYS = 0xDF79;
        /// <summary>
        /// These are three-byte tags. In 0xDF8101 the second byte 0x81 has its top bit set, which
        /// in BER means another tag byte follows, so the tag is DF 81 01 and the int is 14647553. A
        /// reader that stops after two bytes would misparse every tag in this run.
        /// </summary>
        public const int TAG_DF8101_DS_SUMMARY_2 = 0xDF8101;
        public const int TAG_DF8102_DS_SUMMARY_3 = 0xDF8102;
        public const int TAG_DF8104_BALANCE_READ_BEFORE_GEN_AC = 0xDF8104;
        public const int TAG_DF8105_BALANCE_READ_AFTER_GEN_AC = 0xDF8105;
        public const int TAG_DF8106_DATA_NEEDED = 0xDF8106;
        public const int TAG_DF8107_CDOL1_RELATED_DATA = 0xDF8107;
        public const int TAG_DF8108_DS_AC_TYPE = 0xDF8108;
        public const int TAG_DF8109_DS_INPUT = 0xDF8109;
        public const int TAG_DF810A_DS_ODS_INFO_FOR_READER = 0xDF810A;
        public const int TAG_DF810B_DS_SUMMARY_STATUS = 0xDF810B;
        public const int TAG_DF810C_KERNEL_ID = 0xDF810C;
        public const int TAG_DF810D_DSVN_TERM = 0xDF810D;
        public const int TAG_DF810E_POSTGEN_AC_PUT_DATA_STATUS = 0xDF810E;
        public const int TAG_DF810F_PREGEN_AC_PUT_DATA_STATUS = 0xDF810F;
        public const int TAG_DF8110_PROCEED_TO_FIRST_WRITE_FLAG = 0xDF8110;
        public const int TAG_DF8111_PDOL_RELATED_DATA = 0xDF8111;
        public const int TAG_DF8112_TAGS_TO_READ = 0xDF8112;
        public const int TAG_DF8113_DRDOL_RELATED_DATA = 0xDF8113;
        public const int TAG_DF8114_REFERENCE_CONTROL_PARAMETER = 0xDF8114;
        public const int TAG_DF8115_ERROR_INDICATION = 0xDF8115;
        public const int TAG_DF8116_USER_INTERFACE_REQUEST_DATA = 0xDF8116;
        public const int TAG_DF8117_CARD_DATA_INPUT_CAPABILITY = 0xDF8117;
        public const int TAG_DF8118_CVM_CAPABILITY_CVM_REQUIRED = 0xDF8118;
        public const int TAG_DF8119_CVM_CAPABILITY_NO_CVM_REQUIRED = 0xDF8119;
        public const int TAG_DF811A_DEFAULT_UDOL = 0xDF811A;
        public const int TAG_DF811B_KERNEL_CONFIGURATION = 0xDF811B;
        public const int TAG_DF811C_MAX_LIFETIME_OF_TORN_TRANSACTION_LOG_RECORD = 0xDF811C;
        public const int TAG_DF811D_MAX_NUMBER_OF_TORN_TRANSACTION_LOG_RECORDS = 0xDF811D;
        public const int TAG_DF811E_MAGSTRIPE_CVM_CAPABILITY_CVM_REQUIRED = 0xDF811E;
        public const int TAG_DF811F_SECURITY_CAPABILITY = 0xDF811F;
        public const int TAG_DF8120_TERMINAL_ACTION_CODE_DEFAULT = 0xDF8120;
        public const int TAG_DF8121_TERMINAL_ACTION_CODE_DENIAL = 0xDF8121;
        public const int TAG_DF8122_TERMINAL_ACTION_CODE_ONLINE = 0xDF8122;
        public const int TAG_DF8123_READER_CONTACTLESS_FLOOR_LIMIT = 0xDF8123;
        public const int TAG_DF8124_READER_CONTACTLESS_TRANSACTION_LIMIT = 0xDF8124;
        /// <summary>
        /// 0xDF8124 and 0xDF8125 share a name but are distinct tags, as are 0xDF812A and 0xDF812B
        /// below.
        /// </summary>
        public const int TAG_DF8125_READER_CONTACTLESS_TRANSACTION_LIMIT = 0xDF8125;
        public const int TAG_DF8126_READER_CVM_REQUIRED_LIMIT = 0xDF8126;
        public const int TAG_DF8127_TIME_OUT_VALUE = 0xDF8127;
        public const int TAG_DF8128_IDS_STATUS = 0xDF8128;
        public const int TAG_DF8129_OUTCOME_PARAMETER_SET = 0xDF8129;
        public const int TAG_DF812A_DD_CARD = 0xDF812A;
        public const int TAG_DF812B_DD_CARD = 0xDF812B;
        public const int TAG_DF812C_MAGSTRIPE_CVM_CAPABILITY_NO_CVM_REQUIRED = 0xDF812C;
        public const int TAG_DF812D_MESSAGE_HOLD_TIME = 0xDF812D;
        public const int TAG_DF8130_HOLD_TIME_VALUE = 0xDF8130;
        public const int TAG_DF8131_PHONE_MESSAGE_TABLE = 0xDF8131;
        /// <summary>
        /// 0xFF is 1111 1111: private class, constructed, with more bytes to follow. So 0xFF60 to
        /// 0xFF63 are two-byte templates whose values hold nested TLV objects.
        /// </summary>
        public const int TAG_FF60_VISA_INTERNATIONAL = 0xFF60;
        public const int TAG_FF62_VISA_MAGNETIC_STRIPE = 0xFF62;
        public const int TAG_FF63_VISA_QUICK_VSDC = 0xFF63;
        /// <summary>
        /// 0xFF8101 combines both rules. It is constructed because bit 0x20 of 0xFF is set, and it
        /// is three bytes long because 0x81 has its top bit set.
        /// </summary>
        public const int TAG_FF8101_TORN_RECORD = 0xFF8101;
        public const int TAG_FF8102_TAGS_TO_WRITE_BEFORE_GEN_AC = 0xFF8102;
        public const int TAG_FF8103_TAGS_TO_WRITE_AFTER_GEN_AC = 0xFF8103;
        public const int TAG_FF8104_DATA_TO_SEND = 0xFF8104;
        public const int TAG_FF8105_DATA_RECORD = 0xFF8105;
        public const int TAG_FF8106_DISCRETIONARY_DATA = 0xFF8106;

        /// <summary>
        /// The constants from here reuse single-byte private-class numbers. 0xE0, 0xE1 and 0xE4 to
        /// 0xE6 are constructed (0xE0 is 1110 0000, bit 0x20 set), and 0xC1 to 0xC4 are primitive
        /// (0xC1 is 1100 0001, bit 0x20 clear).
        /// </summary>
        public const int TAG_E4_CONFIGURATION_INFORMATION = 0xE4;
        /// <summary>
        /// 0xC1 is assigned to three names in this block, and 0xC2 to three more. Because the
        /// number alone cannot say which meaning is intended, code that reads one of them has to
        /// rely on the enclosing template or message it came from.
        /// </summary>
        public const int TAG_C1_CONFIGURATION_VERSION_RETURNED_ONLINE_TAGS = 0xC1;
        public const int TAG_E0_TERMINAL_CONFIGURATION = 0xE0;
        public const int TAG_E5_RETURNED_TAGS = 0xE5;
        public const int TAG_C2_RETURNED_COMPLETE_TAGS = 0xC2;
        public const int TAG_E1_APPLICATION_CONFIGURATION = 0xE1;
        public const int TAG_C1_TRANSACTION_RESULT = 0xC1;
        public const int TAG_C2_CVM_RESULT = 0xC2;
        public const int TAG_C3_PAYMENT_INTERFACE = 0xC3;
        public const int TAG_C1_TRANSACTION_CONFIGURATION = 0xC1;
        public const int TAG_C2_ONLINE_RESULT = 0xC2;
        public const int TAG_E6_ONLINE_DATA = 0xE6;
        public const int TAG_C4_TRANSACTION_FAILURE_REASON = 0xC4;
        /// <summary>
        /// This has the same value as TAG_DF811B_KERNEL_CONFIGURATION above, so either name
        /// produces the identical bytes DF 81 1B.
        /// </summary>
        public const int TAG_DF811B_PAYPASS_KERNEL_CONFIGURATION = 0xDF811B;
        /// <summary>
        /// 0xDFC309 is a three-byte tag: 0xC3 has its top bit set, so the byte 09 follows, giving
        /// DF C3 09 on the wire.
        /// </summary>
        public const int TAG_DFC309_VISA_MSD_CVN17_SUPPORTED = 0xDFC309;
    }
}
