// Stand-in for nopCommerce's Nop.Services.Plugins.LoadPluginsMode: which plug-ins a look-up considers.
namespace Nop.Services.Plugins;

/// <summary>
/// Represents a mode to load plugins
/// </summary>
public enum LoadPluginsMode
{
    /// <summary>All (installed and not installed)</summary>
    All = 0,

    /// <summary>Installed only</summary>
    InstalledOnly = 10,

    /// <summary>Not installed only</summary>
    NotInstalledOnly = 20
}
