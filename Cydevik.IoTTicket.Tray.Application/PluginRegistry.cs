/*
 * Finds plugins with MEF in a Plugins folder under the working directory and initializes each one
 * that is not on the saved disabled list. A plugin that throws during initialization is logged,
 * and the others continue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Registration;
using System.Diagnostics;
using System.IO;

using Cydevik.IoTTicket.Tray.Plugin.Interfaces;

namespace Cydevik.IoTTicket.Tray.Application
{
  /// <summary>
  /// Using MEF2 library to load plugins
  /// </summary>
  public class PluginRegistry
  {
    private const string PluginFolder = @".\Plugins";

    public PluginRegistry()
    {
      if( Directory.Exists( PluginFolder ) )
      {
        var registryBuilder = new RegistrationBuilder();
        // Every type derived from `IIoTTicketPlugin` is exported under that contract by
        // convention, so plugin classes need no export attributes.
        registryBuilder.ForTypesDerivedFrom<IIoTTicketPlugin>().Export<IIoTTicketPlugin>();
        var catalog = new DirectoryCatalog( PluginFolder, registryBuilder );
        var container = new CompositionContainer( catalog );
        // Fills `Plugins` through its `ImportMany` attribute.
        container.ComposeParts( this );
      }
      else
      {
        // Without the folder, `Plugins` is an empty list, so `InitPlugins` initializes nothing.
        this.Plugins = new List<IIoTTicketPlugin>(0);
      }
    }

    [ImportMany( typeof( IIoTTicketPlugin ) )]
    public IEnumerable<IIoTTicketPlugin> Plugins { get; set; }

    /// <summary>
    /// Call plugin's Initialize function to prepare the plugin for gathering data.
    /// </summary>
    public void InitPlugins()
    {
      Trace.WriteLine( "Initializing plugins" );

      foreach( var plugin in this.Plugins )
      {
        // The set is rebuilt from the current setting for each plugin.
        var disabledPlugins = new HashSet<string>( Properties.Settings.Default.DisabledPlugins ?? new string[1] );
        if( disabledPlugins.Contains( plugin.PluginName ) )
        {
          Trace.WriteLine( $"Plugin '{plugin.PluginName}' is disabled. Skipping initialization." );
          continue;
        }

        // The error is written to Trace and the loop moves on to the next plugin.
        try
        {
          plugin.Initialize();
        }
        catch( Exception ex )
        {
          Trace.WriteLine( $"Error initializing plugin '{plugin.PluginName}':\n{ex}" );
        }
      }
    }
  }
}
