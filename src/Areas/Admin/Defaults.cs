namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin;

/// <summary>
/// Represents constants of the plugin's admin area
/// </summary>
public static class Defaults
{
    /// <summary>
    /// The path of the plugin's admin area, the prefix of its view paths
    /// </summary>
    public const string AreaName = "~/Plugins/Marketplace.Otto/Areas/Admin";
}
