using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Cydevik.IoTTicket.Tray.Application.Logging;

namespace Cydevik.IoTTicket.Tray.Application.Dialogs
{
  /// <summary>
  /// Form to display logs from the application.
  /// The logs are taken from the Trace log. The form will listen
  /// to Trace messages until the form is closed.
  /// </summary>
  public class LogDialog : Form
  {
    /// <summary>
    /// The listener is added in the constructor and kept for the dialog's lifetime, so messages are
    /// gathered even while the dialog is hidden.
    /// </summary>
    private readonly ListTraceListener _textBoxTraceListener;

    private IContainer components;
    private RichTextBox txtBxLog;

    public LogDialog()
    {
      this.InitializeComponent();

      _textBoxTraceListener = new ListTraceListener();

      Trace.Listeners.Add( _textBoxTraceListener );
      _textBoxTraceListener.PropertyChanged += this.TextBoxTraceListenerOnPropertyChanged;
    }

    /// <summary>
    /// Set the text of the <see cref="txtBxLog"/> from the ListTraceListener
    /// TraceMessages property. This list will listen to the Trace logs.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBoxTraceListenerOnPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if( e.PropertyName == "TraceMessages" )
      {
        // The whole text is rebuilt on every message from at most 100 entries. WriteLine entries
        // carry their own newline, so joining with an empty separator still gives one message per
        // line.
        txtBxLog.Text = string.Join( string.Empty, _textBoxTraceListener.TraceMessages );
      }
    }

    /// <summary>
    /// Remove the event listener and the <see cref="TraceListener"/>.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LogDialog_FormClosed( object sender, FormClosedEventArgs e )
    {
      // Detach the handler before removing the listener so no further message updates this form.
      _textBoxTraceListener.PropertyChanged -= TextBoxTraceListenerOnPropertyChanged;
      Trace.Listeners.Remove( _textBoxTraceListener );
    }

    /// <summary>
    /// Hide the form instead of closing it, unless the system shuts down.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LogDialog_FormClosing( object sender, FormClosingEventArgs e )
    {
      // Cancelling the close keeps this instance and its collected log alive, so the same dialog
      // can be shown again. A system shutdown is not held up.
      if( e.CloseReason != CloseReason.WindowsShutDown )
      {
        this.Hide();
        e.Cancel = true;
      }
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null )
      {
        components.Dispose();
      }
      if( disposing )
      {
        // Exit disposes the dialog without closing it, so the listener is removed here as well.
        LogDialog_FormClosed( this, null );
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      var resources = new ComponentResourceManager( typeof( LogDialog ) );
      this.txtBxLog = new RichTextBox();
      this.SuspendLayout();

      this.txtBxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.txtBxLog.Location = new Point( 12, 12 );
      this.txtBxLog.Name = "txtBxLog";
      this.txtBxLog.ReadOnly = true;
      this.txtBxLog.Size = new Size( 1010, 288 );
      this.txtBxLog.TabIndex = 0;
      this.txtBxLog.Text = "";

      this.AutoScaleDimensions = new SizeF( 6F, 13F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size( 1034, 312 );
      this.Controls.Add( this.txtBxLog );
      this.Icon = ( (Icon)( resources.GetObject( "$this.Icon" ) ) );
      this.Name = "LogDialog";
      this.Text = "IoT-Ticket.com App Log";
      this.FormClosing += this.LogDialog_FormClosing;
      this.FormClosed += this.LogDialog_FormClosed;
      this.ResumeLayout( false );
    }
  }
}
