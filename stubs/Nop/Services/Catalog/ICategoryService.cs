// Stand-in for nopCommerce's Nop.Services.Catalog.ICategoryService: category look-ups, the product's categories and the breadcrumb text the plug-in calls.
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Category service
/// </summary>
public partial interface ICategoryService
{
    /// <summary>Gets all not deleted categories</summary>
    /// <param name="storeId">Store identifier; 0 for all</param>
    /// <param name="showHidden">Whether to include unpublished categories</param>
    Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);

    /// <summary>Gets a category by identifier, or null</summary>
    Task<Category> GetCategoryByIdAsync(int categoryId);

    /// <summary>Gets the category assignments of a product (of not deleted categories)</summary>
    /// <param name="productId">Product identifier</param>
    /// <param name="showHidden">Whether to include unpublished categories</param>
    Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);

    /// <summary>Gets the path of a category from the top ("Parent >> Child")</summary>
    /// <param name="category">Category</param>
    /// <param name="allCategories">All categories (loaded when null)</param>
    /// <param name="separator">Separator</param>
    Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>");
}
