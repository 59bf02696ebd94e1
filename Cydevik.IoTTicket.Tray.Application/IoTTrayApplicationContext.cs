using System;
using Async = System.Threading.Tasks;
using System.Diagnostics;
using System.Security;
using System.Windows.Forms;

using Microsoft.Win32;

using Cydevik.IoTTicket.Tray.Application.Dialogs;
using Cydevik.IoTTicket.Tray.Plugin.Interfaces;

namespace Cydevik.IoTTicket.Tray.Application
{
  /// <summary>
  /// Contains the application context.
  /// </summary>
  public class IoTTrayApplicationContext : ApplicationContext
  {
    private readonly PluginRegistry _pluginRegistry;

    /// <summary>
    /// Guards the tray text, icon and Start/Stop menu state. These are changed from menu handlers
    /// and from Task.Delay continuations, which run on thread-pool threads.
    /// </summary>
    private readonly object _trayMenuLock = new object();

    private NotifyIcon _notifyIcon;
    private DataSender _dataSender;

    private MenuItem _stopMenuItem;
    private Progress< ProgressInfo > _progressIndicator;

    private MenuItem _startMenuItem;
    private readonly LogDialog _logDialog;

    /// <summary>
    /// Records whether sending was active at suspend, so resume restarts it only in that case.
    /// </summary>
    private bool _wasRunningBeforeSuspend = false;

    public IoTTrayApplicationContext( PluginRegistry pluginRegistry )
    {
      _pluginRegistry = pluginRegistry;

      SetupTrayIcon();

      // Must run before SetupDataSender, which passes _progressIndicator to the new DataSender.
      SetupProgressIndicator();

      // Initialized plugins here so the data sender will know which plugins are enabled
      _pluginRegistry.InitPlugins();

      // Start datasender, asking for credentials if none are saved
      SetupDataSender();

      // Created after setup, so trace messages written during InitPlugins and before the first
      // await in SetupDataSender do not reach this dialog.
      _logDialog = new LogDialog();

      SystemEvents.PowerModeChanged += ( sender, args ) =>
      {
        if( args.Mode == PowerModes.Suspend )
        {
          Trace.WriteLine( "System is suspending. Stopping data sending." );
          // The Stop item serves as the running flag: Start enables it and Stop disables it.
          _wasRunningBeforeSuspend = _stopMenuItem.Enabled;
          Stop();
        }
        else if( args.Mode == PowerModes.Resume )
        {
          Trace.WriteLine( $"System is resuming. Was running before suspend: {_wasRunningBeforeSuspend}" );

          if( _wasRunningBeforeSuspend )
          {
            // Wait a bit so the system is ok to do POST request
            Trace.WriteLine( "Restarting data sending in 10 seconds." );
            // 10 * 1000 ms = 10 seconds; Start then runs on a thread-pool thread.
            Async.Task.Delay( 10 * 1000 ).ContinueWith( t => Start() );
          }
        }
      };
    }

    /// <summary>
    /// Setup the <see cref="IProgress{T}"/> to show messages to the user <see cref="NotifyIcon"/>
    /// about the application's status.
    /// </summary>
    private void SetupProgressIndicator()
    {
      _progressIndicator = new Progress<ProgressInfo>( ( p ) =>
      {
        if( p.IsError )
        {
          Trace.WriteLine( $"ProgressInfo: Error: {p.ErrorMessage}, StopDataSending: {p.StopDataSending}, AllowRetry: {p.AllowRetry}" );

          if( p.StopDataSending )
          {
            Stop();

            if( p.AllowRetry )
            {
              // TimeSpan(0, 1, 0) is one minute. Without AllowRetry, sending stays stopped until
              // the user starts it.
              Async.Task.Delay( new TimeSpan( 0, 1, 0 ) ).ContinueWith( t => Start() );
            }
          }

          lock( _trayMenuLock )
          {
            _notifyIcon.Icon = Icons.Error;
            _notifyIcon.Text = p.ErrorMessage;
          }

          // The error icon stays until a later report with DatapointsSent > 0 sets it back to Ok.
          return;
        }

        // Reports with zero datapoints leave the tray unchanged.
        if( p.DatapointsSent > 0 )
        {
          lock( _trayMenuLock )
          {
            _notifyIcon.Text = "Sending data";
            _notifyIcon.Icon = Icons.Ok;
          }
        }
      } );
    }

    /// <summary>
    /// Setup <see cref="NotifyIcon"/> and <see cref="ContextMenu"/>.
    /// This is the main UI for the application.
    /// </summary>
    private void SetupTrayIcon()
    {
      var exitMenuItem    = new MenuItem( "Exit",             Exit );
      var editCredentialsMenuItem = new MenuItem( "Edit Credentials", async ( sender, args ) =>
      {
        if( new UserCredentialsDialog().ShowDialog() == DialogResult.OK )
        {
          SecureCredentials credential = CredentialHandler.GetCredentials();
          if( _dataSender == null )
          {
            // No sender yet when the credentials were cancelled at the start: set it up as then.
            SetupDataSender();
          }
          else if( credential != null )
          {
            await _dataSender.ChangeCredentialsAsync( credential );
          }
        }
      } );

      var settingsMenuItem = new MenuItem( "Settings", ( sender, args ) =>
      {
        var settingsForm = new SettingsDialog( _pluginRegistry, _logDialog );

        if( settingsForm.ShowDialog() == DialogResult.OK )
        {
          // Re-initializing applies changed enabled states before a new DataSender is built with
          // the saved interval and started. The running sender stops first, or its loop goes on,
          // and is disposed with its client.
          _pluginRegistry.InitPlugins();
          this.Stop();
          _dataSender?.Dispose();
          this.SetupDataSender();
        }
      } );

      var menuItemSeparator0 = new MenuItem( "-" );
      var menuItemSeparator1 = new MenuItem( "-" );
      var menuItemSeparator2 = new MenuItem( "-" );
      var menuItemSeparator3 = new MenuItem( "-" );

      var openDashboardMenuItem =
        new MenuItem( "Open Dashboard", ( sender, args ) =>
          Process.Start( Properties.Settings.Default.ServerAddress + "Dashboard/" )
        );

      // Start and Stop both begin disabled; SetupDataSender enables Start only after registering
      // plugins with the server.
      _stopMenuItem =
        new MenuItem( "Stop", ( sender, args ) => this.Stop() )
        {
          Enabled = false,
        };

      _startMenuItem =
        new MenuItem( "Start", ( sender, args ) => this.Start() )
        {
          Enabled = false,
        };

      var helpMenuItem =
        new MenuItem( "Help", ( sender, args ) => Process.Start( "help.html" ) );

      _notifyIcon = new NotifyIcon()
      {
        Icon = Icons.Inactive,
        ContextMenu = new ContextMenu( new MenuItem[]
        {
          openDashboardMenuItem,
          menuItemSeparator0,
          editCredentialsMenuItem,
          settingsMenuItem,
          menuItemSeparator1,
          _startMenuItem,
          _stopMenuItem,
          menuItemSeparator2,
          helpMenuItem,
          menuItemSeparator3,
          exitMenuItem,
        } ),
        Visible = true,
      };
    }

    /// <summary>
    /// Get the saved interval data from Settings and assign it to the <see cref="DataSender"/>.
    /// </summary>
    private void SetDataSenderInterval()
    {
      if( _dataSender != null)
      {
        // The interval is read from settings only when a sender is set up, so a changed interval
        // applies through SetupDataSender.
        _dataSender.IntervalSeconds = Properties.Settings.Default.Interval;
      }
    }

    /// <summary>
    /// Start the datasender. Changes the <see cref="NotifyIcon.Icon"/> text.
    /// </summary>
    private void Start()
    {
      lock( _trayMenuLock )
      {
        _notifyIcon.Text = "Starting data transmission";
        // Called inside the lock so the sender and the menu state change together.
        _dataSender.StartDataSendingLoop();

        _startMenuItem.Enabled = false;
        _stopMenuItem.Enabled = true;
      }
    }

    /// <summary>
    /// Stops the datasender. Changes the <see cref="NotifyIcon.Icon"/> text to "Stopped".
    /// </summary>
    private void Stop()
    {
      // _dataSender is still null when no credentials were given or when setup has not reached
      // this point, for example on an early suspend.
      if( _dataSender != null )
      {
        _dataSender.StopDataSending();
      }

      lock( _trayMenuLock )
      {
        _startMenuItem.Enabled = true;
        _stopMenuItem.Enabled = false;

        _notifyIcon.Icon = Icons.Inactive;
        _notifyIcon.Text = "Stopped";
      }
    }

    /// <summary>
    /// Create <see cref="DataSender"/> and initialize it. This requires valid credentials so the
    /// method asks the user to save one first.
    /// </summary>
    private async void SetupDataSender()
    {
      var credential = CredentialHandler.GetCredentials();

      if( credential == null )
      {
        // Ask for credentials; if the user cancels, show the error in the tray icon
        if( new UserCredentialsDialog().ShowDialog() == DialogResult.OK )
        {
          credential = CredentialHandler.GetCredentials();
        }
        else
        {
          // NotifyIcon.Text accepts at most 63 characters; this message is 59.
          _notifyIcon.Text = "No credentials given. Please fill in username and password.";
          _notifyIcon.Icon = Icons.Error;
          return;
        }
      }

      _dataSender = new DataSender( credential, _pluginRegistry, _progressIndicator );
      SetDataSenderInterval();

      await _dataSender.RegisterPluginsWithServerAsync();

      this._startMenuItem.Enabled = true;
      Start();
    }

    /// <summary>
    /// Properly close the application. This will close the <see cref="LogDialog"/> too.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Exit( object sender, EventArgs e )
    {
      if( _dataSender != null )
      {
        _dataSender.StopDataSending();
        _dataSender.Dispose();
        // Cleared so later Stop calls skip the disposed sender.
        _dataSender = null;
      }

      _notifyIcon.Visible = false;
      _notifyIcon.Dispose();

      if( _logDialog != null )
      {
        _logDialog.Dispose();
      }

      System.Windows.Forms.Application.Exit();
    }
  }
}
