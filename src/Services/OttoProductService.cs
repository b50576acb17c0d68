/*
 * Reads, filters and writes marketplace product rows and the category mappings of an account,
 * using nopCommerce repositories and LINQ queries that the database runs. Most queries are scoped
 * to one account. The sync worker queries pick due rows in a fixed order and cap them at a count
 * the caller passes in. Category resolution loads every
 * shop category into a dictionary keyed by id. It then walks ParentCategoryId links until it
 * reaches a mapped ancestor, and falls back to the account's default category when none is found.
 * All writes pass false to the repository, so nopCommerce publishes no entity events for them.
 */
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Service managing <see cref="OttoProduct"/> records
    /// </summary>
    public partial class OttoProductService
    {
        #region Fields

        protected readonly ICategoryService _categoryService;
        protected readonly IRepository<OttoCategoryMap> _categoryMapRepository;
        protected readonly IRepository<OttoProduct> _ottoProductRepository;
        protected readonly IRepository<Product> _productRepository;
        protected readonly IRepository<ProductCategory> _productCategoryRepository;
        protected readonly IStoreMappingService _storeMappingService;
        private readonly Dictionary<int, Dictionary<int, OttoCategoryMap>> _mapsByAccount
            = new Dictionary<int, Dictionary<int, OttoCategoryMap>>();

        #endregion

        #region Ctor

        public OttoProductService(
            ICategoryService categoryService,
            IRepository<OttoCategoryMap> categoryMapRepository,
            IRepository<OttoProduct> ottoProductRepository,
            IRepository<Product> productRepository,
            IRepository<ProductCategory> productCategoryRepository,
            IStoreMappingService storeMappingService)
        {
            _categoryService = categoryService;
            _categoryMapRepository = categoryMapRepository;
            _ottoProductRepository = ottoProductRepository;
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _storeMappingService = storeMappingService;
        }

        #endregion

        #region Category resolution

        /// <summary>
        /// Walks up a <paramref name="categoryId"/> branch and returns the mapping of the first
        /// category on that branch which can be found in <paramref name="maps"/>
        /// </summary>
        protected static OttoCategoryMap FindCategoryMap(
            int categoryId,
            IDictionary<int, OttoCategoryMap> maps,
            IDictionary<int, Category> categories)
        {
            // The walk goes up from categoryId through ParentCategoryId. It stops at id 0, at a
            // category missing from the dictionary, or at an id it has already seen. For example,
            // category 7 has parent 3, whose parent is 0. If 7 is mapped with a blank OttoCategory
            // and 3 is mapped to a value, 7 is passed over and the map of 3 is returned.
            var visited = new HashSet<int>();
            var current = categoryId;

            //the visited set guards against a malformed, cyclic category tree
            while (current > 0 && visited.Add(current))
            {
                // A mapping whose OttoCategory is blank or whitespace does not end the walk. The
                // search goes on to the parent, as if the category were unmapped.
                if (maps.TryGetValue(current, out var map) && !string.IsNullOrWhiteSpace(map.OttoCategory))
                    return map;

                // If the current category is not in the dictionary, the next id becomes 0, which
                // ends the loop and returns null.
                current = categories.TryGetValue(current, out var category) ? category.ParentCategoryId : 0;
            }

            return null;
        }

        /// <summary>
        /// Gets all categories mapped by their identifier
        /// </summary>
        protected async Task<IDictionary<int, Category>> GetAllCategoriesAsync()
            => (await _categoryService.GetAllCategoriesAsync(0, true)).ToDictionary(category => category.Id);

        #endregion

        #region Reading

        /// <summary>
        /// Status ids of the rows which are already (or still) present in OTTO
        /// </summary>
        public static int[] GetListedStatusIds() => new[] { (int)OttoProductStatus.Accepted, (int)OttoProductStatus.Online, (int)OttoProductStatus.Restricted, (int)OttoProductStatus.Rejected };

        /// <summary>
        /// Status ids of the rows which OTTO treats as orderable
        /// </summary>
        public static int[] GetSellableStatusIds() => new[] { (int)OttoProductStatus.Accepted, (int)OttoProductStatus.Online, (int)OttoProductStatus.Restricted };

        /// <summary>
        /// Gets an OTTO product row
        /// </summary>
        public virtual async Task<OttoProduct> GetOttoProductByIdAsync(int id)
            => id > 0 ? await _ottoProductRepository.GetByIdAsync(id) : null;

        /// <summary>
        /// Gets OTTO product rows by their identifiers
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByIdsAsync(IList<int> ids)
        {
            var result = new List<OttoProduct>();
            // A null input gives an empty array, so the method returns an empty list and runs no
            // query. Duplicate ids are removed first, so no row is fetched twice.
            var distinctIds = ids?.Distinct().ToArray() ?? Array.Empty<int>();

            //the IN (…) list is limited to 500 elements per statement
            for (var i = 0; i < distinctIds.Length; i += 500)
            {
                // The ids are split into chunks of at most 500. For example, 1200 ids run three
                // queries of 500, 500 and 200. Rows come back chunk by chunk with no ordering, so
                // the result need not follow the order of ids. Ids that have no row, or only a
                // deleted one, are left out.
                var chunk = distinctIds.Skip(i).Take(500).ToArray();
                var rows = await _ottoProductRepository.Table
                    .Where(p => chunk.Contains(p.Id))
                    .ToListAsync();

                result.AddRange(rows);
            }

            return result;
        }

        /// <summary>
        /// Gets an OTTO product row by
        /// SKU
        /// </summary>
        public virtual async Task<OttoProduct> GetOttoProductBySkuAsync(int accountId, string sku)
            => string.IsNullOrWhiteSpace(sku)
                ? null
                : await _ottoProductRepository.Table
                    .Where(p => p.AccountId == accountId && p.Sku == sku.Trim())
                    .FirstOrDefaultAsync();

        /// <summary>
        /// Gets OTTO product rows by SKU
        /// </summary>
        public virtual async Task<IDictionary<string, OttoProduct>> GetOttoProductsBySkusAsync(int accountId, IEnumerable<string> skus)
        {
            // Blank SKUs are dropped, and the rest are trimmed and de-duplicated before chunking.
            // The returned dictionary ignores case on lookup. It is keyed by the SKU as stored, so
            // two rows whose SKUs differ only in case end up as one entry, the one seen later.
            var result = new Dictionary<string, OttoProduct>(StringComparer.OrdinalIgnoreCase);
            var distinctSkus = skus?.Where(sku => !string.IsNullOrWhiteSpace(sku)).Select(sku => sku.Trim()).Distinct().ToArray() ?? Array.Empty<string>();

            //the IN (…) list is limited to 500 elements per statement
            for (var i = 0; i < distinctSkus.Length; i += 500)
            {
                var chunk = distinctSkus.Skip(i).Take(500).ToArray();
                var rows = await _ottoProductRepository.Table
                    .Where(p => p.AccountId == accountId && chunk.Contains(p.Sku))
                    .ToListAsync();

                // When a later row has a key equal to an earlier one, it replaces that entry
                // instead of throwing, as Add would.
                foreach (var row in rows)
                    result[row.Sku] = row;
            }

            return result;
        }

        /// <summary>
        /// Gets an OTTO product row by EAN
        /// </summary>
        public virtual async Task<OttoProduct> GetOttoProductByEanAsync(int accountId, string ean)
            => string.IsNullOrWhiteSpace(ean)
                ? null
                : await _ottoProductRepository.Table
                    .Where(p => p.AccountId == accountId && p.Ean == ean.Trim())
                    .FirstOrDefaultAsync();

        /// <summary>
        /// Gets an OTTO product row by product and combination
        /// </summary>
        public virtual async Task<OttoProduct> GetOttoProductAsync(int accountId, int productId, int combinationId)
            => await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.ProductId == productId
                    && p.CombinationId == combinationId)
                .FirstOrDefaultAsync();

        /// <summary>
        /// Gets all OTTO rows of a product
        /// (<paramref name="accountId"/> = 0 searches over all accounts)
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByProductAsync(int productId, int accountId = 0)
            => await _ottoProductRepository.Table
                .Where(p => p.ProductId == productId
                    && (accountId == 0 || p.AccountId == accountId))
                .ToListAsync();

        /// <summary>
        /// Gets all OTTO rows of a batch process
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByProcessAsync(int accountId, string processId)
            => await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.ProcessId == processId)
                .ToListAsync();

        /// <summary>
        /// Gets all OTTO rows of a price batch process
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByPriceProcessAsync(int accountId, string priceProcessId)
            => await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.PriceProcessId == priceProcessId)
                .ToListAsync();

        /// <summary>
        /// Gets the process ids of all rows which are still waiting for an OTTO answer (product and
        /// price stream)
        /// </summary>
        public virtual async Task<(IList<string> productProcessIds, IList<string> priceProcessIds)> GetPendingProcessIdsAsync(int accountId)
            => await GetOttoProcessIdsAsync(accountId);

        #endregion

        #region CRUD

        /// <summary>
        /// Inserts an OTTO product row
        /// </summary>
        public virtual async Task InsertOttoProductAsync(OttoProduct row)
            => await _ottoProductRepository.InsertAsync(row, false);

        /// <summary>
        /// Updates an OTTO product row
        /// </summary>
        public virtual async Task UpdateOttoProductAsync(OttoProduct row)
        {
            // The timestamp is set on the passed object before saving, so the caller's instance
            // shows the new UpdatedOnUtc afterwards.
            row.UpdatedOnUtc = DateTime.UtcNow;
            await _ottoProductRepository.UpdateAsync(row, false);
        }

        /// <summary>
        /// Updates OTTO product rows
        /// </summary>
        public virtual async Task UpdateOttoProductsAsync(IList<OttoProduct> rows)
        {
            // A null or empty list returns at once, without a database call.
            if (rows == null || !rows.Any())
                return;

            // One timestamp is taken for the whole batch, so every row in a call gets the same
            // UpdatedOnUtc.
            var now = DateTime.UtcNow;
            foreach (var row in rows)
                row.UpdatedOnUtc = now;

            await _ottoProductRepository.UpdateAsync(rows, false);
        }

        /// <summary>
        /// Deletes an OTTO product row
        /// </summary>
        public virtual async Task DeleteOttoProductAsync(OttoProduct row)
            => await _ottoProductRepository.DeleteAsync(row, false);

        #endregion

        #region Products tab

        /// <summary>
        /// Searches the OTTO product rows of an account (administration grid)
        /// </summary>
        public virtual async Task<IPagedList<OttoProduct>> SearchOttoProductsAsync(
            int accountId,
            int? statusId = null,
            string searchText = null,
            int? categoryId = null,
            int pageIndex = 0,
            int pageSize = int.MaxValue)
            => await GetProductsAsync(accountId, statusId, categoryId, searchText, pageIndex, pageSize);

        #endregion

        #region Synchronisation worker

        /// <summary>
        /// Gets the rows which should be uploaded or updated on the OTTO side
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetRowsToUploadAsync(int accountId, DateTime utcNow, int maxCount)
            => await GetDueForUploadAsync(accountId, utcNow, maxCount);

        /// <summary>
        /// Gets the listed rows whose shop product changed since their last submission
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetChangedRowsAsync(int accountId, int maxCount)
            => await GetProductsToExportAsync(accountId, maxCount);

        /// <summary>
        /// Gets the rows which are negotiating their exemption with OTTO and are due for a delivery
        /// information check
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetRowsForDeliveryInformationAsync(int accountId, string expected, int maxCount)
            => await GetCachedSellableAsync(accountId, expected, maxCount);

        /// <summary>
        /// Gets the rows which still lack a status despite being within the check window of
        /// upload status check
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetRowsWithoutStatusAsync(int accountId, DateTime checkedBeforeUtc, int maxCount)
            => await GetSentFirstCheckAsync(accountId, checkedBeforeUtc, maxCount);

        /// <summary>
        /// Gets the next chunk of OTTO rows for a batch price and quantity update (keyset pagination
        /// by the row id)
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetPriceQuantityRowsAsync(int accountId, int afterId, int count)
        {
            var listedStatusIds = GetListedStatusIds();
            // Keyset paging: the caller starts with afterId 0 and then passes the largest id of
            // the previous chunk. For example, with count 100 the first call returns the 100
            // lowest listed ids. If the last of these is 412, the next call passes 412. An empty
            // result means every row has been read. Rows inserted behind the cursor are not seen
            // until a new pass starts.
            var query = _ottoProductRepository.Table.Where(p => p.AccountId == accountId
                && p.Id > afterId && listedStatusIds.Contains(p.StatusId));

            return await query.OrderBy(p => p.Id).Take(count).ToListAsync();
        }

        /// <summary>
        /// Returns true if the account has at least one sellable row
        /// </summary>
        public virtual async Task<bool> HasSellableRowsAsync(int accountId)
        {
            var sellableIds = GetSellableStatusIds();
            // AnyAsync stops at the first match instead of counting every row.
            return await _ottoProductRepository.Table
                .AnyAsync(p => p.AccountId == accountId && sellableIds.Contains(p.StatusId));
        }

        /// <summary>
        /// Gets the row count per account and status
        /// </summary>
        public virtual async Task<IList<(int accountId, OttoProductStatus status, int count)>> GetStatusCountsAsync()
            => await GetOttoSummaryAsync();

        #endregion

        #region Product creation

        /// <summary>
        /// Gets the ids of the products which are assigned to the account's mapped categories
        /// </summary>
        public virtual async Task<IList<int>> GetProductIdsToListAsync(OttoAccount account, int maxCount)
        {
            //all categories mapped on this account, with the descendants of each category which are not mapped themselves
            var maps = await GetCategoryMapsAsync(account.Id);
            // All categories are loaded once, so the recursion below reads the dictionary instead
            // of the database.
            var categories = await GetAllCategoriesAsync();
            var categoryIds = new HashSet<int>();

            // Each mapped category is a root of its own walk. For example, mapped A has an
            // unmapped child B and a mapped child C, and C has a child D. The walk from A collects
            // A and B and stops at C. The walk from C collects C and D. The set is the same
            // whichever order the roots are walked in.
            foreach (var categoryId in maps.Keys)
            {
                Resolve(categoryId, categoryId);

                void Resolve(int rootId, int currentId)
                {
                    //a mapped sub category overrides its parent as mapping source
                    if (currentId != rootId && maps.ContainsKey(currentId))
                        return;

                    // A category that is missing or marked Deleted is skipped together with its
                    // whole subtree, since its children are never visited.
                    var category = categories.TryGetValue(currentId, out var match) ? match : null;
                    if (category == null || category.Deleted)
                        return;

                    categoryIds.Add(currentId);

                    // Children are found by scanning every category for a matching
                    // ParentCategoryId. The cost therefore grows with the number of categories
                    // times the size of each collected branch.
                    foreach (var child in categories.Values.Where(child => child.ParentCategoryId == currentId))
                        Resolve(rootId, child.Id);
                }
            }

            // With no usable category, the method returns before querying product rows.
            if (!categoryIds.Any())
                return new List<int>();

            // This query has no Deleted filter. A product that has any row on the account, even a
            // soft-deleted one, is treated as existing and is not proposed again.
            var existingProductIds = _ottoProductRepository.Table
                .Where(p => p.AccountId == account.Id && p.ProductId > 0)
                .Select(p => p.ProductId)
                .Distinct();

            // The existing product ids stay a subquery of the statement, so their number meets no
            // list limit. Distinct removes products that sit in several collected categories, and
            // at most maxCount product ids are returned.
            return await _productCategoryRepository.Table
                .Where(pc => categoryIds.Contains(pc.CategoryId) && !existingProductIds.Contains(pc.ProductId))
                .OrderBy(pc => pc.Id)
                .Select(pc => pc.ProductId)
                .Distinct()
                .Take(maxCount)
                .ToListAsync();
        }

        #endregion

        #region Resume

        /// <summary>
        /// Resets the try count of all retryable error rows so that they are uploaded again
        /// </summary>
        public virtual async Task<int> RetryFailedAsync(int accountId)
            => await ResetUploadErrorsAsync(accountId);

        #endregion

        #region Categories

        /// <summary>
        /// Gets the account's category mappings by category id
        /// </summary>
        public virtual async Task<IDictionary<int, OttoCategoryMap>> GetCategoryMapsAsync(int accountId)
            => await GetCachedMappingsAsync(accountId);

        /// <summary>
        /// Creates or removes an account's category mapping
        /// </summary>
        public virtual async Task SaveCategoryMapAsync(int accountId, int categoryId, string ottoCategory)
            => await SaveOttoCategoryMapAsync(accountId, categoryId, ottoCategory);

        /// <summary>
        /// Gets the OTTO category a category - or, failing that, the nearest mapped ancestor -
        /// resolves to, along with the id of the category the mapping was found on (0 = default
        /// category of the account)
        /// </summary>
        public virtual async Task<(string ottoCategory, int sourceCategoryId)> GetInheritedCategoryAsync(OttoAccount account, int categoryId)
        {
            var categories = await GetAllCategoriesAsync();
            var maps = await GetCategoryMapsAsync(account.Id);
            // The search starts at the parent, not at the category itself, so the category's own
            // mapping is ignored. The result is what the category would inherit without it. An
            // unknown category gives ancestor 0, so FindCategoryMap returns null at once and the
            // default is used.
            var ancestorId = categories.TryGetValue(categoryId, out var category) ? category.ParentCategoryId : 0;
            var inherited = FindCategoryMap(ancestorId, maps, categories);

            // A source id of 0 means the account default was used. A null default becomes an empty
            // string.
            return inherited != null
                ? (inherited.OttoCategory, inherited.CategoryId)
                : (account.DefaultCategory?.Trim() ?? string.Empty, 0);
        }

        /// <summary>
        /// Gets the OTTO category a product should go into on a given account (product category
        /// association with the lowest display order resolved over the mapped ancestry, default
        /// category as fallback)
        /// </summary>
        public virtual async Task<string> GetMappedCategoryAsync(OttoAccount account, int productId)
        {
            // Without any mapping on the account, the default category is returned before product
            // categories or categories are loaded.
            var maps = await GetCategoryMapsAsync(account.Id);
            if (!maps.Any())
                return account.DefaultCategory?.Trim() ?? string.Empty;

            // The true argument includes assignments to hidden categories, matching the showHidden
            // choice used when loading categories.
            var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId, true);
            if (productCategories?.Any() == true)
            {
                var categories = await GetAllCategoriesAsync();
                // Product categories are tried by display order, with the lowest first and ties
                // broken by assignment id. The first one whose branch reaches a mapping wins. For
                // example, assignments with display orders 0 and 1 whose branches are unmapped and
                // mapped resolve through the second assignment.
                foreach (var productCategory in productCategories.OrderBy(pc => pc.DisplayOrder).ThenBy(pc => pc.Id))
                {
                    var categoryMap = FindCategoryMap(productCategory.CategoryId, maps, categories);
                    if (categoryMap != null)
                        return categoryMap.OttoCategory.Trim();
                }
            }

            return account.DefaultCategory?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Gets the category an OTTO row is effectively published with - the operator's per-product
        /// override comes first, the account's category mapping second
        /// </summary>
        public virtual async Task<string> GetEffectiveCategoryAsync(OttoAccount account, int productId, OttoProduct row = null)
        {
            // A null row or a blank override falls through to the account's category mapping. A
            // non-blank override wins, trimmed, even when a mapping exists.
            if (!string.IsNullOrWhiteSpace(row?.CategoryOverride))
                return row.CategoryOverride.Trim();

            return await GetMappedCategoryAsync(account, productId);
        }

        #endregion
    }
}
