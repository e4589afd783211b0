using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Identification, serial and version values read from an EMSR device.
    /// </summary>
    public class EMSRDeviceInfo
    {
        /// <summary>Device identification</summary>
        public string ident;

        /// <summary>Device serial number</summary>
        public byte[] serial;

        /// <summary>Firware version</summary>
        public int firmwareVersion;

        /// <summary>Firware version - text version</summary>
        public string firmwareVersionString;

        /// <summary>Security version</summary>
        public int securityVersion;

        /// <summary>Security version - text version</summary>
        public string securityVersionString;
    }

    /// <summary>
    /// One key slot: its id and its version.
    /// </summary>
    public class EMSRKeyInfo
    {
        /// <summary>Key number (whatever)</summary>
        public int id;

        /// <summary>Key version</summary>
        public int version;
    }

    /// <summary>
    /// Tamper state plus the key list.
    /// </summary>
    public class EMSRKeysInfo
    {
        /// <summary>Device anti tamper status</summary>
        public bool tampered;

        /// <summary>List of keys</summary>
        public EMSRKeyInfo[] keys;

        /// <summary>
        /// Get version of given key number
        /// </summary>
        /// <param name="key">Key number</param>
        /// <returns>Key version or zero</returns>
        public int getKeyVersion(int key)
        {
            // Throws when keys is null. The first matching id wins.
            foreach(EMSRKeyInfo ki in keys)
            {
                if(ki.id == key) return ki.version;
            }
            // Zero also covers a key id that is not in the list.
            return 0;
        }
    }

    /// <summary>
    /// Exception with error code
    /// </summary>
    public class EMSRException : Exception
    {
        /// <summary>Initialize error code</summary>
        /// <param name="message">Message to display</param>
        /// <param name="code">Error code</param>
        public EMSRException(string message, int code) : base(message)
        {
            // The error code is set only here and is read-only outside this class.
            errorCode = code;
        }

        /// <summary>Error code</summary>
        public int errorCode {get; private set; }
    }

    /// <summary>
    /// What the magnetic head read: TracksRead is the mask of the tracks read, as emsrGetReadTracks gives it.
    /// </summary>
    public class MagneticTracks
    {
        public int TracksRead;
    }
}
