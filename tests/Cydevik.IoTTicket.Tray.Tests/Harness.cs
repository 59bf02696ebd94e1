using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Cydevik.IoTTicket.Tray.Application;
using Cydevik.IoTTicket.Tray.Application.Properties;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;
using IoTServerStandIn;
using Xunit;

// Settings.Default, Trace and the forms are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cydevik.IoTTicket.Tray.Tests
{
    static class Harness
    {
        public const string User = "user";
        public const string Password = "secret";

        /// <summary>
        /// Starts the server stand-in on a free port and points ServerAddress at it.
        /// </summary>
        public static IoTServer StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Settings.Default.ServerAddress = string.Format("http://localhost:{0}/", port);
            return new IoTServer(port, User, Password);
        }

        public static SecureCredentials Credentials(string password = Password)
        {
            return new SecureCredentials { Username = User, Password = new NetworkCredential(string.Empty, password).SecurePassword };
        }

        /// <summary>
        /// PluginRegistry loads .\Plugins of the current directory, as the program does from its own.
        /// </summary>
        public static PluginRegistry LoadPlugins()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return new PluginRegistry();
        }

        public static void PumpUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Acts on the first shown form of type T, such as a modal dialog, from the message loop.
        /// </summary>
        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    class Reports : IProgress<ProgressInfo>
    {
        public readonly ConcurrentQueue<ProgressInfo> All = new ConcurrentQueue<ProgressInfo>();

        public void Report(ProgressInfo value)
        {
            All.Enqueue(value);
        }
    }

    /// <summary>
    /// A plugin as an author writes it: it writes one value, reads it back and has its own settings.
    /// </summary>
    public class ThermometerPlugin : IoTTicketPluginBase
    {
        public int WriteCalls;
        public readonly ConcurrentQueue<ReadValue> ReadValues = new ConcurrentQueue<ReadValue>();
        // Made only when asked for, since a control installs the Windows Forms context.
        public SavingControl SettingsControl;

        public override string PluginName { get { return "Thermometer"; } }

        public override DeviceInfo GetDeviceToRegister()
        {
            return new DeviceInfo { Manufacturer = "Test", Type = "Thermometer" };
        }

        public override IEnumerable<WritableValue> GetValuesToWrite(CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref WriteCalls);
            return new[] { new WritableValue { Name = "Temperature", Value = 21.5, Unit = "C" } };
        }

        public override IEnumerable<string> GetDatanodeNamesToRead()
        {
            return new[] { "Temperature" };
        }

        public override void HandleReadValues(IEnumerable<ReadValue> readValues, CancellationToken cancellationToken)
        {
            foreach (var value in readValues)
            {
                ReadValues.Enqueue(value);
            }
        }

        public override SettingsUserControl GetSettingsUserControl()
        {
            return SettingsControl = new SavingControl();
        }

        public class SavingControl : SettingsUserControl
        {
            public bool Saved;

            public override void SaveSettings()
            {
                Saved = true;
            }
        }
    }
}
