/*
 * Submits queued rows to Otto in one pass. Each non-marker row is checked, built into a variation
 * by the product builder, and then skipped, failed or queued; the queue is posted in batches that
 * keep each product whole. Rows already on Otto that became ineligible go to DeactivateRowsAsync
 * instead of being skipped. A successful batch marks its rows Submitted with the shared process id
 * and stores the data hash and price that later runs compare against. It also requests activation
 * for SKUs that had a Moin but no stored hash.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Represents the Otto synchronisation manager.
    /// </summary>
    public partial class OttoManager
    {
        #region Services

        /// <summary>
        /// Creates a filtered queue and processes it through the Otto API.
        /// </summary>
        /// <param name="account">Otto account.</param>
        /// <param name="rows">Queue rows.</param>
        /// <param name="result">Run result.</param>
        public async Task ProcessAsync(OttoAccount account, IList<OttoProduct> rows, OttoRunResult result)
        {
            // Empty input returns before any lookup or log.
            if (!rows.Any())
                return;

            var store = await _storeService.GetStoreByIdAsync(account.StoreId);
            var languageId = await _productBuilder.GetLanguageIdAsync(store);
            // Products and combinations are loaded once for all rows and then looked up per row; a
            // combination id of 0 stands for the product itself and is not queried.
            var products = (await _productService.GetProductsByIdsAsync(rows.Select(row => row.ProductId).Distinct().ToArray())).ToDictionary(product => product.Id);
            var combinationIds = rows.Where(row => row.CombinationId > 0).Select(row => row.CombinationId).Distinct().ToArray();
            var combinations = combinationIds.Any()
                ? (await _productAttributeCombinationRepository.Table.Where(combination => combinationIds.Contains(combination.Id)).ToListAsync()).ToDictionary(combination => combination.Id)
                : new Dictionary<int, ProductAttributeCombination>();
            var queue = new List<OttoPreparedVariation>();
            var rowsToDeactivate = new List<OttoProduct>();
            var warnings = new List<string>();

            // Skipped markers are left out entirely and are not counted in Processed.
            foreach (var group in rows.Where(row => !IsSkippedProductMarker(row)).GroupBy(row => row.ProductId))
            {
                var product = products.GetValueOrDefault(group.Key);
                // Eligibility is checked once per product and applies to all of its rows; product
                // is null when its id is not among the loaded products.
                var productReason = await GetIneligibilityReasonAsync(account, product);

                foreach (var row in group.OrderBy(row => row.CombinationId))
                {
                    // Each row counted here is then tallied under exactly one of Skipped, Failed
                    // or Succeeded by the branch it takes; queued rows are tallied only after
                    // their batch is posted.
                    result.Processed++;

                    try
                    {
                        var combination = combinations.GetValueOrDefault(row.CombinationId);
                        // The product-level reason wins; otherwise a row whose combination id is
                        // no longer found gets its own reason.
                        var reason = productReason
                            ?? ((row.CombinationId > 0 && combination is null) ? "Kombination ist nicht mehr vorhanden." : null);

                        if (!string.IsNullOrEmpty(reason))
                        {
                            // A row on Otto is not skipped but collected for deactivation with the
                            // reason in LastError; it is not saved at this point.
                            if (IsOnOtto(row))
                            {
                                row.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);
                                rowsToDeactivate.Add(row);
                            }
                            else
                                await SkipProductAsync(account, row, reason);

                            result.Skipped++;
                            continue;
                        }

                        var category = await _ottoProductService.GetEffectiveCategoryAsync(account, product.Id, row);

                        if (string.IsNullOrEmpty(category))
                        {
                            result.Failed++;
                            await FailProductAsync(account, row, "Keine gültige Otto-Kategorie zugeordnet.", refreshStatus: true);
                            continue;
                        }

                        var categoryGroup = (await _catalogService.GetCategoryGroupAsync(account, category)).Group;
                        var variation = await _productBuilder.PrepareVariationAsync(new OttoVariationContext
                        {
                            Account = account,
                            Store = store,
                            LanguageId = languageId,
                            Row = row,
                            Product = product,
                            Combination = combination,
                            Category = category,
                            CategoryGroup = categoryGroup
                        });

                        if (variation.Variation == null)
                        {
                            result.Failed++;
                            await FailProductAsync(account, row, variation.Error, refreshStatus: true);
                            continue;
                        }

                        foreach (var warning in variation.Warnings)
                            warnings.Add($"{GetRowText(row)}: {warning}");

                        var hash = OttoProductBuilder.ComputeDataHash(variation.Variation, account);

                        // Pending and Error rows are always sent. Other rows whose hash matches,
                        // compared case-insensitively, are not resent; their SubmittedOnUtc is
                        // refreshed, which also freezes their keys in SaveProductRowAsync.
                        // FailProductAsync and MarkProductRemoved clear DataHash, so rows they
                        // touched never match here.
                        if (row.Status is not OttoProductStatus.Pending and not OttoProductStatus.Error &&
                            string.Equals(row.DataHash, hash, StringComparison.InvariantCultureIgnoreCase))
                        {
                            row.SubmittedOnUtc = DateTime.UtcNow;
                            await _ottoProductService.UpdateOttoProductAsync(row);
                            result.Skipped++;
                            continue;
                        }

                        // Category and brand are set on the row now and saved later, either by the
                        // batch update or by FailProductAsync, depending on how the batch ends.
                        row.OttoCategory = CommonHelper.EnsureMaximumLength(category, 200);
                        row.BrandId = CommonHelper.EnsureMaximumLength(variation.Variation.ProductDescription.BrandId, 50);
                        queue.Add(new OttoPreparedVariation { Row = row, Variation = variation.Variation, Hash = hash, Price = variation.Price });
                    }
                    catch (Exception exception)
                    {
                        result.Failed++;
                        await FailProductAsync(account, row, exception.Message, details: exception.ToString(), refreshStatus: true);
                    }
                }
            }

            if (warnings.Any())
                await _logService.LogAsync(account, OttoLogType.Submission, OttoLogLevel.Warning, $"Otto validation produced {warnings.Count} warning(s).", string.Join(Environment.NewLine, warnings.Take(500)));

            if (rowsToDeactivate.Any())
                _ = await DeactivateRowsAsync(account, rowsToDeactivate);

            // Batches never split a product's variations, so all rows of one product share one
            // processId.
            foreach (var batch in SplitByProduct(queue, OttoDefaults.ProductsBatchSize))
            {
                var response = await _ottoHttpClient.PostProductsAsync(account, batch.Select(item => item.Variation).ToList());
                var processId = OttoHttpClient.GetProcessId(response.Data);

                // A success without a processId counts as a failure. Every row in the batch fails
                // with the same message and without a status refresh, and the log names a SKU and
                // product only for a single-row batch.
                if (!response.IsSuccess || string.IsNullOrEmpty(processId))
                {
                    var message = response.IsSuccess ? "Otto returned no processId." : response.Error;

                    foreach (var item in batch)
                    {
                        result.Failed++;
                        await FailProductAsync(account, item.Row, message, refreshStatus: false);
                    }

                    await _logService.LogAsync(account, OttoLogType.Submission, OttoLogLevel.Error, $"Otto submission of {batch.Count} products failed: {message}", response.FormatDetails(), sku: batch.Count == 1 ? batch[0].Row.Sku : null, productId: batch.Count == 1 ? batch[0].Row.ProductId : 0);
                    continue;
                }

                // Collected before the loop below overwrites DataHash. Rows with a Moin but no
                // stored hash, such as ones whose hash a failure or removal cleared, get an
                // activation request after the upload.
                var renameSkus = batch.Where(item => string.IsNullOrEmpty(item.Row.DataHash) && !string.IsNullOrEmpty(item.Row.Moin)).Select(item => item.Row.Sku).ToList();
                var now = DateTime.UtcNow;

                foreach (var item in batch)
                {
                    item.Row.Status = OttoProductStatus.Submitted;
                    item.Row.ProcessId = processId;
                    item.Row.SubmittedOnUtc = now;
                    item.Row.DataHash = item.Hash;
                    item.Row.LastPrice = item.Price;
                    item.Row.NextAttemptOnUtc = null;

                    // An ArchivedLastError value survives a successful submission; any other error
                    // text is cleared.
                    if (!string.Equals(item.Row.LastError, OttoDefaults.ArchivedLastError, StringComparison.InvariantCulture))
                        item.Row.LastError = null;
                }

                await _ottoProductService.UpdateOttoProductsAsync(batch.Select(item => item.Row).ToList());
                // Succeeded counts rows accepted into an Otto process, not the outcome of that
                // process.
                result.Succeeded += batch.Count;
                await _logService.LogAsync(account, OttoLogType.Submission, OttoLogLevel.Information, $"Submitted {batch.Count} products to Otto, processId={processId}.", response.FormatDetails(), sku: batch.Count == 1 ? batch[0].Row.Sku : null, productId: batch.Count == 1 ? batch[0].Row.ProductId : 0);

                // Chunk yields arrays of at most ActiveStatusBatchSize SKUs. Each chunk's response
                // is only logged and changes neither the rows nor the run counters.
                foreach (var chunk in renameSkus.Chunk(OttoDefaults.ActiveStatusBatchSize))
                {
                    var activeResponse = await _ottoHttpClient.PostActiveStatusAsync(account, new ActiveStatusListRequest
                    {
                        Status = chunk.Select(sku => new ActiveStatus { Sku = sku, Active = true }).ToList()
                    });

                    await _logService.LogAsync(account, OttoLogType.Submission, activeResponse.IsSuccess ? OttoLogLevel.Information : OttoLogLevel.Error, activeResponse.IsSuccess ? $"Requested activation for {chunk.Length} renamed SKUs." : $"Otto rename {chunk.Length} failed: {activeResponse.Error}", activeResponse.FormatDetails());
                }
            }
        }

        #endregion
    }
}
