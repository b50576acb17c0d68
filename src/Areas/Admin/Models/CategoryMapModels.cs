/*
 * Admin view models for mapping categories to Otto categories. A search model carries the chosen
 * account, a name filter and a mapped-only flag, and a paged list returns one row per category.
 * Picker records carry form input names plus current values for category and brand selection
 * inputs.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

public record CategoryMapModel : BaseNopModel
{
    public int AccountId { get; set; }
    public int CategoryId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Category")]
    public string CategoryName { get; set; }

    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.OttoCategory")]
    public string OttoCategory { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.InheritedCategory")]
    public string InheritedCategory { get; set; }

    /// <summary>
    /// Has no display attribute, unlike InheritedCategory.
    /// </summary>
    public string InheritedFrom { get; set; }
}

public record CategoryMapSearchModel : BaseSearchModel
{
    public CategoryMapSearchModel()
    {
        // Starts empty so a view can enumerate the accounts without a null check, even if the
        // caller adds none.
        AvailableAccounts = new List<SelectListItem>();
    }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Search.Account")]
    public int AccountId { get; set; }

    public IList<SelectListItem> AvailableAccounts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Search.CategoryName")]
    public string SearchCategoryName { get; set; }

    /// <summary>
    /// Defaults to false when the form omits it.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Search.MappedOnly")]
    public bool MappedOnly { get; set; }
}

public record CategoryMapListModel : BasePagedListModel<CategoryMapModel>
{
}

public record CategoryPickerModel : BaseNopModel
{
    /// <summary>
    /// Ties the picker to one account.
    /// </summary>
    public int AccountId { get; set; }
    public string InputName { get; set; }
    public string InputId { get; set; }
    public string Value { get; set; }
    public string Placeholder { get; set; }
    public string SearchText { get; set; }
}

public record BrandPickerModel : BaseNopModel
{
    public int AccountId { get; set; }
    /// <summary>
    /// Separate input names let the brand id and brand name post as two form fields.
    /// </summary>
    public string IdInputName { get; set; }
    public string NameInputName { get; set; }
    public string BrandId { get; set; }
    public string BrandName { get; set; }
}
