// Stand-in for nopCommerce's Nop.Services.Orders.ICustomNumberFormatter: the custom order number.
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Custom number formatter
/// </summary>
public partial interface ICustomNumberFormatter
{
    /// <summary>Generates the custom number of an order (the order must be inserted)</summary>
    string GenerateOrderCustomNumber(Order order);
}
