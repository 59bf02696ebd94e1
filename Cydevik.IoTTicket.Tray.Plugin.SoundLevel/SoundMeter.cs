/*
 * Reports the current peak level of each active playback and recording endpoint as a percentage,
 * one value per device named after it. GetValuesToWrite does its work through the current thread's
 * dispatcher. For each capture device it briefly starts a WASAPI recording and waits up to 50 ms
 * for the first data event before reading the meter. The event handler only sets a flag that this
 * wait polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;

namespace Cydevik.IoTTicket.Tray.Plugin.SoundLevel
{
	public class SoundMeter : IoTTicketPluginBase
	{
		/// <summary>
		/// Reset before each capture device, set by the DataAvailable handler and polled by the
		/// spin wait.
		/// </summary>
		private bool _soundAvailable;
		public override string PluginName
		{
			get { return "Sound Level"; }
		}

		public override DeviceInfo GetDeviceToRegister()
		{
			return new DeviceInfo()
			{
				Type = "Tray Plugin",
				Manufacturer = "N/A",
				Description = "Measures the sound level from microphone and speakers"
			};
		}

		public override IEnumerable<WritableValue> GetValuesToWrite(CancellationToken cancellationToken)
		{
			var values = new List<WritableValue>();
			System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
			{
				var enumerator = new MMDeviceEnumerator();
				var audioEndpoints = enumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active);
				var devices = new List<MMDevice>();
				// Endpoints are collected into a list so that each can be disposed after the loop.
				foreach (var item in audioEndpoints)
				{
					devices.Add(item);
				}
				foreach (var device in devices)
				{
					if (cancellationToken.IsCancellationRequested) break;

					WasapiCapture capture = null;
					// Recording stays active while the meter is read and stops afterwards.
					// SpinUntil returns at the first data event or after 50 ms, whichever comes
					// first.
					if (device.DataFlow == DataFlow.Capture)
					{
						capture = new WasapiCapture(device);
						capture.StartRecording();
						_soundAvailable = false;
						capture.DataAvailable += WaveInOnDataAvailable;
						SpinWait.SpinUntil(() => _soundAvailable, 50);
						capture.DataAvailable -= WaveInOnDataAvailable;
					}

					var cnt = 2;
					var name = device.FriendlyName;
					// A repeated name gets a suffix. A second "Speakers" becomes "Speakers(2)" and a
					// third "Speakers(3)".
					while (values.Any(v => v.Name == name))
					{
						name = device.FriendlyName + string.Format("({0})", cnt++);
					}

					values.Add(new WritableValue
					{
						Name = name,
						Value = device.AudioMeterInformation.MasterPeakValue * 100
					});

					if (capture != null)
					{
						capture.StopRecording();
						capture.Dispose();
					}
				}
				// The endpoints and the enumerator hold COM objects, released once every meter is read.
				devices.ForEach(d => d.Dispose());
				enumerator.Dispose();
			});
			return values;
		}

		private void WaveInOnDataAvailable(object sender, WaveInEventArgs waveInEventArgs)
		{
			Thread.MemoryBarrier();
			_soundAvailable = true;
		}
	}
}
