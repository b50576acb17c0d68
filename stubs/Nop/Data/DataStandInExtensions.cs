// Stand-in for nopCommerce's registration of its data layer (Nop.Data): registers the repositories, the scoped data connection,
// the static cache and the list type converters used for settings.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.ComponentModel;

namespace Nop.Data;

/// <summary>
/// Registration of the data layer stand-in
/// </summary>
public static partial class DataStandInExtensions
{
    /// <summary>
    /// Registers IRepository&lt;T&gt; (EntityRepository&lt;T&gt;), one NopDataConnection per scope and IStaticCacheManager (in memory)
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    /// <param name="connectionString">SQLite connection string (e.g. "Data Source=App_Data/nop.db")</param>
    /// <returns>The services</returns>
    public static IServiceCollection AddNopDataStandIn(this IServiceCollection services, string connectionString)
    {
        GenericListTypeConverter<string>.Register();
        GenericListTypeConverter<int>.Register();

        services.AddScoped(_ => new NopDataConnection(connectionString));
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddSingleton<IStaticCacheManager, MemoryStaticCacheManager>();

        return services;
    }
}
