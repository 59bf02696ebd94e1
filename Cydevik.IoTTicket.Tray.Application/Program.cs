using System;
using Async = System.Threading.Tasks;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security;
using System.Threading;
using System.Windows.Forms;

using Cydevik.IoTTicket.RestClient;

namespace Cydevik.IoTTicket.Tray.Application
{
  // Progress Information about the data sending to be shown to user.
  public class ProgressInfo
  {
    public ProgressInfo( int datapointsSent )
    {
      this.DatapointsSent = datapointsSent;
    }

    public ProgressInfo( string errorMessage )
    {
      this.ErrorMessage = errorMessage;
      this.IsError = true;
    }

    public int DatapointsSent { get; private set; }
    public bool IsError { get; private set; }
    public string ErrorMessage { get; private set; }
    /// <summary>
    /// Settable so an error report can ask the tray to stop sending and to retry after a delay.
    /// Both are read only when IsError is true.
    /// </summary>
    public bool StopDataSending { get; set; }
    public bool AllowRetry { get; set; }
  }

  /// <summary>
  /// The startup function for the Application.
  /// Will only try to create one instance of this tray application.
  /// </summary>
  static class Program
  {
    /// <summary>
    /// A named mutex is visible to every process in the session, so this name must stay fixed for
    /// single-instance detection to work.
    /// </summary>
    static readonly Mutex _mutex = new Mutex( false, "5290d721-a8ec-4a39-8f11-046759e2bdae" );

    [STAThread]
    static void Main()
    {
      // Waits up to 500 ms. Failure means another instance holds the mutex.
      if( _mutex.WaitOne( 500, false ) )
      {
        try
        {
          // Check is setting files needs updating because of the path changing.
          if( Properties.Settings.Default.CallUpgrade )
          {
            // Upgrade copies user settings from the previous application version, and clearing
            // CallUpgrade stops it repeating.
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.CallUpgrade = false;
          }

          System.Windows.Forms.Application.EnableVisualStyles();
          // Must be called before any window is created.
          System.Windows.Forms.Application.SetCompatibleTextRenderingDefault( false );

          var pluginRegistry = new PluginRegistry();
          System.Windows.Forms.Application.Run( new IoTTrayApplicationContext( pluginRegistry ) );
        }
        finally
        {
          // Released only on the branch where WaitOne succeeded, since releasing an unowned mutex
          // throws.
          _mutex.ReleaseMutex();
        }
      }
      else
      {
        MessageBox.Show( "An instance of the application is already running in the tray area.",
                         "IoT Ticket Tray" , MessageBoxButtons.OK );
      }
    }
  }
}
