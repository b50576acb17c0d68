using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Reads cached listing rows per account.
/// </summary>
public partial class OttoProductService
{
    /// <summary>
    /// Returns sellable rows of an account whose sent delivery profile is missing or differs from the expected one.
    /// </summary>
    public virtual async Task<IList<OttoProduct>> GetCachedSellableAsync(
        int accountId,
        string expected,
        int maxCount)
    {
        var statusIds = GetSellableStatusIds();

        var query = _ottoProductRepository.Table.Where(cp =>
            cp.AccountId == accountId &&
            statusIds.Contains(cp.StatusId) &&
            (cp.DeliveryProfileSent == null ||
             cp.DeliveryProfileSent != expected));

        return await query
            .OrderBy(cp => cp.Id)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// Rows due for upload: pending rows, and failed rows whose retry time has come.
    /// </summary>
    public virtual async Task<IList<OttoProduct>> GetDueForUploadAsync(
        int accountId,
        DateTime utcNow,
        int maxCount)
    {
        return await _ottoProductRepository.Table
            .Where(cp =>
                cp.AccountId == accountId &&
                (cp.StatusId == (int)OttoProductStatus.Pending
                || cp.StatusId == (int)OttoProductStatus.Error && (cp.NextAttemptOnUtc == null || cp.NextAttemptOnUtc <= utcNow)))
            .OrderBy(cp => cp.ProductId)
            .ThenBy(cp => cp.Id)
            .Take(maxCount)
            .ToListAsync();
    }

    /// <summary>
    /// First-check path: picks rows at StatusId=30 whose MarketplaceStatusUtc has not
    /// been stamped yet and whose LastStatusCheckUtc (or SubmittedOnUtc, for never-checked rows)
    /// is older than <paramref name="checkedBeforeUtc"/>.
    /// </summary>
    public virtual async Task<IList<OttoProduct>> GetSentFirstCheckAsync(
        int accountId,
        DateTime checkedBeforeUtc,
        int maxCount)
    {
        return await _ottoProductRepository.Table
            .Where(cp =>
                cp.AccountId == accountId &&
                cp.StatusId == (int)OttoProductStatus.Accepted &&
                cp.MarketplaceStatusUtc == null &&
                (cp.LastStatusCheckUtc ?? cp.SubmittedOnUtc) < checkedBeforeUtc)
            .OrderBy(cp => cp.LastStatusCheckUtc)
            .ThenBy(cp => cp.Id)
            .Take(maxCount)
            .ToListAsync();
    }
}
