// Stand-in for the part of nopCommerce's service registration (Nop.Web.Framework) that covers the web types: URL helper,
// work context, base admin model factory, HTTP context accessor.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Framework;

/// <summary>
/// Represents the registration of the web stand-in services
/// </summary>
public static class WebStandInExtensions
{
    /// <summary>
    /// Registers the web stand-in services
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <returns>The collection of service descriptors</returns>
    public static IServiceCollection AddNopWebStandIn(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddScoped<INopUrlHelper, NopUrlHelper>();
        services.AddScoped<IWorkContext, WebWorkContext>();
        services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();

        return services;
    }
}
