// Stand-in for nopCommerce's DefaultMenuItemSystemNames: system names of the host's own admin menu items.
namespace Nop.Web.Framework.Menu;

/// <summary>
/// Represents the system names of the default admin menu items
/// </summary>
public static partial class DefaultMenuItemSystemNames
{
    /// <summary>Gets the system name of the plug-ins menu item</summary>
    public static string SearchPluginsPage => "Plugins";

    /// <summary>Gets the system name of the local plug-ins menu item (a child of the plug-ins item)</summary>
    public static string LocalPlugins => "Local plugins";
}
