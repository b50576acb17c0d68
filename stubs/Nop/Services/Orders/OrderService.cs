// Stand-in for nopCommerce's Nop.Services.Orders.OrderService: IOrderService over the Order tables.
using LinqToDB;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders;

/// <summary>
/// Order service
/// </summary>
public partial class OrderService : IOrderService
{
    #region Fields

    protected readonly IRepository<Order> _orderRepository;
    protected readonly IRepository<OrderItem> _orderItemRepository;
    protected readonly IRepository<OrderNote> _orderNoteRepository;

    #endregion

    #region Ctor

    public OrderService(IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository,
        IRepository<OrderNote> orderNoteRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _orderNoteRepository = orderNoteRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets an order by identifier, or null</summary>
    public virtual async Task<Order> GetOrderByIdAsync(int orderId)
    {
        return orderId > 0 ? await _orderRepository.GetByIdAsync(orderId) : null;
    }

    /// <summary>Gets orders by identifiers</summary>
    public virtual async Task<IList<Order>> GetOrdersByIdsAsync(int[] orderIds)
    {
        if (orderIds is null || orderIds.Length == 0)
            return new List<Order>();

        return await _orderRepository.GetByIdsAsync(orderIds);
    }

    /// <summary>Inserts an order</summary>
    public virtual async Task InsertOrderAsync(Order order)
    {
        await _orderRepository.InsertAsync(order);
    }

    /// <summary>Updates an order</summary>
    public virtual async Task UpdateOrderAsync(Order order)
    {
        await _orderRepository.UpdateAsync(order);
    }

    /// <summary>Gets the items of an order</summary>
    public virtual async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId)
    {
        if (orderId <= 0)
            return new List<OrderItem>();

        // This stub takes only the order id, whereas nopCommerce's GetOrderItemsAsync also takes
        // optional filters for returnable items, ship-enabled items and vendor; here every item of
        // the order comes back, ordered by its Id.
        return await _orderItemRepository.Table
            .Where(item => item.OrderId == orderId)
            .OrderBy(item => item.Id)
            .ToListAsync();
    }

    /// <summary>Inserts an order item</summary>
    public virtual async Task InsertOrderItemAsync(OrderItem orderItem)
    {
        await _orderItemRepository.InsertAsync(orderItem);
    }

    /// <summary>Inserts an order note</summary>
    public virtual async Task InsertOrderNoteAsync(OrderNote orderNote)
    {
        await _orderNoteRepository.InsertAsync(orderNote);
    }

    #endregion
}
