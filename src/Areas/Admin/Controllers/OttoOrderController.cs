/*
 * Serves the admin grid of imported marketplace order records and the JSON actions that act on
 * them. List builds the search page, whose filter dropdowns each start with an "all" entry of
 * value 0. The grid posts that search model to OrderList, which turns 0 filters into null,
 * converts the date range to UTC, and joins each record with accounts, stores and shop orders
 * loaded up front into dictionaries. The remaining actions take record, shop-order or shipment
 * ids, hand the work to OttoManager, and reply with a success flag and a localized message.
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
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Services.Plugins;
using Nop.Services.Extensions;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Controllers;

public class OttoOrderController : BaseAdminController
{
    #region Fields

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly IOrderService _orderService;
    protected readonly IShipmentService _shipmentService;
    protected readonly IStoreService _storeService;
    protected readonly OttoAccountService _accountService;
    protected readonly OttoManager _ottoManager;
    protected readonly OttoModelFactory _modelFactory;
    protected readonly OttoOrderService _ottoOrderService;

    #endregion

    #region Ctor

    public OttoOrderController(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        IOrderService orderService,
        IShipmentService shipmentService,
        IStoreService storeService,
        OttoAccountService accountService,
        OttoManager ottoManager,
        OttoModelFactory modelFactory,
        OttoOrderService ottoOrderService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _orderService = orderService;
        _shipmentService = shipmentService;
        _storeService = storeService;
        _accountService = accountService;
        _ottoManager = ottoManager;
        _modelFactory = modelFactory;
        _ottoOrderService = ottoOrderService;
    }

    #endregion

    #region Methods

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> List()
    {
        // One localized label serves as the value-0 first entry of all three filters, which
        // OrderList reads as "no filter".
        var all = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Admin.Filter.AllFilter");

        var model = new OttoOrderSearchModel();
        model.SetGridPageSize();

        model.AvailableAccounts.Add(new SelectListItem(all, "0"));
        foreach (var account in await _accountService.GetAllAccountsAsync(false))
            model.AvailableAccounts.Add(new SelectListItem(OttoModelFactory.GetAccountDisplayName(account), account.Id.ToString()));

        // The Imported value only selects the enum type, and every value of that enum is listed.
        // The items are copied into a new list so that the "all" entry can be inserted at the
        // front.
        model.AvailableImportStatuses = (await OttoOrderImportStatus.Imported.ToSelectListAsync(false))
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableImportStatuses.Insert(0, new SelectListItem(all, "0"));

        // The None status is removed, so it is never offered as a shipment-status filter.
        model.AvailableShipmentStatuses = (await OttoShipmentStatus.Pending.ToSelectListAsync(false))
            .Where(item => item.Value != ((int)OttoShipmentStatus.None).ToString())
            .Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableShipmentStatuses.Insert(0, new SelectListItem(all, "0"));

        return View($"{Defaults.AreaName}/Views/Order/List.cshtml", model);
    }

    [HttpPost, CheckPermission("Configuration.ManagePlugins")]
    public async Task<IActionResult> OrderList(OttoOrderSearchModel searchModel)
    {
        // The admin's time zone is read once and used to treat the entered dates as local times
        // before they are converted to UTC.
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();

        // Ids of 0 or below become null, which means unfiltered. The grid's page is 1-based and
        // the service's index is 0-based, so page 1 becomes index 0. The upper date bound is moved
        // one day past the chosen end date, so choosing the same day for both bounds covers that
        // whole day.
        var records = await _ottoOrderService.SearchAsync(
            accountId: searchModel.AccountId > 0 ? searchModel.AccountId : null,
            importStatusId: searchModel.ImportStatusId > 0 ? searchModel.ImportStatusId : null,
            shipmentStatusId: searchModel.ShipmentStatusId > 0 ? searchModel.ShipmentStatusId : null,
            searchText: searchModel.SearchText,
            orderId: searchModel.OrderId is > 0 ? searchModel.OrderId : null,
            orderedFromUtc: searchModel.OrderedFrom is null ? null : _dateTimeHelper.ConvertToUtcTime((System.DateTime)searchModel.OrderedFrom, timeZone),
            orderedToUtc: searchModel.OrderedTo is null ? null : _dateTimeHelper.ConvertToUtcTime((System.DateTime)searchModel.OrderedTo, timeZone).AddDays(1),
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        // Accounts, stores and orders are each fetched once and indexed by id. The per-row mapping
        // below then looks them up in memory instead of querying per record. A missing entry
        // yields null.
        var accounts = (await _accountService.GetAllAccountsAsync(false))
            .ToDictionary(account => account.Id);

        var stores = (await _storeService.GetAllStoresAsync())
            .ToDictionary(store => store.Id, store => store.Name);

        // Only records linked to a shop order (OrderId > 0) are looked up. Distinct drops repeated
        // ids.
        var orderIds = records.Where(record => record.OrderId > 0).Select(record => record.OrderId).Distinct().ToArray();
        var orders = (await _orderService.GetOrdersByIdsAsync(orderIds)).ToDictionary(order => order.Id);

        // Grid preparation takes the page of records and a factory that maps each record to a row
        // model asynchronously.
        var model = await new OttoOrderListModel().PrepareToGridAsync(searchModel, records, () => records.SelectAwait(async record =>
        {
            // CustomOrderNumber falls back to the raw id when the linked order is not in the
            // dictionary, so OrderId 42 shows "42", and 0 shows nothing. NextShipmentAttemptOn is
            // shown only while the shipment status is Failed. All UTC timestamps are converted to
            // the admin's local time.
            var item = new OttoOrderModel
            {
                Id = record.Id,
                AccountId = record.AccountId,
                AccountName = accounts.GetValueOrDefault(record.AccountId)?.Name,
                OrderNumber = record.OrderNumber,
                SalesOrderId = record.SalesOrderId,
                OrderId = record.OrderId,
                CustomOrderNumber = orders.GetValueOrDefault(record.OrderId)?.CustomOrderNumber ??
                    (record.OrderId > 0 ? record.OrderId.ToString() : null),
                StoreName = stores.GetValueOrDefault(record.StoreId),
                OttoStatus = record.OttoStatus,
                PaymentMethod = record.PaymentMethod,
                OrderDate = record.OrderDateUtc.HasValue ? await _dateTimeHelper.ConvertToUserTimeAsync(record.OrderDateUtc.Value, DateTimeKind.Utc) : null,
                ImportStatusId = record.ImportStatusId,
                ImportStatus = await _localizationService.GetLocalizedEnumAsync(record.ImportStatus),
                ShipmentStatusId = record.ShipmentStatusId,
                ShipmentStatus = await _localizationService.GetLocalizedEnumAsync(record.ShipmentStatus),
                NextShipmentAttemptOn = record.NextShipmentAttemptOnUtc.HasValue && record.ShipmentStatus == OttoShipmentStatus.Failed
                    ? await _dateTimeHelper.ConvertToUserTimeAsync(record.NextShipmentAttemptOnUtc.Value, DateTimeKind.Utc) : null,
                LastError = record.LastError,
                UpdatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(record.UpdatedOnUtc, DateTimeKind.Utc)
            };
            return item;
        }));

        return Json(model);
    }

    [HttpPost, CheckPermission("Configuration.ManagePlugins")]
    public async Task<IActionResult> SendShipmentsSelected(ICollection<int> selectedIds)
    {
        // An empty or absent selection returns an error without calling the manager.
        if (selectedIds == null || !selectedIds.Any())
        {
            var errorMsg = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Orders.SelectOrders");
            return Json(new { success = false, message = errorMsg });
        }

        // The manager reports the outcome of the run. The model factory turns it into the message
        // text and the success flag, using the given resource key.
        var result = await _ottoManager.SendShipmentsNowAsync(selectedIds.ToList());
        var (message, success) = await _modelFactory.FormatRunResultAsync(result, "MelveVo.OttoMarketplace.Orders.SendShipments");

        return Json(new { success, message });
    }

    [HttpPost, CheckPermission("Configuration.ManagePlugins")]
    public async Task<IActionResult> RetryImportSelected(ICollection<int> selectedIds)
    {
        // Same empty-selection guard as for sending shipments.
        if (selectedIds == null || !selectedIds.Any())
        {
            var errorMsg = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Orders.SelectOrders");
            return Json(new { success = false, message = errorMsg });
        }

        // The count returned by the manager fills the placeholder in the localized text. This
        // action always reports success once the selection is non-empty.
        var count = await _ottoManager.RetryImportAsync(selectedIds.ToList());
        var message = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Orders.RetryQueued");

        return Json(new { success = true, message = string.Format(message, count) });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SendShipments(int orderId)
    {
        // The incoming id is a shop order id, not a record id. The matching record is looked up
        // first because the manager works on record ids.
        var record = await _ottoOrderService.GetByOrderIdAsync(orderId);
        if (record is null)
        {
            var errorMsg = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Orders.NotFound");
            return Json(new { success = false, message = errorMsg });
        }

        // The single record id is wrapped in a one-item collection so the same batch send used for
        // grid selections is reused. A different resource key from the batch action formats the
        // result.
        var result = await _ottoManager.SendShipmentsNowAsync([record.Id]);
        var (message, success) = await _modelFactory.FormatRunResultAsync(result, "MelveVo.OttoMarketplace.Orders.SendShipments.Result");

        return Json(new { success, message });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> SaveReturnTracking(int shipmentId, string number)
    {
        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
        // A missing shipment short-circuits to a null record, so an unknown shipment and a
        // shipment whose order has no record both return the same not-found reply.
        var record = shipment is null ? null : await _ottoOrderService.GetByOrderIdAsync(shipment.OrderId);
        if (record is null)
        {
            var errorMsg = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Orders.NotFound");
            return Json(new { success = false, message = errorMsg });
        }

        // The tracking number is passed to the manager unchanged. Success is reported whenever
        // this call returns without throwing.
        await _ottoManager.SaveReturnTrackingNumberAsync(shipment, number);
        var message = await _localizationService.GetResourceAsync("MelveVo.OttoMarketplace.Orders.ReturnTracking.Saved");

        return Json(new { success = true, message });
    }

    #endregion
}
