using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Shared
{
    /// <summary>
    /// A PnP device, with the vendor and product ids read from the "VID_xxxx&amp;PID_xxxx" of its id.
    /// </summary>
    public class UsbDevice
    {
        public string DeviceId { get; private set; }
        public string Description { get; private set; }
        public int VID { get; private set; }
        public int PID { get; private set; }

        public UsbDevice(string deviceId, string description)
        {
            DeviceId = deviceId;
            Description = description;
            VID = Hex(deviceId, "VID_");
            PID = Hex(deviceId, "PID_");
        }

        /// <summary>-1 where the id has no such part.</summary>
        static int Hex(string deviceId, string key)
        {
            var m = Regex.Match(deviceId ?? "", key + "([0-9A-Fa-f]{4})");
            return m.Success ? int.Parse(m.Groups[1].Value, NumberStyles.HexNumber) : -1;
        }
    }
}
