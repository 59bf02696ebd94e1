/*
 * Shows one plugin's enabled state as a checkbox and writes changes back to the saved list of
 * disabled plugin names. The constructor stores the plugin, builds the controls and then reads the
 * setting, because `LoadSettings` needs both the plugin name and the checkbox. `SaveSettings`
 * compares the checkbox with the saved list and persists the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Cydevik.IoTTicket.Tray.Plugin.Interfaces;

namespace Cydevik.IoTTicket.Tray.Application.Dialogs
{
  /// <summary>
  /// UserControl to modify plugin general settings.
  /// </summary>
  public class PluginGeneralSettings : UserControl
  {
    private readonly IIoTTicketPlugin _plugin;

    private IContainer components;
    private CheckBox chkEnablePlugin;
    private GroupBox groupBox1;

    /// <summary>
    /// Initialize the control. This will load the plugin's general settings.
    /// </summary>
    /// <param name="plugin"></param>
    public PluginGeneralSettings( IIoTTicketPlugin plugin )
    {
      // Assigned before `LoadSettings` runs, which reads the plugin's name.
      _plugin = plugin;
      this.InitializeComponent();
      LoadSettings();
    }

    /// <summary>
    /// Load plugin specific settings from <see cref="Properties.Settings"/>
    /// </summary>
    private void LoadSettings()
    {
      // With no saved list, the checkbox keeps its designer default of checked, so the plugin
      // shows as enabled.
      if( Properties.Settings.Default.DisabledPlugins == null )
      {
        return;
      }

      var pluginEnabled = !Properties.Settings.Default.DisabledPlugins.Contains( _plugin.PluginName );
      chkEnablePlugin.Checked = pluginEnabled;
    }

    /// <summary>
    /// Save current user settings using <see cref="Properties.Settings"/>.
    /// </summary>
    internal void SaveSettings()
    {
      // A missing list counts as empty, and the set drops duplicate names.
      var disabledPlugins = new HashSet<string>( Properties.Settings.Default.DisabledPlugins ?? new string[0] );

      // The set changes only when the checkbox disagrees with it. For example, with {"A"} saved
      // and plugin A checked, "A" is removed.
      if( disabledPlugins.Contains( _plugin.PluginName )
        && chkEnablePlugin.Checked )
      {
        disabledPlugins.Remove( _plugin.PluginName );
      }
      else if( !disabledPlugins.Contains( _plugin.PluginName )
        && !chkEnablePlugin.Checked )
      {
        disabledPlugins.Add( _plugin.PluginName );
      }

      Properties.Settings.Default.DisabledPlugins = disabledPlugins.ToArray();
      // Writes the new array to the user settings store.
      Properties.Settings.Default.Save();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.chkEnablePlugin = new CheckBox();
      this.groupBox1 = new GroupBox();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();

      this.chkEnablePlugin.AutoSize = true;
      this.chkEnablePlugin.Checked = true;
      this.chkEnablePlugin.CheckState = CheckState.Checked;
      this.chkEnablePlugin.Location = new Point( 7, 22 );
      this.chkEnablePlugin.Margin = new Padding( 4, 4, 4, 4 );
      this.chkEnablePlugin.Name = "chkEnablePlugin";
      this.chkEnablePlugin.Size = new Size( 116, 21 );
      this.chkEnablePlugin.TabIndex = 0;
      this.chkEnablePlugin.Text = "Enable plugin";
      this.chkEnablePlugin.UseVisualStyleBackColor = true;

      this.groupBox1.Controls.Add( this.chkEnablePlugin );
      this.groupBox1.Location = new Point( 3, 3 );
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new Size( 158, 64 );
      this.groupBox1.TabIndex = 1;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "General Settings";

      this.AutoScaleDimensions = new SizeF( 8F, 16F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add( this.groupBox1 );
      this.Margin = new Padding( 4, 4, 4, 4 );
      this.Name = "PluginGeneralSettings";
      this.Size = new Size( 180, 84 );
      this.groupBox1.ResumeLayout( false );
      this.groupBox1.PerformLayout();
      this.ResumeLayout( false );
    }
  }
}
