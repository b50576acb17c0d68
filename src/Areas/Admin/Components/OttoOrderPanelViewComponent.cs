/*
 * Shows Otto import details on the admin order details page, but only for orders that have an Otto
 * order record. It returns empty content unless the widget zone, a saved order model, the
 * ManageOrders permission and that record all check out. The panel model is built from the record,
 * its account, the record's line items and the nop shipments of the order, whose Otto data is read
 * from generic attributes. Every UTC timestamp goes through ToUserTimeAsync. A second permission,
 * ManageIntegration, decides whether the panel allows editing and sending shipments.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Components;

/// <summary>
/// Shows the Otto order panel on the nop order details page.
/// </summary>
public class OttoOrderPanelViewComponent : NopViewComponent
{
    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILocalizationService _localizationService;
    protected readonly IPermissionService _permissionService;
    protected readonly IShipmentService _shipmentService;
    protected readonly IWorkContext _workContext;

    protected readonly OttoAccountService _accountService;
    protected readonly OttoLogService _logService;
    protected readonly OttoOrderService _ottoOrderService;

    public OttoOrderPanelViewComponent(
        IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService,
        IPermissionService permissionService,
        IShipmentService shipmentService,
        IWorkContext workContext,
        OttoAccountService accountService,
        OttoLogService logService,
        OttoOrderService ottoOrderService)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _permissionService = permissionService;
        _shipmentService = shipmentService;
        _workContext = workContext;
        _accountService = accountService;
        _logService = logService;
        _ottoOrderService = ottoOrderService;
    }

    /// <summary>
    /// Null passes through as null, so optional timestamps need no check at each call site, and a
    /// stored value is always treated as UTC before conversion.
    /// </summary>
    protected async Task<DateTime?> ToUserTimeAsync(DateTime? utc)
    {
        return utc.HasValue
            ? await _dateTimeHelper.ConvertToUserTimeAsync(utc.Value, DateTimeKind.Utc)
            : null;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        if (!widgetZone.Equals(AdminWidgetZones.OrderDetailsBlock) || additionalData is not OrderModel { Id: not 0 } orderModel)
            return Content(string.Empty);

        if (!await _permissionService.AuthorizeAsync(OttoPermissions.ManageOrders))
            return Content(string.Empty);

        // The lookup uses the nop order id, and an order without a record hides the panel.
        var record = await _ottoOrderService.GetByOrderIdAsync(orderModel.Id);
        
        if (record == null)
            return Content(string.Empty);

        // The account may not be found, so the model reads it with null-conditionals: AccountName
        // becomes null, UseSandbox becomes false and CanSendShipments becomes false.
        var account = await _accountService.GetAccountByIdAsync(record.AccountId);
        // ManageOrders alone lets a user see the panel, and this extra check controls editing.
        var canEdit = await _permissionService.AuthorizeAsync(OttoPermissions.ManageIntegration);

        // NextShipmentAttemptOn is filled only for the Failed status, so a stored retry time is
        // hidden otherwise. CanSendShipments needs edit rights, an account that uploads shipments
        // and a status other than Sent. For example, edit rights, UploadShipments true and status
        // Failed give true, while status Sent gives false.
        var model = new OrderPanelModel
        {
            Id = record.Id,
            OrderId = record.OrderId,
            AccountName = account?.Name,
            UseSandbox = account?.UseSandbox ?? false,
            OrderNumber = record.OrderNumber,
            SalesOrderId = record.SalesOrderId,
            OttoStatus = record.OttoStatus,
            PaymentMethod = record.PaymentMethod,
            OrderDate = await ToUserTimeAsync(record.OrderDateUtc),
            ImportStatusId = record.ImportStatusId,
            ImportStatus = await _localizationService.GetLocalizedEnumAsync(record.ImportStatus),
            ShipmentStatusId = record.ShipmentStatusId,
            ShipmentStatus = await _localizationService.GetLocalizedEnumAsync(record.ShipmentStatus),
            NextShipmentAttemptOn = record.ShipmentStatus == OttoShipmentStatus.Failed ? await ToUserTimeAsync(record.NextShipmentAttemptOnUtc) : null,
            LastError = record.LastError,
            PiiDeletedOn = await ToUserTimeAsync(record.PiiDeletedOnUtc),
            CanEdit = canEdit,
            CanSendShipments = canEdit && (account?.UploadShipments ?? false) && record.ShipmentStatus != OttoShipmentStatus.Sent,
            LogCount = await _logService.CountByOrderAsync(record.OrderId)
        };

        // Items are fetched by the Otto record id, not the nop order id, and the cancellation
        // timestamp is reduced to a yes/no flag.
        foreach (var item in await _ottoOrderService.GetItemsAsync(record.Id))
        {
            model.Positions.Add(new OrderPanelPositionModel
            {
                PositionItemId = item.PositionItemId,
                Sku = item.Sku,
                Ean = item.Ean,
                FulfillmentStatus = item.FulfillmentStatus,
                GrossPrice = item.GrossPrice,
                ShipmentId = item.ShipmentId,
                SentOn = await ToUserTimeAsync(item.SentOnUtc),
                CancelledOn = await ToUserTimeAsync(item.CancelledOnUtc),
                CancellationSent = item.CancellationSentUtc.HasValue
            });
        }

        // Shipments are fetched by the nop order id and listed by ascending Id, so their order on
        // the panel stays the same between loads.
        var shipments = await _shipmentService.GetShipmentsByOrderIdAsync(record.OrderId);
        foreach (var shipment in shipments.OrderBy(shipment => shipment.Id))
        {
            // The Otto shipment id, sent marker and return tracking number are generic attributes
            // read as strings, so an attribute that was never set shows as empty.
            model.Shipments.Add(new OrderPanelShipmentModel
            {
                Id = shipment.Id,
                TrackingNumber = shipment.TrackingNumber,
                ShippedDate = await ToUserTimeAsync(shipment.ShippedDateUtc),
                OttoShipmentId = await _genericAttributeService.GetAttributeAsync<string>(shipment, OttoDefaults.ShipmentIdAttribute),
                SentToOtto = await _genericAttributeService.GetAttributeAsync<string>(shipment, OttoDefaults.ShipmentSentAttribute),
                ReturnTrackingNumber = await _genericAttributeService.GetAttributeAsync<string>(shipment, OttoDefaults.ReturnTrackingNumberAttribute)
            });
        }

        // This per-customer flag is separate from the category panel's flag and defaults to false
        // when unset.
        ViewBag.HideBlock = await _genericAttributeService.GetAttributeAsync<bool>(
            await _workContext.GetCurrentCustomerAsync(),
            OttoDefaults.HideOrderBlock);

        return View("~/Plugins/Marketplace.Otto/Areas/Admin/Views/Orders/Panel.cshtml", model);
    }
}
