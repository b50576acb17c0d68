// Stand-in for nopCommerce's admin category pages: the category list and a minimal category edit page with its widget zone.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Categories of the shop
/// </summary>
public class CategoryController(ICategoryService categoryService) : BaseAdminController
{
    /// <summary>Shows the categories</summary>
    public async Task<IActionResult> List()
        => View(await categoryService.GetAllCategoriesAsync(showHidden: true));

    /// <summary>Shows one category with the widgets of the category edit page</summary>
    public async Task<IActionResult> Edit(int id)
    {
        var category = await categoryService.GetCategoryByIdAsync(id);
        if (category == null || category.Deleted)
            return RedirectToAction(nameof(List));

        return View(category);
    }
}
