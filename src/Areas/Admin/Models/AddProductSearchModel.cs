/*
 * Holds the filters for finding nopCommerce products to add to an OTTO account: the target account
 * id, a product name and a category id, plus the category choices offered for selection.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Represents add product to OTTO search model
/// </summary>
public partial record AddProductSearchModel : BaseSearchModel
{
    #region Ctor

    public AddProductSearchModel()
    {
        // Starts as an empty list rather than null, so it can be filled or enumerated without a
        // null check.
        AvailableCategories = [];
    }

    #endregion

    #region Properties

    public int AccountId { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductName")]
    public string SearchProductName { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Products.List.SearchCategory")]
    public int SearchCategoryId { get; set; }
    public IList<SelectListItem> AvailableCategories { get; set; }

    #endregion
}
