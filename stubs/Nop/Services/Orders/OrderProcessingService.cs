// Stand-in for nopCommerce's Nop.Services.Orders.OrderProcessingService: the order state changes the plug-in and the host's admin actions make, with the events nopCommerce publishes for them.
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Events;

namespace Nop.Services.Orders;

/// <summary>
/// Order processing service
/// </summary>
public partial class OrderProcessingService : IOrderProcessingService
{
    #region Fields

    protected readonly IEventPublisher _eventPublisher;
    protected readonly IOrderService _orderService;
    protected readonly IProductService _productService;
    protected readonly IRepository<Shipment> _shipmentRepository;
    protected readonly IRepository<ShipmentItem> _shipmentItemRepository;

    #endregion

    #region Ctor

    public OrderProcessingService(IEventPublisher eventPublisher,
        IOrderService orderService,
        IProductService productService,
        IRepository<Shipment> shipmentRepository,
        IRepository<ShipmentItem> shipmentItemRepository)
    {
        _eventPublisher = eventPublisher;
        _orderService = orderService;
        _productService = productService;
        _shipmentRepository = shipmentRepository;
        _shipmentItemRepository = shipmentItemRepository;
    }

    #endregion

    #region Utilities

    /// <summary>Adds an order note hidden from the customer</summary>
    protected virtual async Task AddOrderNoteAsync(Order order, string note)
    {
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = order.Id,
            Note = note,
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Cancels an order: sets the status Cancelled, returns the stock, adds a note and publishes OrderStatusChangedEvent
    /// </summary>
    public virtual async Task CancelOrderAsync(Order order, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(order);

        if (order.Deleted || order.OrderStatus == OrderStatus.Cancelled)
            throw new NopException("Cannot do cancel for order.");

        var previousStatus = order.OrderStatus;
        order.OrderStatus = OrderStatus.Cancelled;
        await _orderService.UpdateOrderAsync(order);

        await AddOrderNoteAsync(order, $"Order status has been changed to {OrderStatus.Cancelled}");
        await AddOrderNoteAsync(order, "Order has been cancelled");

        //return the stock of the items
        foreach (var orderItem in await _orderService.GetOrderItemsAsync(order.Id))
        {
            var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
            if (product is not null)
                await _productService.AdjustInventoryAsync(product, orderItem.Quantity, orderItem.AttributesXml,
                    $"The stock quantity has been increased by cancelling the order #{order.Id}");
        }

        await _eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, previousStatus));
    }

    /// <summary>
    /// Marks a shipment shipped: sets its shipped date, the order's shipping status, adds a note and publishes ShipmentSentEvent
    /// </summary>
    public virtual async Task ShipAsync(Shipment shipment, bool notifyCustomer)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId)
            ?? throw new NopException("Order cannot be loaded");

        if (shipment.ShippedDateUtc.HasValue)
            throw new NopException("This shipment is already shipped");

        shipment.ShippedDateUtc = DateTime.UtcNow;
        await _shipmentRepository.UpdateAsync(shipment);

        //the order is shipped when every item quantity is in shipped shipments
        var shippedQuantities = await (from item in _shipmentItemRepository.Table
                                       join shipped in _shipmentRepository.Table on item.ShipmentId equals shipped.Id
                                       where shipped.OrderId == order.Id && shipped.ShippedDateUtc != null
                                       group item by item.OrderItemId into byOrderItem
                                       select new { OrderItemId = byOrderItem.Key, Quantity = byOrderItem.Sum(item => item.Quantity) })
            .ToListAsync();
        var shippedByOrderItem = shippedQuantities.ToDictionary(item => item.OrderItemId, item => item.Quantity);
        // Every order item counts here, shippable or not, unlike nopCommerce, which skips items
        // whose product is not ship-enabled, so an order that also holds such an item stays
        // PartiallyShipped in this stub.
        var allShipped = (await _orderService.GetOrderItemsAsync(order.Id))
            .All(orderItem => shippedByOrderItem.GetValueOrDefault(orderItem.Id) >= orderItem.Quantity);

        order.ShippingStatus = allShipped ? ShippingStatus.Shipped : ShippingStatus.PartiallyShipped;
        await _orderService.UpdateOrderAsync(order);

        await AddOrderNoteAsync(order, $"Shipment #{shipment.Id} has been sent");

        await _eventPublisher.PublishAsync(new ShipmentSentEvent(shipment));
    }

    #endregion
}
