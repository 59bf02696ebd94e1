using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cydevik.IoTTicket.Tray.Application;
using Cydevik.IoTTicket.Tray.Application.Dialogs;
using Cydevik.IoTTicket.Tray.Application.Properties;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;
using Xunit;

namespace Cydevik.IoTTicket.Tray.Tests
{
    public class TrayTests
    {
        public TrayTests()
        {
            // As in Program.Main: the first form installs the Windows Forms context.
            SynchronizationContext.SetSynchronizationContext(null);
            // Clearing these stops values saved by an earlier test from leaking into the next one.
            Settings.Default.DisabledPlugins = null;
            Settings.Default.Username = string.Empty;
            Settings.Default.Password = string.Empty;
        }

        private static void Click(IoTTrayApplicationContext context, string menuItem)
        {
            // The notify icon is private, so reflection reads the _notifyIcon field. Renaming that
            // field breaks every test that uses Click.
            var notifyIcon = (NotifyIcon)typeof(IoTTrayApplicationContext)
                .GetField("_notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
            // Single requires exactly one item with that text. PerformClick runs the handler on
            // this thread, so any dialog it opens must already have a WhenShown callback queued.
            notifyIcon.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == menuItem).PerformClick();
        }

        private static void FillCredentials(UserCredentialsDialog dialog, string username, string password)
        {
            Harness.Find<TextBox>(dialog, "txtUsername").Text = username;
            Harness.Find<TextBox>(dialog, "txtPassword").Text = password;
            Harness.Find<Button>(dialog, "btnOk").PerformClick();
        }

        [Fact]
        public void CredentialsDialogRefusesAnEmptyFieldAndSavesWhatGetCredentialsReturns()
        {
            using (var dialog = new UserCredentialsDialog())
            {
                dialog.Show();
                // The first attempt leaves the password blank, so the dialog must stay open with
                // an error and store nothing. Only the complete second attempt may set OK.
                FillCredentials(dialog, Harness.User, string.Empty);
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("Password is empty.", Harness.Find<Label>(dialog, "lblError").Text);
                Assert.Null(CredentialHandler.GetCredentials());

                FillCredentials(dialog, Harness.User, Harness.Password);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }

            // This is read after the dialog is disposed, so the credentials must have been saved
            // on OK. The stored Password setting must not be the plain text.
            var credentials = CredentialHandler.GetCredentials();
            Assert.Equal(Harness.User, credentials.Username);
            Assert.Equal(Harness.Password, new NetworkCredential(string.Empty, credentials.Password).Password);
            Assert.NotEqual(Harness.Password, Settings.Default.Password);
        }

        [Fact]
        public void SettingsDialogSavesEnabledStatePluginSettingsAndInterval()
        {
            // The registry is built by hand around the test plugin, so no plugin files are loaded.
            var plugin = new ThermometerPlugin();
            var registry = new PluginRegistry { Plugins = new IIoTTicketPlugin[] { plugin } };
            using (var dialog = new SettingsDialog(registry, new LogDialog()))
            {
                dialog.Show();
                // SettingsControl is created only when asked for, so this checks that showing the
                // dialog requests the plugin's control and displays it.
                Assert.True(plugin.SettingsControl.Visible);
                Harness.Find<CheckBox>(dialog, "chkEnablePlugin").Checked = false;
                Harness.Find<NumericUpDown>(dialog, "numInterval").Value = 7;
                Harness.Find<Button>(dialog, "btnOk").PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }

            Assert.Equal(new[] { plugin.PluginName }, Settings.Default.DisabledPlugins);
            Assert.Equal(7, Settings.Default.Interval);
            Assert.True(plugin.SettingsControl.Saved);
        }

        [Fact]
        public void SettingsOkReplacesTheRunningSenderSoStopStopsAllSending()
        {
            using (Harness.StartServer())
            {
                CredentialHandler.SaveCredentials(new UnsecureCredentials(Harness.User, Harness.Password));
                // A small interval keeps each wait for another write well inside PumpUntil's
                // default 15000 ms timeout.
                Settings.Default.Interval = 1;
                var plugin = new ThermometerPlugin();
                var context = new IoTTrayApplicationContext(new PluginRegistry { Plugins = new IIoTTicketPlugin[] { plugin } });
                Harness.PumpUntil(() => plugin.WriteCalls > 0);

                // This is queued before the click, because Click opens the dialog and blocks until
                // the timer presses OK.
                Harness.WhenShown<SettingsDialog>(dialog => Harness.Find<Button>(dialog, "btnOk").PerformClick());
                Click(context, "Settings");
                // The count is taken after the dialog closes, so a later write shows that the
                // sender set up on OK is running.
                var calls = plugin.WriteCalls;
                Harness.PumpUntil(() => plugin.WriteCalls > calls);

                Click(context, "Stop");
                calls = plugin.WriteCalls;
                // Stop must halt every sender, including any left from before Settings, so the
                // count must not change across this pause.
                Thread.Sleep(2500);
                Assert.Equal(calls, plugin.WriteCalls);
            }
        }

        [Fact]
        public void EditCredentialsAfterCancelledFirstStartSetsUpSending()
        {
            using (Harness.StartServer())
            {
                var plugin = new ThermometerPlugin();
                // Closing the first-start prompt leaves the context running with no credentials,
                // so no device is registered yet.
                Harness.WhenShown<UserCredentialsDialog>(dialog => dialog.Close());
                var context = new IoTTrayApplicationContext(new PluginRegistry { Plugins = new IIoTTicketPlugin[] { plugin } });
                Assert.Null(plugin.DeviceId);

                // Entering credentials through Edit Credentials must register the device and start
                // the sending that was skipped at startup.
                Harness.WhenShown<UserCredentialsDialog>(dialog => FillCredentials(dialog, Harness.User, Harness.Password));
                Click(context, "Edit Credentials");
                Harness.PumpUntil(() => plugin.WriteCalls > 0);
                Assert.NotNull(plugin.DeviceId);
                Click(context, "Stop");
            }
        }
    }
}
