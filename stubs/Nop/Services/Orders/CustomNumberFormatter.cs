// Stand-in for nopCommerce's Nop.Services.Orders.CustomNumberFormatter: the custom order number is the order's identifier (the shop's default number mask).
using System.Globalization;
using Nop.Core.Domain.Orders;

namespace Nop.Services.Orders;

/// <summary>
/// Custom number formatter
/// </summary>
public partial class CustomNumberFormatter : ICustomNumberFormatter
{
    /// <summary>Generates the custom number of an order (the order must be inserted)</summary>
    public virtual string GenerateOrderCustomNumber(Order order)
    {
        ArgumentNullException.ThrowIfNull(order);

        return order.Id.ToString(CultureInfo.InvariantCulture);
    }
}
