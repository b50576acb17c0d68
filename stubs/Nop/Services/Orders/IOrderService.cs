// Stand-in for nopCommerce's Nop.Services.Orders.IOrderService: the order look-ups and writes the plug-in calls, and the order items the host's order page and shipment action read.
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Order service
/// </summary>
public partial interface IOrderService
{
    /// <summary>Gets an order by identifier, or null</summary>
    Task<Order> GetOrderByIdAsync(int orderId);

    /// <summary>Gets orders by identifiers</summary>
    Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds);

    /// <summary>Inserts an order</summary>
    Task InsertOrderAsync(Order order);

    /// <summary>Updates an order</summary>
    Task UpdateOrderAsync(Order order);

    /// <summary>Gets the items of an order</summary>
    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);

    /// <summary>Inserts an order item</summary>
    Task InsertOrderItemAsync(OrderItem orderItem);

    /// <summary>Inserts an order note</summary>
    Task InsertOrderNoteAsync(OrderNote orderNote);
}
