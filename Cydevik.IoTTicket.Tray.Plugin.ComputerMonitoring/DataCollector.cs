/*
 * Samples local computer health for a tray plugin. Initialize opens CPU and free-memory
 * performance counters, takes a snapshot of the drive list and subscribes to session lock events.
 * Each collection call then turns those sources, plus battery state, into a list of named values
 * with units. Initialize must run before GetValuesToWrite. A source that failed to open stays null
 * and is left out of every later collection. The lock flag is written by the session event handler
 * and read during collection.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;

namespace Cydevik.IoTTicket.Tray.Plugin.ComputerMonitoring
{
    public class DataCollector : IoTTicketPluginBase
    {
        /// <summary>
        /// Starts false and changes only on lock or unlock events, so a plugin started while the
        /// session is already locked reports false until the next unlock and lock.
        /// </summary>
        private bool _isWorkstationLocked = false;
        private PerformanceCounter _cpuCounter = null;
        private PerformanceCounter _ramCounter = null;
        /// <summary>
        /// Filled once in Initialize, so drives attached afterwards are not reported.
        /// </summary>
        private DriveInfo[] _drives = null;

        /// <summary>
        /// Any other switch reason, such as logon or remote connect, leaves the flag as it was.
        /// </summary>
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Handle change in session
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                _isWorkstationLocked = true;
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                _isWorkstationLocked = false;
            }
        }


        #region Interface impl.

        public override string PluginName { get { return "Computer Monitoring"; } }

        public override void Initialize()
        {
            // Each source is opened in its own try block so that one failure does not stop the
            // others. A failure leaves that field null.
            try
            {
                _cpuCounter = new PerformanceCounter();
                _cpuCounter.CategoryName = "Processor";
                _cpuCounter.CounterName = "% Processor Time";
                _cpuCounter.InstanceName = "_Total";
            }
            catch (Exception x)
            {
                Trace.WriteLine(string.Format("Couldn't register performance counter Processor/% Processor Time/_Total. {0}", x));
            }

            try
            {
                _ramCounter = new PerformanceCounter("Memory", "Available MBytes");
            }
            catch (Exception x)
            {
                Trace.WriteLine(string.Format("Couldn't register performance counter Memory/Available MBytes. {0}", x));
            }

            try
            {
                _drives = DriveInfo.GetDrives();
            }
            catch (Exception x)
            {
                Trace.WriteLine(string.Format("Couldn't get drive infos. {0}", x));
            }

            // The handler only toggles the lock flag, which is read on each call to
            // GetValuesToWrite.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        public override DeviceInfo GetDeviceToRegister()
        {
            // Processor count uses the invariant culture so the attribute text does not vary with
            // the machine's locale.
            return new DeviceInfo()
            {
                Manufacturer = "N/A",
                Type = "Tray Plugin",
                Attributes = new DeviceInfoAttribute[]
                {
                    new DeviceInfoAttribute("OS", Environment.OSVersion.ToString()),
                    new DeviceInfoAttribute("Architecture", Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit"),
                    new DeviceInfoAttribute("Processor count", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture))
                }
            };
        }

        public override IEnumerable<WritableValue> GetValuesToWrite(System.Threading.CancellationToken cancellationToken)
        {
            // A new list is built on every call, so a reading that fails is absent from that
            // call's result rather than sent as zero.
            List<WritableValue> list = new List<WritableValue>();

            if (_cpuCounter != null)
            {
                try
                {
                    // % Processor Time is a rate counter whose NextValue compares against the
                    // previous sample, so the first reading after Initialize is typically 0. Later
                    // readings cover the time since the previous collection.
                    list.Add(new WritableValue()
                    {
                        Name = "CPU Total Usage",
                        Value = (double)_cpuCounter.NextValue(),
                        Unit = "%"
                    });
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("Couldn't read performance counter '{0}' because {1}", _cpuCounter, x.Message));
                }
            }

            if (_ramCounter != null)
            {
                try
                {
                    list.Add(new WritableValue()
                    {
                        Name = "Free RAM",
                        Value = (double)_ramCounter.NextValue(),
                        Unit = "MB"
                    });
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("Couldn't read performance counter '{0}' because {1}", _ramCounter, x.Message));
                }
            }

            if (_drives != null)
            {
                foreach (DriveInfo di in _drives)
                {
                    // Only fixed drives that are ready are reported. For a drive C:\ labelled
                    // System the name is "Free space on C:\ (System)", and the parentheses stay
                    // empty when there is no label.
                    if (di.DriveType == DriveType.Fixed && di.IsReady)
                    {
                        list.Add(new WritableValue()
                        {
                            Name = string.Concat("Free space on ", di.Name, " (", di.VolumeLabel, ")"),
                            Value = di.TotalFreeSpace,
                            Unit = "Bytes"
                        });
                    }
                }
            }
            
            PowerStatus status = null;
            try
            {
                // Mono's X11 driver doesn't implement PowerStatus; the battery values are skipped.
                status = SystemInformation.PowerStatus;
            }
            catch (Exception x)
            {
                Trace.WriteLine(string.Format("Couldn't read power status because {0}", x.Message));
            }
            if (status != null && status.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery)
            {
                // BatteryLifePercent is a fraction from 0 to 1, scaled by 100 for the unit %; an
                // unknown level is reported by Windows as 2.55, so it is sent as 255.
                float percent = status.BatteryLifePercent * 100;
                BatteryChargeStatus chargeStatus = status.BatteryChargeStatus;
                // In seconds, and -1 when the system cannot estimate it, for example while on
                // mains power; -1 is sent unchanged.
                int timeLeft = status.BatteryLifeRemaining;

                list.Add(new WritableValue()
                {
                    Name = "Battery Level",
                    Value = percent,
                    Unit = "%"
                });

                list.Add(new WritableValue()
                {
                    Name = "Battery Time Left",
                    Value = timeLeft,
                    Unit = "s"
                });

                // BatteryChargeStatus is a flags enum, so ToString can join names, for example
                // High together with Charging gives "High, Charging".
                list.Add(new WritableValue()
                {
                    Name = "Battery Status",
                    Value = chargeStatus.ToString(),
                });
            }

            // Added on every call, so each result holds at least this value.
            list.Add(new WritableValue()
            {
                Name = "Is Workstation Locked",
                Value = _isWorkstationLocked,
            });

            return list;
        }

        #endregion
    }
}
