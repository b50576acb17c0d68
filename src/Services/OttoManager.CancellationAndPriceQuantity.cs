/*
 * Covers the OTTO-side cancellation of a locally cancelled order, the timed removal of address
 * personal data from imported orders, price and quantity sync for whole accounts or admin-picked
 * outbox rows, and the product checks and skipped-product markers used when products are prepared.
 * Both price/quantity entry points share _priceQuantityRunLock, so only one of them runs at a
 * time: the scheduled run gives up at once when the gate is busy unless waitForRun is set, while
 * the admin run waits up to ManualRunWait. Cancellation and both sync paths stop with the licence
 * message when CheckLicenseAsync returns text. Skipped-product markers are outbox rows with a
 * prefixed SKU and no submit date that only hold the reason a product was left out.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoManager
{
    #region Methods

    /// <summary>
    /// Returns without any change when the order was not imported from OTTO or its account is gone;
    /// only items still in the processable fulfillment status and without a sent cancellation count
    /// as open.
    /// </summary>
    public virtual async Task CancelOnOttoAsync(Order order)
    {
        var ottoOrder = await _ottoOrderService.GetByOrderIdAsync(order.Id);
        if (ottoOrder is null)
            return;

        var account = await _accountService.GetAccountByIdAsync(ottoOrder.AccountId);
        if (account is null)
            return;

        var items = await _ottoOrderService.GetItemsAsync(ottoOrder.Id);
        var open = items
            .Where(item => string.Equals(item.FulfillmentStatus, OttoDefaults.FulfillmentProcessable, StringComparison.InvariantCultureIgnoreCase) &&
                !item.CancellationSentUtc.HasValue)
            .ToList();

        // The shipment status becomes NotRequired before any other check, so it is saved on every
        // path below, whether or not a cancellation is sent.
        ottoOrder.ShipmentStatus = OttoShipmentStatus.NotRequired;
        if (!open.Any())
        {
            await _ottoOrderService.UpdateAsync(ottoOrder);
            return;
        }

        // The licence is only checked for an active account with CancelOnOtto on, so licenseError
        // stays null otherwise and the log adds a licence reason only when one exists. If any
        // condition fails, the order is saved locally and a note and warning ask the operator to
        // follow up, but nothing reaches OTTO.
        var licenseError = account.CancelOnOtto && account.Active ? await CheckLicenseAsync() : null;
        if (!account.CancelOnOtto || !account.Active || !OttoAccountService.HasCredentials(account) || !string.IsNullOrEmpty(licenseError))
        {
            await _ottoOrderService.UpdateAsync(ottoOrder);
            await AddOrderNoteAsync(order.Id, $"Paid Otto order cancellation was not sent to Otto. {ottoOrder.OrderNumber} Check the Otto integration log and review inventory and fulfillment separately if stock still needs adjustment.");
            var licenseReason = string.IsNullOrEmpty(licenseError) ? string.Empty : $" License reason: {licenseError}.";
            await _logService.LogAsync(account, OttoLogType.OrderStatus, OttoLogLevel.Warning, $"Paid local cancellation without Otto position cancellation is active. Order {order.CustomOrderNumber}, Otto={ottoOrder.OrderNumber}.{licenseReason}", null, order.Id, 0, ottoOrder.SalesOrderId);
            return;
        }

        await CancelPositionItemsAsync(account, order, ottoOrder, open);
    }

    /// <summary>
    /// Sends the cancellation of the open position items of an order to OTTO (the work behind the licence check)
    /// </summary>
    protected virtual async Task CancelPositionItemsAsync(OttoAccount account, Order order, OttoOrder ottoOrder, IList<OttoOrderItem> open)
    {
        var errors = new List<string>();
        var details = new List<string>();
        // Each open item is cancelled with its own request; a failure is collected and the loop
        // goes on, so one rejected position does not block the others.
        foreach (var item in open)
        {
            var response = await _ottoHttpClient.CancelPositionItemAsync(account, ottoOrder.SalesOrderId, item.PositionItemId);
            details.Add(response.FormatDetails());
            if (!response.IsSuccess)
            {
                errors.Add($"{item.Sku}: {response.Error}");
                continue;
            }

            // Stamping CancellationSentUtc removes the item from the open set, so a later call for
            // the same order sends only the positions that failed.
            item.CancellationSentUtc = DateTime.UtcNow;
            await _ottoOrderService.UpdateItemAsync(item);
        }

        if (errors.Any())
        {
            ottoOrder.LastError = CommonHelper.EnsureMaximumLength($"Cancellation errors: {string.Join('|', errors)}", 4000);
            // The note reports sent versus open: with 3 open items and 1 error it reads "2/3".
            await AddOrderNoteAsync(order.Id, $"{open.Count - errors.Count}/{open.Count} Otto cancellation message(s) sent. Errors: {string.Join('|', errors)}");
            await _logService.LogAsync(account, OttoLogType.OrderStatus, OttoLogLevel.Error, $"Otto cancellation partially failed. Order {order.CustomOrderNumber}, Fehler={errors.Count}/{open.Count}, Otto={ottoOrder.OrderNumber}.", string.Join(Environment.NewLine + Environment.NewLine, details), order.Id, 0, ottoOrder.SalesOrderId);
        }
        else
        {
            await AddOrderNoteAsync(order.Id, $"{open.Count} Otto cancellation message(s) sent before the local order is cancelled.");
            await _logService.LogAsync(account, OttoLogType.OrderStatus, OttoLogLevel.Information, $"Otto cancellation accepted. Order {order.CustomOrderNumber}, open positions={open.Count}, Otto={ottoOrder.OrderNumber}.", string.Join(Environment.NewLine + Environment.NewLine, details), order.Id, 0, ottoOrder.SalesOrderId);
        }

        // Saved once at the end, carrying the NotRequired status set by the caller and, on partial
        // failure, the last error.
        await _ottoOrderService.UpdateAsync(ottoOrder);
    }

    /// <summary>
    /// A retention of zero or less turns the cleanup off. Otherwise at most PiiCleanupBatchSize
    /// records are fetched for the cutoff, e.g. 30 days gives now minus 30 days, and the rest wait
    /// for the next call.
    /// </summary>
    public virtual async Task DeletePersonalDataAsync()
    {
        var settings = await LoadSettingsAsync();
        if (settings.PiiRetentionDays <= 0)
            return;

        var records = await _ottoOrderService.GetOrdersForPiiCleanupAsync(DateTime.UtcNow.AddDays(-settings.PiiRetentionDays), OttoDefaults.PiiCleanupBatchSize);
        if (!records.Any())
            return;

        foreach (var record in records)
        {
            var order = await _orderService.GetOrderByIdAsync(record.OrderId);
            if (order is not null)
            {
                await FlushAddressPiiAsync(order.BillingAddressId);
                await FlushAddressPiiAsync(order.ShippingAddressId);
            }

            // The record is stamped even when its store order no longer exists, so its addresses
            // are never looked up again by this step.
            record.PiiDeletedOnUtc = DateTime.UtcNow;
            await _ottoOrderService.UpdateAsync(record);
        }

        await _logService.LogAsync(null, OttoLogType.Housekeeping, OttoLogLevel.Information,
            $"Otto personal data deleted. Orders={records.Count}, Retention={settings.PiiRetentionDays} days.");
    }

    /// <summary>
    /// The licence is checked inside the gate, so a busy call returns IsBusy without touching it.
    /// </summary>
    public virtual async Task<OttoRunResult> SyncPriceQuantityAsync(int? accountId = null, bool waitForRun = false)
    {
        var result = new OttoRunResult();
        if (!await _priceQuantityRunLock.WaitAsync(waitForRun ? OttoDefaults.ManualRunWait : TimeSpan.Zero))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            var license = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(license))
            {
                result.Errors.Add(license);
                return result;
            }

            var settings = await LoadSettingsAsync();
            // Only active accounts that upload prices or quantities take part; each gets at most
            // PriceQuantityPerRun rows, never fewer than 1.
            var accounts = await GetActiveAccountsAsync(accountId, account => account.UploadPrices || account.UploadQuantities);

            foreach (var account in accounts)
            {
                try
                {
                    await UpdateAccountPriceQuantityAsync(account, null, Math.Max(1, settings.PriceQuantityPerRun), false, result);
                }
                catch (Exception exception)
                {
                    result.Errors.Add($"{account.Name}: {exception.Message}");
                    await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Error, $"Otto price/quantity run failed {account.Name}: {exception.Message}", exception.ToString());
                }
            }
        }
        finally
        {
            _priceQuantityRunLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Only rows in a sellable status are taken, capped at MaxRowsPerAdminRequest; Skipped counts
    /// every other requested id, including ids not found, e.g. 5 ids with 3 sellable rows give
    /// Skipped 2. Skipped is already set when the gate turns out busy.
    /// </summary>
    public virtual async Task<OttoRunResult> SyncPriceQuantityNowAsync(IList<int> rowIds)
    {
        var result = new OttoRunResult();
        var license = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(license))
        {
            result.Errors.Add(license);
            return result;
        }

        var sellableStatusIds = OttoProductService.GetSellableStatusIds();
        var loadedRows = await _ottoProductService.GetOttoProductsByIdsAsync(rowIds);
        var rows = loadedRows
            .Where(row => sellableStatusIds.Contains(row.StatusId))
            .Take(OttoDefaults.MaxRowsPerAdminRequest)
            .ToList();
        result.Skipped = rowIds.Count - rows.Count;
        if (!await _priceQuantityRunLock.WaitAsync(OttoDefaults.ManualRunWait))
        {
            result.IsBusy = true;
            return result;
        }

        try
        {
            foreach (var group in await GroupByAccountAsync(rows))
            {
                var account = group.Item1;
                var accountRows = group.Item2;
                // An account with both uploads off adds one error and its rows are not counted as
                // processed.
                if (!account.UploadPrices && !account.UploadQuantities)
                {
                    result.Errors.Add($"{account.Name}: Otto prices are disabled.");
                    continue;
                }

                // Passes the picked rows with a limit equal to their count, so every picked row of
                // the account fits in the run.
                await UpdateAccountPriceQuantityAsync(account, accountRows, accountRows.Count, true, result);
            }
        }
        finally
        {
            _priceQuantityRunLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Returns the first failed check as text, or null when the product may be listed; the null and
    /// deleted check must come first because the later checks read the product.
    /// </summary>
    protected virtual async Task<string> GetIneligibilityReasonAsync(OttoAccount account, Product product)
    {
        if (product is null || product.Deleted)
            return "Product not found.";

        if (product.ProductType != ProductType.SimpleProduct)
            return "Only simple Nop products are supported.";

        if (!product.Published)
            return "Product is not published.";

        if (!product.VisibleIndividually)
            return "Product is not visible individually.";

        if (!await _storeMappingService.AuthorizeAsync(product, account.StoreId))
            return "Product is not assigned to this store.";

        return null;
    }

    protected static string GetRowText(OttoProduct row) => $"Product {row.Sku}, EAN {row.Ean}";

    /// <summary>
    /// A row counts as on OTTO as soon as any of these holds: a listed status, a MOIN, or a stored
    /// data hash.
    /// </summary>
    protected static bool IsOnOtto(OttoProduct row)
    {
        return OttoProductService.GetListedStatusIds().Contains(row.StatusId) ||
               !string.IsNullOrEmpty(row.Moin) ||
               !string.IsNullOrEmpty(row.DataHash);
    }

    /// <summary>
    /// A row with a submit date is never a marker, and a null SKU gives false through the "== true"
    /// comparison.
    /// </summary>
    protected static bool IsSkippedProductMarker(OttoProduct row)
        => row is not null && !row.SubmittedOnUtc.HasValue &&
            row.Sku?.StartsWith(OttoDefaults.SkippedProductMarkerPrefix, StringComparison.InvariantCultureIgnoreCase) == true;

    /// <summary>
    /// Adds nothing when the product already has a row without combination or a marker exists, so
    /// each account holds at most one marker per product. SKU, reference and EAN all hold the
    /// marker text.
    /// </summary>
    protected virtual async Task SaveSkippedProductMarkerAsync(OttoAccount account, Product product, IList<string> errors)
    {
        var marker = $"{OttoDefaults.SkippedProductMarkerPrefix}{product.Id}";
        if (await _ottoProductService.GetOttoProductAsync(account.Id, product.Id, 0) is not null ||
            await _ottoProductService.GetOttoProductBySkuAsync(account.Id, marker) is not null)
            return;

        var now = DateTime.UtcNow;
        await _ottoProductService.InsertOttoProductAsync(new OttoProduct
        {
            AccountId = account.Id,
            ProductId = product.Id,
            CombinationId = 0,
            Sku = marker,
            ProductReference = marker,
            Ean = marker,
            Status = OttoProductStatus.Skipped,
            LastError = CommonHelper.EnsureMaximumLength(string.Join("; ", errors) + " The product was skipped.", 4000),
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        });
    }

    #endregion
}
