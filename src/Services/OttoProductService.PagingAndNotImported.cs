/*
 * Reads rows and product ids in batches. One query returns sellable rows of an account in
 * ascending Id order after a given Id. The other returns ids of shop products that have no Otto
 * row for the account yet.
 */
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoProductService
{
    /// <summary>
    /// This is keyset paging: pass 0 as afterId for the first batch, then the highest Id of the
    /// previous batch. afterId itself is excluded.
    /// </summary>
    public async Task<IList<OttoProduct>> GetOttoProductsSinceLastIdWithStatusAsync(int accountId, int afterId, int count)
    {
        IList<int> statusIds = GetSellableStatusIds();
        var query = _ottoProductRepository.Table
             .Where(o => o.AccountId == accountId && o.Id > afterId &&  statusIds.Contains(o.StatusId))
             .OrderBy(o => o.Id)
             .Take(count);
        

        return await query.ToListAsync();
    }

    public async Task<IList<int>> GetNotImportedProductIdsAsync(OttoAccount account, int maxCount)
    {
        // Only undeleted, published, individually visible simple products qualify.
        var query = _productRepository.Table.Where(p => !p.Deleted && p.Published && p.VisibleIndividually && p.ProductTypeId == (int)ProductType.SimpleProduct);
        var ottoQuery = _ottoProductRepository.Table.Where(o => o.AccountId == account.Id);

        // The field chosen as the product key must be non-empty. Any other key value adds no
        // filter.
        query = account.ProductKey switch
        {
            ProductKey.Sku => query.Where(p => p.Sku != null && p.Sku != string.Empty),
            ProductKey.Gtin => query.Where(p => p.Gtin != null && p.Gtin != string.Empty),
            ProductKey.ManufacturerPartNumber => query.Where(p => p.ManufacturerPartNumber != null && p.ManufacturerPartNumber != string.Empty),
            _ => query
        };
        query = await _storeMappingService.ApplyStoreMapping(query, account.StoreId);
        // A product that has any row for this account, whatever its combination, is left out.
        query = query.Where(p => !ottoQuery.Any(o => o.ProductId == p.Id));
        var resultQuery = query.OrderBy(p => p.Id).Select( p => p.Id);

        return await resultQuery.Take(maxCount).ToListAsync();
    }
}
