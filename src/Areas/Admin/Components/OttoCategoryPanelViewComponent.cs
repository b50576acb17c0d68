/*
 * Shows, on the admin category edit page, how the category maps to an Otto category for each
 * active Otto account. It renders empty content unless the widget zone, the saved category model,
 * the ManageIntegration permission, the stored category and at least one active account all check
 * out. For each active account it reads the category's own map and asks OttoProductService for the
 * value inherited from an ancestor category, then looks up that ancestor's name. This gives one
 * CategoryMapModel and one display name per account. The current customer's hide flag is passed to
 * the view through ViewBag.HideBlock.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Components;

/// <summary>
/// Shows the Otto category map panel on the nop category edit page.
/// </summary>
public class OttoCategoryPanelViewComponent : NopViewComponent
{
    protected readonly ICategoryService _categoryService;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IPermissionService _permissionService;
    protected readonly IWorkContext _workContext;

    protected readonly OttoAccountService _accountService;
    protected readonly OttoProductService _ottoProductService;

    public OttoCategoryPanelViewComponent(
        ICategoryService categoryService,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IPermissionService permissionService,
        IWorkContext workContext,
        OttoAccountService accountService,
        OttoProductService ottoProductService)
    {
        _categoryService = categoryService;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _permissionService = permissionService;
        _workContext = workContext;
        _accountService = accountService;
        _ottoProductService = ottoProductService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // The `{ Id: not 0 }` pattern rejects a category model with Id 0, a category not yet
        // saved, which has no maps to show.
        if (!widgetZone.Equals(AdminWidgetZones.CategoryDetailsBlock) || additionalData is not CategoryModel { Id: not 0 } categoryModel)
            return Content(string.Empty);

        if (!await _permissionService.AuthorizeAsync(OttoPermissions.ManageIntegration))
            return Content(string.Empty);

        var category = await _categoryService.GetCategoryByIdAsync(categoryModel.Id);
        // Inactive accounts are dropped here, so if only inactive accounts exist the empty check
        // below hides the whole panel.
        var accounts = (await _accountService.GetAllAccountsAsync(false)).Where(account => account.Active).ToList();

        if (category == null || !accounts.Any())
            return Content(string.Empty);

        var model = new CategoryPanelModel
        {
            CategoryId = category.Id,
            CategoryName = category.Name
        };

        // The label is fetched once outside the loop and used as InheritedFrom whenever no
        // ancestor category name can be found.
        var defaultText = await _localizationService.GetResourceAsync("Plugins.Marketplace.Otto.Admin.Category.Default");

        foreach (var account in accounts)
        {
            var maps = await _ottoProductService.GetCategoryMapsAsync(account.Id);
            // Maps are keyed by category id, so a missing key leaves map null and OttoCategory
            // null, meaning there is no direct assignment for this account.
            var map = maps.TryGetValue(category.Id, out var categoryMap) ? categoryMap : null;

            // A sourceCategoryId of 0 or less skips the lookup and shows the default label. For
            // example, a source of 12 shows category 12's name, unless that category is no longer
            // found, in which case the default label is shown too.
            var (inheritedCategory, sourceCategoryId) = await _ottoProductService.GetInheritedCategoryAsync(account, category.Id);
            var parentCategory = sourceCategoryId > 0
                ? await _categoryService.GetCategoryByIdAsync(sourceCategoryId)
                : null;

            model.Accounts.Add(new CategoryMapModel
            {
                AccountId = account.Id,
                CategoryId = category.Id,
                CategoryName = category.Name,
                Name = category.Name,
                OttoCategory = map?.OttoCategory,
                InheritedCategory = inheritedCategory,
                InheritedFrom = parentCategory?.Name ?? defaultText
            });
            // The indexer assigns rather than adds, so a repeated account id overwrites its name
            // instead of throwing.
            model.AccountNames[account.Id] = OttoModelFactory.GetAccountDisplayName(account);
        }

        // GetAttributeAsync<bool> yields false when the customer never stored the flag.
        ViewBag.HideBlock = await _genericAttributeService.GetAttributeAsync<bool>(
            await _workContext.GetCurrentCustomerAsync(),
            OttoDefaults.HideCategoryBlock);

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/Categories/Panel.cshtml", model);
    }
}
