/*
 * The system names of the plugin's permissions, checked through IPermissionService.AuthorizeAsync
 * and named in the admin menu. The host must know these names to grant them.
 */
namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>
/// Represents the permissions of the plugin's menu and product panel
/// </summary>
public static class OttoPermissionProvider
{
    /// <summary>
    /// The permission to manage the OTTO Market connection (admin menu)
    /// </summary>
    public const string ManageApi = "Marketplace.Otto.ManageApi";

    /// <summary>
    /// The permission to manage the OTTO listing of products (product panel)
    /// </summary>
    public const string ManageOttoProducts = "Marketplace.Otto.ManageOttoProducts";
}

/// <summary>
/// Represents the permissions of the plugin's category and order panels
/// </summary>
public static class OttoPermissions
{
    /// <summary>
    /// The permission to change the integration (category mappings, sending shipments)
    /// </summary>
    public const string ManageIntegration = "Marketplace.Otto.ManageIntegration";

    /// <summary>
    /// The permission to see the OTTO data of orders
    /// </summary>
    public const string ManageOrders = "Marketplace.Otto.ManageOrders";
}
