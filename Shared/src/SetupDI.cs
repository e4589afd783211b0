/*
 * Enumerates Windows device-setup entries for one device class through the SetupAPI calls wrapped
 * by Win32DeviceMgmt, and turns each entry into a SetupDIDevice holding its description, friendly
 * name and location. GetDevicesList opens a device information set and walks it by index. It reads
 * each registry property as raw bytes through GetDeviceProperty, decodes them with ToStrAuto, and
 * releases the set in a finally block. FindSerialPortByLocation searches that list for the ports
 * class and returns the "COMn" part of the first friendly name that passes the caller's filters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Each string is empty when its property could not be read.
    /// </summary>
    public class SetupDIDevice
    {
        public String Description;
        public String Name;
        public String Location;
    }

    public class SetupDI
    {
        public static Guid GUID_DEVINTERFACE_NET = new Guid("CAC88484-7515-4C03-82E6-71A87ABAC361");
        public static Guid GUID_DEVINTERFACE_PORTS = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");

        public static String FindSerialPortByLocation(String location)
        {
            return FindSerialPortByLocation(location, null);
        }

        /// <summary>
        /// A location without "(" is itself the answer, minus any leading "+": "+COM5" returns
        /// "COM5" without enumerating anything.
        /// </summary>
        public static String FindSerialPortByLocation(String location, String containsText)
        {
            if (location != null)
            {
                int left = location.IndexOf('(');
                int right = location.LastIndexOf(')');
                if (left == -1)
                {
                    if (location.StartsWith("+"))
                        return location.Substring(1);
                    return location;
                }
                // Otherwise only the text between the first "(" and the last ")" is kept: "Hub
                // (1.2)" becomes "1.2" and is matched as a substring of device locations.
                location = (location.Substring(left + 1, right - left - 1)).Trim();
            }

            // Only devices that are currently present are listed, so unplugged ports are never
            // found.
            List<SetupDIDevice> list = GetDevicesList(GUID_DEVINTERFACE_PORTS, true);
            foreach (SetupDIDevice dev in list)
            {
                // A null or empty location matches every device; otherwise the first match in
                // enumeration order wins.
                if (!String.IsNullOrEmpty(location) && (String.IsNullOrEmpty(dev.Location) || !dev.Location.Contains(location)))
                    continue;
                if (!dev.Name.Contains("(COM"))
                    continue;
                if (!String.IsNullOrEmpty(containsText) && !dev.Name.Contains(containsText))
                    continue;
                // For "USB Serial (COM7)", left lands on the "C" after "(" and right on ")", which
                // gives "COM7".
                int left = dev.Name.IndexOf("(COM") + 1;
                int right = dev.Name.IndexOf(')', left);
                return dev.Name.Substring(left, right - left);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the device information set cannot be opened.
        /// </summary>
        public static List<SetupDIDevice> GetDevicesList(Guid guid, bool present)
        {
            List<SetupDIDevice> devices = new List<SetupDIDevice>();

            Guid myGuid = guid;
            IntPtr enumerator = IntPtr.Zero;
            int settings = 0;
            if (present)
                settings = settings | Win32DeviceMgmt.DIGCF_PRESENT;

            IntPtr HWDEV = IntPtr.Zero;

            try
            {
                HWDEV = Win32DeviceMgmt.SetupDiGetClassDevs(ref myGuid, IntPtr.Zero, enumerator, settings);
                if (HWDEV == IntPtr.Zero)
                {
                    return null;
                }

                // Indexes from zero until ERROR_NO_MORE_FILES; any other failure skips that index.
                for (int i = 0; true; i++)
                {
                    Win32DeviceMgmt.SP_DEVINFO_DATA devInfo = new Win32DeviceMgmt.SP_DEVINFO_DATA();
                    devInfo.ClassGuid = System.Guid.Empty;
                    devInfo.DevInst = 0;
                    devInfo.Reserved = UIntPtr.Zero;
                    // SetupDiEnumDeviceInfo requires cbSize to be set to the structure size before
                    // the call.
                    devInfo.cbSize = Marshal.SizeOf(devInfo);

                    int result = Win32DeviceMgmt.SetupDiEnumDeviceInfo(HWDEV, i, ref devInfo);
                    if (result == 0)
                    {
                        int err = Win32DeviceMgmt.GetLastError();
                        if (err == Win32DeviceMgmt.ERROR_NO_MORE_FILES)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    SetupDIDevice device = new SetupDIDevice();
                    device.Description = GetDevicePropertyString(HWDEV, devInfo, SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC);
                    device.Name = GetDevicePropertyString(HWDEV, devInfo, SetupDiGetDeviceRegistryPropertyEnum.SPDRP_FRIENDLYNAME);
                    device.Location = GetDevicePropertyString(HWDEV, devInfo, SetupDiGetDeviceRegistryPropertyEnum.SPDRP_LOCATION_INFORMATION);
                    devices.Add(device);
                }
                return devices;
            }
            finally
            {
                // Runs on every exit path, including the early null return.
                Win32DeviceMgmt.SetupDiDestroyDeviceInfoList(HWDEV);
            }
        }

        /// <summary>
        /// Uses two calls: the first, with an empty buffer, reports the needed length in buferSize,
        /// and the second fills a buffer of that length; the result is empty unless the second call
        /// returns 1.
        /// </summary>
        private static string GetDeviceInstanceId(IntPtr DeviceInfoSet, Win32DeviceMgmt.SP_DEVINFO_DATA DeviceInfoData)
        {
            StringBuilder buffer = new StringBuilder(0);
            int buferSize = 0;
            int result = Win32DeviceMgmt.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, buffer, 0, ref buferSize);
            buffer = new StringBuilder(buferSize);
            int actualBufferSize = buferSize;
            result = Win32DeviceMgmt.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, buffer, actualBufferSize, ref buferSize);
            if (result == 1)
            {
                return buffer.ToString();
            }

            return String.Empty;
        }

        private static String GetDevicePropertyString(IntPtr DeviceInfoSet, Win32DeviceMgmt.SP_DEVINFO_DATA DeviceInfoData, SetupDiGetDeviceRegistryPropertyEnum property)
        {
            byte[] buff = GetDeviceProperty(DeviceInfoSet, DeviceInfoData, property);
            if (buff == null)
                return null;
            else if (buff.Length == 0)
                return "";
            else
                return buff.ToStrAuto();
        }

        /// <summary>
        /// The Guid constructor needs exactly 16 bytes, so a failed read, which gives an empty
        /// array, throws here.
        /// </summary>
        private static Guid GetDevicePropertyGuid(IntPtr DeviceInfoSet, Win32DeviceMgmt.SP_DEVINFO_DATA DeviceInfoData, SetupDiGetDeviceRegistryPropertyEnum property)
        {
            byte[] buff = GetDeviceProperty(DeviceInfoSet, DeviceInfoData, property);
            return new Guid(buff);
        }

        /// <summary>
        /// The first call passes a null buffer to learn the size in arraySize, and the second reads
        /// into an array of that size; the raw bytes come back undecoded, or as an empty array if
        /// the read fails.
        /// </summary>
        private static byte[] GetDeviceProperty(IntPtr DeviceInfoSet, Win32DeviceMgmt.SP_DEVINFO_DATA DeviceInfoData, SetupDiGetDeviceRegistryPropertyEnum property)
        {
            StringBuilder buffer = new StringBuilder(0);
            byte[] arrayBuffer = null;
            uint propertyRegDataType;
            uint arraySize = 0;
            uint reqSize = 0;
            bool result = Win32DeviceMgmt.SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, (uint)property, out propertyRegDataType, arrayBuffer, 0, out arraySize);
            arrayBuffer = new byte[arraySize];
            reqSize = arraySize;
            result = Win32DeviceMgmt.SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, (uint)property, out propertyRegDataType, arrayBuffer, reqSize, out arraySize);
            if (result)
            {
                return arrayBuffer;
            }

            return new byte[0];
        }
    }

    public static class ByteArrayEx
    {
        /// <summary>
        /// Copies the bytes to unmanaged memory so PtrToStringAuto can read them as a
        /// null-terminated string in the platform character width (UTF-16 on Windows); the memory
        /// is freed even on failure.
        /// </summary>
        public static String ToStrAuto(this byte[] bytes)
        {
            string result = "";
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, ptr, bytes.Length);
                result = Marshal.PtrToStringAuto(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return result;
        }
    }
}
