/*
 * Plain data holder for contact and contactless configuration and CAPK versions, each stored both
 * as a number and as a string.
 */
using System;

namespace Shared
{
    public class EMVInfo
    {
        public UInt32    ContactlessConfigurationVersion        = 0;
        public string ContactlessConfigurationVersionHexString = "";

        public UInt32    ContactlessCAPKVersion                 = 0;
        public string ContactlessCAPKVersionHexString          = "";


        public UInt32    ContactConfigurationVersion            = 0;
        public string ContactConfigurationVersionHexString     = "";

        public UInt32    ContactCAPKVersion                     = 0;
        public string ContactCAPKVersionHexString              = "";

        /// <summary>
        /// Stays null, not an empty array, until a caller assigns tags.
        /// </summary>
        public TLV[] Tags = null;
    }
}
