// Stand-in for nopCommerce's Nop.Web.Areas.Admin.Factories.IBaseAdminModelFactory: fills the select lists of admin pages.
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Nop.Web.Areas.Admin.Factories;

/// <summary>
/// Represents the base model factory of admin pages
/// </summary>
public partial interface IBaseAdminModelFactory
{
    /// <summary>
    /// Adds the shop's categories (as bread crumbs) to the select list
    /// </summary>
    /// <param name="items">Select list items</param>
    /// <param name="withSpecialDefaultItem">Whether to add a first "all" item with value 0</param>
    /// <param name="defaultItemText">Text of the first item; null for the localized "All"</param>
    Task PrepareCategoriesAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
}
