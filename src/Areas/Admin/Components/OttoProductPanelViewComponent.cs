/*
 * Renders a panel on the admin product edit page with one section per active Otto account. It
 * shows only in the product details block for a saved product, to a user allowed to manage Otto
 * products, and only when at least one active account exists; in every other case it returns empty
 * content. Each section holds the product's Otto rows, prepared by the model factory, plus the
 * category override and the mapped category. A product with no rows for an account gets one reason
 * why it can't be exported.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Components;

/// <summary>Renders the Otto product edit-page panel as a self-contained widget.</summary>
public class OttoProductPanelViewComponent : NopViewComponent
{
    #region Fields

    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly IPermissionService _permissionService;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IWorkContext _workContext;

    protected readonly OttoAccountService _accountService;
    protected readonly OttoLogService _logService;
    protected readonly OttoModelFactory _modelFactory;
    protected readonly OttoProductBuilder _productBuilder;
    protected readonly OttoProductService _ottoProductService;

    #endregion

    #region Ctor

    public OttoProductPanelViewComponent(IGenericAttributeService genericAttributeService,
        IPermissionService permissionService,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IStoreMappingService storeMappingService,
        IWorkContext workContext,
        OttoAccountService accountService,
        OttoLogService logService,
        OttoModelFactory modelFactory,
        OttoProductBuilder productBuilder,
        OttoProductService ottoProductService)
    {
        _genericAttributeService = genericAttributeService;
        _permissionService = permissionService;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _storeMappingService = storeMappingService;
        _workContext = workContext;

        _accountService = accountService;
        _logService = logService;
        _modelFactory = modelFactory;
        _productBuilder = productBuilder;
        _ottoProductService = ottoProductService;
    }

    #endregion

    #region Methods

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // A zero id has no stored product behind the form, so there is nothing to load and the
        // panel is skipped.
        if (!widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock) ||
            additionalData is not ProductModel productModel || (productModel.Id == 0))
            return Content(string.Empty);

        if (!await _permissionService.AuthorizeAsync(OttoPermissionProvider.ManageOttoProducts))
            return Content(string.Empty);

        var product = await _productService.GetProductByIdAsync(productModel.Id);
        // Inactive accounts are filtered out here, after loading, so they get no section and don't
        // count toward the check below.
        var accounts = (await _accountService.GetAllAccountsAsync(false)).Where(account => account.Active).ToList();

        if (product == null || !accounts.Any())
            return Content(string.Empty);

        var model = new ProductPanelModel
        {
            ProductId = product.Id,
            ProductName = product.Name,
            LogCount = await _logService.CountByProductAsync(product.Id)
        };
        // Sections are built in the order the accounts are returned, and each account's data is
        // loaded on its own.
        foreach (var account in accounts)
        {
            var rows = await _ottoProductService.GetOttoProductsByProductAsync(product.Id, account.Id);
            // The override shown is taken from the first row that has a non-empty one. If rows for
            // the same account carry different overrides, only that first one appears.
            var accountModel = new ProductPanelAccountModel
            {
                AccountId = account.Id,
                AccountName = account.Name,
                UseSandbox = account.UseSandbox,
                CategoryOverride = rows.FirstOrDefault(row => !string.IsNullOrEmpty(row.CategoryOverride))?.CategoryOverride,
                MappedCategory = await _ottoProductService.GetMappedCategoryAsync(account, product.Id)
            };

            //if there's no Otto product yet, explain why the product isn't eligible for export
            if (!rows.Any())
            {
                // The checks run in order and stop at the first failure, so at most one reason is
                // shown. Deleted products also get the product-type message, even when they are
                // simple products.
                if (product.Deleted || (product.ProductType != ProductType.SimpleProduct))
                    accountModel.IneligibilityReason = "Product type is not eligible (groups, bundles and rental products are excluded).";
                else if (!await _storeMappingService.AuthorizeAsync(product, account.StoreId))
                    accountModel.IneligibilityReason = "The product is not mapped to the account's store.";
                else if (string.IsNullOrEmpty(_productBuilder.GetProductReference(account, product)))
                    accountModel.IneligibilityReason = "The product has no SKU.";
                else
                {
                    // With attribute combinations, one combination with an EAN is enough. For
                    // example, three combinations where only the second has an EAN count as having
                    // a GTIN. Without combinations, the product's own EAN is read by passing a
                    // null combination.
                    var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);
                    var hasEan = combinations.Any() ? combinations.Any(combination => !string.IsNullOrEmpty(_productBuilder.GetEan(product, combination).Ean)) : !string.IsNullOrEmpty(_productBuilder.GetEan(product, null).Ean);
                    // If an EAN is found, no reason is set, and the section shows no rows and no
                    // explanation.
                    if (!hasEan)
                        accountModel.IneligibilityReason = "The product has no GTIN.";
                }
            }

            // Each row is prepared and awaited one after another, so its model is added in row
            // order.
            foreach (var row in rows)
                accountModel.Rows.Add(await _modelFactory.PrepareProductModelAsync(row, product));
            model.Accounts.Add(accountModel);
        }

        // The hide-block flag is stored per customer as a generic attribute. When the attribute is
        // missing, it reads as false.
        ViewBag.HideProductBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(),
            OttoDefaults.HideProductBlock);

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/Shared/Components/OttoProductPanel/Default.cshtml", model);
    }

    #endregion
}
