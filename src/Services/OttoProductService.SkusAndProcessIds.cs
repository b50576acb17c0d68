/*
 * Looks up stored Otto product records through the repository, with no shared state beyond it. One
 * query fetches a product's records, optionally for a single account. Another maps a set of SKUs
 * to their records within one account. A third gathers the distinct pending process ids of both
 * kinds for an account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Media;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Represents service for managing Otto products.
/// </summary>
public partial class OttoProductService
{
    public virtual async Task<IList<OttoProduct>> GetOttoProductsAsync(int productId, int accountId = 0)
    {
        var query = _ottoProductRepository.Table
            .Where(p => p.ProductId == productId);

        // Zero or a negative accountId skips this filter, so records for every account are
        // returned.
        if (accountId > 0)
            query = query.Where(p => p.AccountId == accountId);

        return await query
            .OrderBy(p => p.AccountId)
            .ThenBy(p => p.CombinationId)
            .ToListAsync();
    }

    public virtual async Task<IDictionary<string, OttoProduct>> GetOttoProductsBySkusAsync(
        IEnumerable<string> skus,
        int accountId)
    {
        // Keys compare case-insensitively, so callers can look up a SKU in any casing.
        Dictionary<string, OttoProduct> result = new(StringComparer.InvariantCultureIgnoreCase);

        // Null input becomes an empty array, giving an empty dictionary. Distinct here is
        // case-sensitive, but the dictionary later merges case variants.
        string[] uniqueSkus = skus?
                                  .Where(sku => !string.IsNullOrWhiteSpace(sku))
                                  .Select(sku => sku.Trim())
                                  .Distinct()
                                  .ToArray()
                              ?? Array.Empty<string>();

        // Batches of 500 keep each Contains list bounded. For example, 1200 SKUs run three queries
        // of 500, 500 and 200.
        foreach (string[] chunk in uniqueSkus.Chunk(500))
        {
            var ottoProducts = await _ottoProductRepository.Table
                .Where(op => op.AccountId == accountId && chunk.Contains(op.Sku))
                .ToListAsync();

            foreach (OttoProduct ottoProduct in ottoProducts)
            {
                // TryAdd keeps the first row per SKU and ignores later rows whose SKU matches
                // ignoring case.
                result.TryAdd(ottoProduct.Sku, ottoProduct);
            }
        }

        return result;
    }

    public virtual async Task<(IList<string> ProductProcessIds, IList<string> PriceProcessIds)> GetOttoProcessIdsAsync(
        int accountId)
    {
        var processIds =
                await _ottoProductRepository.Table
                    .Where(op => op.AccountId == accountId && op.ProcessId != null && op.ProcessId != string.Empty)
                    .Select(op => op.ProcessId)
                    .Distinct()
                    .ToListAsync();

        // Same filter as above on the price process id column; each list excludes null and empty
        // ids.
        var priceProcessIds =
                await _ottoProductRepository.Table
                    .Where(op => op.AccountId == accountId && op.PriceProcessId != null && op.PriceProcessId != string.Empty)
                    .Select(op => op.PriceProcessId)
                    .Distinct()
                    .ToListAsync();

        return (processIds, priceProcessIds);
    }
}
