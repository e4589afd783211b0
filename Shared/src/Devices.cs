/*
 * Loads the device catalogue from Config\Devices.xml into static lists and binds it to a device
 * combo box and an optional model combo box. Load parses every Device element into a Device with
 * its sensors, barcode, battery, keyboard, features and models, and adds it to AllDevices and,
 * depending on the type argument, to Pinpads or Lineas. Choosing a device refills the model box,
 * and choosing a model sets SelectedDevice.SelectedModel, so both stay in step with the boxes.
 * Only the file load is caught; a malformed entry throws out of Load. The lists are never cleared,
 * so each call to Load appends again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Windows.Forms;
using System.IO.Ports;

namespace Shared
{
    #region Device Configuration
    public class Devices
    {
        /// <summary>
        /// Filled only when Load is called with DeviceType.Pinpad.
        /// </summary>
        public static List<Device> Pinpads = new List<Device>();    // Only military pinpads
        /// <summary>
        /// Filled only when Load is called with DeviceType.Linea.
        /// </summary>
        public static List<Device> Lineas = new List<Device>();    // Only lineas
        public static List<Device> AllDevices = new List<Device>();
        /// <summary>
        /// Set by the device combo handler from the index of the chosen item.
        /// </summary>
        public static Device SelectedDevice = null;                 // Currently selected device, can be from Pinpads or Lineas list
        private static ComboBox DeviceCB = null;
        private static ComboBox ModelCB = null;
        /// <summary>
        /// Never assigned, so GetDevicesByType always returns AllDevices and
        /// combo box indexes line up with AllDevices.
        /// </summary>
        private static DeviceType Type = DeviceType.All;
        /// <summary>
        /// Taken, trimmed, from the Format attribute of a SerialConvert element; it stays empty
        /// when the file has none.
        /// </summary>
        public static string SerialConvertFormat = "";              // How to convert binary data into separate string

        /// <summary>
        /// Master-Slave ModelDescription - for eDynamo when slave is loaded, we only have Master commands. This description is used to return correct model name for Slave
        /// </summary>
        public static Dictionary<string, string> ModelDescription = new Dictionary<string, string>();

        /// <summary>
        /// Update model with current device selection
        /// </summary>
        private static void CbModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The model box is filled from SelectedDevice.Models in the same order, so its index
            // addresses that list directly.
            if (SelectedDevice != null)
            {
                // An index of -1 occurs when the box has been emptied or nothing is chosen.
                if (ModelCB.SelectedIndex == -1) SelectedDevice.SelectedModel = null;
                else SelectedDevice.SelectedModel = SelectedDevice.Models[ModelCB.SelectedIndex];
            }
        }

        /// <summary>
        /// Get list of currently active devices depending on filter (type)
        /// </summary>
        private static List<Device> GetDevicesByType()
        {
            List<Device> list = null;
            switch (Type)
            {
                case DeviceType.All:
                    list = AllDevices;
                    break;

                case DeviceType.Pinpad:
                    list = Pinpads;
                    break;

                case DeviceType.Linea:
                    list = Lineas;
                    break;
            }

            return list;
        }

        /// <summary>
        /// Selected Device changed, update model list
        /// </summary>
        private static void CbDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The device box was filled from this same list in Load, so each box index is also a
            // list index.
            if (DeviceCB.SelectedIndex == -1) SelectedDevice = null;
            else SelectedDevice = GetDevicesByType()[DeviceCB.SelectedIndex];
            // Without a model box only SelectedDevice changes.
            if (ModelCB == null) return;
            // Modify model dropdown
            object oldModel = ModelCB.SelectedItem;
            // SelectedDevice already holds the new device here, so any model event raised while
            // the list is rebuilt writes to the new device.
            ModelCB.Items.Clear();
            if (SelectedDevice != null)
            {
                foreach (DeviceModel model in SelectedDevice.Models)
                {
                    // Items are text "Name (DisplayModel)", and that text is what the reselection
                    // below compares.
                    ModelCB.Items.Add(model.Name + " (" + model.DisplayModel + ")");
                }
            }

            // Select model same as in previous device if possible
            if (ModelCB.Items.Count > 0)
            {
                // IndexOf matches on text, so a model with the same Name and DisplayModel on the
                // new device keeps its place, for example "A (x)" at index 2. Setting the index
                // raises the model handler, which updates SelectedModel.
                if (oldModel != null) ModelCB.SelectedIndex = ModelCB.Items.IndexOf(oldModel);
                // With no match IndexOf gives -1, so the first model is chosen instead.
                if (ModelCB.SelectedIndex == -1) ModelCB.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Load device configuration from Device.xml
        /// </summary>
        /// <param name="type">Show only objects with given type (0 - all, 1 - military, 2 - linea)</param>
        /// <param name="cbDevice">What combobox to use for device select</param>
        /// <param name="cbModel">What combobox to use for model select. If null, models will be ignored</param>
        public static void Load(DeviceType type, ComboBox cbDevice, ComboBox cbModel)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root;
            try
            {
                // The path is Defines.ReleaseDirDebug followed by \Config\Devices.xml.
                doc.Load(Defines.ReleaseDirDebug + "\\Config\\Devices.xml");
            }
            catch (Exception e)
            {
                MessageBox.Show("Error loading devices.xml: " + e.Message);
                Application.Exit();
                // Application.Exit returns to the caller, so this return stops Load from reading
                // the empty document.
                return;
            }
            root = doc.DocumentElement;
            // Top-level children are handled by element name, and any other element is ignored.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name.Equals("SerialConvert"))
                {
                    SerialConvertFormat = node.Attributes["Format"].Value.Trim();
                }

                // Read model descriptions
                if (node.Name.Equals("Models"))
                {
                    foreach (XmlNode optionNode in node.ChildNodes)
                    {
                        // A later Models entry with the same Name overwrites an earlier one.
                        ModelDescription[optionNode.Attributes["Name"].Value] = optionNode.Attributes["Description"].Value;
                    }
                }

                // Read devices
                if (node.Name.Equals("Device"))
                {
                    // Create Device object
                    Device device = new Device();
                    // The Name, Sensors and Features elements are required; a missing one throws.
                    // Barcode, Battery and Keyboard may be left out.
                    device.Name = node["Name"].InnerText;

                    // Setup sensors
                    XmlNode sensorsNode = node["Sensors"];
                    foreach (XmlNode sensorNode in sensorsNode)
                    {
                        DeviceSensor sensor = new DeviceSensor();
                        sensor.Name = sensorNode.Attributes["Name"].Value;
                        // Positions are 1-based in the file and 0-based here, so "3" is stored as
                        // 2.
                        sensor.Position = int.Parse(sensorNode.Attributes["Position"].Value) - 1;
                        device.Sensors.Add(sensor);
                    }

                    // Setup barcode
                    XmlNode barcodeNode = node["Barcode"];
                    if (barcodeNode != null)
                    {
                        // Enum.Parse is case-sensitive and throws on a name that DeviceBarcodeType
                        // does not have.
                        device.Barcode.Type = (DeviceBarcodeType)Enum.Parse(typeof(DeviceBarcodeType), barcodeNode.Attributes["Type"].Value);
                        device.Barcode.Speed = int.Parse(barcodeNode.Attributes["Speed"].Value);
                    }

                    // Setup batteryLevel
                    XmlNode batteryLevelNode = node["Battery"];
                    if (batteryLevelNode != null)
                    {
                        // Each battery attribute is optional; a missing or empty one leaves the
                        // Device default in place.
                        if (batteryLevelNode.Attributes["minPercent"] != null && !string.IsNullOrEmpty(batteryLevelNode.Attributes["minPercent"].Value))
                            device.BatteryLevelMinPercent = int.Parse(batteryLevelNode.Attributes["minPercent"].Value);
                        if (batteryLevelNode.Attributes["maxPercent"] != null && !string.IsNullOrEmpty(batteryLevelNode.Attributes["maxPercent"].Value))
                            device.BatteryLevelMaxPercent = int.Parse(batteryLevelNode.Attributes["maxPercent"].Value);
                        if (batteryLevelNode.Attributes["minVoltage"] != null && !string.IsNullOrEmpty(batteryLevelNode.Attributes["minVoltage"].Value))
                            device.BatteryLevelMinVoltage = double.Parse(batteryLevelNode.Attributes["minVoltage"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        if (batteryLevelNode.Attributes["maxVoltage"] != null && !string.IsNullOrEmpty(batteryLevelNode.Attributes["maxVoltage"].Value))
                            device.BatteryLevelMaxVoltage = double.Parse(batteryLevelNode.Attributes["maxVoltage"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Setup keyboard
                    XmlNode keyboardNode = node["Keyboard"];
                    if (keyboardNode != null)
                    {
                        device.KeyboardReadCount = int.Parse(keyboardNode.Attributes["ReadCount"].Value);
                    }

                    // Setup features
                    device.Features = node["Features"].InnerText.Trim();

                    // Go through all influenced models
                    foreach (XmlNode modelNode in node.ChildNodes)
                    {
                        // Only Model elements that are direct children of Device count.
                        if (modelNode.Name.Equals("Model"))
                        {
                            DeviceModel model = new DeviceModel();
                            model.Name = modelNode.Attributes["Name"].Value;
                            // Model and ModelHex are optional, while Name and Features must be
                            // present.
                            if (modelNode.Attributes["Model"] != null) model.Model = modelNode.Attributes["Model"].Value;
                            if (modelNode.Attributes["ModelHex"] != null) model.ModelHex = modelNode.Attributes["ModelHex"].Value;
                            model.Features = modelNode.Attributes["Features"].Value.Trim();
                            device.Models.Add(model);
                        }
                    }
                    if (device.Models.Count == 0)
                    {
                        // A device with no models is dropped from every list. This happens before
                        // the serial formats are read, so a skipped entry does not need them.
                        continue;
                    }

                    Debug.WriteLine(node.InnerXml);

                    // Both serial format elements are required for every device that is kept.
                    device.SerialFormatDev = node["SerialFormatDev"].InnerText.Trim();
                    device.SerialFormatProd = node["SerialFormatProd"].InnerText.Trim();

                    AllDevices.Add(device);
                    // The type argument decides the extra list, not the Type field, which always
                    // stays All.
                    switch (type)
                    {
                        case DeviceType.Pinpad:
                            Pinpads.Add(device);
                            break;

                        case DeviceType.Linea:
                            Lineas.Add(device);
                            break;
                    }
                }
            }

            // Setup combo boxes
            DeviceCB = cbDevice;
            // Kept for the handlers, which read these static fields.
            ModelCB = cbModel;

            // Events
            if (cbModel != null)
            {
                // Attached before the device box is filled, so the first device selection also
                // sets a model.
                cbModel.SelectedIndexChanged += CbModel_SelectedIndexChanged;
            }
            if (cbDevice != null)
            {
                // The handler is attached before the index is set below, so selecting item 0 fills
                // the model box.
                cbDevice.SelectedIndexChanged += CbDevice_SelectedIndexChanged;
                List<Device> devices = GetDevicesByType();
                cbDevice.Items.Clear();
                foreach (Device dev in devices) cbDevice.Items.Add(dev.Name);
                // An empty catalogue selects nothing and leaves SelectedDevice null.
                if (devices.Count > 0) cbDevice.SelectedIndex = 0;
            }
        }
    }
    #endregion
}
