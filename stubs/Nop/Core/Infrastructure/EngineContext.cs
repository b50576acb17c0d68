// Stand-in for nopCommerce's Nop.Core.Infrastructure.EngineContext: resolves services for code that
// has no constructor injection (static installers). The host sets the root provider at start.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Provides access to the service container
/// </summary>
public partial class EngineContext
{
    private static readonly AsyncLocal<IServiceProvider> _scope = new();

    //the accessor keeps the current request in a flow-local value, whichever host started the request
    private static readonly HttpContextAccessor _httpContextAccessor = new();

    /// <summary>Gets the engine</summary>
    public static EngineContext Current { get; } = new();

    /// <summary>Gets or sets the root service provider (set by the host)</summary>
    public IServiceProvider ServiceProvider { get; set; }

    /// <summary>Gets or sets the service scope of the current background flow (install, tasks)</summary>
    public static IServiceProvider AmbientScope
    {
        get => _scope.Value;
        set => _scope.Value = value;
    }

    /// <summary>Resolves a service from the current request, the ambient scope or the root</summary>
    public T Resolve<T>() where T : class
    {
        var provider = _httpContextAccessor.HttpContext?.RequestServices ?? AmbientScope ?? ServiceProvider;

        return provider.GetRequiredService<T>();
    }
}
