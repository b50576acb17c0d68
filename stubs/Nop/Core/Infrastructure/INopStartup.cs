// Stand-in for nopCommerce's Nop.Core.Infrastructure.INopStartup: a plug-in's service registration and pipeline hook, called by the host.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Represents object for the configuring services and middleware on application startup
/// </summary>
public partial interface INopStartup
{
    /// <summary>Adds and configures services</summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="configuration">Configuration of the application</param>
    void ConfigureServices(IServiceCollection services, IConfiguration configuration);

    /// <summary>Configures the request pipeline</summary>
    /// <param name="application">Builder for configuring an application's request pipeline</param>
    void Configure(IApplicationBuilder application);

    /// <summary>Gets the order of this startup configuration</summary>
    int Order { get; }
}
