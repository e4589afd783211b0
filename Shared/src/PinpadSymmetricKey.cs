/*
 * Describes one symmetric key held on a pinpad: its type, slot position, check value, usage fields
 * and optional KSN. It also maps the key type to a display string.
 */
using System;

namespace Shared
{
    public class PinpadSymmetricKey
    {
        public PinpadKeyType Type;
        public int Position;
        public byte[] KCV;
        public string Usage;
        public Char Mode;
        public int Version;
        public string ID;
        
        /// <summary>
        /// True only when KSN is non-null and has at least one byte, so a null or empty KSN marks a
        /// non-DUKPT key.
        /// </summary>
        public bool IsDUKPT { get { return (KSN != null) && (KSN.Length > 0); } }
        public byte[] KSN = null;

        public static string GetKeyTypeString(PinpadKeyType type)
        {
            switch(type)
            {
                case PinpadKeyType.TriDES_2: return "3DES_112";
                case PinpadKeyType.TriDES_3: return "3DES_168";
                case PinpadKeyType.AES128:   return "AES_128";
                case PinpadKeyType.AES192:   return "AES_192";
                case PinpadKeyType.AES256:   return "AES_256";
                case PinpadKeyType.HMAC:     return "HMAC";
                case PinpadKeyType.DUKPT_3DES_2: return "DUKPT_3DES_112";
                case PinpadKeyType.DUKPT_3DES_3: return "DUKPT_3DES_168";
                case PinpadKeyType.DUKPT_AES128: return "DUKPT_AES_128";
                case PinpadKeyType.DUKPT_AES192: return "DUKPT_AES_192";
                case PinpadKeyType.DUKPT_AES256: return "DUKPT_AES_256"; 
                // Any key type not listed above yields "Unknown" instead of throwing.
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Recomputed from Type on every read, so it follows any later change to Type.
        /// </summary>
        public string TypeString
        {
            get { return GetKeyTypeString(Type); }
        }

    }
}
