/*
 * Connects the Otto marketplace plugin to the nopCommerce plugin lifecycle and its admin widgets.
 * Install saves default settings, adds the plugin to the active widget list, creates four
 * recurring schedule tasks and installs locale resources. Uninstall removes all of these, along
 * with the plugin's generic attributes. Update raises a stored settings Version below 100 to 100
 * and adds any schedule tasks that are missing. Three admin widget zones are mapped to panel view
 * components for products, categories and orders.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Components;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Logger;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Mvc.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>
/// Represents Otto plugin
/// </summary>
public class OttoMarketplacePlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Fields
    protected readonly INopUrlHelper _nopUrlHelper;
    protected readonly IRepository<GenericAttribute> _genericAttributeRepository;
    protected readonly IScheduleTaskService _scheduleTaskService;
    protected readonly ISettingService _settingService;
    protected readonly WidgetSettings _widgetSettings;
    #endregion

    #region Ctor

    public OttoMarketplacePlugin(INopUrlHelper nopUrlHelper,
        IRepository<GenericAttribute> genericAttributeRepository,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        WidgetSettings widgetSettings)
    {
        _nopUrlHelper = nopUrlHelper;
        _genericAttributeRepository = genericAttributeRepository;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _widgetSettings = widgetSettings;
    }

    #endregion
    /// <summary>
    /// The recurring tasks.
    /// </summary>
    protected static IEnumerable<(string Name, string Type, int Seconds)> GetScheduleTasks()
    {
        // Install, update and uninstall all iterate this list, so a task added here is created and
        // removed with the plugin.
        yield return OttoDefaults.ImportOrdersTask;
        yield return OttoDefaults.SendShipmentsTask;
        yield return OttoDefaults.UploadProductsTask;
        yield return OttoDefaults.SyncPriceQuantityTask;
    }
    /// <summary>
    /// Installs schedule tasks for the plugin.
    /// </summary>
    protected async Task InstallScheduleTasksAsync()
    {
        foreach ((var name, var type, var seconds) in GetScheduleTasks())
        {
            // Tasks are matched by type, so calling this again from UpdateAsync leaves existing
            // tasks and their intervals unchanged.
            var task = await _scheduleTaskService.GetTaskByTypeAsync(type);

            if (task != null)
                continue;

            // New tasks start enabled, with LastEnabledUtc set to the current UTC time.
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Enabled = true,
                LastEnabledUtc = DateTime.UtcNow,
                Seconds = seconds,
                Name = name,
                Type = type,
                StopOnError = false
            });
        }
    }
    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        return _nopUrlHelper.RouteUrl(OttoDefaults.ConfigurationRouteName);
    }
    /// <summary>
    /// Get list of admin widget zones
    /// </summary>
    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // These zones must match the ones handled in GetWidgetViewComponent, or a zone would
        // render nothing.
        return Task.FromResult<IList<string>>(new List<string>() { AdminWidgetZones.ProductDetailsBlock
                                                                       , AdminWidgetZones.CategoryDetailsBlock
                                                                       , AdminWidgetZones.OrderDetailsBlock });
    }
    /// <summary>
    /// Gets a type of a view component for displaying widget
    /// </summary>
    /// <param name="widgetZone">Widget zone where it's displayed</param>
    public Type GetWidgetViewComponent(string widgetZone)
    {
        if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
            return typeof(OttoProductPanelViewComponent);
        if (widgetZone == AdminWidgetZones.CategoryDetailsBlock)
            return typeof(OttoCategoryPanelViewComponent);
        if (widgetZone == AdminWidgetZones.OrderDetailsBlock)
            return typeof(OttoOrderPanelViewComponent);
        // Any other zone has no component.
        return null;
    }
    /// <summary>
    /// Install the plugin
    /// </summary>
    public async override Task InstallAsync()
    {
        // Version 100 equals the threshold checked in UpdateAsync, so a fresh install is never
        // bumped again on update.
        await _settingService.SaveSettingAsync(new OttoMarketplaceSettings
        {
            LogMode = IntegrationLogMode.All,
            LogRetentionDays = 30,
            PiiRetentionDays = 30,
            MaxAttempts = 5,
            ProductsPerRun = 200,
            PriceQuantityPerRun = 500,
            showDebugInfo = false,
            SerialNumber = string.Empty,
            Version = 100
        });
        var activeWidgetSystemNames = _widgetSettings.ActiveWidgetSystemNames;

        // The Contains check keeps the name from being added twice and avoids a needless settings
        // save on reinstall.
        if (!activeWidgetSystemNames.Contains(OttoDefaults.SystemName))
        {
            activeWidgetSystemNames.Add(OttoDefaults.SystemName);
            await _settingService.SaveSettingAsync(_widgetSettings);
        }

        await InstallScheduleTasksAsync();
        await InstallLocaleResources.InstallAsync();
        // The base install runs last, after the plugin's own data is in place.
        await base.InstallAsync();
    }
    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    public async override Task UninstallAsync()
    {
        // This deletes every generic attribute whose key starts with the plugin prefix, whatever
        // entity it belongs to.
        await _genericAttributeRepository.DeleteAsync(attribute => attribute.Key.StartsWith(OttoDefaults.GenericAttributePrefix));
        // Remove does nothing if the name is absent, and the widget settings are saved either way.
        _widgetSettings.ActiveWidgetSystemNames.Remove(OttoDefaults.SystemName);
        await _settingService.SaveSettingAsync(_widgetSettings);
        await _settingService.DeleteSettingAsync<OttoMarketplaceSettings>();
        foreach ((var name,var type,var seconds) in GetScheduleTasks())
        {
            // Only tasks that still exist are deleted, so a partial install does not cause a
            // failure here.
            var task = await _scheduleTaskService.GetTaskByTypeAsync(type);
            if (task != null)
                await _scheduleTaskService.DeleteTaskAsync(task);
        }
        await InstallLocaleResources.UnInstallAsync();
        await base.UninstallAsync();
    }
    /// <summary>
    /// Updates the plugin
    /// </summary>
    /// <param name="currentVersion">Current version</param>
    /// <param name="targetVersion">Target version</param>
    public async override Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settings = await _settingService.LoadSettingAsync<OttoMarketplaceSettings>();
        // For example, a stored Version of 0 becomes 100. Only that property is saved, and the
        // cache is cleared so later loads see the new value. A Version of 100 or more is left as
        // it is.
        if (settings.Version < 100)
        {
            settings.Version = 100;
            await _settingService.SaveSettingAsync(settings, s => s.Version);
            await _settingService.ClearCacheAsync();
        }
        // This adds tasks introduced since an older install. Existing tasks are kept as they are.
        await InstallScheduleTasksAsync();
        await InstallLocaleResources.UpdateAsync();
        await base.UpdateAsync(currentVersion, targetVersion);

    }
    /// <summary>
    /// The plugin stays out of the widget list even though it is registered as an active widget.
    /// </summary>
    public bool HideInWidgetList => true;
}
