// Stand-in for nopCommerce's Nop.Services.Catalog.ProductAttributeParser: parses attributes XML of the form <Attributes><ProductAttribute ID="mappingId"><ProductAttributeValue><Value>valueId</Value></ProductAttributeValue></ProductAttribute></Attributes>.
using System.Xml.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute parser
/// </summary>
public partial class ProductAttributeParser : IProductAttributeParser
{
    #region Fields

    protected readonly IRepository<ProductAttributeValue> _productAttributeValueRepository;

    #endregion

    #region Ctor

    public ProductAttributeParser(IRepository<ProductAttributeValue> productAttributeValueRepository)
    {
        _productAttributeValueRepository = productAttributeValueRepository;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Reads the (mapping identifier, value text) pairs of an attributes XML; empty for empty or malformed XML
    /// </summary>
    protected internal static IList<(int MappingId, string Value)> ParseValues(string attributesXml)
    {
        var result = new List<(int, string)>();
        if (string.IsNullOrWhiteSpace(attributesXml))
            return result;

        XDocument document;
        try
        {
            document = XDocument.Parse(attributesXml);
        }
        catch (System.Xml.XmlException)
        {
            return result;
        }

        foreach (var attribute in document.Root?.Elements("ProductAttribute") ?? Enumerable.Empty<XElement>())
        {
            if (!int.TryParse((string)attribute.Attribute("ID"), out var mappingId))
                continue;

            foreach (var value in attribute.Elements("ProductAttributeValue").Elements("Value"))
                result.Add((mappingId, value.Value.Trim()));
        }

        return result;
    }

    /// <summary>
    /// Gets a value indicating whether two attributes XMLs select the same values
    /// </summary>
    protected internal static bool AreSameAttributes(string attributesXml1, string attributesXml2)
    {
        var values1 = ParseValues(attributesXml1).OrderBy(item => item.MappingId).ThenBy(item => item.Value, StringComparer.Ordinal);
        var values2 = ParseValues(attributesXml2).OrderBy(item => item.MappingId).ThenBy(item => item.Value, StringComparer.Ordinal);

        return values1.SequenceEqual(values2);
    }

    #endregion

    #region Methods

    /// <summary>Gets the product attribute values selected in the attributes XML</summary>
    public virtual async Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml)
    {
        var pairs = ParseValues(attributesXml);
        var valueIds = pairs.Select(pair => int.TryParse(pair.Value, out var id) ? id : 0).Where(id => id > 0).Distinct().ToArray();
        if (valueIds.Length == 0)
            return new List<ProductAttributeValue>();

        var values = await _productAttributeValueRepository.GetByIdsAsync(valueIds);

        //keep only values of the mapping named in the XML, in the XML's order
        return pairs
            .Select(pair => values.FirstOrDefault(value => value.Id.ToString() == pair.Value && value.ProductAttributeMappingId == pair.MappingId))
            .Where(value => value is not null)
            .ToList();
    }

    #endregion
}
