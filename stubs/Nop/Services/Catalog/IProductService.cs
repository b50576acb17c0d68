// Stand-in for nopCommerce's Nop.Services.Catalog.IProductService: the product look-ups, inserts, searches and stock changes the plug-in calls (and the delete the host's admin action needs).
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Product service
/// </summary>
public partial interface IProductService
{
    /// <summary>Gets a product by identifier, or null</summary>
    Task<Product> GetProductByIdAsync(int productId);

    /// <summary>Gets products by identifiers (deleted ones included)</summary>
    Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);

    /// <summary>Gets the first not deleted product with the SKU, or null</summary>
    Task<Product> GetProductBySkuAsync(string sku);

    /// <summary>Inserts a product</summary>
    Task InsertProductAsync(Product product);

    /// <summary>Deletes a product (soft delete; publishes the entity deleted event)</summary>
    Task DeleteProductAsync(Product product);

    /// <summary>Searches products</summary>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="categoryIds">Category identifiers; null or empty for all</param>
    /// <param name="storeId">Store identifier; 0 for all</param>
    /// <param name="productType">Product type; null for all</param>
    /// <param name="keywords">Text in the name or SKU</param>
    /// <param name="showHidden">Whether to include unpublished products</param>
    Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue,
        IList<int> categoryIds = null, int storeId = 0, ProductType? productType = null,
        string keywords = null, bool showHidden = false);

    /// <summary>Gets the stock quantity of a product</summary>
    Task<int> GetTotalStockQuantityAsync(Product product);

    /// <summary>Changes the stock quantity of a product (or of its combination for stock by attributes)</summary>
    /// <param name="product">Product</param>
    /// <param name="quantityToChange">Quantity to add (negative to take)</param>
    /// <param name="attributesXml">Attributes of the combination</param>
    /// <param name="message">Reason of the change</param>
    Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");
}
