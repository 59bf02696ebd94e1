/*
 * Sends plugin data to an IoTTicket server in a timed background loop and hands server values back
 * to the plugins that ask for them. The caller first registers plugins with
 * RegisterPluginsWithServerAsync, which maps each enabled plugin to a server device and keeps only
 * the plugins that get a device id. StartDataSendingLoop then runs a read-then-write pass for
 * every kept plugin in parallel, waits for all of them, and sleeps before the next pass. One
 * cancellation token source is shared by the loop and every server call, so StopDataSending ends
 * both. Results and failures reach the UI through the IProgress callback, and some of these ask
 * the receiver to stop sending or allow a retry.
 */
using Cydevik.IoTTicket.RestClient;
using Cydevik.IoTTicket.RestClient.Exceptions;
using Cydevik.IoTTicket.RestClient.Model;
using Cydevik.IoTTicket.Tray.Application.Properties;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Cydevik.IoTTicket.Tray.Application
{
    public class DataSender : IDisposable
    {
        private readonly PluginRegistry _pluginRegistry;
        /// <summary>
        /// Replaced on each credentials change; the loop and registration always use whichever
        /// client is current.
        /// </summary>
        private IoTTicketClient _iotClient;
        private int _intervalSeconds;
        private Task _loopTask;
        /// <summary>
        /// Recreated on each loop start; the loop, its per-plugin tasks and every server call in a
        /// pass observe this same token.
        /// </summary>
        private CancellationTokenSource _loopTaskCancellationTokenSource;
        private readonly IProgress<ProgressInfo> _progress;
        /// <summary>
        /// Replaced as a whole list by each registration run; the loop enumerates it on every pass.
        /// </summary>
        private IList<IIoTTicketPlugin> _successfullyRegisteredPlugins;
        public int IntervalSeconds
        {
            get
            {
                return _intervalSeconds;
            }
            set
            {
                // Values below one are clamped, so 0 or -5 both become 1 and the loop never pauses
                // for less than one second.
                _intervalSeconds = value < 1 ? 1 : value;
            }
        }

        internal DataSender(SecureCredentials credentials, PluginRegistry pluginRegistry, IProgress<ProgressInfo> progress)
        {
            _pluginRegistry = pluginRegistry;
            _successfullyRegisteredPlugins = new List<IIoTTicketPlugin>();
            _progress = progress;
            // The client must exist before registration, which is the first server call.
            CreateNewIoTClient(credentials);
            IntervalSeconds = 2;
        }

        private void CreateNewIoTClient(SecureCredentials credentials)
        {
            // The setting is concatenated as plain text, so it must end with a slash for the path
            // to join correctly.
            var iotTicketUri = new Uri(Settings.Default.ServerAddress + "api/v1/");
            // A client replaced on a credentials change is disposed, so its connections are freed.
            _iotClient?.Dispose();
            _iotClient = new IoTTicketClient(iotTicketUri, credentials.Username, credentials.Password);
        }

        internal void StopDataSending()
        {
            // Skipped when no loop has started yet or the last one already ended as cancelled.
            if (_loopTask != null && !_loopTask.IsCanceled)
            {
                // Wait for in-process calls have finished or else cancel
                try
                {
                    _loopTaskCancellationTokenSource.Cancel();
                    // Cancelling makes the pause in the loop throw, so the loop task ends as
                    // cancelled and Wait rethrows that inside an AggregateException.
                    _loopTask.Wait();
                }
                catch (AggregateException ex)
                {
                    // A cancellation that left the task finished allows the task to be disposed;
                    // any other failure only drops the reference.
                    if (ex.InnerException is TaskCanceledException
                        && (_loopTask.IsCanceled || _loopTask.IsCompleted || _loopTask.IsFaulted))
                    {
                        _loopTask.Dispose();
                    }
                    else
                    {
                        _loopTask = null;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the loop stops before the old client is disposed, and plugins are
        /// registered again with the new account before sending restarts.
        /// </summary>
        internal async Task ChangeCredentialsAsync(SecureCredentials credentials)
        {
            StopDataSending();
            CreateNewIoTClient(credentials);
            await RegisterPluginsWithServerAsync();
            StartDataSendingLoop();
        }

        internal void StartDataSendingLoop()
        {
            if (!_successfullyRegisteredPlugins.Any())
            {
                // With StopDataSending set, the receiver is asked to stop; the loop is still
                // created below and runs with an empty plugin list.
                _progress.Report(new ProgressInfo("No plugins registered.") { StopDataSending = true });
            }

            _loopTaskCancellationTokenSource = new CancellationTokenSource();
            _loopTask = Task.Run(async () =>
            {
                while (!_loopTaskCancellationTokenSource.Token.IsCancellationRequested)
                {
                    // One task per plugin per pass, so a slow plugin delays the next pass but does
                    // not block the other plugins in this one.
                    var pluginTasks = new List<Task>();
                    foreach (IIoTTicketPlugin plugin in _successfullyRegisteredPlugins)
                    {
                        Task task = Task.Run(async () =>
                        {
                            try
                            {
                                // Handle datanodes that plugin wants to read
                                await HandleValuesToRead(plugin);

                                // Handle datanodes that plugin wants to write
                                await HandleValuesToWrite(plugin);
                            }
                            catch (Exception ex)
                            {
                                // Log but do not crash here
                                Trace.WriteLine(string.Format("Plugin {0} failed to get or send values. {1}", plugin.PluginName, ex));
                            }
                        }, _loopTaskCancellationTokenSource.Token);
                        // Each task catches its own exceptions, so WhenAll below completes
                        // normally even when a plugin fails.
                        pluginTasks.Add(task);
                    }

                    // The next pause starts only after every plugin has finished its read and
                    // write.
                    await Task.WhenAll(pluginTasks);

                    // We want to sleep here so that there is time to cancel task
                    Task.Delay(IntervalSeconds * 1000, _loopTaskCancellationTokenSource.Token).Wait(_loopTaskCancellationTokenSource.Token);
                }
            }, _loopTaskCancellationTokenSource.Token);
        }

        /// <summary>
        /// Gets the plugin's values, maps them to the server model and sends them under the
        /// plugin's device id; failures that SendData does not catch reach the catch in the loop.
        /// </summary>
        private async Task HandleValuesToWrite(IIoTTicketPlugin plugin)
        {
            IEnumerable<WritableValue> valuesToWrite = plugin.GetValuesToWrite(_loopTaskCancellationTokenSource.Token);
            IEnumerable<DatanodeWritableValue> datanodeValues = valuesToWrite.Select(v => new DatanodeWritableValue()
            {
                Name = v.Name,
                Value = v.Value,
                Unit = v.Unit,
                Timestamp = v.Timestamp
            });

            // ToList runs the mapping once here, so the values are taken from the plugin exactly
            // once per pass.
            await SendData(plugin.DeviceId, datanodeValues.ToList());
        }

        /// <summary>
        /// Reads the latest values of the datanodes a plugin names and passes them back; a null or
        /// empty name list skips the server call entirely.
        /// </summary>
        private async Task HandleValuesToRead(IIoTTicketPlugin plugin)
		{
            try
            {
                // Get the datanode names that the plugin wants to read
                IEnumerable<string> datanodeNamesToRead = plugin.GetDatanodeNamesToRead();
                if (datanodeNamesToRead != null)
                {
                    var array = datanodeNamesToRead.ToArray();
                    if (array.Any())
                    {
                        // Read and return the values to the plugin
                        ProcessValues processValues = await _iotClient.ReadProcessDataAsync(
                            new DatanodeQueryCriteria(plugin.DeviceId, array), _loopTaskCancellationTokenSource.Token);

                        // Datanodes that came back without values are left out, so the plugin may
                        // receive fewer entries than it asked for.
                        IEnumerable<ReadValue> readValues = processValues.Datanodes.Where(dn => dn.Values != null && dn.Values.Any()).Select(dn =>
                        {
                            DatanodeValueData timestampDatanodeValueData = dn.Values.First(); //Note: we only support one value/datanode for reading now!
                            return new ReadValue()
                            {
                                Name = dn.Name,
                                Value = timestampDatanodeValueData.Value,
                                TimeStamp = timestampDatanodeValueData.Timestamp
                            };
                        });

						// The sequence is lazy, so the mapping above runs only as the plugin
						// enumerates it.
						plugin.HandleReadValues(
							readValues,
							_loopTaskCancellationTokenSource.Token);
					}
                }
            }
            catch (IoTServerCommunicationException ex)
            {
                // Server errors are logged and also reported, so an unauthorized or unreachable
                // server can stop sending.
                Trace.WriteLine(string.Format("Error reading values for plugin {0}\n\n{1}", plugin.PluginName, ex));
                ReportServerCommunicationError(ex);
            }
            catch (Exception ex)
            {
                // Any other failure is only logged and the loop goes on.
                Trace.WriteLine(string.Format("Error reading values for plugin {0}\n\n{1}", plugin.PluginName, ex));
            }
        }
        

        /// <summary>
        /// Writes one batch for a device and reports how many values the server wrote.
        /// </summary>
        private async Task SendData(string deviceId, IList<DatanodeWritableValue> datanodeValues)
        {
            try
            {
                if (datanodeValues.Any())
                {
                    WriteResult res = await _iotClient.WriteDatapointCollectionAsync(deviceId, datanodeValues, _loopTaskCancellationTokenSource.Token);
                    _progress.Report(new ProgressInfo(res.TotalWriteCount));
                }
                else
                {
                    // An empty batch still reports zero, so every pass of every plugin produces a
                    // progress report.
                    _progress.Report(new ProgressInfo(0));
                }
            }
            catch (IoTServerCommunicationException ex)
            {
                // Only server communication errors are handled here; other exceptions pass to the
                // caller.
                ReportServerCommunicationError(ex);
            }
        }

        /// <summary>
        /// Turns a server failure into a progress message; any status not checked here is only
        /// logged.
        /// </summary>
        private void ReportServerCommunicationError(IoTServerCommunicationException ex)
        {
            Trace.WriteLine(ex);
            // The four checks are independent, so one exception can produce two reports, for
            // example a 500 status together with an inner HttpRequestException.
            if (ex.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // No AllowRetry here: retrying with the same name and password cannot succeed.
                _progress.Report(new ProgressInfo("Unauthorized. Please review your user name and password.") { StopDataSending = true});
            }

            if (ex.HttpStatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                _progress.Report(new ProgressInfo("Quota exceeded. Cannot send any more data to the server today.") { StopDataSending = true, AllowRetry = true });
            }

            if (ex.HttpStatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                _progress.Report(new ProgressInfo("The server is currently malfunctioning.") { StopDataSending = true, AllowRetry = true });
            }

            if (ex.InnerException is System.Net.Http.HttpRequestException)
            {
                _progress.Report(new ProgressInfo("Cannot communicate with server.") { StopDataSending = true, AllowRetry = true });
            }
        }

        internal async Task RegisterPluginsWithServerAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            Trace.WriteLine("Registering plugins");
            // Cleared first, so if the device query fails below, the loop has no plugins to run.
            _successfullyRegisteredPlugins = new List<IIoTTicketPlugin>();

            // First get all registered devices
            PagedResult<DeviceDetails> result;
            try
            {
                // Only this one result is searched below for devices that are already registered;
                // no further requests are made.
                result = await _iotClient.GetDevicesAsync(100, 0, cancellationToken);
            }
            catch (IoTServerCommunicationException ex)
            {
                ReportServerCommunicationError(ex);                
                // The server error has already been reported, so registration ends without adding
                // any plugin.
                return;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed reading devices from server.\n\n" + ex);
                _progress.Report(new ProgressInfo("Unknown error."));
                return;
            }

            // When the setting is missing, the set holds only a single null entry, so no named
            // plugin counts as disabled.
            string[] disabledPluginsArray = Settings.Default.DisabledPlugins ?? new string[1];
            var disabledPlugins = new HashSet<string>(disabledPluginsArray);

            // Register plugins
            foreach (IIoTTicketPlugin plugin in _pluginRegistry.Plugins)
            {
                if (disabledPlugins.Contains(plugin.PluginName))
                {
                    Trace.WriteLine(string.Format("Plugin '{0}' is disabled. Skipping registration.", plugin.PluginName));
                    continue;
                }
                // An enabled plugin that already has a device id is kept without checking the
                // server.
                if (!string.IsNullOrEmpty(plugin.DeviceId))
                {
                    Trace.WriteLine(string.Format("Plugin '{0}' have device id {1}", plugin.PluginName, plugin.DeviceId));
                    _successfullyRegisteredPlugins.Add(plugin);
                    continue;
                }
                try
                {
                    // Get info of device to register
                    DeviceInfo deviceInfo = plugin.GetDeviceToRegister();

                    if (deviceInfo == null)
                    {
                        Trace.WriteLine(string.Format("Plugin '{0}' didn't return any device info to register. Please correct this in the implementation.", plugin.PluginName));
                        continue;
                    }

                    // Map the device model and register
                    var mappedDeviceInfo = new Device()
                    {
                        Name = string.Format("{0} - {1}", SystemInformation.ComputerName, deviceInfo.Name ?? plugin.PluginName),
                        Manufacturer = deviceInfo.Manufacturer,
                        Description = deviceInfo.Description,
                        Type = deviceInfo.Type,
                        Attributes = (deviceInfo.Attributes ?? new List<DeviceInfoAttribute>()).Select(a => new DeviceAttribute(a.Key, a.Value))
                    };

                    // With no devices on the server, every plugin is registered as a new device.
                    if (result.ContainsAnyItem)
                    {
                        DeviceDetails alreadyRegistered = 
                            result.Result.FirstOrDefault(d => d.Name == mappedDeviceInfo.Name);
                        if (alreadyRegistered != null)
                        {
                            // The id is stored on the plugin, so later runs keep the plugin
                            // through the device id check above without a server lookup.
                            plugin.DeviceId = alreadyRegistered.Id;
                            _successfullyRegisteredPlugins.Add(plugin);
                            Trace.WriteLine(string.Format("Plugin '{0}' was already registered with id {1}.", plugin.PluginName, plugin.DeviceId));
                            continue;
                        }
                    }

                    // Any exception here, including a server error, only skips this plugin;
                    // registration of the rest goes on.
                    DeviceDetails registeredDevice = await _iotClient.RegisterDeviceAsync(mappedDeviceInfo, cancellationToken);
                    plugin.DeviceId = registeredDevice.Id;
                    _successfullyRegisteredPlugins.Add(plugin);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failed to register plugin '{0}'. \n\n.{1}", plugin.PluginName, ex));
                    continue; // if reaches here, something is wrong in implementation
                    // unless the iot client should throw more specific errors
                }

                // Reached only for newly registered devices, since the other paths continue
                // earlier.
                Trace.WriteLine(string.Format("Plugin '{0}' successfully registered. Id given is {1}.", plugin.PluginName, plugin.DeviceId));
            }

            // The count covers plugins kept by device id, by name match and by new registration.
            Trace.WriteLine(string.Format("'{0}' plugins registered.", _successfullyRegisteredPlugins.Count));
        }

        public void Dispose()
        {
            // Releases the current client only; the loop is ended separately through
            // StopDataSending.
            _iotClient.Dispose();
        }
    }
}
