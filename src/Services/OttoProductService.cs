/*
 * Reads, filters and writes marketplace product rows and the category mappings of an account,
 * using nopCommerce repositories and LINQ queries that the database runs. Most queries are scoped
 * to one account and ignore rows whose Deleted flag is set. The sync worker queries pick due rows
 * in a fixed order and cap them at a count the caller passes in. Category resolution loads every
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
    public class OttoProductService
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
        public static int[] GetListedStatusIds() => new[] { 30, 40, 50, 60 };

        /// <summary>
        /// Status ids of the rows which OTTO treats as orderable
        /// </summary>
        public static int[] GetSellableStatusIds() => new[] { 30, 40, 50 };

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
                    .Where(p => chunk.Contains(p.Id) && !p.Deleted)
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
                    .Where(p => p.AccountId == accountId && p.Sku == sku.Trim() && !p.Deleted)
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
                    .Where(p => p.AccountId == accountId && !p.Deleted && chunk.Contains(p.Sku))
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
                    .Where(p => p.AccountId == accountId && p.Ean == ean.Trim() && !p.Deleted)
                    .FirstOrDefaultAsync();

        /// <summary>
        /// Gets an OTTO product row by product and combination
        /// </summary>
        public virtual async Task<OttoProduct> GetOttoProductAsync(int accountId, int productId, int combinationId)
            => await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.ProductId == productId
                    && p.CombinationId == combinationId && !p.Deleted)
                .FirstOrDefaultAsync();

        /// <summary>
        /// Gets all OTTO rows of a product
        /// (<paramref name="accountId"/> = 0 searches over all accounts)
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByProductAsync(int productId, int accountId = 0)
            => await _ottoProductRepository.Table
                .Where(p => p.ProductId == productId && !p.Deleted
                    && (accountId == 0 || p.AccountId == accountId))
                .ToListAsync();

        /// <summary>
        /// Gets all OTTO rows of a batch process
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByProcessAsync(int accountId, string processId)
            => await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.ProcessId == processId && !p.Deleted)
                .ToListAsync();

        /// <summary>
        /// Gets all OTTO rows of a price batch process
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetOttoProductsByPriceProcessAsync(int accountId, string priceProcessId)
            => await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.PriceProcessId == priceProcessId && !p.Deleted)
                .ToListAsync();

        /// <summary>
        /// Gets the process ids of all rows which are still waiting for an OTTO answer (product and
        /// price stream)
        /// </summary>
        public virtual async Task<(IList<string> productIds, IList<string> priceIds)> GetPendingProcessIdsAsync(int accountId)
        {
            // A product stream process counts as pending while a row has a non-empty ProcessId but
            // LastStatusOn is still null. Distinct returns each process id once, even when many
            // rows share it.
            var productIds = await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.ProcessId != null && p.ProcessId != ""
                    && p.LastStatusOn == null && !p.Deleted)
                .Select(p => p.ProcessId)
                .Distinct()
                .ToListAsync();

            // The price stream follows the same rule with its own fields, PriceProcessId and
            // PriceStatusOn. The two lists are filled separately, so a row can appear in one, both
            // or neither.
            var priceIds = await _ottoProductRepository.Table
                .Where(p => p.AccountId == accountId && p.PriceProcessId != null && p.PriceProcessId != ""
                    && p.PriceStatusOn == null && !p.Deleted)
                .Select(p => p.PriceProcessId)
                .Distinct()
                .ToListAsync();

            return (productIds, priceIds);
        }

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
        {
            // The filters below are added one after another, so they combine with AND. A null or
            // blank argument adds no condition.
            var query = _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted);

            if (statusId.HasValue)
                query = query.Where(p => p.StatusId == statusId.Value);

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                var text = searchText.Trim();
                // This query stays a subquery inside the main statement. A row matches on its own
                // SKU, EAN or combination SKU, or when its shop product's name or SKU contains the
                // text. Deleted shop products are ignored.
                var products = _productRepository.Table.Where(p => !p.Deleted
                    && (p.Name.Contains(text) || p.Sku.Contains(text)));
                query = query.Where(p => p.Sku.Contains(text) || p.Ean.Contains(text) || p.CombinationSku.Contains(text)
                    || products.Any(pr => pr.Id == p.ProductId));
            }

            if (categoryId.HasValue)
            {
                // Only direct product-category assignments match. A product that sits only in a
                // sub-category of categoryId is not found.
                var productCategories = _productCategoryRepository.Table.Where(pc => pc.CategoryId == categoryId.Value);
                query = query.Where(p => productCategories.Any(pc => pc.ProductId == p.ProductId));
            }

            // Results are sorted by SKU. The default pageSize of int.MaxValue returns everything
            // as a single page.
            return await query.OrderBy(p => p.Sku).ToPagedListAsync(pageIndex, pageSize);
        }

        #endregion

        #region Synchronisation worker

        /// <summary>
        /// Gets the rows which should be uploaded or updated on the OTTO side
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetRowsToUploadAsync(int accountId, DateTime utcNow, int maxCount)
        {
            // The first block chooses what makes a row due: a waiting or unknown status, or an
            // error whose retry time has passed and whose TryCount is below MaxTryCount. A passed
            // NextCheckOnUtc also makes a row due, unless it waits for edit or delete. The second
            // block restricts candidates to waiting, unknown, error or listed statuses. Because of
            // it, the check-time branch only ever returns rows in one of those statuses. Rows
            // without a shop product (ProductId 0) are never returned.
            var query = _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted
                && p.ProductId > 0
                && (p.StatusId == (int)OttoProductStatus.WaitingForUpload
                    || p.StatusId == (int)OttoProductStatus.WaitingForUpdate
                    || p.StatusId == (int)OttoProductStatus.StatusUnknown
                    || (p.StatusId == (int)OttoProductStatus.Error && p.NextRetryOnUtc != null && p.NextRetryOnUtc <= utcNow && p.TryCount < OttoPluginDefaults.MaxTryCount)
                    || (p.NextCheckOnUtc != null && p.NextCheckOnUtc <= utcNow
                        && p.StatusId != (int)OttoProductStatus.WaitingForEdit
                        && p.StatusId != (int)OttoProductStatus.WaitingForDelete))
                && (p.StatusId == (int)OttoProductStatus.WaitingForUpload
                    || p.StatusId == (int)OttoProductStatus.WaitingForUpdate
                    || p.StatusId == (int)OttoProductStatus.StatusUnknown
                    || p.StatusId == (int)OttoProductStatus.Error
                    || GetListedStatusIds().Contains(p.StatusId)));

            // The oldest rows by creation time come first, capped at maxCount, so a backlog is
            // worked off in the order the rows were created.
            return await query.OrderBy(p => p.CreatedOnUtc).Take(maxCount).ToListAsync();
        }

        /// <summary>
        /// Gets the rows of the delta status check (<see cref="OttoProduct.Changed"/>)
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetChangedRowsAsync(int accountId, int maxCount)
        {
            var listedStatusIds = GetListedStatusIds();
            // Only listed rows flagged Changed are returned, and rows waiting for edit or delete
            // are excluded. The row whose price or data changed longest ago is served first.
            return await _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted && p.Changed
                    && listedStatusIds.Contains(p.StatusId)
                    && p.StatusId != (int)OttoProductStatus.WaitingForEdit
                    && p.StatusId != (int)OttoProductStatus.WaitingForDelete)
                .OrderBy(p => p.PriceOrDataChangedOnUtc)
                .Take(maxCount)
                .ToListAsync();
        }

        /// <summary>
        /// Gets the rows which are negotiating their exemption with OTTO and are due for a delivery
        /// information check
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetRowsForDeliveryInformationAsync(int accountId, string expected, int maxCount)
        {
            var statusIds = GetListedStatusIds();
            // InformationRequestedExpectedClosure is compared to expected as a string, so the
            // comparison is lexical. A row is due only when its stored value sorts at or before
            // expected, which needs both strings in the same sortable format. Rows without a
            // request timestamp or an expected closure are never returned.
            var query = _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted
                && statusIds.Contains(p.StatusId) && p.WaitingForOtto
                && p.DeliveryInfoWasRequested != null
                && p.InformationRequestedExpectedClosure != null
                && string.Compare(p.InformationRequestedExpectedClosure, expected) <= 0);

            // The row whose delivery information was requested earliest comes first.
            return await query.OrderBy(p => p.DeliveryInfoWasRequested)
                .Take(maxCount)
                .ToListAsync();
        }

        /// <summary>
        /// Gets the rows which still lack a status despite being within the check window of
        /// upload status check
        /// </summary>
        public virtual async Task<IList<OttoProduct>> GetRowsWithoutStatusAsync(int accountId, DateTime checkedBeforeUtc, int maxCount)
        {
            // A row qualifies when it was uploaded successfully before checkedBeforeUtc, has never
            // been checked (CheckedOnUtc is null), and has no open information request.
            var query = _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted
                && GetListedStatusIds().Contains(p.StatusId)
                && p.LastSuccessfulUploadOnUtc != null
                && p.InformationRequestedExpectedClosure == null && p.CheckedOnUtc == null
                && p.LastSuccessfulUploadOnUtc < checkedBeforeUtc);

            // The oldest successful upload is handled first, so rows that have waited longest for
            // a status are checked before newer ones.
            return await query.OrderBy(p => p.LastSuccessfulUploadOnUtc)
                .Take(maxCount)
                .ToListAsync();
        }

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
            var query = _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted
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
                .AnyAsync(p => p.AccountId == accountId && !p.Deleted && sellableIds.Contains(p.StatusId));
        }

        /// <summary>
        /// Gets the row count per account and status
        /// </summary>
        public virtual async Task<IList<(int accountId, OttoProductStatus status, int count)>> GetStatusCountsAsync()
        {
            // Grouping and counting run in the database. A status with no rows for an account is
            // absent from the result instead of having a count of 0.
            var result = await _ottoProductRepository.Table.Where(p => !p.Deleted)
                .GroupBy(p => new { p.AccountId, p.StatusId })
                .Select(group => new { group.Key.AccountId, group.Key.StatusId, Count = group.Count() })
                .ToListAsync();

            // The stored status id is cast to the enum without a check, so an id with no named
            // member still appears, carrying its raw value.
            return result.Select(item => (item.AccountId, (OttoProductStatus)item.StatusId, item.Count)).ToList();
        }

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
            var existingProductIds = await _ottoProductRepository.Table
                .Where(p => p.AccountId == account.Id && p.ProductId > 0)
                .Select(p => p.ProductId)
                .Distinct()
                .ToListAsync();

            // The list of existing product ids is sent into the query as a Contains list. Distinct
            // removes products that sit in several collected categories, and at most maxCount
            // product ids are returned.
            var productIds = await _productCategoryRepository.Table
                .Where(pc => categoryIds.Contains(pc.CategoryId) && !existingProductIds.Contains(pc.ProductId))
                .OrderBy(pc => pc.Id)
                .Select(pc => pc.ProductId)
                .Distinct()
                .Take(maxCount)
                .ToListAsync();

            return productIds;
        }

        #endregion

        #region Resume

        /// <summary>
        /// Resets the try count of all retryable error rows so that they are uploaded again
        /// </summary>
        public virtual async Task<int> RetryFailedAsync(int accountId)
        {
            // Only error rows marked Retryable are touched. Other error rows keep their try count
            // and message.
            var rows = await _ottoProductRepository.Table.Where(p => p.AccountId == accountId && !p.Deleted
                && p.StatusId == (int)OttoProductStatus.Error && p.Retryable).ToListAsync();

            // Each row's TryCount, NextRetryOnUtc and StatusMessage are cleared and its
            // UpdatedOnUtc is stamped. The status stays Error.
            foreach (var row in rows)
            {
                row.TryCount = 0;
                row.NextRetryOnUtc = null;
                row.StatusMessage = string.Empty;
                row.UpdatedOnUtc = DateTime.UtcNow;
            }

            // The batch update runs only when something matched. The returned count is the number
            // of rows reset, or 0.
            if (rows.Any())
                await _ottoProductRepository.UpdateAsync(rows, false);

            return rows.Count;
        }

        #endregion

        #region Categories

        /// <summary>
        /// Gets the account's category mappings by category id
        /// </summary>
        public virtual async Task<IDictionary<int, OttoCategoryMap>> GetCategoryMapsAsync(int accountId)
            => (await _categoryMapRepository.GetAllAsync(query => query.Where(map => map.AccountId == accountId)))
                .GroupBy(map => map.CategoryId)
                .ToDictionary(group => group.Key, group => group.First());

        /// <summary>
        /// Creates or removes an account's category mapping
        /// </summary>
        public virtual async Task SaveCategoryMapAsync(int accountId, int categoryId, string ottoCategory)
        {
            // The existing mapping is looked up by account and category, taking the first one if
            // there are duplicates.
            var map = (await _categoryMapRepository.GetAllAsync(query =>
                query.Where(m => m.AccountId == accountId && m.CategoryId == categoryId))).FirstOrDefault();

            // A blank OTTO category removes the mapping if there is one. If there is none, nothing
            // changes.
            if (string.IsNullOrWhiteSpace(ottoCategory))
            {
                if (map != null)
                    await _categoryMapRepository.DeleteAsync(map, false);

                return;
            }

            if (map == null)
            {
                // The category text is stored trimmed, in new and in updated mappings alike.
                await _categoryMapRepository.InsertAsync(new OttoCategoryMap { AccountId = accountId, CategoryId = categoryId, OttoCategory = ottoCategory.Trim() }, false);
            }
            else
            {
                map.OttoCategory = ottoCategory.Trim();
                await _categoryMapRepository.UpdateAsync(map, false);
            }
        }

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
