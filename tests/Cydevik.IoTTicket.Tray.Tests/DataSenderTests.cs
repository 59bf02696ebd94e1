/*
 * Tests DataSender against an IoTServer started for each test. An IoTTicketClient built from the
 * ServerAddress setting looks at what the sender registered, wrote or read. xUnit creates a new
 * instance for every test, so the constructor and Dispose start and stop the server around each
 * test. The constructor also resets DisabledPlugins in the shared user settings. Tests that run
 * the sending loop wait with Harness.PumpUntil for the report or read value they expect, then stop
 * the loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cydevik.IoTTicket.RestClient;
using Cydevik.IoTTicket.RestClient.Model;
using Cydevik.IoTTicket.Tray.Application;
using Cydevik.IoTTicket.Tray.Application.Properties;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;
using IoTServerStandIn;
using Xunit;

namespace Cydevik.IoTTicket.Tray.Tests
{
    public class DataSenderTests : IDisposable
    {
        private readonly IoTServer _server = Harness.StartServer();
        private readonly Reports _reports = new Reports();
        private readonly IoTTicketClient _client;

        public DataSenderTests()
        {
            // Settings.Default is shared across tests, so the disabled list set in
            // DisabledPluginWithDeviceIdIsNotSent would otherwise carry over into the next test.
            Settings.Default.DisabledPlugins = null;
            var credentials = Harness.Credentials();
            _client = new IoTTicketClient(new Uri(Settings.Default.ServerAddress + "api/v1/"), credentials.Username, credentials.Password);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        private DataSender Sender(PluginRegistry registry, string password = Harness.Password)
        {
            return new DataSender(Harness.Credentials(password), registry, _reports);
        }

        private PluginRegistry Thermometer(ThermometerPlugin plugin)
        {
            return new PluginRegistry { Plugins = new IIoTTicketPlugin[] { plugin } };
        }

        [Fact]
        public async Task RegistersOneDevicePerPluginAndFindsItAgainByName()
        {
            var registry = Harness.LoadPlugins();
            await Sender(registry).RegisterPluginsWithServerAsync();

            var devices = (await _client.GetDevicesAsync(100, 0, CancellationToken.None)).Result.ToList();
            // Each device name is the computer name plus the plugin name; OrderBy makes the check
            // independent of the order the server lists them in.
            Assert.Equal(
                new[] { "Computer Monitoring", "Sound Level" }.Select(n => SystemInformation.ComputerName + " - " + n),
                devices.Select(d => d.Name).OrderBy(n => n));
            Assert.All(registry.Plugins, p => Assert.Contains(p.DeviceId, devices.Select(d => d.Id)));

            // The next start has new plugin instances without ids.
            var restarted = Harness.LoadPlugins();
            await Sender(restarted).RegisterPluginsWithServerAsync();

            // Still two devices: the second registration matched the existing devices by name and
            // gave the new instances the same ids.
            Assert.Equal(2, (await _client.GetDevicesAsync(100, 0, CancellationToken.None)).Result.Count());
            Assert.Equal(registry.Plugins.Select(p => p.DeviceId), restarted.Plugins.Select(p => p.DeviceId));
        }

        [Fact]
        public async Task SendsPluginValuesAndReportsTheirCount()
        {
            var plugin = new ThermometerPlugin();
            var sender = Sender(Thermometer(plugin));
            await sender.RegisterPluginsWithServerAsync();
            sender.StartDataSendingLoop();
            Harness.PumpUntil(() => _reports.All.Any(r => r.DatapointsSent == 1));
            sender.StopDataSending();

            var read = await _client.ReadProcessDataAsync(new DatanodeQueryCriteria(plugin.DeviceId, new[] { "Temperature" }), CancellationToken.None);
            // Value is typed object, so it is converted before comparing.
            Assert.Equal(21.5, Convert.ToDouble(read.Datanodes.Single().Values.Single().Value));
            Assert.DoesNotContain(_reports.All, r => r.IsError);
        }

        [Fact]
        public async Task HandsReadValuesToThePluginThatAsks()
        {
            var plugin = new ThermometerPlugin();
            var sender = Sender(Thermometer(plugin));
            await sender.RegisterPluginsWithServerAsync();
            // A fixed local stamp shows that the time survives the round trip through Unix
            // milliseconds and comes back as the same local time.
            var stamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Local);
            await _client.WriteDatapointCollectionAsync(plugin.DeviceId,
                new[] { new DatanodeWritableValue { Name = "Temperature", Value = 19.0, Timestamp = stamp } }, CancellationToken.None);

            sender.StartDataSendingLoop();
            Harness.PumpUntil(() => plugin.ReadValues.Any());
            sender.StopDataSending();

            var value = plugin.ReadValues.First();
            Assert.Equal("Temperature", value.Name);
            Assert.Equal(19.0, Convert.ToDouble(value.Value));
            Assert.Equal(stamp, value.TimeStamp);
        }

        [Fact]
        public async Task ReportsWrongCredentialsWithoutRetry()
        {
            await Sender(Harness.LoadPlugins(), "wrong").RegisterPluginsWithServerAsync();

            // LoadPlugins gives two plugins, as the first test shows, yet exactly one report is
            // expected.
            var report = _reports.All.Single();
            Assert.Equal("Unauthorized. Please review your user name and password.", report.ErrorMessage);
            Assert.True(report.StopDataSending);
            Assert.False(report.AllowRetry);
        }

        [Fact]
        public async Task ReportsUnreachableServerWithRetry()
        {
            // Stopping the listener first makes the sender's requests fail to connect, which the
            // client wraps with an inner HttpRequestException.
            _server.Dispose();
            await Sender(Harness.LoadPlugins()).RegisterPluginsWithServerAsync();

            var report = _reports.All.Single();
            Assert.Equal("Cannot communicate with server.", report.ErrorMessage);
            Assert.True(report.StopDataSending);
            Assert.True(report.AllowRetry);
        }

        [Fact]
        public async Task DisabledPluginWithDeviceIdIsNotSent()
        {
            var plugin = new ThermometerPlugin();
            var sender = Sender(Thermometer(plugin));
            await sender.RegisterPluginsWithServerAsync();
            Assert.NotNull(plugin.DeviceId);

            // The plugin already has a device id, yet disabling it must still keep it out of
            // sending.
            Settings.Default.DisabledPlugins = new[] { plugin.PluginName };
            await sender.RegisterPluginsWithServerAsync();
            sender.StartDataSendingLoop();
            sender.StopDataSending();

            Assert.Equal("No plugins registered.", _reports.All.Single().ErrorMessage);
        }
    }
}
