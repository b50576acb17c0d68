// Stand-in for nopCommerce's Nop.Services.Plugins.IPlugin and IMiscPlugin: what the host calls on a plug-in.
namespace Nop.Services.Plugins;

/// <summary>
/// Interface denoting plug-in attributes that are displayed throughout the editing interface
/// </summary>
public partial interface IPlugin
{
    /// <summary>Gets a configuration page URL</summary>
    string GetConfigurationPageUrl();

    /// <summary>Gets or sets the plugin descriptor</summary>
    PluginDescriptor PluginDescriptor { get; set; }

    /// <summary>Installs the plugin</summary>
    Task InstallAsync();

    /// <summary>Uninstalls the plugin</summary>
    Task UninstallAsync();

    /// <summary>Updates the plugin from the current to the target version</summary>
    Task UpdateAsync(string currentVersion, string targetVersion);
}

/// <summary>
/// Represents the interface of a plug-in of no particular kind
/// </summary>
public partial interface IMiscPlugin : IPlugin
{
}
