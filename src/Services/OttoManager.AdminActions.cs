using Microsoft.Extensions.Http;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Infrastructure;
using Nop.Services.Catalog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.ComponentModel;
using Nop.Services.Attributes;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Orchestrates the OTTO outbox: upload, poll, status, removal and shipments.
/// </summary>
public partial class OttoManager
{
    #region Ad-hoc actions

    /// <summary>
    /// Prepares or refreshes the outbox rows for products. They wait for the
    /// background sender or an explicit run. Returns the number of products
    /// that got at least one row plus any preparation errors.
    /// </summary>
    public virtual async Task<(int Queued, IList<string> Errors)> EnqueueProductsAsync(
        int accountId,
        IList<int> productIds)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account is null)
            return (0, new List<string> { "Account was not found." });

        var queued = 0;
        var errors = new List<string>();

        foreach (var product in await _productService.GetProductsByIdsAsync(productIds.Distinct().ToArray()))
        {
            var (rows, productErrors) = await EnqueueProductAsync(account, product, true);
            if (rows.Any()) queued++;
            errors.AddRange(productErrors);
        }

        if (errors.Any())
            await _logService.LogAsync(account, OttoLogType.Upload, OttoLogLevel.Warning,
                $"{errors.Count} product(s) reported preparation issues.", string.Join(Environment.NewLine, errors));

        return (queued, errors);
    }

    /// <summary>
    /// Uploads the requested outbox rows, polls their processes and sends
    /// delivery information. Skipped-product markers are left out. Requests
    /// above the admin row limit are only reset to pending for the poller.
    /// </summary>
    public virtual async Task<OttoRunResult> UploadProductsNowAsync(IList<int> rowIds)
    {
        var result = new OttoRunResult();

        // Picked rows get a fresh attempt budget (a manual send is an
        // operator decision).
        var rows = (await _ottoProductService.GetOttoProductsByIdsAsync(rowIds))
            .Where(row => !IsSkippedProductMarker(row))
            .ToList();
        foreach (var row in rows)
        {
            row.Status = OttoProductStatus.Pending;
            row.Attempts = 0;
            row.NextAttemptOnUtc = null;
        }
        await _ottoProductService.UpdateOttoProductsAsync(rows);

        if (!rows.Any())
            return result;

        if (rows.Count > OttoDefaults.MaxRowsPerAdminRequest)
        {
            result.Skipped = rows.Count;
            return result;
        }

        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);
            return result;
        }

        // Admin actions outlast a concurrent run instead of running doubled;
        // a busy gate is reported, the rows stay pending.
        if (!await _productRunLock.WaitAsync(OttoDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var (account, accountRows) in await GroupByAccountAsync(rows))
            {
                await ProcessAsync(account, accountRows, result);
                await PollProcessesAsync(account, OttoDefaults.ProcessPollWait);
                await SendDeliveryInformationAsync(account);
            }
        }
        finally
        {
            _productRunLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Prepares one product and uploads its outbox rows now; preparation
    /// errors are added to the result.
    /// </summary>
    public virtual async Task<OttoRunResult> UploadProductNowAsync(int accountId, int productId)
    {
        var (_, errors) = await EnqueueProductsAsync(accountId, new List<int> { productId });
        var productRows = await _ottoProductService.GetOttoProductsByProductAsync(productId, accountId);
        var result = await UploadProductsNowAsync(productRows.Select(row => row.Id).ToList());

        foreach (var error in errors)
            result.Errors.Add(error);

        return result;
    }

    /// <summary>Runs status refresh now, capped per request; the background refresh finishes the rest.</summary>
    public virtual async Task<OttoRunResult> RefreshStatusNowAsync(IList<int> rowIds)
    {
        var result = new OttoRunResult();

        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);
            return result;
        }

        var rows = (await _ottoProductService.GetOttoProductsByIdsAsync(rowIds))
            .Where(row => row.Status is not (OttoProductStatus.Pending or OttoProductStatus.Skipped) &&
                !IsSkippedProductMarker(row))
            .Take(OttoDefaults.MaxRowsPerAdminRequest)
            .ToList();
        result.Skipped = rowIds.Count - rows.Count;

        foreach (var (account, accountRows) in await GroupByAccountAsync(rows))
        {
            if (accountRows.Any(row => !string.IsNullOrEmpty(row.ProcessId) || !string.IsNullOrEmpty(row.PriceProcessId)))
                await PollProcessesAsync(account, TimeSpan.Zero);

            foreach (var row in accountRows)
            {
                result.Processed++;

                // Rows still waiting on a process are left to the poll.
                var current = await _ottoProductService.GetOttoProductByIdAsync(row.Id);
                if (current is null || current.Status is OttoProductStatus.Pending or OttoProductStatus.Submitted)
                {
                    result.Skipped++;
                    continue;
                }

                if (string.IsNullOrEmpty(await RefreshRowStatusAsync(account, current)))
                    result.Succeeded++;
                else
                    result.Failed++;
            }
        }

        return result;
    }

    /// <summary>
    /// Starts removal (deactivation) now, capped at twice the admin row limit.
    /// </summary>
    public virtual async Task<OttoRunResult> RemoveProductsAsync(IList<int> rowIds)
    {
        var result = new OttoRunResult();

        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);
            return result;
        }

        var rows = (await _ottoProductService.GetOttoProductsByIdsAsync(rowIds))
            .Where(row => row.Status != OttoProductStatus.Removed || (!string.IsNullOrEmpty(row.LastError) && string.IsNullOrEmpty(row.ProcessId)))
            .Take(OttoDefaults.MaxRowsPerAdminRequest * 2)
            .ToList();
        result.Skipped = rowIds.Count - rows.Count;

        // Removal outlasts a concurrent run instead of running doubled.
        if (!await _productRunLock.WaitAsync(OttoDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var (account, accountRows) in await GroupByAccountAsync(rows))
            {
                // An admin-started removal is an operator decision - it
                // clears the last error first.
                foreach (var row in accountRows)
                    row.LastError = null;

                result.Processed += accountRows.Count;
                var (succeeded, failed) = await DeactivateRowsAsync(account, accountRows);

                result.Succeeded += succeeded;
                result.Failed += failed;
            }
        }
        finally
        {
            _productRunLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Sets an OTTO category override for all outbox rows of one product
    /// (empty clears it). Returns the row count.
    /// </summary>
    public virtual async Task<int> SetCategoryOverrideAsync(int accountId, int productId, string category)
    {
        category = string.IsNullOrWhiteSpace(category)
            ? null
            : CommonHelper.EnsureMaximumLength(category.Trim(), 200);

        var rows = await _ottoProductService.GetOttoProductsByProductAsync(productId, accountId);
        foreach (var row in rows.Where(row => !IsSkippedProductMarker(row)))
            row.CategoryOverride = category;

        await _ottoProductService.UpdateOttoProductsAsync(rows);
        return rows.Count(row => !IsSkippedProductMarker(row));
    }

    #endregion

    #region Shipments

    /// <summary>
    /// Maps the order's shipping method to the shop-specific carrier label,
    /// falling back to the account default and finally the plugin default.
    /// </summary>
    public static string ResolveCarrier(OttoAccount account, Order order)
    {
        var carrier = ParseMapping(account.CarrierMapping)
            .FirstOrDefault(line => (order.ShippingRateComputationMethodSystemName ?? string.Empty)
                .Contains(line.Key, StringComparison.InvariantCultureIgnoreCase) ||
                (order.ShippingMethod ?? string.Empty).Contains(line.Key, StringComparison.InvariantCultureIgnoreCase)).Value;

        if (string.IsNullOrWhiteSpace(carrier))
            carrier = string.IsNullOrWhiteSpace(account.DefaultCarrier) ? OttoDefaults.DefaultCarrier : account.DefaultCarrier;

        return carrier.Trim().ToUpperInvariant();
    }

    /// <summary>True for carriers listed as parcel carriers.</summary>
    public static bool IsParcelCarrier(string carrier)
        => OttoDefaults.ParcelCarriers.Contains(carrier, StringComparer.InvariantCultureIgnoreCase);
    #endregion

    protected virtual async Task FailShipmentAsync(OttoOrder record, string error)
    {
        var settings = await LoadSettingsAsync();

        record.ShipmentAttempts++;
        record.LastError = CommonHelper.EnsureMaximumLength(error, 4_000);

        if (record.ShipmentAttempts >= Math.Max(1, settings.MaxAttempts))
        {
            record.ShipmentStatus = OttoShipmentStatus.Abandoned;
            record.NextShipmentAttemptOnUtc = null;
            await AddOrderNoteAsync(record.OrderId,
                $"OTTO shipment notification abandoned after {record.ShipmentAttempts} attempts — last error: {error}. " +
                "Retry manually from the shipments screen.");
        }
        else
        {
            record.ShipmentStatus = OttoShipmentStatus.Failed;
            record.NextShipmentAttemptOnUtc = DateTime.UtcNow.Add(GetRetryDelay(record.ShipmentAttempts));
        }

        record.UpdatedOnUtc = DateTime.UtcNow;
        await _ottoOrderService.UpdateAsync(record);
    }
}
