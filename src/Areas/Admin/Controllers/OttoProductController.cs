/*
 * Serves the admin pages and JSON grid actions that link shop products to an Otto account. List
 * and ProductAddPopup render Razor views, while ProductList and ProductAddPopupList return paged
 * JSON grid data. The batch and per-product actions pass ids to OttoManager and turn its
 * OttoRunResult into a success flag and message through RunResultAsync. The refresh, sync and
 * remove batch actions take Otto row ids, since the per-product versions pass row ids to the same
 * manager methods after looking up a shop product's rows for the account. Every action requires
 * the manage-plugins permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Controllers;

/// <summary>
/// Admin controller for the Otto product management page and the actions on it.
/// </summary>
public class OttoProductController : BaseAdminController
{
    #region Fields

    protected readonly IBaseAdminModelFactory _baseAdminModelFactory;
    protected readonly ILocalizationService _localizationService;
    protected readonly IProductService _productService;
    /// <summary>
    /// Resolves the account an id refers to; a missing account gives an empty product grid and
    /// widens the popup search.
    /// </summary>
    protected readonly OttoAccountService _accountService;
    protected readonly OttoManager _ottoManager;
    /// <summary>
    /// Builds the grid row models and the account dropdown, and turns batch results into message
    /// text and a success flag.
    /// </summary>
    protected readonly OttoModelFactory _modelFactory;
    /// <summary>
    /// Reads and updates the stored Otto product rows that link a shop product to an account.
    /// </summary>
    protected readonly OttoProductService _ottoProductService;

    #endregion

    #region Ctor

    public OttoProductController(IBaseAdminModelFactory baseAdminModelFactory,
        ILocalizationService localizationService,
        IProductService productService,
        OttoAccountService accountService,
        OttoManager ottoManager,
        OttoModelFactory modelFactory,
        OttoProductService ottoProductService)
    {
        _baseAdminModelFactory = baseAdminModelFactory;
        _localizationService = localizationService;
        _productService = productService;
        _accountService = accountService;
        _ottoManager = ottoManager;
        _modelFactory = modelFactory;
        _ottoProductService = ottoProductService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// The shared response of a batch action of the product grid
    /// </summary>
    /// <param name="result">The result of a batch operation</param>
    /// <param name="resourceName">The resource name of the success message</param>
    /// <returns>The JSON action result</returns>
    protected async Task<IActionResult> RunResultAsync(OttoRunResult result, string resourceName)
    {
        // The factory decides both the text and the success flag, so the success value sent back
        // depends on how the batch went and is not fixed here.
        var (text, success) = await _modelFactory.FormatRunResultAsync(result, resourceName);

        // Serialized as an object with the properties success and message, the same shape every
        // JSON action of this controller returns.
        return Json(new { success, message = text });
    }

    /// <summary>
    /// The shared response when no product was selected in the grid
    /// </summary>
    /// <returns>The JSON action result</returns>
    protected async Task<IActionResult> NothingSelectedAsync()
    {
        // Returned before any manager call, so an empty or missing selection never reaches
        // OttoManager.
        return Json(new
        {
            success = false,
            message = await _localizationService.GetResourceAsync("ZENDATRA.Otto.Product.NoSelected")
        });
    }

    /// <summary>
    /// The product type filter of the Otto product picker
    /// </summary>
    protected static ProductType? ProductTypeFilter => ProductType.SimpleProduct;

    #endregion

    #region Methods

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> List(int accountId = 0)
    {
        //prepare model
        var model = new OttoProductSearchModel();
        model.SetGridPageSize();

        // The method fills the account dropdown and returns the id to preselect, and that returned
        // id, not the raw accountId argument, becomes the model's account.
        model.AccountId = await _modelFactory.PrepareAccountsAsync(model.AvailableAccounts, accountId);
        var allText = await _localizationService.GetResourceAsync("ZENDATRA.Otto.Common.All");
        // Pending only selects the enum type: the list holds every OttoProductStatus value, and
        // false keeps Pending from being marked as selected; the items are copied into plain
        // SelectListItem objects.
        model.AvailableStatuses = (await OttoProductStatus.Pending.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        // The "All" entry uses value 0, and ProductList treats any status id at or below zero as
        // no status filter.
        model.AvailableStatuses.Insert(0, new SelectListItem(allText, "0"));
        await _baseAdminModelFactory.PrepareCategoriesAsync(model.AvailableCategories);

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoProduct/Index.cshtml", model);
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> ProductList(OttoProductSearchModel searchModel)
    {
        // An unknown account id, such as 0, yields an empty grid page rather than an error.
        var account = await _accountService.GetAccountByIdAsync(searchModel.AccountId);
        if (account is null)
            return Json(new OttoProductListModel().PrepareToGrid(searchModel, new List<OttoProductModel>().ToPagedList(searchModel), () => new List<OttoProductModel>()));

        //get the Otto product list
        var rows = await _ottoProductService.GetProductsAsync(account.Id,
            statusId: searchModel.StatusId <= 0 ? null : searchModel.StatusId,
            searchText: searchModel.SearchText,
            categoryId: searchModel.CategoryId <= 0 ? null : searchModel.CategoryId,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        //prepare the shop products of the rows in one go - a deleted product leaves a gap
        var productIds = rows.Select(row => row.ProductId).Distinct().ToArray();
        // One lookup covers all rows of the page; a shop product that no longer exists is simply
        // absent from the dictionary.
        var products = (await _productService.GetProductsByIdsAsync(productIds)).ToDictionary(product => product.Id);

        //prepare list model
        var model = await new OttoProductListModel().PrepareToGridAsync(searchModel, rows, () =>
        {
            // GetValueOrDefault passes null for a row whose shop product is gone, so the factory
            // receives a null product for it; rows, already paged by the service, also supply the
            // paging data of the grid.
            return rows.SelectAwait(async row => await _modelFactory.PrepareProductModelAsync(row, products.GetValueOrDefault(row.ProductId)));
        });

        return Json(model);
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> UploadSelected(ICollection<int> selectedIds)
    {
        // Null and empty selections get the same nothing-selected reply.
        if (selectedIds is null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _ottoManager.UploadProductsNowAsync(selectedIds.ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Upload.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> RefreshSelected(ICollection<int> selectedIds)
    {
        if (selectedIds is null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _ottoManager.RefreshStatusNowAsync(selectedIds.ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Refresh.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> SyncSelected(ICollection<int> selectedIds)
    {
        if (selectedIds is null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _ottoManager.SyncPriceQuantityNowAsync(selectedIds.ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Sync.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> RemoveSelected(ICollection<int> selectedIds)
    {
        if (selectedIds is null || !selectedIds.Any())
            return await NothingSelectedAsync();

        var result = await _ottoManager.RemoveProductsAsync(selectedIds.ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Delete.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> RetryFailed(int accountId)
    {
        // count is the number of rows whose upload errors were reset for this account, and it
        // fills placeholder {0} of the localized text, so 3 puts 3 into the message.
        var count = await _ottoProductService.ResetUploadErrorsAsync(accountId);
        var text = await _localizationService.GetResourceAsync("ZENDATRA.Otto.Product.FailedRetried");

        return Json(new { success = true, message = string.Format(text, count) });
    }

    /// <summary>
    /// Adds products to this Otto account from the shop catalogue via a search popup
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> ProductAddPopup(int accountId)
    {
        var model = new AddProductSearchModel { AccountId = accountId };
        // Uses the popup page size, not the one of the main grid.
        model.SetPopupGridPageSize();

        await _baseAdminModelFactory.PrepareCategoriesAsync(model.AvailableCategories);

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoProduct/AddProductPopup.cshtml", model);
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> ProductAddPopupList(AddProductSearchModel searchModel)
    {
        // account may be null; the search still runs, with store id 0 and no product marked as
        // already on Otto.
        var account = await _accountService.GetAccountByIdAsync(searchModel.AccountId);

        //search the shop products, including hidden ones
        var products = await _productService.SearchProductsAsync(pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize,
            categoryIds: searchModel.SearchCategoryId <= 0 ? null : new List<int> { searchModel.SearchCategoryId },
            storeId: account?.StoreId ?? 0,
            productType: ProductTypeFilter,
            keywords: searchModel.SearchProductName,
            showHidden: true);

        //find the shop products that are already part of this account - they cannot be added again
        var productIdsOnOtto = new HashSet<int>();
        // Each listed product costs one lookup of its Otto rows, and a product counts as on Otto
        // if any row of this account has a status other than Removed or Skipped; for example, rows
        // with Removed and Pending mark it, while rows that are all Removed or Skipped let it be
        // added again.
        if (account is not null)
            foreach (var product in products)
                if ((await _ottoProductService.GetOttoProductsByProductAsync(product.Id, account.Id)).Any(row => row.Status is not OttoProductStatus.Removed and not OttoProductStatus.Skipped))
                    productIdsOnOtto.Add(product.Id);

        //prepare list model
        var model = new AddProductListModel().PrepareToGrid(searchModel, products, () =>
        {
            // products is already the paged search result, so only the current page is projected
            // and the same list supplies the paging data.
            return products.Select(product => new AddProductModel
            {
                Id = product.Id,
                Name = product.Name,
                Sku = product.Sku,
                Gtin = product.Gtin,
                Published = product.Published,
                IsOnOtto = productIdsOnOtto.Contains(product.Id)
            });
        });

        return Json(model);
    }

    /// <summary>
    /// FormValueRequired limits this overload to posts whose form carries a "save" value; the other
    /// ProductAddPopup is the GET that opens the popup.
    /// </summary>
    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS), FormValueRequired("save")]
    public virtual async Task<IActionResult> ProductAddPopup(AddProductsToOttoModel model)
    {
        // A null selection becomes an empty list, so the manager is always called and the popup
        // reopens with a result text even when nothing was chosen.
        var (queued, errors) = await _ottoManager.EnqueueProductsAsync(model.AccountId, model.SelectedProductIds ?? new List<int>());

        // ViewBag carries the outcome to the same popup view that is rendered below.
        ViewBag.RefreshPage = true;
        // Placeholder {0} receives the queued count and {1} the number of errors, for example 4
        // queued and 1 error.
        ViewBag.ResultText = string.Format(await _localizationService.GetResourceAsync("ZENDATRA.Otto.Product.Add.SuccessText"), queued, errors.Count);
        ViewBag.Errors = errors;

        // A new search model is built instead of reusing the posted one, so the popup reopens with
        // default filters for the same account.
        var searchModel = new AddProductSearchModel { AccountId = model.AccountId };
        searchModel.SetPopupGridPageSize();

        await _baseAdminModelFactory.PrepareCategoriesAsync(searchModel.AvailableCategories);

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoProduct/AddProductPopup.cshtml", searchModel);
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> AddProduct(int accountId, int productId)
    {
        var (queued, errors) = await _ottoManager.EnqueueProductsAsync(accountId, new List<int> { productId });
        // text stays empty when nothing was queued, and Trim then removes the leading line break
        // the join would leave before the first error.
        var text = queued > 0 ? await _localizationService.GetResourceAsync("ZENDATRA.Otto.Product.Add.Success") : string.Empty;
        if (errors.Any())
            text = (text + Environment.NewLine + string.Join(Environment.NewLine, errors)).Trim();

        // success is true whenever at least one product was queued, even if errors were also
        // reported.
        return Json(new { success = queued > 0, message = text });
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> UploadProduct(int accountId, int productId)
    {
        // Unlike the batch upload, this takes the account and shop product id and lets the manager
        // resolve the rows.
        var result = await _ottoManager.UploadProductNowAsync(accountId, productId);

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Upload.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> SyncProduct(int accountId, int productId)
    {
        // Every Otto row of this shop product in this account is synced; with no rows, the manager
        // gets an empty list and its result decides the reply.
        var rows = await _ottoProductService.GetOttoProductsByProductAsync(productId, accountId);
        var result = await _ottoManager.SyncPriceQuantityNowAsync(rows.Select(row => row.Id).ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Sync.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> RefreshProduct(int accountId, int productId)
    {
        // Same lookup as SyncProduct: all rows of the shop product in this account are refreshed.
        var rows = await _ottoProductService.GetOttoProductsByProductAsync(productId, accountId);
        var result = await _ottoManager.RefreshStatusNowAsync(rows.Select(row => row.Id).ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Refresh.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> RemoveProduct(int accountId, int productId)
    {
        // Removes every row of the shop product in this account, using the same manager method as
        // RemoveSelected.
        var rows = await _ottoProductService.GetOttoProductsByProductAsync(productId, accountId);
        var result = await _ottoManager.RemoveProductsAsync(rows.Select(row => row.Id).ToList());

        return await RunResultAsync(result, "ZENDATRA.Otto.Product.Delete.Success");
    }

    [HttpPost, CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> SetCategory(int accountId, int productId, string category)
    {
        // count is the number of rows the manager reports for the override, and a count of 0 is
        // answered as failure with its own message.
        var count = await _ottoManager.SetCategoryOverrideAsync(accountId, productId, category);
        if (count == 0)
            return Json(new { success = false, message = await _localizationService.GetResourceAsync("ZENDATRA.Otto.Product.CategorySet.NoRows") });

        return Json(new { success = true, message = await _localizationService.GetResourceAsync("ZENDATRA.Otto.Product.CategorySet.Success") });
    }

    #endregion
}
