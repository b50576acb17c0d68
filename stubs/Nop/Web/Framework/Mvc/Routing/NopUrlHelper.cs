// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Routing.NopUrlHelper: INopUrlHelper over ASP.NET Core's LinkGenerator.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Represents the URL helper
/// </summary>
public partial class NopUrlHelper : INopUrlHelper
{
    #region Fields

    protected readonly IHttpContextAccessor _httpContextAccessor;
    protected readonly LinkGenerator _linkGenerator;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="httpContextAccessor">HTTP context accessor</param>
    /// <param name="linkGenerator">Link generator</param>
    public NopUrlHelper(IHttpContextAccessor httpContextAccessor, LinkGenerator linkGenerator)
    {
        _httpContextAccessor = httpContextAccessor;
        _linkGenerator = linkGenerator;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Generates the URL path of a named route (relative to the current request's path base when there is a request)
    /// </summary>
    /// <param name="routeName">Route name</param>
    /// <param name="values">Route values</param>
    /// <returns>The URL path, or null when no route fits</returns>
    public virtual string RouteUrl(string routeName, object values = null)
    {
        var httpContext = _httpContextAccessor.HttpContext;

        return httpContext == null
            ? _linkGenerator.GetPathByRouteValues(routeName, values)
            : _linkGenerator.GetPathByRouteValues(httpContext, routeName, values);
    }

    #endregion
}
