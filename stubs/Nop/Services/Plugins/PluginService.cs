// Stand-in for nopCommerce's Nop.Services.Plugins.PluginService: answers from the PluginDescriptor
// registry the host fills (every PluginDescriptor registered as a singleton).
namespace Nop.Services.Plugins;

/// <summary>
/// Represents the plugin service
/// </summary>
public partial class PluginService : IPluginService
{
    #region Fields

    protected readonly IEnumerable<PluginDescriptor> _pluginDescriptors;

    #endregion

    #region Ctor

    public PluginService(IEnumerable<PluginDescriptor> pluginDescriptors)
    {
        _pluginDescriptors = pluginDescriptors;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the descriptor of the plugin with the system name whose class is a TPlugin, in the load mode
    /// </summary>
    /// <typeparam name="TPlugin">Type the plugin class must implement</typeparam>
    /// <param name="systemName">Plugin system name</param>
    /// <param name="loadMode">Installed only, not installed only or all</param>
    /// <returns>The descriptor, or null</returns>
    public virtual Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName,
        LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
    {
        var descriptor = _pluginDescriptors.FirstOrDefault(item =>
            string.Equals(item.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)
            && (item.PluginType == null || typeof(TPlugin).IsAssignableFrom(item.PluginType))
            && loadMode switch
            {
                LoadPluginsMode.InstalledOnly => item.Installed,
                LoadPluginsMode.NotInstalledOnly => !item.Installed,
                _ => true
            });

        return Task.FromResult(descriptor);
    }

    #endregion
}
