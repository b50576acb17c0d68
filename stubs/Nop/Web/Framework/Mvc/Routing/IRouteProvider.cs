// Stand-in for nopCommerce's Nop.Web.Framework.Mvc.Routing.IRouteProvider: a plug-in's routes, registered by the host at start.
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Represents a route provider
/// </summary>
public partial interface IRouteProvider
{
    /// <summary>
    /// Registers routes
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder</param>
    void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

    /// <summary>Gets the priority of the route provider (higher registers first)</summary>
    int Priority { get; }
}
