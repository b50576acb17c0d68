/*
 * Forwards shop events to the Otto integration. A sent shipment or a newly set tracking number
 * queues the shipment through OttoManager, and an order moving into Cancelled asks OttoManager to
 * cancel it on Otto. Deleting a product writes one warning per account that has listed or
 * submitted Otto rows for that product. Each handler catches its own exceptions and passes them to
 * LogErrorAsync, which also swallows logging failures, so an event never fails because of these
 * handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Represents plugin event consumers
/// </summary>
public class EventConsumers :
    IConsumer<ShipmentSentEvent>,
    IConsumer<ShipmentTrackingNumberSetEvent>,
    IConsumer<OrderStatusChangedEvent>,
    IConsumer<EntityDeletedEvent<Product>>
{
    #region Fields

    protected readonly ILogger _logger;
    protected readonly OttoAccountService _accountService;
    protected readonly OttoLogService _logService;
    protected readonly OttoManager _ottoManager;
    protected readonly OttoProductService _ottoProductService;

    #endregion

    #region Ctor

    public EventConsumers(ILogger logger,
        OttoAccountService accountService,
        OttoLogService logService,
        OttoManager ottoManager,
        OttoProductService ottoProductService)
    {
        _logger = logger;
        _accountService = accountService;
        _logService = logService;
        _ottoManager = ottoManager;
        _ottoProductService = ottoProductService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds the text as system name, then the message, then the exception's own message, and also
    /// passes the exception for its details.
    /// </summary>
    protected async Task LogErrorAsync(string message, Exception exception)
    {
        try
        {
            await _logger.ErrorAsync($"{OttoDefaults.SystemName}: {message}. {exception.Message}", exception);
        }
        catch { } //suppress exceptions; logging failures must not break the main flow
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle shipment sent event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(ShipmentSentEvent eventMessage)
    {
        try
        {
            // The tracking-number handler makes this same call, so one shipment can be queued
            // twice if both events fire for it.
            await _ottoManager.QueueShipmentAsync(eventMessage.Shipment);
        }
        catch (Exception ex)
        {
            // The null-conditional keeps this message from throwing when the event carries no
            // shipment.
            await LogErrorAsync($"ShipmentSentEvent handling for shipment {eventMessage.Shipment?.Id}", ex);
        }
    }

    /// <summary>
    /// Handle shipment tracking number set event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(ShipmentTrackingNumberSetEvent eventMessage)
    {
        try
        {
            await _ottoManager.QueueShipmentAsync(eventMessage.Shipment);
        }
        catch (Exception ex)
        {
            await LogErrorAsync($"ShipmentTrackingNumberSetEvent handling for shipment {eventMessage.Shipment?.Id}", ex);
        }
    }

    /// <summary>
    /// Handle order status changed event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        var order = eventMessage.Order;
        // Acts only on a transition into Cancelled. Pending to Cancelled proceeds, while Cancelled
        // to Cancelled or any move to another status returns early, so a cancellation is not sent
        // again.
        if (order == null || order.OrderStatus != OrderStatus.Cancelled || eventMessage.PreviousOrderStatus == OrderStatus.Cancelled)
            return;

        try
        {
            await _ottoManager.CancelOnOttoAsync(order);
        }
        catch (Exception ex)
        {
            await LogErrorAsync($"OrderStatusChangedEvent (cancel) handling for order {order.Id}", ex);
        }
    }

    /// <summary>
    /// Handle entity deleted event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage)
    {
        var product = eventMessage.Entity;
        if (product == null)
            return;

        try
        {
            var listedStatusIds = OttoProductService.GetListedStatusIds();
            // Keeps rows whose StatusId is among the listed status ids or whose Status is
            // Submitted, and drops all other rows.
            var ottoProducts = (await _ottoProductService.GetOttoProductsByProductAsync(product.Id))
                .Where(row => listedStatusIds.Contains(row.StatusId) || row.Status == OttoProductStatus.Submitted).ToList();
            // Two rows on account 1 and one on account 2 give two warnings, with counts 2 and 1.
            // Only the first row's SKU in each group is logged.
            foreach (var group in ottoProducts.GroupBy(row => row.AccountId))
            {
                var account = await _accountService.GetAccountByIdAsync(group.Key);
                await _logService.LogAsync(account, OttoLogType.ListingDelisted, OttoLogLevel.Warning,
                    $"Product '{product.Name}' was deleted in the shop; " +
                    $"{group.Count()} Otto listing(s) were removed from status tracking", null, 0, product.Id, group.First().Sku);
            }
        }
        catch (Exception ex)
        {
            // The failure is logged and not rethrown, so the product deletion itself still goes
            // ahead.
            await LogErrorAsync($"Product delete handling for product {product.Id}", ex);
        }
    }

    #endregion
}
