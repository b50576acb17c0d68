// Stand-in for nopCommerce's BaseAdminModelFactory: IBaseAdminModelFactory over the category and localization services
// (kept in Nop.Web.Framework.Factories, a namespace the plug-in imports).
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Factories;

namespace Nop.Web.Framework.Factories;

/// <summary>
/// Represents the base model factory of admin pages
/// </summary>
public partial class BaseAdminModelFactory : IBaseAdminModelFactory
{
    #region Fields

    protected readonly ICategoryService _categoryService;
    protected readonly ILocalizationService _localizationService;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="categoryService">Category service</param>
    /// <param name="localizationService">Localization service</param>
    public BaseAdminModelFactory(ICategoryService categoryService, ILocalizationService localizationService)
    {
        _categoryService = categoryService;
        _localizationService = localizationService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds the shop's categories (as bread crumbs) to the select list
    /// </summary>
    /// <param name="items">Select list items</param>
    /// <param name="withSpecialDefaultItem">Whether to add a first "all" item with value 0</param>
    /// <param name="defaultItemText">Text of the first item; null for the localized "All"</param>
    public virtual async Task PrepareCategoriesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
    {
        ArgumentNullException.ThrowIfNull(items);

        if (withSpecialDefaultItem)
            items.Add(new SelectListItem(defaultItemText ?? await _localizationService.GetResourceAsync("Admin.Common.All"), "0"));

        var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);
        foreach (var category in categories)
        {
            var breadCrumb = await _categoryService.GetFormattedBreadCrumbAsync(category, categories, separator: " >> ");
            items.Add(new SelectListItem(breadCrumb, category.Id.ToString()));
        }
    }

    #endregion
}
