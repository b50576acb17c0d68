// Stand-in for nopCommerce's Nop.Services.Catalog.ISpecificationAttributeService: the specification attribute look-ups the plug-in calls.
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Specification attribute service
/// </summary>
public partial interface ISpecificationAttributeService
{
    /// <summary>Gets a specification attribute by identifier, or null</summary>
    Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId);

    /// <summary>Gets a specification attribute option by identifier, or null</summary>
    Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId);

    /// <summary>Gets the specification attribute values of a product</summary>
    Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId);
}
