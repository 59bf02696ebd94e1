/*
 * Creates one hidden FlowLayoutPanel per plugin, in the same order as the plugin names in the list
 * box, so the selected index of the list picks the panel to show. OK visits every panel and calls
 * SaveSettings on each general settings control and plugin settings control it holds. It then
 * stores the interval and saves the user settings. Cancel saves nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Cydevik.IoTTicket.Tray.Plugin.Interfaces;

namespace Cydevik.IoTTicket.Tray.Application.Dialogs
{
  /// <summary>
  /// Form to edit the plugins' settings and the sending interval, and to open the log.
  /// </summary>
  public class SettingsDialog : Form
  {
    private readonly LogDialog _logDialog;

    private ListBox lstPlugins;
    private Panel pnlPluginSettings;
    private Label lblInterval;
    private NumericUpDown numInterval;
    private Button btnShowLog;
    private Button btnOk;
    private Button btnCancel;

    /// <summary>
    /// Initialize the form with one settings panel for each plugin of the registry.
    /// </summary>
    /// <param name="pluginRegistry"></param>
    /// <param name="logDialog">The log shown by the "Show log" button.</param>
    public SettingsDialog( PluginRegistry pluginRegistry, LogDialog logDialog )
    {
      _logDialog = logDialog;
      this.InitializeComponent();

      foreach( var plugin in pluginRegistry.Plugins )
      {
        // Each plugin's panel holds its general settings and, if the plugin has one, its own
        // settings control. Only the selected plugin's panel is visible.
        var panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Visible = false };
        panel.Controls.Add( new PluginGeneralSettings( plugin ) );

        SettingsUserControl settingsControl = plugin.GetSettingsUserControl();
        if( settingsControl != null )
        {
          panel.Controls.Add( settingsControl );
        }

        pnlPluginSettings.Controls.Add( panel );
        lstPlugins.Items.Add( plugin.PluginName );
      }

      if( lstPlugins.Items.Count > 0 )
      {
        // Selecting the first entry raises SelectedIndexChanged, which shows the first panel; with
        // no plugins, both the list and the settings area stay empty.
        lstPlugins.SelectedIndex = 0;
      }

      // The stored value is raised to the control's minimum of 1, so a stored 0 or negative value
      // is not assigned below the range.
      numInterval.Value = Math.Max( numInterval.Minimum, Properties.Settings.Default.Interval );
    }

    private void LstPlugins_SelectedIndexChanged( object sender, EventArgs e )
    {
      for( int i = 0; i < pnlPluginSettings.Controls.Count; i++ )
      {
        // Index i of the panels matches index i of the list only because the constructor filled
        // both in the same loop.
        pnlPluginSettings.Controls[i].Visible = i == lstPlugins.SelectedIndex;
      }
    }

    /// <summary>
    /// Save every plugin's settings and the interval.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnOk_Click( object sender, EventArgs e )
    {
      foreach( Control panel in pnlPluginSettings.Controls )
      {
        // Controls of any other type are passed over by the null-conditional calls.
        foreach( Control control in panel.Controls )
        {
          ( control as PluginGeneralSettings )?.SaveSettings();
          ( control as SettingsUserControl )?.SaveSettings();
        }
      }

      Properties.Settings.Default.Interval = (int)numInterval.Value;
      Properties.Settings.Default.Save();
      // The OK button has no DialogResult of its own, so the result is set here, after everything
      // has been saved.
      this.DialogResult = DialogResult.OK;
    }

    private void InitializeComponent()
    {
      this.lstPlugins = new ListBox();
      this.pnlPluginSettings = new Panel();
      this.lblInterval = new Label();
      this.numInterval = new NumericUpDown();
      this.btnShowLog = new Button();
      this.btnOk = new Button();
      this.btnCancel = new Button();
      ( (System.ComponentModel.ISupportInitialize)( this.numInterval ) ).BeginInit();
      this.SuspendLayout();

      this.lstPlugins.Location = new Point( 12, 12 );
      this.lstPlugins.Name = "lstPlugins";
      this.lstPlugins.Size = new Size( 160, 225 );
      this.lstPlugins.TabIndex = 0;
      this.lstPlugins.SelectedIndexChanged += this.LstPlugins_SelectedIndexChanged;

      this.pnlPluginSettings.Location = new Point( 180, 12 );
      this.pnlPluginSettings.Name = "pnlPluginSettings";
      this.pnlPluginSettings.Size = new Size( 400, 225 );
      this.pnlPluginSettings.TabIndex = 1;

      this.lblInterval.AutoSize = true;
      this.lblInterval.Location = new Point( 12, 250 );
      this.lblInterval.Name = "lblInterval";
      this.lblInterval.Text = "Sending interval (seconds)";

      this.numInterval.Location = new Point( 180, 248 );
      this.numInterval.Maximum = 86400;
      this.numInterval.Minimum = 1;
      this.numInterval.Name = "numInterval";
      this.numInterval.Size = new Size( 80, 20 );
      this.numInterval.TabIndex = 2;

      this.btnShowLog.Location = new Point( 12, 280 );
      this.btnShowLog.Name = "btnShowLog";
      this.btnShowLog.Size = new Size( 90, 23 );
      this.btnShowLog.TabIndex = 3;
      this.btnShowLog.Text = "Show log";
      this.btnShowLog.Click += ( sender, e ) => _logDialog.Show();

      this.btnOk.Location = new Point( 424, 280 );
      this.btnOk.Name = "btnOk";
      this.btnOk.Size = new Size( 75, 23 );
      this.btnOk.TabIndex = 4;
      this.btnOk.Text = "OK";
      this.btnOk.Click += this.BtnOk_Click;

      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point( 505, 280 );
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new Size( 75, 23 );
      this.btnCancel.TabIndex = 5;
      this.btnCancel.Text = "Cancel";

      this.AcceptButton = this.btnOk;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size( 592, 315 );
      this.Controls.Add( this.lstPlugins );
      this.Controls.Add( this.pnlPluginSettings );
      this.Controls.Add( this.lblInterval );
      this.Controls.Add( this.numInterval );
      this.Controls.Add( this.btnShowLog );
      this.Controls.Add( this.btnOk );
      this.Controls.Add( this.btnCancel );
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SettingsDialog";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "IoT-Ticket.com Settings";
      ( (System.ComponentModel.ISupportInitialize)( this.numInterval ) ).EndInit();
      this.ResumeLayout( false );
      this.PerformLayout();
    }
  }
}
