// Stand-in for nopCommerce's Nop.Services.Tax.ITaxService: a product's price with or without tax, and its rate.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Tax;

/// <summary>
/// Tax service
/// </summary>
public partial interface ITaxService
{
    /// <summary>Gets the price of a product with or without tax, and the tax rate (percent)</summary>
    /// <param name="product">Product</param>
    /// <param name="price">Price (without tax)</param>
    /// <param name="includingTax">Whether to add the tax</param>
    /// <param name="customer">Customer (a tax exempt customer pays no tax)</param>
    Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer);
}
