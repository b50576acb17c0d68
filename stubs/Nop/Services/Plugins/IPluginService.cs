// Stand-in for nopCommerce's Nop.Services.Plugins.IPluginService: look-up of plug-in descriptors.
namespace Nop.Services.Plugins;

/// <summary>
/// Represents a plugin service
/// </summary>
public partial interface IPluginService
{
    /// <summary>Gets the descriptor of the plugin with the system name and of the type, or null</summary>
    Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
        LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
}
