using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Cydevik.IoTTicket.Tray.Application.Logging
{
  /// <summary>
  /// Write Trace logs to a collection.
  /// This trace collection can be used as a DataSource for a user control
  /// so user can see the application logs.
  /// </summary>
  public class ListTraceListener : TraceListener, INotifyPropertyChanged
  {
    /// <summary>
    /// Local time, day first, 24-hour clock.
    /// </summary>
    private const string DateFormat = "dd-MM-yyyy HH:mm:ss";
    /// <summary>
    /// The log keeps at most 100 entries; the 101st message drops the oldest.
    /// </summary>
    private const int MaxLogCount = 100;

    /// <summary>
    /// List to hold the trace messages.
    /// This collection can be used as a DataSource for user control.
    /// </summary>
    private IList<string> _traceMessages;

    /// <summary>
    /// INotifyPropertyChanged implementation so the UI will know
    /// when the Trace collection has new messages.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Event listener for PropertyChanged.
    /// </summary>
    /// <param name="propertyName"></param>
    private void OnPropertyChanged( string propertyName )
    {
      if( this.PropertyChanged != null )
      {
        this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }

    /// <summary>
    /// Wrapper for <see cref="TraceMessages"/>.
    /// </summary>
    public IList<string> TraceMessages
    {
      get { return _traceMessages; }
      set
      {
        _traceMessages = value;
        // Replacing the list also raises the change notification, so a bound view redraws.
        this.OnPropertyChanged( "TraceMessages" );
      }
    }

    /// <summary>
    /// Initialize a new instance of the <see cref="ListTraceListener"/> class.
    /// </summary>
    public ListTraceListener()
    {
      TraceMessages = new List<string>();
    }

    /// <summary>
    /// Trace messages to write to this instance.
    /// </summary>
    /// <param name="message">Message to Write.</param>
    public override void Write( string message )
    {
      // No newline is added, so consecutive Write calls each get a timestamp and appear on one
      // line when the entries are joined.
      this.SetText( string.Format( "{0}: {1}", DateTime.Now.ToString( DateFormat ), message ) );
    }

    /// <summary>
    /// Writes a trace message to the listener you create when you
    /// implement this class, followed by a line terminator.
    /// </summary>
    /// <param name="message">The string to write.</param>
    public override void WriteLine( string message )
    {
      this.SetText( string.Format( "{0}: {1}", DateTime.Now.ToString( DateFormat ), message ) + Environment.NewLine );
    }

    /// <summary>
    /// Add the message to the list, removing the oldest message
    /// when the maximum count is reached.
    /// </summary>
    /// <param name="message">Message to add to the list</param>
    private void SetText( string message )
    {
      // Each Write or WriteLine is one entry; removing before adding keeps Count at 100 at most.
      if( this.TraceMessages.Count >= MaxLogCount )
      {
        this.TraceMessages.RemoveAt( 0 );
      }

      TraceMessages.Add( message );
      // Raised on whichever thread wrote the trace message, so handlers may run off the UI thread.
      this.OnPropertyChanged( "TraceMessages" );
    }
  }
}
