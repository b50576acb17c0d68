/*
 * Carries the settings page's values between controller and view: editable debug, logging,
 * retention, retry and batch options, read-only licence details and account counts, and one row
 * per background job. Labelled properties get their captions from localized resource keys through
 * NopResourceDisplayName.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Модель сторінки налаштувань Otto.
/// Сама сторінка складається з трьох карток:
/// <list type="number">
///   <item>
///     <description>
///       Головні параметри — <see cref="showDebugInfo"/>,
///       <see cref="LogModeId"/>, <see cref="LogRetentionDays"/>. Статистика
///       <see cref="AccountCount"/>, <see cref="ActiveAccountCount"/>
///     </description>
///   </item>
///   <item>
///     <description>Фонові завдання — <see cref="ScheduleTasks"/>.</description>
///   </item>
///   <item>
///     <description>
///       Ліцензія — <see cref="SerialNumber"/>, <see cref="StoreUrl"/>,
///       <see cref="LicenseStatus"/>, <see cref="TrialPeriodEnd"/>.
///     </description>
///   </item>
/// </list>
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Both lists start empty, so a newly built model can be rendered without null checks. Callers
    /// add items or replace the lists.
    /// </summary>
    public ConfigurationModel()
    {
        AvailableLogModes = new List<SelectListItem>();
        ScheduleTasks = new List<ScheduleTaskInfoModel>();
    }

    // Головні параметри

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Settings.showDebugInfo")]
    public bool showDebugInfo {  get; set; }

    // Ліцензія

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Settings.SerialNumber")]
    public string? SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Settings.StoreUrl")]
    public string? StoreUrl { get; set; }

    /// <summary>
    /// Статус ліцензії.
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }

    /// <summary>
    /// Кінець пробного періоду.
    /// </summary>
    public string? TrialPeriodEnd { get; set; }

    // Журнал

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Fields.LogMode")]
    public int LogModeId { get; set; }

    /// <summary>
    /// Options for the log mode choice that goes with LogModeId. The model adds none itself.
    /// </summary>
    public IList<SelectListItem> AvailableLogModes { get; set; }

    /// <summary>
    /// Retention periods are plain day counts. No range is set here, so zero or negative values
    /// pass through unchanged.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Fields.LogRetentionDays")]
    public int LogRetentionDays { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Fields.PiiRetentionDays")]
    public int PiiRetentionDays { get; set; }

    /// <summary>
    /// The retry count and the two per-run batch sizes below are plain integers with no bounds set
    /// in the model.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Fields.MaxAttempts")]
    public int MaxAttempts { get; set; }

    // Фонові задачі

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Fields.ProductsPerRun")]
    public int ProductsPerRun { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Fields.PriceQuantityPerRun")]
    public int PriceQuantityPerRun { get; set; }

    /// <summary>Усього облікових записів кабінетів.</summary>
    public int AccountCount { get; set; }

    /// <summary>Активних облікових записів кабінетів.</summary>
    public int ActiveAccountCount { get; set; }

    /// <summary>
    /// Holds one ScheduleTaskInfoModel per job row. A row can describe a job that has no record,
    /// marked by its Exists flag, and its last start and last success times may be null.
    /// </summary>
    public IList<ScheduleTaskInfoModel> ScheduleTasks { get; set; }

    // Стан

    public bool HideGeneralBlock { get; set; }

    /// <summary>
    /// Like HideGeneralBlock, these page-state flags, one per card, have no display name.
    /// </summary>
    public bool HideTasksBlock { get; set; }

    public bool HideLicenseBlock { get; set; }
}
