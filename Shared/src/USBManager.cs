/*
 * Lists Plug and Play devices through WMI and keeps only those whose device ID carries both VID_
 * and PID_ markers, optionally matching a given vendor and product number. The two shorter
 * overloads pass -1 for whichever numbers are omitted, so all filtering happens in the
 * three-argument overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Shared
{
    public class USBManager
    {
        public static List<UsbDevice> GetMyUSBDevices()
        {
            return GetMyUSBDevices(-1, -1);
        }

        public static List<UsbDevice> GetMyUSBDevices(int VID)
        {
            return GetMyUSBDevices(VID, -1);
        }

        public static List<UsbDevice> GetMyUSBDevices(int VID, int PID)
        {
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_PnPEntity"))
                collection = searcher.Get();

            var rawDevices = new List<UsbDevice>();
            foreach (var item in collection)
            {
                string deviceId = (string)item.GetPropertyValue("DeviceID");
                string description = (string)item.GetPropertyValue("Description");

                rawDevices.Add(new UsbDevice(deviceId, description));
            }

            collection.Dispose();

            // A -1 argument disables that filter, so (0x1234, -1) keeps every product of that
            // vendor; the numbers compared are each UsbDevice's own VID and PID values.
            return rawDevices
                .Where(d => d.DeviceId.Contains("VID_") && d.DeviceId.Contains("PID_"))
                .Where(d => VID == -1 || (VID != -1 && d.VID == VID))
                .Where(d => PID == -1 || (PID != -1 && d.PID == PID))
                .ToList();
        }


    }
}
