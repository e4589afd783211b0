/*
 * Describes keys by a numeric type code and maps those codes to names and byte lengths through one
 * static table that the static constructor builds. hsmKeyInfo holds the fields of one key plus a
 * raw data buffer. Its Description and ToString text look up the type's name in that table, so a
 * type code missing from the table makes both throw ArgumentException. hexToString turns byte
 * arrays, such as the check value, into uppercase hex with two characters per byte.
 */
using System;
using System.Text;
namespace Shared
{
    /// <summary>
    /// One table entry: a type code, its lowercase name and a length in bytes, which is 0 for
    /// several entries and is returned as is by getKeyLength.
    /// </summary>
    public struct HSMKEY 
    {
        public int id;
        public string name;
        public int len;
        public HSMKEY(int id, string name, int len){
            this.id=id;
            this.name = name;
            this.len =len;
        }
    }
    public class hsmKeyInfo : ICloneable
    {
        public int index;
        public int type;
        public string id;
        public uint version;
        public int keyLen;
        public int level;
        public byte[] key;
        public byte[] kcv;
        /// <summary>
        /// Shared by all instances; every lookup scans it in order and returns the first match, so
        /// a code listed more than once resolves to its first entry.
        /// </summary>
        public static HSMKEY[] keys;
        public object Clone(){
            // MemberwiseClone is shallow, so the key, kcv and data arrays are shared between
            // original and clone, and writing bytes through one changes the other.
            return (this.MemberwiseClone());
        }
        public static String hexToString(byte[] value){
            // A null array yields an empty string instead of an exception, so ToString still works
            // before kcv is set.
            if (value == null) return "";
            return hexToString(value, 0, value.Length); 
        }
        /// <summary>
        /// Offset and length are not checked, so a range past the end of the array throws
        /// IndexOutOfRangeException. For example, {0x0A, 0xF3} gives "0AF3": (0xF3 &amp; 0xf0)
        /// &gt;&gt; 4 is 15, which is 'F', and 0xF3 &amp; 0x0f is 3, which is '3'.
        /// </summary>
        public static String hexToString(byte[] value, int offset, int length) {
            if (value == null)
                return "";
            String hex = "0123456789ABCDEF";
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < length; i++) {
                stringBuilder.Append(hex[(value[i+offset] & 0xf0) >> 4]);
                stringBuilder.Append(hex[(value[i+offset] & 0x0f) >> 0]);
            }
            return stringBuilder.ToString();
        }
        
        public string Description {
            get {
                // Throws through getKeyName when type is not in the table, including the default
                // 0.
                return (id + " v." + version.ToString() + " (" + getKeyName(type) + ")"); 
            }
        }
        public override String ToString(){
            return ("id: " + id + ", type: " + getKeyName(type) + ", version: " + version.ToString() + ", kcv: " + hexToString(kcv));
        }
        /// <summary>
        /// Starts as a zeroed 26-byte buffer; the four-argument constructor replaces it only with a
        /// non-null array.
        /// </summary>
        public byte[] data = new byte[26];
        /// <summary>
        /// Runs before the first use of the class, so keys is filled before any static lookup scans
        /// it.
        /// </summary>
        static hsmKeyInfo () {
            keys = new HSMKEY[] {
                new HSMKEY(1, "eh_fw_pass", 16), 
                new HSMKEY(2, "eh_fw_key", 32), 
                new HSMKEY(3, "eh_kfa_aes", 16), 
                new HSMKEY(4, "eh_tmk_3des", 16), 
                new HSMKEY(5, "eh_dukpt", 16), 
                new HSMKEY(6, "eh_auth_aes256", 32), 
                new HSMKEY(7, "eh_data_aes256", 32), 
                new HSMKEY(8, "eh_kek_aes256", 32), 
                new HSMKEY(9, "eh_auth_aes128", 16), 
                new HSMKEY(10, "eh_data_aes128", 16), 
                new HSMKEY(11, "eh_kek_aes128", 16), 
                new HSMKEY(12, "data_rsa", 0),  
                new HSMKEY(13, "ppad_bdk", 16),  
                new HSMKEY(14, "ppad_kbpk_tr31", 16),  
                new HSMKEY(15, "ppad_kek_dukpt", 16),  
                new HSMKEY(16, "ppad_kek_data_encrypt", 16),  
                new HSMKEY(17, "ppad_kek_data_decrypt", 16),  
                new HSMKEY(18, "ppad_kek_pin", 16),  
                new HSMKEY(19, "ppad_kek_mac_9797_1", 16),  
                new HSMKEY(20, "ppad_kek_mac_9797_3", 16),  
                new HSMKEY(21, "ppad_kek_mac_16609_1", 16),  
                new HSMKEY(22, "ppad_dukpt", 16),  
                new HSMKEY(23, "ppad_data_encrypt", 16),  
                new HSMKEY(24, "ppad_data_decrypt", 16),  
                new HSMKEY(25, "ppad_pin", 16),  
                new HSMKEY(26, "ppad_mac_9797_1", 16),  
                new HSMKEY(27, "ppad_mac_9797_3", 16), 
                new HSMKEY(28, "ppad_mac_16609_1", 16),
                new HSMKEY(29, "3des_24_kek", 0),
                new HSMKEY(30, "3des_24_data", 0),
                new HSMKEY(31, "ppad_dukpt_24", 0),
                new HSMKEY(30, "3des_24_data", 0),
                new HSMKEY(32, "audio_3des_kek", 0),
                new HSMKEY(33, "audio_dukpt", 0),
                new HSMKEY(34, "hsm_3des_kek", 0),
                new HSMKEY(35, "ppad_bdk_aes", 32),
                new HSMKEY(36, "ppad_kek_aes", 32),
                new HSMKEY(37, "ppad_aes_dukpt", 32),
                new HSMKEY(38, "ppad_data_encrypt_aes", 32),
                new HSMKEY(39, "ppad_data_decrypt_aes", 32),
                new HSMKEY(40, "ppad_pin_aes", 32),
                new HSMKEY(41, "ppad_hsm_kek_aes", 32),
                new HSMKEY(48, "ppad_hmac_sha256_both", 32),
                new HSMKEY(49, "ppad_hmac_sha256_gen", 32),
                new HSMKEY(50, "ppad_hmac_sha256_ver", 32),
                new HSMKEY(128, "data_rsa_public_be", 0), 
                new HSMKEY(129, "data_rsa_private_be", 0),
                new HSMKEY(130, "data_rsa_module_be", 0),
                new HSMKEY(131, "data_rsa_public_le", 0), 
                new HSMKEY(132, "data_rsa_private_le", 0),
                new HSMKEY(133, "data_rsa_module_le", 0) 
            };
        }
        public hsmKeyInfo () {
        }
        public hsmKeyInfo (int type, string id, uint version, byte[] data) {
            this.type = type;
            this.id = id;
            this.version = version;
            if (data != null)
                this.data = data;
        }
        /// <summary>
        /// Throws rather than returning null when no entry has this code.
        /// </summary>
        public static string getKeyName(int type) {
            for (int i = 0; i < keys.Length; i++)
                if (keys[i].id == type)
                    return keys[i].name;
            throw new ArgumentException("Key name not found");
        }
        
        public static int getKeyLength(int type) {
            for (int i = 0; i < keys.Length; i++)
                if (keys[i].id == type)
                    return keys[i].len;
            throw new ArgumentException("Key length not found");
        }
        
        /// <summary>
        /// Null or empty gives 0, a code the table does not contain; any other unmatched name
        /// throws.
        /// </summary>
        public static int getKeyType(String name) {
            if (name == null || name.Length ==0)
                return 0;
            // Table names are lowercase, so "PPAD_PIN" becomes "ppad_pin" and matches code 25.
            name = name.ToLower();
            for (int i = 0; i < keys.Length; i++)
                if (keys[i].name.Equals(name))
                    return keys[i].id;
            throw new ArgumentException("Key name not found");
        }
    }
}
