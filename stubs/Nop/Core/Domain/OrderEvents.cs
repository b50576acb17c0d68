// Stand-in for nopCommerce's order events in Nop.Core.Domain.Orders: published when an order is placed, paid or changes status.
namespace Nop.Core.Domain.Orders;

/// <summary>
/// Order placed event
/// </summary>
public partial class OrderPlacedEvent
{
    /// <summary>Initializes the event</summary>
    /// <param name="order">Order</param>
    public OrderPlacedEvent(Order order)
    {
        Order = order;
    }

    /// <summary>Gets the order</summary>
    public Order Order { get; }
}

/// <summary>
/// Order paid event
/// </summary>
public partial class OrderPaidEvent
{
    /// <summary>Initializes the event</summary>
    /// <param name="order">Order</param>
    public OrderPaidEvent(Order order)
    {
        Order = order;
    }

    /// <summary>Gets the order</summary>
    public Order Order { get; }
}

/// <summary>
/// Order status changed event
/// </summary>
public partial class OrderStatusChangedEvent
{
    /// <summary>Initializes the event</summary>
    /// <param name="order">Order (with the new status)</param>
    /// <param name="previousOrderStatus">The status before the change</param>
    public OrderStatusChangedEvent(Order order, OrderStatus previousOrderStatus)
    {
        Order = order;
        PreviousOrderStatus = previousOrderStatus;
    }

    /// <summary>Gets the order</summary>
    public Order Order { get; }

    /// <summary>Gets the status before the change</summary>
    public OrderStatus PreviousOrderStatus { get; }
}
