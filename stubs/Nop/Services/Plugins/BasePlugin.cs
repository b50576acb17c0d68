// Stand-in for nopCommerce's Nop.Services.Plugins.BasePlugin: the base of a plug-in; its install,
// uninstall and update keep the descriptor's state.
namespace Nop.Services.Plugins;

/// <summary>
/// Base plugin
/// </summary>
public abstract partial class BasePlugin : IPlugin
{
    /// <summary>
    /// Gets a configuration page URL (none by default)
    /// </summary>
    public virtual string GetConfigurationPageUrl()
    {
        return null;
    }

    /// <summary>
    /// Gets or sets the plugin descriptor
    /// </summary>
    public virtual PluginDescriptor PluginDescriptor { get; set; }

    /// <summary>
    /// Installs the plugin: marks its descriptor installed
    /// </summary>
    public virtual Task InstallAsync()
    {
        if (PluginDescriptor != null)
            PluginDescriptor.Installed = true;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Uninstalls the plugin: marks its descriptor not installed
    /// </summary>
    public virtual Task UninstallAsync()
    {
        if (PluginDescriptor != null)
            PluginDescriptor.Installed = false;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Updates the plugin: the descriptor takes the target version
    /// </summary>
    /// <param name="currentVersion">Current version</param>
    /// <param name="targetVersion">Target version</param>
    public virtual Task UpdateAsync(string currentVersion, string targetVersion)
    {
        if (PluginDescriptor != null)
            PluginDescriptor.Version = targetVersion;

        return Task.CompletedTask;
    }
}
