// Stand-in for nopCommerce's Nop.Web.Framework.Infrastructure.AdminWidgetZones: names of the admin widget zones the plug-in uses.
namespace Nop.Web.Framework.Infrastructure;

/// <summary>
/// Represents the admin widget zone names
/// </summary>
public static partial class AdminWidgetZones
{
    /// <summary>Gets the zone at the bottom of the product edit page</summary>
    public static string ProductDetailsBlock => "admin_product_details_block";

    /// <summary>Gets the zone at the bottom of the category edit page</summary>
    public static string CategoryDetailsBlock => "admin_category_details_block";

    /// <summary>Gets the zone at the bottom of the order edit page</summary>
    public static string OrderDetailsBlock => "admin_order_details_block";
}
