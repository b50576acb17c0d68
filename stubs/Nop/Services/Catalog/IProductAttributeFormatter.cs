// Stand-in for nopCommerce's Nop.Services.Catalog.IProductAttributeFormatter: the readable text of an attributes XML, as stored in an order item's attribute description.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute formatter
/// </summary>
public partial interface IProductAttributeFormatter
{
    /// <summary>Formats the attributes of an attributes XML</summary>
    /// <param name="product">Product</param>
    /// <param name="attributesXml">Attributes XML</param>
    /// <param name="customer">Customer</param>
    /// <param name="store">Store</param>
    /// <param name="separator">Separator between attributes</param>
    /// <param name="htmlEncode">Whether to HTML-encode names</param>
    /// <param name="renderPrices">Whether to show the price adjustments</param>
    /// <param name="renderProductAttributes">Whether to render product attributes</param>
    /// <param name="renderGiftCardAttributes">Whether to render gift card attributes (the stand-in has none)</param>
    /// <param name="allowHyperlinks">Whether to allow hyperlinks (the stand-in writes none)</param>
    Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, Store store,
        string separator = "<br />", bool htmlEncode = true, bool renderPrices = true,
        bool renderProductAttributes = true, bool renderGiftCardAttributes = true, bool allowHyperlinks = true);
}
