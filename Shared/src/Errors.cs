/*
 * Turns integer device result codes into readable text and into exceptions. The constants name the
 * codes, getErrorDescription switches over them to pick a message, and Throw passes that message,
 * with the unchanged code, to a DeviceException. The class keeps no state between calls, so its
 * methods can be used in any order. A new code needs both a constant and a case in the switch;
 * without the case it reads as the default text.
 */
using System;
using System.Linq;

namespace Shared
{
    /// <summary>
    /// Maps integer device result codes to text. Codes are grouped by range: 0 and -1 to -22 are
    /// general, -10000 downward Mifare, -11000 downward MSR, -16500 downward PPAD. Each group's
    /// EBASE value has no text of its own.
    /// </summary>
    class Errors
    {
        /* OK */
        public const int DT_ENONE = 0;
        /// <summary>
        /// General codes run from -1 to -22 without gaps, and getErrorDescription has a case for
        /// each one.
        /// </summary>
        public const int DT_EGENERAL = -1;
		/// <summary>
		/// Each general code is the negative of its place in the run, so DT_ECREATE at -2 is the
		/// second. A new general code would take -23 and needs its own case below, or it gets the
		/// default text.
		/// </summary>
		public const int DT_ECREATE = -2;
        public const int DT_EOPEN = -3;
        public const int DT_ECLOSE = -4;
        public const int DT_EBUSY = -5;
        public const int DT_ETIMEOUT = -6;
        public const int DT_ENOSUPPORTED = -7;
        public const int DT_EMEMORY = -8;
        public const int DT_EPARAM = -9;
        public const int DT_EIO = -10;
        public const int DT_ECRC = -11;
        public const int DT_EFLASH = -12;
        public const int DT_EEEPROM = -13;
        public const int DT_EDEVICE = -14;
        public const int DT_ENOIMPLEMENTED = -15;
        public const int DT_ENOEXIST = -16;
        public const int DT_EINVALID_CMD = -17;
        public const int DT_ENOT_EXIST_OBJECT = -18;
        public const int DT_ENOMORE = -19;
        public const int DT_EFAILED = -20;
        public const int DT_EINVALID = -21;
        public const int DT_ENOT_REGISTERED = -22;
        /* End OK */

        /* Mifare */
        public const int DT_MIFARE_EBASE = -10000;
        /// <summary>
        /// The Mifare codes run from -10001 to -10014 without gaps, so subtracting DT_MIFARE_EBASE
        /// gives 1 to 14. For example, DT_MIFARE_EKEY is -10008 - (-10000) = -8, the eighth. None
        /// of them has text of its own, so only the numeric value tells them apart. DT_MIFARE_ECRC
        /// (-10005) and DT_MIFARE_EKEY (-10008) both read "Command failed".
        /// </summary>
        public const int DT_MIFARE_ETIMEOUT = -10001;
        public const int DT_MIFARE_ECOLLISION = -10002;
        public const int DT_MIFARE_EPARITY = -10003;
        public const int DT_MIFARE_EFRAME = -10004;
        public const int DT_MIFARE_ECRC = -10005;
        public const int DT_MIFARE_EFIFO = -10006;
        public const int DT_MIFARE_EEEPROM = -10007;
        public const int DT_MIFARE_EKEY = -10008;
        public const int DT_MIFARE_EGENERIC = -10009;
        public const int DT_MIFARE_EAUTHENTICATION = -10010;
        public const int DT_MIFARE_ECODE = -10011;
        public const int DT_MIFARE_EBIT = -10012;
        public const int DT_MIFARE_EACCESS = -10013;
        public const int DT_MIFARE_EVALUE = -10014;
        /* End Mifare */

        /* MSR */
        public const int DT_EMSR_EBASE = -11000;
        /// <summary>
        /// The MSR run is not contiguous. -11001 to -11006 come first, then it jumps to -11020. The
        /// values -11007 to -11019 have no constant, and getErrorDescription gives them the default
        /// text.
        /// </summary>
        public const int DT_EMSR_EINVALID_COMMAND = -11001;
        public const int DT_EMSR_ENO_PERMISSION = -11002;
        public const int DT_EMSR_ECARD = -11003;
        public const int DT_EMSR_ESYNTAX = -11004;
        public const int DT_EMSR_ENO_RESPONSE = -11005;
        public const int DT_EMSR_ENO_DATA = -11006;
        /// <summary>
        /// This is where the MSR run resumes, at -11020, after a gap of thirteen unnamed values.
        /// </summary>
        public const int DT_EMSR_EINVALID_LENGTH = -11020;
        public const int DT_EMSR_ETAMPERED = -11021;
        public const int DT_EMSR_EINVALID_SIGNATURE = -11022;
        public const int DT_EMSR_EHARDWARE = -11023;
        /* End MSR */

        /* PPAD */
        public const int DT_PPAD_EBASE = -16500;
        /// <summary>
        /// The PPAD codes run from -16501 to -16534 without gaps, 34 in all, and each has its own
        /// case in getErrorDescription. Subtracting DT_PPAD_EBASE gives the place in the run. For
        /// example, -16526 - (-16500) = -26, which is DT_PPAD_EINVALID_PIN.
        /// </summary>
        public const int DT_PPAD_EGENERAL = -16501;
        public const int DT_PPAD_EINVALID_COMMAND = -16502;
        public const int DT_PPAD_EINVALID_PARAMETER = -16503;
        public const int DT_PPAD_EINVALID_ADDRESS = -16504;
        public const int DT_PPAD_EINVALID_VALUE = -16505;
        public const int DT_PPAD_EINVALID_LENGTH = -16506;
        public const int DT_PPAD_ENO_PERMISSION = -16507;
        public const int DT_PPAD_ENO_DATA = -16508;
        /// <summary>
        /// The timeout codes from different groups give different texts. DT_ETIMEOUT (-6) reads
        /// "Timeout expired", DT_PPAD_ETIMEOUT (-16509) reads "Timeout occured", and
        /// DT_MIFARE_ETIMEOUT (-10001) falls to "Command failed". A caller that checks for a
        /// timeout must compare against each code it cares about.
        /// </summary>
        public const int DT_PPAD_ETIMEOUT = -16509;
        public const int DT_PPAD_EINVALID_KEY_NUMBER = -16510;
        public const int DT_PPAD_EINVALID_KEY_ATTRIBUTES = -16511;
        public const int DT_PPAD_EINVALID_DEVICE = -16512;
        public const int DT_PPAD_ENOT_SUPPORTED = -16513;
        public const int DT_PPAD_EPIN_LIMIT_EXCEEDED = -16514;
        public const int DT_PPAD_EFLASH = -16515;
        public const int DT_PPAD_EHARDWARE = -16516;
        public const int DT_PPAD_EINVALID_CRC = -16517;
        public const int DT_PPAD_ECANCELLED = -16518;
        public const int DT_PPAD_EINVALID_SIGNATURE = -16519;
        public const int DT_PPAD_EINVALID_HEADER = -16520;
        public const int DT_PPAD_EINVALID_PASSWORD = -16521;
        public const int DT_PPAD_EINVALID_KEY_FORMAT = -16522;
        public const int DT_PPAD_ESCR = -16523;
        public const int DT_PPAD_EHAL = -16524;
        public const int DT_PPAD_EINVALID_KEY = -16525;
        public const int DT_PPAD_EINVALID_PIN = -16526;
        public const int DT_PPAD_EINVALID_REMAINDER = -16527;
        public const int DT_PPAD_ENOT_INITIALIZED = -16528;
        public const int DT_PPAD_ELIMIT_REACHED = -16529;
        public const int DT_PPAD_EINVALID_SEQUENCE = -16530;
        public const int DT_PPAD_ENOT_PERMITTED = -16531;
        public const int DT_PPAD_ENO_TMK = -16532;
        public const int DT_PPAD_EWRONG_KEY = -16533;
        public const int DT_PPAD_EDUPLICATE_KEY = -16534;
        /* End PPAD */

        public static void Throw(int error)
        {
            // Never returns normally. Every code, 0 included, becomes a DeviceException with the
            // looked-up text and the original code, so callers must check for DT_ENONE first.
            throw new DeviceException(getErrorDescription(error), error);
        }

        /// <summary>
        /// Unknown values never throw and fall to the default text. The text alone cannot identify
        /// a code: DT_EINVALID and DT_EINVALID_CMD share "Invalid command", and DT_EFAILED differs
        /// from the default only in letter case. Keep the numeric code with the message.
        /// </summary>
        public static string getErrorDescription(int code)
        {
            // C# requires every case label to be distinct, so a new constant that reuses an
            // existing value cannot be added as a case here without a compile error. Each code
            // therefore maps to exactly one case or to the default. Traced:
            // getErrorDescription(-16526) matches DT_PPAD_EINVALID_PIN and returns its PIN-length
            // text, while getErrorDescription(-10008) matches no label and returns "Command
            // failed".
            switch (code)
            {
                // Zero has a case here, so a success code yields "Operation successful" rather
                // than the default text.
                case DT_ENONE:
                    return "Operation successful";
                case DT_EGENERAL:
                    return "General error / Unknown error";
                case DT_ECREATE:
                    return "Create error";
                case DT_EOPEN:
                    return "Open error";
                case DT_ECLOSE:
                    return "Close error";
                case DT_EBUSY:
                    return "Device or resource busy";
                case DT_ETIMEOUT:
                    return "Timeout expired";
                case DT_ENOSUPPORTED:
                    return "Unsupported method or operation";
                case DT_EMEMORY:
                    return "Memory allocation error";
                case DT_EPARAM:
                    return "Invalid parameter";
                case DT_EIO:
                    return "Input/Output error";
                case DT_ECRC:
                    return "CRC error";
                case DT_EFLASH:
                    return "Flash error";
                case DT_EEEPROM:
                    return "EEPROM error";
                case DT_EDEVICE:
                    return "Device error";
                case DT_ENOIMPLEMENTED:
                    return "The operation is not implemented";
                case DT_ENOEXIST:
                    return "The device or resource does not exists";
                case DT_EINVALID_CMD:
                    return "Invalid command";
                case DT_ENOT_EXIST_OBJECT:
                    return "Not exist object";
                case DT_ENOMORE:
                    return "No more items";
                case DT_EFAILED:
                    return "Command Failed";
                case DT_EINVALID:
                    return "Invalid command";   
                case DT_ENOT_REGISTERED:
                    return "Not registered";   

                // The MSR and PPAD cases follow. Their EBASE values have no case and reach the
                // default.
                case DT_EMSR_EINVALID_COMMAND:
                    return "Encrypted magnetic head invalid command sent";
                case DT_EMSR_ENO_PERMISSION:
                    return "Encrypted magnetic head no permission error";
                case DT_EMSR_ECARD:
                    return "Encrypted magnetic head card error";
                case DT_EMSR_ESYNTAX:
                    return "Encrypted magnetic head command syntax error";
                case DT_EMSR_ENO_RESPONSE:
                    return "Encrypted magnetic head command no response from the magnetic chip";
                case DT_EMSR_ENO_DATA:
                    return "Encrypted magnetic head no data available";
                case DT_EMSR_EINVALID_LENGTH:
                    return "Encrypted magnetic head invalid data length";
                case DT_EMSR_ETAMPERED:
                    return "Encrypted magnetic head is tampered";
                case DT_EMSR_EINVALID_SIGNATURE:
                    return "Encrypted magnetic head invalid signature";
                case DT_EMSR_EHARDWARE:
                    return "Encrypted magnetic head hardware failure";
                // The PPAD cases keep the same order as the constants, from -16501 down to -16534.
                // A new PPAD code can be appended after DT_PPAD_EDUPLICATE_KEY at -16535, with its
                // case placed before the default.
                case DT_PPAD_EGENERAL:
                    return "Generic error";
                case DT_PPAD_EINVALID_COMMAND:
                    return "Invalid command or subcommand code";
                case DT_PPAD_EINVALID_PARAMETER:
                    return "Invalid paremeter";
                case DT_PPAD_EINVALID_ADDRESS:
                    return "Address is outside limits";
                case DT_PPAD_EINVALID_VALUE:
                    return "Value is outside limits";
                case DT_PPAD_EINVALID_LENGTH:
                    return "Length is outside limits";
                case DT_PPAD_ENO_PERMISSION:
                    return "The action is not permitted in current state";
                case DT_PPAD_ENO_DATA:
                    return "There is no data to be returned";
                case DT_PPAD_ETIMEOUT:
                    return "Timeout occured";
                case DT_PPAD_EINVALID_KEY_NUMBER:
                    return "Invalid key number";
                case DT_PPAD_EINVALID_KEY_ATTRIBUTES:
                    return "Invalid key attributes (usage)";
                case DT_PPAD_EINVALID_DEVICE:
                    return "Calling of non-existing device";
                case DT_PPAD_ENOT_SUPPORTED:
                    return "Operation not supported";
                case DT_PPAD_EPIN_LIMIT_EXCEEDED:
                    return "Pin entering limit exceed";
                case DT_PPAD_EFLASH:
                    return "Error in flash commands";
                case DT_PPAD_EHARDWARE:
                    return "Hardware error";
                case DT_PPAD_EINVALID_CRC:
                    return "Inalid CRC";
                case DT_PPAD_ECANCELLED:
                    return "The button CANCEL is pressed";
                case DT_PPAD_EINVALID_SIGNATURE:
                    return "Invalid signature";
                case DT_PPAD_EINVALID_HEADER:
                    return "Invalid data in header";
                case DT_PPAD_EINVALID_PASSWORD:
                    return "Incorrent password";
                case DT_PPAD_EINVALID_KEY_FORMAT:
                    return "Invalid key format";
                case DT_PPAD_ESCR:
                    return "Error in smart card reader";
                case DT_PPAD_EHAL:
                    return "Error code is returned from HAL functions";
                case DT_PPAD_EINVALID_KEY:
                    return "Invalid key (or missing)";
                case DT_PPAD_EINVALID_PIN:
                    return "The PIN length is <4 or >12";
                case DT_PPAD_EINVALID_REMAINDER:
                    return "Issuer or ICC key invalid remainder length";
                case DT_PPAD_ENOT_INITIALIZED:
                    return "Not initialized";
                case DT_PPAD_ELIMIT_REACHED:
                    return "Limit reached";
                case DT_PPAD_EINVALID_SEQUENCE:
                    return "Invalid sequence";
                case DT_PPAD_ENOT_PERMITTED:
                    return "The action is not permited";
                case DT_PPAD_ENO_TMK:
                    return "TMK is not loaded. The action cannot be executed";
                case DT_PPAD_EWRONG_KEY:
                    return "Wrong key format";
                case DT_PPAD_EDUPLICATE_KEY:
                    return "Duplicated key";
                // Reached by every Mifare code, every EBASE value, all positive values and any
                // code not listed above.
                default:
                    // The default also covers values between the groups, such as -23 or -10015.
                    // These have no constant and cannot be told from a Mifare code by their text
                    // alone.
                    return "Command failed";
            }
        }
    }
}
