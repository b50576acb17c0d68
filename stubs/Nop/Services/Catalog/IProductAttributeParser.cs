// Stand-in for nopCommerce's Nop.Services.Catalog.IProductAttributeParser: reads the attribute values of an attributes XML (as stored on combinations and order items).
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute parser
/// </summary>
public partial interface IProductAttributeParser
{
    /// <summary>Gets the product attribute values selected in the attributes XML</summary>
    Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml);
}
