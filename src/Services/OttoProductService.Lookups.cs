/*
 * Looks up Otto product records for one account by EAN, SKU, a set of ids, or a price or general
 * process id, querying the repository table directly. The EAN and SKU lookups trim the value and
 * return null without querying when it is blank. The id and process id lookups return lists, and
 * the process id lookups order them by Id.
 */
#region Usings

using System.Collections.Concurrent;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Seo;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Vendors;

#endregion

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoProductService
{
    public async Task<OttoProduct> FindByEanAsync(int accountId, string ean)
    {
        if (string.IsNullOrWhiteSpace(ean))
            return null;

        ean = ean.Trim();

        // When several rows share the EAN, ordering by Id makes the lowest Id the one returned.
        return await _ottoProductRepository.Table
            .Where(x => x.AccountId == accountId && x.Ean == ean)
            .OrderBy(x => x.Id)
            .FirstOrDefaultAsync();
    }

    public async Task<OttoProduct> FindBySkuAsync(int accountId, string sku)
    {
        if (string.IsNullOrWhiteSpace(sku))
            return null;

        sku = sku.Trim();

        // No ordering is applied here, so if rows share a SKU, this code does not fix which one is
        // returned.
        return await _ottoProductRepository.Table
            .FirstOrDefaultAsync(x => x.AccountId == accountId && x.Sku == sku);
    }

    public async Task<IList<OttoProduct>> GetByIdsAsync(IList<int> ids)
    {
        // Null or empty input returns a new empty list without querying.
        if (ids == null || !ids.Any())
            return new List<OttoProduct>();

        // Duplicates are dropped before the Contains filter, so ids 3, 3, 5 become 3, 5.
        var distinctIds = ids.Distinct().ToArray();

        return await _ottoProductRepository.Table
            .Where(x => distinctIds.Contains(x.Id))
            .ToListAsync();
    }

    public async Task<IList<OttoProduct>> GetByPriceProcessIdAsync(int accountId, string priceProcessId)
    {
        return await _ottoProductRepository.Table
            .Where(x => x.AccountId == accountId && x.PriceProcessId == priceProcessId)
            .OrderBy(x => x.Id)
            .ToListAsync();
    }

    public async Task<IList<OttoProduct>> GetByProcessIdAsync(int accountId, string processId)
    {
        return await _ottoProductRepository.Table
            .Where(x => x.AccountId == accountId && x.ProcessId == processId)
            .OrderBy(x => x.Id)
            .ToListAsync();
    }
}
