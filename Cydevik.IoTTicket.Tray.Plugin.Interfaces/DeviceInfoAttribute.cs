namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    /// <summary>
    /// Key-value attribute of the device to register.
    /// </summary>
    public class DeviceInfoAttribute
    {
        public DeviceInfoAttribute(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Attribute name.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Attribute value.
        /// </summary>
        public string Value { get; set; }
    }
}
