/*
 * Holds the filters for searching products listed on OTTO: account, status, free text and
 * category. Each id filter except the text has a matching list of choices. The constructor starts
 * every choice list empty rather than null, and the display attributes take their labels from
 * localized resource keys.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents OTTO products search model
/// </summary>
public partial record OttoProductSearchModel : BaseSearchModel
{
    #region Ctor

    public OttoProductSearchModel()
    {
        AvailableAccounts = [];
        AvailableStatuses = [];
        AvailableCategories = [];
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.Account")]
    public int AccountId { get; set; }
    public IList<SelectListItem> AvailableAccounts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.Status")]
    public int StatusId { get; set; }
    public IList<SelectListItem> AvailableStatuses { get; set; }

    /// <summary>
    /// Declared nullable, unlike the other properties, so a form posted without search text leaves
    /// it null.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.SearchText")]
    public string? SearchText { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.Category")]
    public int CategoryId { get; set; }
    public IList<SelectListItem> AvailableCategories { get; set; }

    #endregion
}
