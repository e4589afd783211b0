using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// A device of Config/Devices.xml, as Devices.Load reads it.
    /// </summary>
    public class Device
    {
        public string Name;
        public List<DeviceSensor> Sensors = new List<DeviceSensor>();
        public DeviceBarcode Barcode = new DeviceBarcode();
        public int BatteryLevelMinPercent;
        public int BatteryLevelMaxPercent = 100;
        public double BatteryLevelMinVoltage;
        public double BatteryLevelMaxVoltage;
        public int KeyboardReadCount;
        public string Features = "";
        public List<DeviceModel> Models = new List<DeviceModel>();
        public DeviceModel SelectedModel;
        public string SerialFormatDev = "";
        public string SerialFormatProd = "";
    }

    public class DeviceSensor
    {
        public string Name;
        /// <summary>0-based.</summary>
        public int Position;
    }

    public class DeviceBarcode
    {
        public DeviceBarcodeType Type;
        public int Speed;
    }

    public class DeviceModel
    {
        public string Name;
        public string Model;
        public string ModelHex;
        public string Features = "";

        /// <summary>
        /// The model's description from Devices.ModelDescription where it has one (a slave that
        /// answers with its master's model), else the model itself.
        /// </summary>
        public string DisplayModel
        {
            get
            {
                string model = Model ?? ModelHex;
                string description;
                if (model != null && Devices.ModelDescription.TryGetValue(model, out description))
                    return description;
                return model;
            }
        }
    }

    public static class Defines
    {
        /// <summary>The folder that holds Config/Devices.xml: the program's own.</summary>
        public static string ReleaseDirDebug = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// The HSM key-type numbers (hsmKeyInfo.type) of the DUKPT keys: ppad_dukpt,
        /// ppad_dukpt_24, audio_dukpt and ppad_aes_dukpt of hsmKeyInfo's table.
        /// </summary>
        public enum KEY_TYPE
        {
            KEY_TYPE_TDES_DUKPT = 22,
            KEY_TYPE_TDES_IPEK = 31,
            KEY_TYPE_TDES_DATA_IPEK = 33,
            KEY_TYPE_AES_DUKPT = 37,
        }
    }
}
