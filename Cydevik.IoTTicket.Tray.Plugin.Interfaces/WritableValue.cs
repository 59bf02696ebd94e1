using System;

namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    /// <summary>
    /// One value to upload; Timestamp stays null when the plugin does not stamp the value itself.
    /// </summary>
    public class WritableValue
    {
        /// <summary>
        /// Field name in the IoTTicket device.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// (Optional) unit of the value.
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// Value to write to the field.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// (Optional) time stamp for the value.
        /// </summary>
        public DateTime? Timestamp { get; set; }
    }
}
