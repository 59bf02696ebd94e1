using System.Collections.Generic;

namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    /// <summary>
    /// Information of the IoTTicket device that the plugin wants to register.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// (Optional) device name; the plugin name is used when this is null.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Manufacturer of the device.
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Type of the device.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// (Optional) description of the device.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// (Optional) key-value attributes of the device.
        /// </summary>
        public IEnumerable<DeviceInfoAttribute> Attributes { get; set; }
    }
}
