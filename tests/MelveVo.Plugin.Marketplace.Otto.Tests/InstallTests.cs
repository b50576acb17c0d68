/*
 * Checks what installing and uninstalling the plugin leaves in the host's SQLite database, using
 * the fixture's HTTP client and service scopes. The install test opens the admin home page first,
 * then inspects sqlite_master, the saved settings, the schedule tasks and a localized enum text.
 * The reinstall test clears the migration history and runs the plugin's migrations again over the
 * existing tables. The uninstall test sits in its own class, so xUnit gives it a ShopFixture
 * instance separate from the install tests.
 */
using LinqToDB.Data;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Microsoft.Extensions.DependencyInjection;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Nop.Web;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

public class InstallTests : IClassFixture<ShopFixture>
{
    private readonly ShopFixture _shop;

    public InstallTests(ShopFixture shop) => _shop = shop;

    [Fact]
    public async Task FirstStartInstallsThePlugin()
    {
        // On first start the admin home page must already show the plugin's configure link, so the
        // plugin was installed without any explicit install call.
        var page = await _shop.Client.GetStringAsync("/Admin");
        Assert.Contains("/plugins/OttoMarketplace/Configure", page);

        await _shop.InScopeAsync<object>(async services =>
        {
            var connection = services.GetRequiredService<NopDataConnection>();
            var tables = connection.Query<string>("select name from sqlite_master where type = 'table' and name like 'ZENDATRA_OttoMarketplace_%'").ToList();
            // Exactly six tables carry the plugin's prefix.
            Assert.Equal(6, tables.Count);
            var indexes = connection.Query<string>("select name from sqlite_master where type = 'index' and name like 'IX_ZENDATRA_OttoMarketplace_%'").ToList();
            // Of the indexes, only the one over AccountId and StatusId of the product table is
            // required by name.
            Assert.Contains("IX_ZENDATRA_OttoMarketplace_Product_AccountId_StatusId", indexes);

            var settings = await services.GetRequiredService<ISettingService>().LoadSettingAsync<OttoMarketplaceSettings>();
            // The installed settings must carry these defaults: 5 attempts and 200 products per
            // run.
            Assert.Equal(5, settings.MaxAttempts);
            Assert.Equal(200, settings.ProductsPerRun);

            var tasks = await services.GetRequiredService<IRepository<ScheduleTask>>().GetAllAsync();
            // Four schedule tasks must have type names inside the plugin's namespace.
            Assert.Equal(4, tasks.Count(task => task.Type.StartsWith("MelveVo.Plugin.Marketplace.Otto.")));

            var text = await services.GetRequiredService<ILocalizationService>().GetResourceAsync("Enums.MelveVo.Plugin.Marketplace.Otto.Domain.ListingMode.Automatic");
            // A text that differs from the key itself shows that the enum's locale resource was
            // installed.
            Assert.NotEqual("Enums.MelveVo.Plugin.Marketplace.Otto.Domain.ListingMode.Automatic", text);
            return null;
        });
    }

    [Fact]
    public Task ReinstallOverTablesLeftInPlaceKeepsThem() => _shop.InScopeAsync<object>(async services =>
    {
        //the host forgot the plug-in's migration, its tables and rows stay
        var account = new OttoAccount { Name = "Kept", ClientId = "demo-client", CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow };
        await services.GetRequiredService<OttoAccountService>().InsertAccountAsync(account);
        // Emptying VersionInfo removes the record of applied migrations, while the plugin's tables
        // and the inserted row stay.
        services.GetRequiredService<NopDataConnection>().Execute("delete from VersionInfo");

        // The migrations now run against tables that already exist. The test needs this to finish
        // without throwing and to leave the row in place.
        MigrationRunnerStandIn.MigrateUp(services.GetRequiredService<HostDatabase>().ConnectionString, HostStartup.PluginAssembly);

        Assert.Equal("Kept", (await services.GetRequiredService<OttoAccountService>().GetAccountByIdAsync(account.Id)).Name);
        return null;
    });
}

/// <summary>
/// Gives a shipment the plugin's three shipment attributes, uninstalls the plugin through the
/// admin, and checks that the tables and the attributes are gone.
/// </summary>
public class UninstallTests : IClassFixture<ShopFixture>
{
    private readonly ShopFixture _shop;

    public UninstallTests(ShopFixture shop) => _shop = shop;

    [Fact]
    public async Task UninstallDropsTheTablesAndRemovesTheShipmentAttributes()
    {
        await _shop.InScopeAsync<object>(async services =>
        {
            var shipment = new Shipment { OrderId = 1, CreatedOnUtc = DateTime.UtcNow };
            await services.GetRequiredService<IRepository<Shipment>>().InsertAsync(shipment);
            // Each of the three plugin attribute keys is saved on the shipment with the value 1.
            foreach (var key in new[] { OttoDefaults.ShipmentIdAttribute, OttoDefaults.ShipmentSentAttribute, OttoDefaults.ReturnTrackingNumberAttribute })
                await services.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(shipment, key, "1");
            return null;
        });

        (await _shop.PostAsync("/Admin/Home/Uninstall")).EnsureSuccessStatusCode();

        // No table with the plugin prefix may remain.
        Assert.Empty(await _shop.InScopeAsync(async services => services.GetRequiredService<NopDataConnection>()
            .Query<string>("select name from sqlite_master where type = 'table' and name like 'ZENDATRA_OttoMarketplace_%'").ToList()));

        // Every generic attribute keyed to Shipment counts here, so any other Shipment attribute
        // in the database would also fail this check.
        Assert.Empty(await _shop.InScopeAsync(async services => (await services.GetRequiredService<IRepository<GenericAttribute>>().GetAllAsync())
            .Where(attribute => attribute.KeyGroup == nameof(Shipment)).ToList()));
    }
}
