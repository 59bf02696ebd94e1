using System;

namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    /// <summary>
    /// Value that is read from the IoTTicket device.
    /// </summary>
    public class ReadValue
    {
        /// <summary>
        /// Field name in the IoTTicket device.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Value read from the field.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// (Optional) time stamp for the value.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
}
