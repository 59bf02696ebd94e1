/*
 * Gives plugins a base class that needs only a name and a device registration, while every other
 * member does nothing or returns an empty result unless overridden.
 */
using System.Collections.Generic;
using System.Threading;

namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    public abstract class IoTTicketPluginBase : IIoTTicketPlugin
    {
        public abstract string PluginName { get; }

        public abstract DeviceInfo GetDeviceToRegister();

        public virtual void Dispose() { }

        public string DeviceId { get; set; }

        public virtual void Initialize() { }

        public virtual IEnumerable<WritableValue> GetValuesToWrite(CancellationToken cancellationToken)
        {
            // Returns an empty list rather than null, so the result can be enumerated without a
            // null check.
            return new List<WritableValue>(0);
        }

        public virtual IEnumerable<string> GetDatanodeNamesToRead()
        {
            return new List<string>(0);
        }

        public virtual void HandleReadValues(IEnumerable<ReadValue> readValues, CancellationToken cancellationToken) { }

        public virtual SettingsUserControl GetSettingsUserControl()
        {
            // Stays null unless a subclass overrides it to supply a settings control.
            return null;
        }
    }
}
