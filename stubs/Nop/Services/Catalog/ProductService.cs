// Stand-in for nopCommerce's Nop.Services.Catalog.ProductService: IProductService over the Product tables.
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Product service
/// </summary>
public partial class ProductService : IProductService
{
    #region Fields

    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    protected readonly IRepository<ProductCategory> _productCategoryRepository;
    protected readonly IRepository<StoreMapping> _storeMappingRepository;

    #endregion

    #region Ctor

    public ProductService(IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<StoreMapping> storeMappingRepository)
    {
        _productRepository = productRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _productCategoryRepository = productCategoryRepository;
        _storeMappingRepository = storeMappingRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a product by identifier, or null</summary>
    public virtual async Task<Product> GetProductByIdAsync(int productId)
    {
        return productId > 0 ? await _productRepository.GetByIdAsync(productId) : null;
    }

    /// <summary>Gets products by identifiers (deleted ones included)</summary>
    public virtual async Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
    {
        if (productIds is null || productIds.Length == 0)
            return new List<Product>();

        return await _productRepository.GetByIdsAsync(productIds);
    }

    /// <summary>Gets the first not deleted product with the SKU, or null</summary>
    public virtual async Task<Product> GetProductBySkuAsync(string sku)
    {
        if (string.IsNullOrWhiteSpace(sku))
            return null;

        sku = sku.Trim();

        return await _productRepository.Table
            .Where(product => !product.Deleted && product.Sku == sku)
            .OrderBy(product => product.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>Inserts a product</summary>
    public virtual async Task InsertProductAsync(Product product)
    {
        await _productRepository.InsertAsync(product);
    }

    /// <summary>Deletes a product (soft delete; publishes the entity deleted event)</summary>
    public virtual async Task DeleteProductAsync(Product product)
    {
        await _productRepository.DeleteAsync(product);
    }

    /// <summary>Searches products</summary>
    public virtual async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue,
        IList<int> categoryIds = null, int storeId = 0, ProductType? productType = null,
        string keywords = null, bool showHidden = false)
    {
        var query = _productRepository.Table.Where(product => !product.Deleted);

        // With showHidden false this stub filters on Published only; nopCommerce also applies the
        // available start and end dates and ACL rules.
        if (!showHidden)
            query = query.Where(product => product.Published);

        if (productType.HasValue)
        {
            var productTypeId = (int)productType.Value;
            query = query.Where(product => product.ProductTypeId == productTypeId);
        }

        if (!string.IsNullOrWhiteSpace(keywords))
        {
            var text = keywords.Trim();
            query = query.Where(product => product.Name.Contains(text) || product.Sku.Contains(text));
        }

        if (categoryIds?.Any(id => id > 0) == true)
        {
            var ids = categoryIds.Where(id => id > 0).ToArray();
            query = query.Where(product => _productCategoryRepository.Table
                .Any(productCategory => productCategory.ProductId == product.Id && ids.Contains(productCategory.CategoryId)));
        }

        if (storeId > 0)
        {
            var entityName = nameof(Product);
            query = query.Where(product => !product.LimitedToStores || _storeMappingRepository.Table
                .Any(mapping => mapping.EntityName == entityName && mapping.EntityId == product.Id && mapping.StoreId == storeId));
        }

        query = query.OrderBy(product => product.Name).ThenBy(product => product.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>Gets the stock quantity of a product</summary>
    public virtual Task<int> GetTotalStockQuantityAsync(Product product)
    {
        ArgumentNullException.ThrowIfNull(product);

        // This stub returns StockQuantity whatever the inventory method. nopCommerce returns 0
        // unless the product is tracked with ManageStock, and sums warehouse quantities when
        // UseMultipleWarehouses is set.
        return Task.FromResult(product.StockQuantity);
    }

    /// <summary>Changes the stock quantity of a product (or of its combination for stock by attributes)</summary>
    public virtual async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
    {
        ArgumentNullException.ThrowIfNull(product);

        // The message argument is ignored here. nopCommerce stores it in a stock quantity history
        // entry and also handles warehouses and low-stock actions.
        if (quantityToChange == 0)
            return;

        switch (product.ManageInventoryMethod)
        {
            case ManageInventoryMethod.ManageStock:
                product.StockQuantity += quantityToChange;
                product.UpdatedOnUtc = DateTime.UtcNow;
                await _productRepository.UpdateAsync(product);
                break;

            case ManageInventoryMethod.ManageStockByAttributes:
                var combinations = await _productAttributeCombinationRepository.Table
                    .Where(combination => combination.ProductId == product.Id)
                    .ToListAsync();
                var match = combinations.FirstOrDefault(combination =>
                    ProductAttributeParser.AreSameAttributes(combination.AttributesXml, attributesXml));
                if (match is null)
                    return;

                match.StockQuantity += quantityToChange;
                await _productAttributeCombinationRepository.UpdateAsync(match);
                break;
        }
    }

    #endregion
}
