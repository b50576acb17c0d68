// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Routing.INopUrlHelper: builds the URL of a named route.
namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Represents the URL helper
/// </summary>
public partial interface INopUrlHelper
{
    /// <summary>
    /// Generates the URL of a named route
    /// </summary>
    /// <param name="routeName">Route name</param>
    /// <param name="values">Route values</param>
    /// <returns>The URL path, or null when no route fits</returns>
    string RouteUrl(string routeName, object values = null);
}
