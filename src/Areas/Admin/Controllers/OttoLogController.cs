/*
 * Admin pages for browsing and removing log entries written by the Otto marketplace plugin. List
 * renders the search page, with its dropdowns filled by PrepareSearchModelAsync, and the grid on
 * that page posts its filters to LogList. LogList converts the date range to UTC, fetches one page
 * from OttoLogService, and loads the orders, products, accounts and stores that the rows refer to
 * in bulk, so each row is built from dictionaries instead of separate queries. View shows a single
 * entry including its details, while Delete, DeleteSelected and ClearAll remove one, several or
 * all entries. Every public action requires the plugin-management permission.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Factories;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Models.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Controllers;

/// <summary>
/// Otto log admin controller
/// </summary>
public class OttoLogController : BaseAdminController
{
    #region Fields
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IOrderService _orderService;
    protected readonly IProductService _productService;
    protected readonly IStoreService _storeService;
    protected readonly OttoAccountService _accountService;
    protected readonly OttoLogService _logService;
    #endregion

    #region Ctor
    public OttoLogController(
        IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IOrderService orderService,
        IProductService productService,
        IStoreService storeService,
        OttoAccountService accountService,
        OttoLogService logService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _orderService = orderService;
        _productService = productService;
        _storeService = storeService;
        _accountService = accountService;
        _logService = logService;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Fills the filter dropdowns. Each list starts with an "All" item whose value is "0", and
    /// LogList only forwards filter values greater than zero, so choosing "All" means no filter.
    /// </summary>
    protected async Task PrepareSearchModelAsync(LogSearchModel searchModel)
    {
        var allText = await _localizationService.GetResourceAsync("Admin.Common.All");

        searchModel.SetGridPageSize();

        searchModel.AvailableAccounts.Add(new SelectListItem(allText, "0"));
        // Accounts are listed under the same display name that View shows, with the account id as
        // the value.
        foreach (var account in await _accountService.GetAllAccountsAsync(false))
        {
            searchModel.AvailableAccounts.Add(new SelectListItem(OttoModelFactory.GetAccountDisplayName(account), account.Id.ToString()));
        }

        // OttoLogType.Product only supplies the enum type whose values are listed. Passing false
        // keeps Product from being marked as selected, and the items are copied into plain
        // SelectListItems.
        searchModel.AvailableLogTypes = (await OttoLogType.Product.ToSelectListAsync(false)).Select(item => new SelectListItem
        {
            Text = item.Text,
            Value = item.Value
        }).ToList();
        // The "All" entry is inserted at index 0 after the list is built so that it appears first.
        searchModel.AvailableLogTypes.Insert(0, new SelectListItem(allText, "0"));

        // Built the same way as the log types: Success only selects the enum type, and "All" is
        // inserted first.
        searchModel.AvailableLogLevels = (await OttoLogLevel.Success.ToSelectListAsync(false)).Select(item => new SelectListItem
        {
            Text = item.Text,
            Value = item.Value
        }).ToList();
        searchModel.AvailableLogLevels.Insert(0, new SelectListItem(allText, "0"));
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List(int? orderId = null, int? productId = null)
    {
        // A missing, zero or negative id becomes null, because a null compared with "> 0" is
        // false. A link such as List?orderId=15 opens the page already filtered to that order,
        // while orderId=0 shows everything.
        var model = new LogSearchModel
        {
            OrderId = orderId > 0 ? orderId : null,
            ProductId = productId > 0 ? productId : null
        };

        await PrepareSearchModelAsync(model);

        return View("/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoLogs/List.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> LogList(LogSearchModel searchModel)
    {
        // The date pickers work in the admin user's time zone, so both bounds are converted to UTC
        // before the search.
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();
        var createdFrom = searchModel.CreatedFrom.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedFrom.Value, timeZone) : (DateTime?)null;
        // One day is added to the upper bound so that a date-only pick covers the rest of that
        // day. For example, choosing 10 March as "to" gives a bound of 11 March at local midnight,
        // expressed in UTC.
        var createdTo = searchModel.CreatedTo.HasValue
            ? _dateTimeHelper.ConvertToUtcTime(searchModel.CreatedTo.Value, timeZone).AddDays(1)
            : (DateTime?)null;

        // The grid's Page is 1-based and the service takes a 0-based page index, so page 3 is
        // requested as index 2.
        var logItems = await _logService.SearchAsync(
            createdFrom,
            createdTo,
            searchModel.AccountId > 0 ? searchModel.AccountId : null,
            searchModel.LogTypeId > 0 ? searchModel.LogTypeId : null,
            searchModel.LogLevelId > 0 ? searchModel.LogLevelId : null,
            searchModel.OrderId > 0 ? searchModel.OrderId : null,
            searchModel.ProductId > 0 ? searchModel.ProductId : null,
            searchModel.SearchText,
            searchModel.Page - 1,
            searchModel.PageSize);

        // Only the distinct, positive order ids on the current page are loaded, in one call, and
        // keyed by id for row lookup. Rows with no order (id 0) add nothing.
        var orders = (await _orderService.GetOrdersByIdsAsync(logItems.Where(item => item.OrderId > 0).Select(item => item.OrderId).Distinct().ToArray()))
            .ToDictionary(order => order.Id);

        // Same pattern for products: one batch call for the distinct positive product ids on this
        // page.
        var products = (await _productService.GetProductsByIdsAsync(logItems.Where(item => item.ProductId > 0).Select(item => item.ProductId).Distinct().ToArray()))
            .ToDictionary(product => product.Id);

        // All accounts and stores are loaded and mapped from id to Name. Grid rows therefore show
        // the raw account name, while View uses GetAccountDisplayName.
        var accounts = (await _accountService.GetAllAccountsAsync(false)).ToDictionary(account => account.Id, account => account.Name);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);

        // PrepareToGridAsync takes the paged list for paging totals and a factory that builds the
        // rows. GetValueOrDefault returns null for an id with no match. When the order or product
        // can't be found but its id is positive, the row shows the id instead, for example "15" or
        // "#42". Timestamps are converted back from UTC to the user's time.
        var model = await new LogListModel().PrepareToGridAsync(searchModel, logItems, () =>
            logItems.SelectAwait(async logItem => new LogModel
            {
                Id = logItem.Id,
                AccountName = accounts.GetValueOrDefault(logItem.AccountId),
                StoreName = stores.GetValueOrDefault(logItem.StoreId),
                LogTypeId = logItem.LogTypeId,
                LogType = await _localizationService.GetLocalizedEnumAsync(logItem.LogType),
                LogLevelId = logItem.LogLevelId,
                LogLevel = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
                OrderId = logItem.OrderId,
                CustomOrderNumber = orders.GetValueOrDefault(logItem.OrderId)?.CustomOrderNumber ?? (logItem.OrderId > 0 ? logItem.OrderId.ToString() : null),
                ProductId = logItem.ProductId,
                ProductName = products.GetValueOrDefault(logItem.ProductId)?.Name ?? (logItem.ProductId > 0 ? $"#{logItem.ProductId}" : null),
                Sku = logItem.Sku,
                Message = logItem.Message,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc)
            }));

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> View(int id)
    {
        // An unknown id sends the user back to the list instead of returning an error.
        var logItem = await _logService.GetByIdAsync(id);
        if (logItem == null)
            return RedirectToAction("List");

        // Each related record is fetched only when its id is positive, so an id of 0 leaves that
        // name null without making a lookup.
        var order = logItem.OrderId > 0 ? await _orderService.GetOrderByIdAsync(logItem.OrderId) : null;
        var product = logItem.ProductId > 0 ? await _productService.GetProductByIdAsync(logItem.ProductId) : null;
        var account = logItem.AccountId > 0 ? await _accountService.GetAccountByIdAsync(logItem.AccountId) : null;
        var store = logItem.StoreId > 0 ? await _storeService.GetStoreByIdAsync(logItem.StoreId) : null;

        // Unlike the grid rows, this model includes Details, and the order number and product name
        // fall back to the id in the same way.
        var model = new LogModel
        {
            Id = logItem.Id,
            AccountName = account == null ? null : OttoModelFactory.GetAccountDisplayName(account),
            StoreName = store?.Name,
            LogTypeId = logItem.LogTypeId,
            LogType = await _localizationService.GetLocalizedEnumAsync(logItem.LogType),
            LogLevelId = logItem.LogLevelId,
            LogLevel = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
            OrderId = logItem.OrderId,
            CustomOrderNumber = order?.CustomOrderNumber ?? (logItem.OrderId > 0 ? logItem.OrderId.ToString() : null),
            ProductId = logItem.ProductId,
            ProductName = product?.Name ?? (logItem.ProductId > 0 ? $"#{logItem.ProductId}" : null),
            Sku = logItem.Sku,
            Message = logItem.Message,
            Details = logItem.Details,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc)
        };

        return View("/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoLogs/View.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        // A missing id is ignored silently. The success notification appears only when an entry
        // was actually deleted, and the redirect happens in both cases.
        var logItem = await _logService.GetByIdAsync(id);
        if (logItem != null)
        {
            await _logService.DeleteAsync(logItem);
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Deleted"));
        }

        return RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
    {
        // A null or empty selection returns 204 with no body, without the JSON result the grid
        // gets after a deletion.
        if (selectedIds == null || !selectedIds.Any())
            return NoContent();

        // All selected ids go to the service in a single call.
        await _logService.DeleteAsync(selectedIds.ToArray());

        return Json(new { Result = true });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ClearAll()
    {
        // Removes every log entry, regardless of the current filters.
        await _logService.ClearAsync();
        return Json(new { Result = true });
    }
    #endregion
}
