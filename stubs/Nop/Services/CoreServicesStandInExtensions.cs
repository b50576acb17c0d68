// Stand-in for the part of nopCommerce's service registration (Nop.Web.Framework's NopStartup classes)
// that registers the infrastructure services: events, settings (and every settings class), localization,
// logging, date/time, security, notifications, plug-ins and schedule tasks.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Nop.Core.Configuration;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;

namespace Nop.Services;

/// <summary>
/// Registration of the stand-in's infrastructure services
/// </summary>
public static class CoreServicesStandInExtensions
{
    /// <summary>
    /// Registers the infrastructure services, and every settings class (non-abstract ISettings types of the
    /// assemblies loaded at this call) as a scoped service loaded through ISettingService
    /// </summary>
    /// <param name="services">Collection of service descriptors</param>
    public static IServiceCollection AddNopCoreServices(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();

        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<ILogger, DefaultLogger>();
        services.AddScoped<IDateTimeHelper, DateTimeHelper>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<IEncryptionService, EncryptionService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IPluginService, PluginService>();
        services.AddScoped<IScheduleTaskService, ScheduleTaskService>();

        var settingsTypes = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => !assembly.IsDynamic)
            .SelectMany(GetLoadableTypes)
            .Where(type => type.IsClass && !type.IsAbstract && typeof(ISettings).IsAssignableFrom(type)
                && type.GetConstructor(Type.EmptyTypes) != null)
            .Distinct();

        foreach (var settingsType in settingsTypes)
        {
            services.TryAddScoped(settingsType, serviceProvider => serviceProvider.GetRequiredService<ISettingService>()
                .LoadSettingAsync(settingsType).GetAwaiter().GetResult());
        }

        return services;
    }

    /// <summary>
    /// Gets the types of the assembly that can be loaded
    /// </summary>
    /// <param name="assembly">Assembly</param>
    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            return exception.Types.Where(type => type != null);
        }
    }
}
