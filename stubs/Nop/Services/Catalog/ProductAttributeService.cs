// Stand-in for nopCommerce's Nop.Services.Catalog.ProductAttributeService: IProductAttributeService over the attribute tables.
using LinqToDB;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Product attribute service
/// </summary>
public partial class ProductAttributeService : IProductAttributeService
{
    #region Fields

    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductAttribute> _productAttributeRepository;
    protected readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    protected readonly IRepository<ProductAttributeCombinationPicture> _productAttributeCombinationPictureRepository;
    protected readonly IRepository<ProductAttributeMapping> _productAttributeMappingRepository;

    #endregion

    #region Ctor

    public ProductAttributeService(IRepository<Product> productRepository,
        IRepository<ProductAttribute> productAttributeRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductAttributeCombinationPicture> productAttributeCombinationPictureRepository,
        IRepository<ProductAttributeMapping> productAttributeMappingRepository)
    {
        _productRepository = productRepository;
        _productAttributeRepository = productAttributeRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productAttributeCombinationPictureRepository = productAttributeCombinationPictureRepository;
        _productAttributeMappingRepository = productAttributeMappingRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a product attribute by identifier, or null</summary>
    public virtual async Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId)
    {
        return productAttributeId > 0 ? await _productAttributeRepository.GetByIdAsync(productAttributeId) : null;
    }

    /// <summary>Gets a product attribute mapping by identifier, or null</summary>
    public virtual async Task<ProductAttributeMapping> GetProductAttributeMappingByIdAsync(int productAttributeMappingId)
    {
        return productAttributeMappingId > 0 ? await _productAttributeMappingRepository.GetByIdAsync(productAttributeMappingId) : null;
    }

    /// <summary>Gets all attribute combinations of a product</summary>
    public virtual async Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId)
    {
        if (productId <= 0)
            return new List<ProductAttributeCombination>();

        // Reads the table on every call, with no caching; nopCommerce's own service keeps each
        // product's combinations in its static cache, so a changed combination shows up here at
        // once.
        return await _productAttributeCombinationRepository.Table
            .Where(combination => combination.ProductId == productId)
            .OrderBy(combination => combination.Id)
            .ToListAsync();
    }

    /// <summary>Gets an attribute combination by identifier, or null</summary>
    public virtual async Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId)
    {
        return productAttributeCombinationId > 0 ? await _productAttributeCombinationRepository.GetByIdAsync(productAttributeCombinationId) : null;
    }

    /// <summary>Gets the first attribute combination with the SKU (of a not deleted product), or null</summary>
    public virtual async Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku)
    {
        if (string.IsNullOrWhiteSpace(sku))
            return null;

        sku = sku.Trim();

        return await (from combination in _productAttributeCombinationRepository.Table
                      join product in _productRepository.Table on combination.ProductId equals product.Id
                      where combination.Sku == sku && !product.Deleted
                      orderby combination.Id
                      select combination).FirstOrDefaultAsync();
    }

    /// <summary>Gets the pictures of an attribute combination</summary>
    public virtual async Task<IList<ProductAttributeCombinationPicture>> GetProductAttributeCombinationPicturesAsync(int combinationId)
    {
        return await _productAttributeCombinationPictureRepository.Table
            .Where(picture => picture.ProductAttributeCombinationId == combinationId)
            .OrderBy(picture => picture.Id)
            .ToListAsync();
    }

    #endregion
}
