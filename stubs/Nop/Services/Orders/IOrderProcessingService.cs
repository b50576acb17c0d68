// Stand-in for nopCommerce's Nop.Services.Orders.IOrderProcessingService: cancelling an order (called by the plug-in) and marking a shipment shipped (the host's admin action).
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Orders;

/// <summary>
/// Order processing service
/// </summary>
public partial interface IOrderProcessingService
{
    /// <summary>
    /// Cancels an order: sets the status Cancelled, returns the stock, adds a note and publishes OrderStatusChangedEvent
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="notifyCustomer">Whether to notify the customer (the stand-in sends no e-mail)</param>
    Task CancelOrderAsync(Order order, bool notifyCustomer);

    /// <summary>
    /// Marks a shipment shipped: sets its shipped date, the order's shipping status, adds a note and publishes ShipmentSentEvent
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <param name="notifyCustomer">Whether to notify the customer (the stand-in sends no e-mail)</param>
    Task ShipAsync(Shipment shipment, bool notifyCustomer);
}
