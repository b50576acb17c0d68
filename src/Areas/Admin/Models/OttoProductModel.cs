/*
 * Holds one row of the admin list of OTTO product variations: the account, product and combination
 * it belongs to, the values shown in the grid, and its submission, retry and status-check
 * bookkeeping. Captioned fields take their labels from the locale resources named in
 * NopResourceDisplayName, while the key numbers carry no caption.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents an OTTO product row model
/// </summary>
public record OttoProductModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// AccountId, ProductId and CombinationId have no display name attribute, unlike the captioned
    /// fields.
    /// </summary>
    public int AccountId { get; set; }

    public int ProductId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.ProductName")]
    public string ProductName { get; set; }

    public int CombinationId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Sku")]
    public string Sku { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Ean")]
    public string Ean { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Moin")]
    public string Moin { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.ShopUrl")]
    public string ShopUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.OttoCategory")]
    public string OttoCategory { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether OttoCategory is the row's own category override
    /// </summary>
    public bool IsCategoryOverride { get; set; }

    /// <summary>
    /// StatusId holds the status as a number, and Status holds the captioned text.
    /// </summary>
    public int StatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Status")]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the last sent price with its currency code, or null
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastPrice")]
    public string LastPrice { get; set; }

    /// <summary>
    /// Nullable, so a row can show no quantity at all.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastQuantity")]
    public int? LastQuantity { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastError")]
    public string LastError { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastIssues")]
    public string LastIssues { get; set; }

    /// <summary>
    /// Attempts counts tries, and NextAttemptOn and SubmittedOn are nullable dates for the retry
    /// and submission bookkeeping.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Attempts")]
    public int Attempts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.NextAttemptOn")]
    public DateTime? NextAttemptOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.SubmittedOn")]
    public DateTime? SubmittedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastStatusCheck")]
    public DateTime? LastStatusCheck { get; set; }

    /// <summary>
    /// Unlike the other dates, UpdatedOn is not nullable and always holds a value.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.UpdatedOn")]
    public DateTime UpdatedOn { get; set; }

    #endregion
}
