// Stand-in for nopCommerce's Nop.Services.Plugins.PluginDescriptor: what the host knows of one plug-in
// (filled by the host from the plug-in's plugin.json and its install state).
namespace Nop.Services.Plugins;

/// <summary>
/// Represents a plugin descriptor
/// </summary>
public partial class PluginDescriptor
{
    /// <summary>Gets or sets the plugin system name</summary>
    public string SystemName { get; set; }

    /// <summary>Gets or sets the plugin friendly name</summary>
    public string FriendlyName { get; set; }

    /// <summary>Gets or sets the plugin version</summary>
    public string Version { get; set; }

    /// <summary>Gets or sets the type of the plugin class (implementing IPlugin)</summary>
    public Type PluginType { get; set; }

    /// <summary>Gets or sets a value indicating whether the plugin is installed</summary>
    public bool Installed { get; set; }
}
