// Stand-in for nopCommerce's installation and plug-in manager: creates the minimum a fresh shop has and
// installs (or updates) the plug-in once, keeping that state in the Setting table across restarts.
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace Nop.Web;

/// <summary>
/// First-start installation of the shop and the plug-in
/// </summary>
public static class HostInstaller
{
    /// <summary>Name of the setting that holds the installed plug-in's "system name:version"</summary>
    public const string InstalledPluginSetting = "hostsettings.installedplugin";

    /// <summary>
    /// Creates one store, English, EUR (primary), Germany, the customer roles and the admin customer
    /// when the shop has no store yet
    /// </summary>
    public static async Task SeedShopAsync(IServiceProvider services)
    {
        // Far less is seeded here than by nopCommerce's installation, which also creates
        // permissions, settings, locale resources and the admin's password; the admin customer
        // here gets no password.
        var storeRepository = services.GetRequiredService<IRepository<Store>>();
        if (storeRepository.Table.Any())
            return;

        var language = new Language { Name = "English", LanguageCulture = "en-US", Published = true, DisplayOrder = 1 };
        await services.GetRequiredService<IRepository<Language>>().InsertAsync(language);
        await storeRepository.InsertAsync(new Store { Name = "Your store name", Url = "http://127.0.0.1:5000/", DefaultLanguageId = language.Id });

        var euro = new Currency { Name = "Euro", CurrencyCode = "EUR", Rate = 1, Published = true, DisplayOrder = 1 };
        await services.GetRequiredService<IRepository<Currency>>().InsertAsync(euro);
        var settingService = services.GetRequiredService<ISettingService>();
        var currencySettings = await settingService.LoadSettingAsync<CurrencySettings>();
        currencySettings.PrimaryStoreCurrencyId = euro.Id;
        await settingService.SaveSettingAsync(currencySettings);

        await services.GetRequiredService<IRepository<Country>>().InsertAsync(new List<Country>
        {
            new() { Name = "Germany", TwoLetterIsoCode = "DE", ThreeLetterIsoCode = "DEU", Published = true, DisplayOrder = 1 },
            new() { Name = "Austria", TwoLetterIsoCode = "AT", ThreeLetterIsoCode = "AUT", Published = true, DisplayOrder = 2 }
        });

        var roleRepository = services.GetRequiredService<IRepository<CustomerRole>>();
        var roles = new List<CustomerRole>
        {
            new() { Name = "Administrators", SystemName = "Administrators", Active = true, IsSystemRole = true },
            new() { Name = "Registered", SystemName = NopCustomerDefaults.RegisteredRoleName, Active = true, IsSystemRole = true },
            new() { Name = "Guests", SystemName = NopCustomerDefaults.GuestsRoleName, Active = true, IsSystemRole = true }
        };
        await roleRepository.InsertAsync(roles);

        var admin = new Customer
        {
            CustomerGuid = Guid.NewGuid(),
            Username = "admin@yourstore.com",
            Email = "admin@yourstore.com",
            Active = true,
            CreatedOnUtc = DateTime.UtcNow,
            LastActivityDateUtc = DateTime.UtcNow
        };
        await services.GetRequiredService<IRepository<Customer>>().InsertAsync(admin);
        await services.GetRequiredService<IRepository<CustomerCustomerRoleMapping>>().InsertAsync(roles.Take(2)
            .Select(role => new CustomerCustomerRoleMapping { CustomerId = admin.Id, CustomerRoleId = role.Id }).ToList());
    }

    /// <summary>
    /// Installs the plug-in when it is not installed yet, or updates it when its version changed
    /// </summary>
    public static async Task InstallPluginsAsync(IServiceProvider services)
    {
        var descriptor = services.GetRequiredService<PluginDescriptor>();
        var installed = await GetInstalledAsync(services);

        if (installed == null)
        {
            await InstallAsync(services);
            return;
        }

        descriptor.Installed = true;
        var installedVersion = installed.Split(':').Last();
        if (installedVersion != descriptor.Version)
        {
            MigrationRunnerStandIn.MigrateUp(services.GetRequiredService<HostDatabase>().ConnectionString, HostStartup.PluginAssembly);
            var targetVersion = descriptor.Version;
            await services.GetRequiredService<IPlugin>().UpdateAsync(installedVersion, targetVersion);
            await SetInstalledAsync(services, $"{descriptor.SystemName}:{targetVersion}");
        }
    }

    /// <summary>
    /// Installs the plug-in: its migrations, then its own installation
    /// </summary>
    public static async Task InstallAsync(IServiceProvider services)
    {
        // Installation happens at once here; nopCommerce only marks a plug-in for installation and
        // installs it when the application next starts.
        var descriptor = services.GetRequiredService<PluginDescriptor>();
        MigrationRunnerStandIn.MigrateUp(services.GetRequiredService<HostDatabase>().ConnectionString, HostStartup.PluginAssembly);
        await services.GetRequiredService<IPlugin>().InstallAsync();
        descriptor.Installed = true;
        await SetInstalledAsync(services, $"{descriptor.SystemName}:{descriptor.Version}");
    }

    /// <summary>
    /// Uninstalls the plug-in: its own uninstallation, then its migrations down
    /// </summary>
    public static async Task UninstallAsync(IServiceProvider services)
    {
        await services.GetRequiredService<IPlugin>().UninstallAsync();
        MigrationRunnerStandIn.MigrateDown(services.GetRequiredService<HostDatabase>().ConnectionString, HostStartup.PluginAssembly);
        services.GetRequiredService<PluginDescriptor>().Installed = false;
        await SetInstalledAsync(services, null);
    }

    /// <summary>
    /// The installed plug-in is kept in a row of the Setting table here; nopCommerce keeps its list
    /// of installed plug-ins in a plugins file under App_Data instead.
    /// </summary>
    private static async Task<string> GetInstalledAsync(IServiceProvider services)
        => (await services.GetRequiredService<IRepository<Setting>>().GetAllAsync(query =>
            query.Where(setting => setting.Name == InstalledPluginSetting))).FirstOrDefault()?.Value;

    private static async Task SetInstalledAsync(IServiceProvider services, string value)
    {
        var repository = services.GetRequiredService<IRepository<Setting>>();
        var setting = (await repository.GetAllAsync(query => query.Where(s => s.Name == InstalledPluginSetting))).FirstOrDefault();

        if (setting != null)
            await repository.DeleteAsync(setting);
        if (value != null)
            await repository.InsertAsync(new Setting { Name = InstalledPluginSetting, Value = value });
    }
}
