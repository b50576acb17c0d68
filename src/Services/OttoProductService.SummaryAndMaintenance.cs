/*
 * Account-level maintenance of Otto rows: per-status counts, a sellable check, a reset of failed
 * uploads, and saving of category mappings. Saving a mapping also drops the account's cached
 * mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoProductService
{
    public async Task<IList<(int AccountId, OttoProductStatus Status, int Count)>> GetOttoSummaryAsync()
    {
        // Grouping and counting run in the database. The status id becomes the enum only after
        // loading.
        var grouped = await _ottoProductRepository.Table
            .GroupBy(item => new { item.AccountId, item.StatusId })
            .Select(group => new
            {
                group.Key.AccountId,
                group.Key.StatusId,
                Count = group.Count()
            })
            .ToListAsync();

        return grouped
            .Select(item => (item.AccountId, (OttoProductStatus)item.StatusId, item.Count))
            .ToList();
    }

    public async Task<bool> HasSellableOttoProductsAsync(int accountId)
    {
        var statusIds = GetSellableStatusIds();

        return await _ottoProductRepository.Table.AnyAsync(item =>
            item.AccountId == accountId && statusIds.Contains(item.StatusId));
    }

    /// <summary>
    /// Error and Timeout rows go back to Pending with zero attempts and no retry time, while
    /// LastError is left as is. Returns how many rows were reset, which is 0 when there are none.
    /// </summary>
    public async Task<int> ResetUploadErrorsAsync(int accountId)
    {
        var items = await _ottoProductRepository.Table
            .Where(item => item.AccountId == accountId &&
                           (item.StatusId == (int)OttoProductStatus.Error ||
                            item.StatusId == (int)OttoProductStatus.Timeout))
            .ToListAsync();

        foreach (var item in items)
        {
            item.Status = OttoProductStatus.Pending;
            item.Attempts = 0;
            item.NextAttemptOnUtc = null;
        }

        await UpdateOttoProductsAsync(items);

        return items.Count;
    }

    public async Task SaveOttoCategoryMapAsync(int accountId, int categoryId, string? ottoCategory)
    {
        // The cache entry is dropped first so that the next GetCachedMappingsAsync reloads from
        // the table, even when nothing is written below.
        _mapsByAccount.Remove(accountId);

        var existing = await _categoryMapRepository.Table
            .FirstOrDefaultAsync(item => item.AccountId == accountId && item.CategoryId == categoryId);

        var normalizedOttoCategory = ottoCategory?.Trim();
        // A null or blank category deletes the existing mapping instead of saving an empty one.
        if (string.IsNullOrEmpty(normalizedOttoCategory))
        {
            if (existing is not null)
                await _categoryMapRepository.DeleteAsync(existing, false);

            return;
        }

        // New and updated mappings both store the trimmed name, capped at 200 characters.
        if (existing is null)
        {
            await _categoryMapRepository.InsertAsync(new OttoCategoryMap
            {
                AccountId = accountId,
                CategoryId = categoryId,
                OttoCategory = CommonHelper.EnsureMaximumLength(normalizedOttoCategory, 200)
            }, false);

            return;
        }

        existing.OttoCategory = CommonHelper.EnsureMaximumLength(normalizedOttoCategory, 200);
        await _categoryMapRepository.UpdateAsync(existing, false);
    }
}
