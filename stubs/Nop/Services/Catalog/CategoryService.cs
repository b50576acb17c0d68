// Stand-in for nopCommerce's Nop.Services.Catalog.CategoryService: ICategoryService over the Category tables.
using LinqToDB;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Category service
/// </summary>
public partial class CategoryService : ICategoryService
{
    #region Fields

    protected readonly IRepository<Category> _categoryRepository;
    protected readonly IRepository<ProductCategory> _productCategoryRepository;
    protected readonly IRepository<StoreMapping> _storeMappingRepository;

    #endregion

    #region Ctor

    public CategoryService(IRepository<Category> categoryRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<StoreMapping> storeMappingRepository)
    {
        _categoryRepository = categoryRepository;
        _productCategoryRepository = productCategoryRepository;
        _storeMappingRepository = storeMappingRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets all not deleted categories</summary>
    public virtual async Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false)
    {
        var query = _categoryRepository.Table.Where(category => !category.Deleted);

        // Only Deleted, Published and store mappings filter the list here, with no role-based
        // access check, unlike nopCommerce, which with showHidden false also drops categories
        // limited to other customer roles.
        if (!showHidden)
            query = query.Where(category => category.Published);

        if (storeId > 0)
        {
            //a category with store mappings is limited to those stores
            var entityName = nameof(Category);
            query = query.Where(category =>
                !_storeMappingRepository.Table.Any(mapping => mapping.EntityName == entityName && mapping.EntityId == category.Id)
                || _storeMappingRepository.Table.Any(mapping => mapping.EntityName == entityName && mapping.EntityId == category.Id && mapping.StoreId == storeId));
        }

        return await query
            .OrderBy(category => category.ParentCategoryId)
            .ThenBy(category => category.DisplayOrder)
            .ThenBy(category => category.Id)
            .ToListAsync();
    }

    /// <summary>Gets a category by identifier, or null</summary>
    public virtual async Task<Category> GetCategoryByIdAsync(int categoryId)
    {
        return categoryId > 0 ? await _categoryRepository.GetByIdAsync(categoryId) : null;
    }

    /// <summary>Gets the category assignments of a product (of not deleted categories)</summary>
    public virtual async Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false)
    {
        if (productId <= 0)
            return new List<ProductCategory>();

        var query = from productCategory in _productCategoryRepository.Table
                    join category in _categoryRepository.Table on productCategory.CategoryId equals category.Id
                    where productCategory.ProductId == productId && !category.Deleted && (showHidden || category.Published)
                    orderby productCategory.DisplayOrder, productCategory.Id
                    select productCategory;

        return await query.ToListAsync();
    }

    /// <summary>Gets the path of a category from the top ("Parent >> Child")</summary>
    public virtual async Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>")
    {
        if (category is null)
            return string.Empty;

        var byId = (allCategories ?? await GetAllCategoriesAsync(showHidden: true)).ToDictionary(item => item.Id);
        var names = new List<string>();
        var visited = new HashSet<int>();

        //walk up the parents; a loop in the data ends the walk
        for (var current = category; current is not null && visited.Add(current.Id);
             current = byId.GetValueOrDefault(current.ParentCategoryId))
        {
            // Each category on the path adds its plain Name, published or not, unlike nopCommerce,
            // which uses localized names and leaves out parents the customer may not see.
            names.Insert(0, current.Name);
        }

        return string.Join($" {separator.Trim()} ", names);
    }

    #endregion
}
