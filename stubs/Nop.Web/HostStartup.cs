// Stand-in for nopCommerce's start-up: registers the stand-in services and the plug-in's parts
// (INopStartup, controllers, view components, consumers, schedule tasks, route providers).
using System.Reflection;
using System.Text.Json;
using MelveVo.Plugin.Marketplace.Otto;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

/// <summary>
/// Wires the host
/// </summary>
public static class HostStartup
{
    /// <summary>Gets the plug-in's assembly</summary>
    public static Assembly PluginAssembly => typeof(OttoMarketplacePlugin).Assembly;

    /// <summary>Gets the plug-in's folder below the content root</summary>
    public static string PluginFolder => Path.Combine("Plugins", "Marketplace.Otto");

    /// <summary>
    /// Registers the stand-in services and the plug-in
    /// </summary>
    public static void AddNopHost(this IServiceCollection services, IConfiguration configuration, IWebHostEnvironment environment)
    {
        var connectionString = configuration.GetConnectionString("Nop") ?? "Data Source=App_Data/nop.db";
        services.AddSingleton(new HostDatabase(connectionString));

        services.AddNopDataStandIn(connectionString);
        services.AddNopCoreServices();
        services.AddNopShopServices();
        services.AddNopWebStandIn();

        var descriptor = ReadDescriptor(Path.Combine(environment.ContentRootPath, PluginFolder, "plugin.json"));
        services.AddSingleton(descriptor);

        // Only the one referenced plug-in assembly is scanned here; nopCommerce loads the
        // assemblies it finds in the Plugins folder and finds these types through its type finder.
        foreach (var type in PluginAssembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract))
        {
            if (typeof(INopStartup).IsAssignableFrom(type))
                ((INopStartup)Activator.CreateInstance(type)).ConfigureServices(services, configuration);

            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);

            if (typeof(IScheduleTask).IsAssignableFrom(type))
                services.AddScoped(type);

            if (typeof(IRouteProvider).IsAssignableFrom(type))
                services.AddSingleton(typeof(IRouteProvider), type);

            if (typeof(IPlugin).IsAssignableFrom(type))
            {
                descriptor.PluginType = type;
                services.AddScoped(typeof(IPlugin), provider =>
                {
                    var plugin = (IPlugin)ActivatorUtilities.CreateInstance(provider, type);
                    plugin.PluginDescriptor = descriptor;
                    return plugin;
                });
            }
        }

        services.AddControllersWithViews(options => options.Filters.Add<ModelValidationFilter>())
            .AddApplicationPart(PluginAssembly)
            .AddRazorRuntimeCompilation();

        if (configuration.GetValue("Tasks:RunScheduled", true))
            services.AddHostedService<ScheduleTaskRunner>();
    }

    /// <summary>
    /// Creates the database on first start and installs or updates the plug-in
    /// </summary>
    public static async Task InitializeNopHostAsync(this WebApplication app)
    {
        EngineContext.Current.ServiceProvider = app.Services;
        var database = app.Services.GetRequiredService<HostDatabase>();
        database.EnsureFolder(app.Environment.ContentRootPath);

        await Nop.Data.Migrations.NopHostSchema.CreateHostTablesAsync(database.ConnectionString);

        using var scope = app.Services.CreateScope();
        EngineContext.AmbientScope = scope.ServiceProvider;
        try
        {
            await HostInstaller.SeedShopAsync(scope.ServiceProvider);
            await HostInstaller.InstallPluginsAsync(scope.ServiceProvider);
        }
        finally
        {
            EngineContext.AmbientScope = null;
        }
    }

    /// <summary>
    /// Configures the request pipeline and the routes
    /// </summary>
    public static void UseNopHost(this WebApplication app)
    {
        app.UseRouting();

        // Startups run in the order the assembly lists their types; nopCommerce sorts its
        // INopStartup classes by their Order property first.
        foreach (var startup in PluginAssembly.GetTypes().Where(type => typeof(INopStartup).IsAssignableFrom(type) && !type.IsAbstract))
            ((INopStartup)Activator.CreateInstance(startup)).Configure(app);

        foreach (var routeProvider in app.Services.GetServices<IRouteProvider>().OrderByDescending(provider => provider.Priority))
            routeProvider.RegisterRoutes(app);

        app.MapAreaControllerRoute("admin", "Admin", "Admin/{controller=Home}/{action=Index}/{id?}");
        app.MapGet("/", () => Results.Redirect("/Admin"));
    }

    /// <summary>
    /// Reads the plug-in's descriptor file
    /// </summary>
    private static PluginDescriptor ReadDescriptor(string path)
    {
        using var json = JsonDocument.Parse(File.ReadAllText(path));
        var root = json.RootElement;

        // Only three fields are read here; nopCommerce's descriptor file also has others, such as
        // the group, author and supported versions, and nopCommerce checks the supported versions
        // before it loads the plug-in.
        return new PluginDescriptor
        {
            SystemName = root.GetProperty("SystemName").GetString(),
            FriendlyName = root.GetProperty("FriendlyName").GetString(),
            Version = root.GetProperty("Version").GetString()
        };
    }
}

/// <summary>
/// The shop database's connection string
/// </summary>
public record HostDatabase(string ConnectionString)
{
    /// <summary>
    /// Creates the folder of a relative SQLite database file below the content root
    /// </summary>
    public void EnsureFolder(string contentRoot)
    {
        var file = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(ConnectionString).DataSource;
        var folder = Path.GetDirectoryName(Path.GetFullPath(file));
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
    }
}
