// Stand-in for nopCommerce's Nop.Services.Catalog.IProductAttributeService: the attribute, mapping and combination look-ups the plug-in calls.
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute service
/// </summary>
public partial interface IProductAttributeService
{
    /// <summary>Gets a product attribute by identifier, or null</summary>
    Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);

    /// <summary>Gets a product attribute mapping by identifier, or null</summary>
    Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId);

    /// <summary>Gets all attribute combinations of a product</summary>
    Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);

    /// <summary>Gets an attribute combination by identifier, or null</summary>
    Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId);

    /// <summary>Gets the first attribute combination with the SKU, or null</summary>
    Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);

    /// <summary>Gets the pictures of an attribute combination</summary>
    Task<IList<ProductAttributeCombinationPicture>> GetProductAttributeCombinationPicturesAsync(int combinationId);
}
