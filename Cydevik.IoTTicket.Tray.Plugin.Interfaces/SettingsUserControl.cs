using System.Windows.Forms;

namespace Cydevik.IoTTicket.Tray.Plugin.Interfaces
{
    /// <summary>
    /// Custom UserControl that you can implement to write settings to the plugin.
    /// </summary>
    public class SettingsUserControl : UserControl
    {
        /// <summary>
        /// You should implement this method to save user's settings to registry or to the configuration file.
        /// </summary>
        public virtual void SaveSettings() { }
    }
}
