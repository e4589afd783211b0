/*
 * Plain data holder for a pinpad's serial numbers and the names and numeric versions of its CPU,
 * loader, firmware and application.
 */
using System;

namespace Shared
{
    public class PinpadInfo
    {
        public byte[] cpuSerial;
        public UInt32 cpuVersion;
        public UInt32 cpuLoaderVersion;
        public UInt32 cpuHALVersion;
        public byte[] pinpadSerial;
        public string loaderName;
        public UInt32 loaderVersion;
        public string fwName;
        public UInt32 fwVersion;
        public string appName;
        public UInt32 appVersion;
    }
}
