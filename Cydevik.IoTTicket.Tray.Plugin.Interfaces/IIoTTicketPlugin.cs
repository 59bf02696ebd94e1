using System;
using System.Collections.Generic;
using System.Threading;

namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    /// <summary>
    /// Abstraction for IoTTicket Tray Plugin.
    /// </summary>
    /// <remarks>
    /// When you are creating your own plugin, you should implement this or use the <see cref="IoTTicketPluginBase"/> that implements some methods.
    /// </remarks>
    public interface IIoTTicketPlugin : IDisposable
    {
        /// <summary>
        /// Plugin name to be displayed in the Tray Application list of plugins.
        /// </summary>
        string PluginName { get; }
        /// <summary>
        /// DeviceId for the plugin, if known.
        /// </summary>
        string DeviceId { get; set; }

        /// <summary>
        /// Initialize the plugin, other methods are called after this method is called.
        /// </summary>
        void Initialize();

        /// <summary>
        /// This is called to get the data required to create a new device to IoTTicket.
        /// </summary>
        /// <returns>DeviceInfo -object that contains the information to the device to be created.</returns>
        DeviceInfo GetDeviceToRegister();

        /// <summary>
        /// This is called to get values from the plugin to write to the IoTTicket Device(s).
        /// </summary>
        /// <param name="cancellationToken">Tray Application might cancel the token when it needs to interrupt the operation.</param>
        /// <returns>Returns IEnumarable collection of <see cref="WritableValue"/>-objects that contains the values to write to the device.</returns>
        IEnumerable<WritableValue> GetValuesToWrite(CancellationToken cancellationToken);

        /// <summary>
        /// This is called to get the list of field names that this plugin wants to receive from the IoTTicket Device.
        /// </summary>
        /// <returns>List of field names that should be read from the IoTTicket Device.</returns>
        IEnumerable<string> GetDatanodeNamesToRead();

        /// <summary>
        /// This method is called with the values read from the IoTTicket Device.
        /// </summary>
        /// <param name="readValues">List of values read from the Device.</param>
        /// <param name="cancellationToken">Tray Application might cancel the token when it needs to interrupt the operation.</param>
        void HandleReadValues(IEnumerable<ReadValue> readValues, CancellationToken cancellationToken);

        /// <summary>
        /// This is called to get UserControl to show the plugin users.
        /// </summary>
        /// <returns>If user wants to see or edit settings for the plugin, this might return the SettingsUserControl to show them to the user.</returns>
        SettingsUserControl GetSettingsUserControl();
    }
}
