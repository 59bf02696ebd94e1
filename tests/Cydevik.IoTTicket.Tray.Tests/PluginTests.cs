/*
 * Checks plugin discovery and the Computer Monitoring plugin against the real machine. Each test
 * sets DisabledPlugins first, because Settings.Default is one object shared by every test in the
 * process. It then loads the registry from the test binary's directory through Harness.LoadPlugins
 * and calls InitPlugins before reading any values.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Cydevik.IoTTicket.Tray.Application.Properties;
using Xunit;

namespace Cydevik.IoTTicket.Tray.Tests
{
    public class PluginTests
    {
        [Fact]
        public void RegistryFindsBothPluginsAndSkipsDisabledOnInit()
        {
            Settings.Default.DisabledPlugins = new[] { "Computer Monitoring" };
            var registry = Harness.LoadPlugins();
            registry.InitPlugins();

            // Both plugins are listed even though one is disabled, and OrderBy makes the check
            // independent of load order.
            Assert.Equal(new[] { "Computer Monitoring", "Sound Level" }, registry.Plugins.Select(p => p.PluginName).OrderBy(n => n));
            // Without Initialize the plugin has no CPU counter.
            var values = registry.Plugins.First(p => p.PluginName == "Computer Monitoring").GetValuesToWrite(CancellationToken.None);
            Assert.DoesNotContain(values, v => v.Name == "CPU Total Usage");
        }

        [Fact]
        public void ComputerMonitoringGivesCpuDrivesAndLockState()
        {
            Settings.Default.DisabledPlugins = null;
            var registry = Harness.LoadPlugins();
            registry.InitPlugins();

            var values = registry.Plugins.Single(p => p.PluginName == "Computer Monitoring").GetValuesToWrite(CancellationToken.None).ToList();

            Assert.Equal("%", values.Single(v => v.Name == "CPU Total Usage").Unit);
            // Value is compared as an object, so this passes only when the plugin boxes a bool
            // false, not 0 or a string.
            Assert.Equal(false, values.Single(v => v.Name == "Is Workstation Locked").Value);
            var drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).ToList();
            Assert.NotEmpty(drives);
            foreach (var drive in drives)
            {
                // Each fixed, ready drive needs exactly one value named from its drive name and
                // label. For example, C:\ labelled System gives "Free space on C:\ (System)".
                var free = values.Single(v => v.Name == "Free space on " + drive.Name + " (" + drive.VolumeLabel + ")");
                Assert.Equal("Bytes", free.Unit);
                // The cast requires a boxed long, and the value must be between 1 and the drive's
                // total size.
                Assert.InRange((long)free.Value, 1, drive.TotalSize);
            }
        }
    }
}
