// Stand-in for nopCommerce's Nop.Services.Catalog.SpecificationAttributeService: ISpecificationAttributeService over the specification attribute tables.
using LinqToDB;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Specification attribute service
/// </summary>
public partial class SpecificationAttributeService : ISpecificationAttributeService
{
    #region Fields

    protected readonly IRepository<ProductSpecificationAttribute> _productSpecificationAttributeRepository;
    protected readonly IRepository<SpecificationAttribute> _specificationAttributeRepository;
    protected readonly IRepository<SpecificationAttributeOption> _specificationAttributeOptionRepository;

    #endregion

    #region Ctor

    public SpecificationAttributeService(IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
        IRepository<SpecificationAttribute> specificationAttributeRepository,
        IRepository<SpecificationAttributeOption> specificationAttributeOptionRepository)
    {
        _productSpecificationAttributeRepository = productSpecificationAttributeRepository;
        _specificationAttributeRepository = specificationAttributeRepository;
        _specificationAttributeOptionRepository = specificationAttributeOptionRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a specification attribute by identifier, or null</summary>
    public virtual async Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId)
    {
        return specificationAttributeId > 0 ? await _specificationAttributeRepository.GetByIdAsync(specificationAttributeId) : null;
    }

    /// <summary>Gets a specification attribute option by identifier, or null</summary>
    public virtual async Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId)
    {
        return specificationAttributeOptionId > 0 ? await _specificationAttributeOptionRepository.GetByIdAsync(specificationAttributeOptionId) : null;
    }

    /// <summary>Gets the specification attribute values of a product</summary>
    public virtual async Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId)
    {
        // This stub orders the values by Id only and filters by product only. nopCommerce orders
        // them by DisplayOrder, then Id, and takes further filters.
        return await _productSpecificationAttributeRepository.Table
            .Where(attribute => attribute.ProductId == productId)
            .OrderBy(attribute => attribute.Id)
            .ToListAsync();
    }

    #endregion
}
