/*
 * Carries one log entry as a row for the admin log grid, taking its entity identifier from
 * BaseNopEntityModel. Labels come from resource keys through NopResourceDisplayName, so properties
 * without that attribute get no localized label.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents a log model
/// </summary>
public record LogModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.Account")]
    public string AccountName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.Store")]
    public string StoreName { get; set; }

    /// <summary>
    /// Numeric log type kept next to its readable text in LogType, so a row holds both the stored
    /// value and the shown one.
    /// </summary>
    public int LogTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.LogType")]
    public string LogType { get; set; }

    /// <summary>
    /// Numeric level paired with the text in LogLevel, in the same way as LogTypeId.
    /// </summary>
    public int LogLevelId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.LogLevel")]
    public string LogLevel { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.OrderId")]
    public int OrderId { get; set; }

    /// <summary>
    /// Carries no display attribute and sits beside OrderId, which shows the numeric order
    /// identifier.
    /// </summary>
    public string CustomOrderNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.ProductId")]
    public int ProductId { get; set; }

    public string ProductName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.Message")]
    public string Message { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.Details")]
    public string Details { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Log.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    #endregion
}
