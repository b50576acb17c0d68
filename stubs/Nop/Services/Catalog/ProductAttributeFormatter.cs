// Stand-in for nopCommerce's Nop.Services.Catalog.ProductAttributeFormatter: "Attribute: Value [+adjustment]" lines.
using System.Globalization;
using System.Net;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute formatter
/// </summary>
public partial class ProductAttributeFormatter : IProductAttributeFormatter
{
    #region Fields

    protected readonly IProductAttributeParser _productAttributeParser;
    protected readonly IProductAttributeService _productAttributeService;

    #endregion

    #region Ctor

    public ProductAttributeFormatter(IProductAttributeParser productAttributeParser,
        IProductAttributeService productAttributeService)
    {
        _productAttributeParser = productAttributeParser;
        _productAttributeService = productAttributeService;
    }

    #endregion

    #region Methods

    /// <summary>Formats the attributes of an attributes XML</summary>
    public virtual async Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, Store store,
        string separator = "<br />", bool htmlEncode = true, bool renderPrices = true,
        bool renderProductAttributes = true, bool renderGiftCardAttributes = true, bool allowHyperlinks = true)
    {
        if (!renderProductAttributes || string.IsNullOrWhiteSpace(attributesXml))
            return string.Empty;

        var lines = new List<string>();
        // Only values found by identifier give a line, so text typed into text-box attributes is
        // not shown, unlike nopCommerce, which renders it.
        foreach (var value in await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml))
        {
            var mapping = await _productAttributeService.GetProductAttributeMappingByIdAsync(value.ProductAttributeMappingId);
            var attribute = mapping is null ? null : await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId);
            if (attribute is null)
                continue;

            var line = $"{Encode(attribute.Name, htmlEncode)}: {Encode(value.Name, htmlEncode)}";

            // Adjustments are written as invariant numbers with no currency or tax (2.5 gives "
            // [+2.50]", a 10 percent value gives " [+10%]"), unlike nopCommerce, which formats
            // fixed amounts with its price formatter.
            if (renderPrices && value.PriceAdjustment != decimal.Zero)
            {
                var adjustment = value.PriceAdjustmentUsePercentage
                    ? $"{value.PriceAdjustment.ToString("+0.##;-0.##", CultureInfo.InvariantCulture)}%"
                    : value.PriceAdjustment.ToString("+0.00;-0.00", CultureInfo.InvariantCulture);
                line += $" [{adjustment}]";
            }

            lines.Add(line);
        }

        return string.Join(separator, lines);
    }

    #endregion

    #region Utilities

    /// <summary>HTML-encodes the text when asked</summary>
    protected static string Encode(string text, bool htmlEncode) => htmlEncode ? WebUtility.HtmlEncode(text ?? string.Empty) : text ?? string.Empty;

    #endregion
}
