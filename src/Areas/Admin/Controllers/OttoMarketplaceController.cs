/*
 * Drives the admin configuration page for the OTTO marketplace plugin. A GET to Configure builds a
 * ConfigurationModel from stored settings, the account list, the license state, four schedule
 * tasks and per-customer block visibility flags. Every POST shares the Configure action name, and
 * the submit button's form field selects the handler: "save" persists settings, while the four
 * "run-*" buttons start a manual run through OttoManager and report its counts. Every POST handler
 * ends by calling the GET Configure again in the same request, so the page is always rebuilt from
 * freshly loaded settings. Separate GET actions clear or download the plugin's log file and extend
 * the trial period, then redirect back to Configure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Logger;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Extensions;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Controllers;

/// <summary>
/// Admin configuration for the OTTO marketplace plugin: settings, license, schedule tasks, manual runs and the log file.
/// </summary>
public class OttoMarketplaceController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Writes debug lines through LogMessageAsync and backs the log file download and clear
    /// actions.
    /// </summary>
    protected readonly FNSLogger _fnsLogger;
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IScheduleTaskService _scheduleTaskService;
    protected readonly ISettingService _settingService;
    protected readonly IStaticCacheManager _staticCacheManager;
    protected readonly IWorkContext _workContext;
    protected readonly OttoAccountService _accountService;
    protected readonly OttoManager _ottoManager;
    /// <summary>
    /// Supplies the license status, the store URL, the trial end date and the license message, and
    /// handles serial-number refresh and trial renewal.
    /// </summary>
    protected readonly TestDataPlugin _vsn;

    #endregion

    #region Ctor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fnsLogger">File logger</param>
    /// <param name="dateTimeHelper">DateTime helper</param>
    /// <param name="genericAttributeService">Generic attribute service</param>
    /// <param name="localizationService">Localization service</param>
    /// <param name="notificationService">Notification service</param>
    /// <param name="scheduleTaskService">Schedule task service</param>
    /// <param name="settingService">Setting service</param>
    /// <param name="staticCacheManager">Static cache manager</param>
    /// <param name="workContext">Work context</param>
    /// <param name="accountService">Account service</param>
    /// <param name="ottoManager">OTTO manager</param>
    /// <param name="vsn">License service</param>
    public OttoMarketplaceController(FNSLogger fnsLogger,
        IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        IWorkContext workContext,
        OttoAccountService accountService,
        OttoManager ottoManager,
        TestDataPlugin vsn)
    {
        _fnsLogger = fnsLogger;
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _workContext = workContext;
        _accountService = accountService;
        _ottoManager = ottoManager;
        _vsn = vsn;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Shows the license message as an error notification only when the message is non-empty. A
    /// null or empty message adds nothing to the page.
    /// </summary>
    protected async Task NotifyAboutLicenceAsync()
    {
        var message = await _vsn.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
        {
            _notificationService.ErrorNotification(message);
        }
    }

    /// <summary>
    /// Writes to the file log only while the stored showDebugInfo setting is on. Settings are
    /// reloaded on each call, so a change saved earlier in the same request takes effect at once.
    /// </summary>
    protected async Task LogMessageAsync(string message)
    {
        if ((await _ottoManager.LoadSettingsAsync()).showDebugInfo)
        {
            await _fnsLogger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Clears both the setting service's cache and the cached dictionary of all settings, so the
    /// next LoadSettingsAsync reads the values just saved.
    /// </summary>
    protected async Task ClearSettingsCacheAsync()
    {
        await _settingService.ClearCacheAsync();
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
    }

    /// <summary>
    /// Appends one row per plugin task to model.ScheduleTasks, in the fixed order import,
    /// shipments, products, price/quantity.
    /// </summary>
    protected async Task PrepareScheduleTasksAsync(ConfigurationModel model)
    {
        // Each entry pairs a task definition (display name, type, default interval in seconds)
        // with the submit-button name. That button name must equal the FormValueRequired value on
        // the matching Run* action, or the button will not reach its handler.
        var taskDefinitions = new ((string Name, string Type, int Seconds) Task, string RunButtonName)[]
        {
            (OttoDefaults.ImportOrdersTask, "run-import"),
            (OttoDefaults.SendShipmentsTask, "run-shipments"),
            (OttoDefaults.UploadProductsTask, "run-products"),
            (OttoDefaults.SyncPriceQuantityTask, "run-pricequantity")
        };

        foreach (var (task, runButtonName) in taskDefinitions)
        {
            // Looks the task up by type. When no task of that type exists, the row falls back to
            // the definition's name and interval and shows Exists and Enabled as false.
            var scheduleTask = await _scheduleTaskService.GetTaskByTypeAsync(task.Type);

            // IntervalMinutes uses integer division: 3600 seconds gives 60, and 90 seconds gives
            // 1. Both timestamps are converted from UTC to the current user's time zone and stay
            // null if the task has never started or succeeded.
            model.ScheduleTasks.Add(new ScheduleTaskInfoModel
            {
                Name = scheduleTask?.Name ?? task.Name,
                Exists = scheduleTask != null,
                Enabled = scheduleTask?.Enabled ?? false,
                IntervalMinutes = (scheduleTask?.Seconds ?? task.Seconds) / 60,
                LastStart = scheduleTask?.LastStartUtc == null
                    ? null
                    : await _dateTimeHelper.ConvertToUserTimeAsync(scheduleTask.LastStartUtc.Value, DateTimeKind.Utc),
                LastSuccess = scheduleTask?.LastSuccessUtc == null
                    ? null
                    : await _dateTimeHelper.ConvertToUserTimeAsync(scheduleTask.LastSuccessUtc.Value, DateTimeKind.Utc),
                RunButtonName = runButtonName
            });
        }
    }

    /// <summary>
    /// Persists only the debug flag and the serial number. The POST Configure calls this before it
    /// checks validation, so these two values are saved even when the rest of the form is rejected.
    /// </summary>
    protected async Task SaveLicenseSettingsAsync(ConfigurationModel model)
    {
        var ottoSettings = await _ottoManager.LoadSettingsAsync();

        ottoSettings.showDebugInfo = model.showDebugInfo;
        // Trims the serial number and stores an empty string in place of null, so "  ABC  " is
        // saved as "ABC".
        ottoSettings.SerialNumber = model.SerialNumber?.Trim() ?? string.Empty;

        await _settingService.SaveSettingAsync(ottoSettings, x => x.showDebugInfo);
        await _settingService.SaveSettingAsync(ottoSettings, x => x.SerialNumber);
        // The cache is cleared before the refresh, so settings loaded afterwards reflect the new
        // serial number.
        await ClearSettingsCacheAsync();

        await _vsn.RefreshRegisterAsync();
    }

    /// <summary>
    /// Turns a manual run's result into notifications. A busy result shows only the localized busy
    /// warning and returns early, so its errors and counts are not shown.
    /// </summary>
    protected async Task NotifyRunResultAsync(OttoRunResult result, string resourceName)
    {
        if (result.IsBusy)
        {
            _notificationService.WarningNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.OttoMarketplace.Runs.Busy"));
            return;
        }

        // Each error in result.Errors becomes its own error notification, shown before the
        // summary.
        foreach (var error in result.Errors)
        {
            _notificationService.ErrorNotification(error);
        }

        // The resource string is formatted with {0}=Processed, {1}=Succeeded, {2}=Failed and
        // {3}=Skipped.
        var summary = string.Format(await _localizationService.GetResourceAsync(resourceName),
            result.Processed, result.Succeeded, result.Failed, result.Skipped);

        // Any failure turns the summary into a warning. For example, Processed 10, Succeeded 8,
        // Failed 2 gives a warning, while Failed 0 gives a success notice even if items were
        // skipped.
        if (result.Failed > 0)
        {
            _notificationService.WarningNotification(summary);
        }
        else
        {
            _notificationService.SuccessNotification(summary);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Configure
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure()
    {
        // Runs on every page load, before any localized text is read below.
        await InstallLocaleResources.UpdateAsync();

        var ottoSettings = await _ottoManager.LoadSettingsAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();
        // AccountCount counts all returned accounts. ActiveAccountCount counts only those that are
        // both active and pass HasCredentials.
        var accounts = await _accountService.GetAllAccountsAsync(false);

        // The stored enum LogMode is sent to the view as its integer id, and the POST casts it
        // back.
        var model = new ConfigurationModel
        {
            LogModeId = (int)ottoSettings.LogMode,
            LogRetentionDays = ottoSettings.LogRetentionDays,
            PiiRetentionDays = ottoSettings.PiiRetentionDays,
            MaxAttempts = ottoSettings.MaxAttempts,
            ProductsPerRun = ottoSettings.ProductsPerRun,
            PriceQuantityPerRun = ottoSettings.PriceQuantityPerRun,
            showDebugInfo = ottoSettings.showDebugInfo,
            SerialNumber = ottoSettings.SerialNumber,
            AccountCount = accounts.Count,
            ActiveAccountCount = accounts.Count(account => account.Active && OttoAccountService.HasCredentials(account)),
            LicenseStatus = await _vsn.GetLicenseStatusAsync(),
            StoreUrl = await _vsn.GetStoreUrlAsync(),
            TrialPeriodEnd = _vsn.GetTrialPeriodEnd(),
            AvailableLogModes = (await IntegrationLogMode.All.ToSelectListAsync(false)).Select(item => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem(item.Text, item.Value)).ToList()
        };

        // Has to run after the model is created, because it adds rows to the model's ScheduleTasks
        // collection.
        await PrepareScheduleTasksAsync(model);

        // The three hide flags are stored per customer as generic attributes, so each admin user
        // keeps their own collapsed panels.
        model.HideGeneralBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OttoDefaults.HideGeneralBlock);
        model.HideTasksBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OttoDefaults.HideTasksBlock);
        model.HideLicenseBlock = await _genericAttributeService.GetAttributeAsync<bool>(customer, OttoDefaults.HideLicenseBlock);
        // Queued last, so the license error appears alongside any notifications added by the
        // action that led here.
        await NotifyAboutLicenceAsync();

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/Configure.cshtml", model);
    }

    /// <summary>
    /// Configure
    /// </summary>
    /// <param name="model">Model</param>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("save")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        await SaveLicenseSettingsAsync(model);

        // On invalid input, nothing below is saved and the page is rebuilt within this request, so
        // ModelState errors remain available to the view.
        if (!ModelState.IsValid)
        {
            return await Configure();
        }

        // Settings are reloaded after SaveLicenseSettingsAsync has cleared the cache, so this
        // object already holds the new serial number and debug flag.
        var ottoSettings = await _ottoManager.LoadSettingsAsync();

        // The posted integer is cast directly to IntegrationLogMode.
        ottoSettings.LogMode = (IntegrationLogMode)model.LogModeId;
        ottoSettings.LogRetentionDays = model.LogRetentionDays;
        ottoSettings.PiiRetentionDays = model.PiiRetentionDays;
        ottoSettings.MaxAttempts = model.MaxAttempts;
        ottoSettings.ProductsPerRun = model.ProductsPerRun;
        ottoSettings.PriceQuantityPerRun = model.PriceQuantityPerRun;

        // Saves each property separately, so only these six keys are written. The cache is cleared
        // once after all of them are saved.
        await _settingService.SaveSettingAsync(ottoSettings, x => x.LogMode);
        await _settingService.SaveSettingAsync(ottoSettings, x => x.LogRetentionDays);
        await _settingService.SaveSettingAsync(ottoSettings, x => x.PiiRetentionDays);
        await _settingService.SaveSettingAsync(ottoSettings, x => x.MaxAttempts);
        await _settingService.SaveSettingAsync(ottoSettings, x => x.ProductsPerRun);
        await _settingService.SaveSettingAsync(ottoSettings, x => x.PriceQuantityPerRun);
        await ClearSettingsCacheAsync();

        //notification
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Returns the view directly instead of redirecting, so the success notification and the
        // reloaded values appear in the same response.
        return await Configure();
    }

    /// <summary>
    /// Run orders import
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-import")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunImport()
    {
        // The same null and true arguments are passed to all four Run* actions. The returned
        // OttoRunResult is then reported through NotifyRunResultAsync.
        var result = await _ottoManager.ImportOrdersAsync(null, true);
        await NotifyRunResultAsync(result, "Plugins.MelveVo.OttoMarketplace.Runs.Imported");

        return await Configure();
    }

    /// <summary>
    /// Run shipment callbacks
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-shipments")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunShipments()
    {
        // Reports with the shipments summary resource. Failed shipments turn the summary into a
        // warning.
        var result = await _ottoManager.SendShipmentsAsync(null, true);
        await NotifyRunResultAsync(result, "Plugins.MelveVo.OttoMarketplace.Runs.Shipments");

        return await Configure();
    }

    /// <summary>
    /// Run product upload
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-products")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunProducts()
    {
        // Reports with the products summary resource, using the same busy, error and count
        // handling as the other runs.
        var result = await _ottoManager.UploadProductsAsync(null, true);
        await NotifyRunResultAsync(result, "Plugins.MelveVo.OttoMarketplace.Runs.Products");

        return await Configure();
    }

    /// <summary>
    /// Run price and quantity synchronization
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [HttpPost]
    [ActionName(nameof(Configure))]
    [FormValueRequired("run-pricequantity")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> RunPriceQuantity()
    {
        // Reports with the price and quantity summary resource, using the same busy, error and
        // count handling as the other runs.
        var result = await _ottoManager.SyncPriceQuantityAsync(null, true);
        await NotifyRunResultAsync(result, "Plugins.MelveVo.OttoMarketplace.Runs.PriceQuantity");

        return await Configure();
    }

    /// <summary>
    /// Clear log file
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ClearLogFile()
    {
        // An empty or null error string means the clear succeeded. Any other text is placed into
        // the localized error message.
        var error = await _fnsLogger.ClearLogFileAsync();
        if (string.IsNullOrEmpty(error))
        {
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.TheLogFileHasBeenSuccessfullyCleared"));
        }
        else
        {
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("Admin.Common.AnErrorOccurredWhileClearingTheLogFile"), error));
        }

        // Redirects instead of rendering, so refreshing the page does not clear the log again.
        return RedirectToAction(nameof(Configure), new { area = AreaNames.ADMIN });
    }

    /// <summary>
    /// Get log file
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> GetLogFile()
    {
        // A non-null content sends the file as plain text under the logger's own file name. A null
        // content with no error is treated as a missing file.
        var (content, error) = await _fnsLogger.ReadAllBytesAsync();
        if (content != null)
        {
            return File(content, MimeTypes.TextPlain, _fnsLogger.GetFileName());
        }

        // Separates two cases: no file at all, shown as a warning, and a read failure, shown as an
        // error that includes its text.
        if (string.IsNullOrEmpty(error))
        {
            _notificationService.WarningNotification(await _localizationService.GetResourceAsync("Admin.Common.LogFileNotFound"));
        }
        else
        {
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("Admin.Common.AnErrorOccurredWhileGettingTheLogFile"), error));
        }

        return RedirectToAction(nameof(Configure), new { area = AreaNames.ADMIN });
    }

    /// <summary>
    /// Extend trial period
    /// </summary>
    /// <returns>Task of <see cref="IActionResult"/>; A task that represents the asynchronous operation</returns>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ExtendTrial()
    {
        // On failure, the debug output is written only when showDebugInfo is on, and error
        // notifications appear only if errors were recorded. A failure with no recorded errors
        // shows no notification at all.
        if (!await _vsn.RenewTrialPeriodAsync())
        {
            await LogMessageAsync(_vsn.GetDebug());
            if (_vsn.HasErrors())
            {
                foreach (var error in _vsn.GetErrors())
                {
                    _notificationService.ErrorNotification(error);
                }
            }
        }
        else
        {
            // Unlike the other messages, this text is fixed and not localized.
            _notificationService.SuccessNotification("The Trial Period has been successfully extended. Thank you.");
        }

        // Redirects back to the GET Configure, which then shows the license state and trial end
        // date after the renewal attempt.
        return RedirectToAction(nameof(Configure));
    }

    #endregion
}
