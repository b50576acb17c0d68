// Stand-in for nopCommerce's Nop.Services.Security.StandardPermission: system names of the standard
// permissions the plug-in names.
namespace Nop.Services.Security;

/// <summary>
/// Standard permission system names
/// </summary>
public static partial class StandardPermission
{
    /// <summary>
    /// Configuration permissions
    /// </summary>
    public static partial class Configuration
    {
        /// <summary>Manage plugins</summary>
        public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
    }
}
