/*
 * Turns catalog products into per-account queue rows and records what happens when a row is failed
 * or skipped. EnqueueProductAsync checks eligibility, the product reference and EANs. It then
 * clears any skipped marker stored at combination 0 and calls SaveProductRowAsync once for a
 * simple product, or once per combination that has an EAN. EnqueueAutomaticAsync runs this for a
 * limited batch of product ids and stores a skipped marker for each product that yields no row.
 * FailProductAsync and SkipProductAsync move an existing row to Error, Abandoned or Skipped and
 * log it. SplitByProduct groups prepared variations into upload batches that never split a
 * product.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Newtonsoft.Json;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    public partial class OttoManager
    {
        #region Utilities

        /// <summary>
        /// Looks only at the row keyed by combination 0, which is also the key of a simple
        /// product's own row. Deleting a marker there lets SaveProductRowAsync insert a fresh
        /// Pending row instead of finding the marker and returning it.
        /// </summary>
        protected virtual async Task DeleteSkippedProductMarkerAsync(OttoAccount account, int productId)
        {
            var row = await _ottoProductService.GetOttoProductAsync(account.Id, productId, 0);
            if (IsSkippedProductMarker(row))
                await _ottoProductService.DeleteOttoProductAsync(row);
        }

        /// <summary>
        /// Saves the row of a product or combination. Returns the (row, error) tuple. Existing
        /// rows keep their key fields once they were submitted, so a re-read
        /// never renames an Otto listing; the stable key wins over the source.
        /// </summary>
        protected virtual async Task<(OttoProduct row, string error)> SaveProductRowAsync(OttoAccount account,
            int productId, int combinationId, string ean, string sku, string productReference, bool requeue)
        {
            var utcNow = DateTime.UtcNow;

            var row = await _ottoProductService.GetOttoProductAsync(account.Id, productId, combinationId);
            // No row exists for this product/combination yet, so the SKU and the EAN must both be
            // unused within the account before a row is inserted. The first clash returns a null
            // row and a message that names the existing key via GetProductKey, for example '42:7'.
            if (row == null)
            {
                var bySku = await _ottoProductService.GetOttoProductBySkuAsync(account.Id, sku);
                if (bySku != null)
                    return (null, $"Varianta s SKU '{sku}' je již evidována jako {GetProductKey(bySku)}");

                var byEan = await _ottoProductService.GetOttoProductByEanAsync(account.Id, ean);
                if (byEan != null)
                    return (null, $"Varianta s EAN '{ean}' je již evidována jako {GetProductKey(byEan)}");

                row = new OttoProduct
                {
                    AccountId = account.Id,
                    ProductId = productId,
                    CombinationId = combinationId,
                    Sku = sku,
                    ProductReference = productReference,
                    Ean = ean,
                    Status = OttoProductStatus.Pending,
                    CreatedOnUtc = utcNow,
                    UpdatedOnUtc = utcNow
                };
                await _ottoProductService.InsertOttoProductAsync(row);
                return (row, null);
            }

            // Keys are rewritten only while SubmittedOnUtc is empty; after a submission, differing
            // source values are ignored and the stored row is returned. ProcessAsync also sets
            // SubmittedOnUtc when it skips an unchanged hash. Example: a row submitted with SKU
            // 'A' whose source now gives 'B' keeps 'A', and no error is reported.
            var changed = false;
            if (!row.SubmittedOnUtc.HasValue &&
                (!string.Equals(row.Sku, sku, StringComparison.InvariantCulture) ||
                 !string.Equals(row.Ean, ean, StringComparison.InvariantCulture) ||
                 !string.Equals(row.ProductReference, productReference, StringComparison.InvariantCulture)))
            {
                var bySku = await _ottoProductService.GetOttoProductBySkuAsync(account.Id, sku);
                // The Id comparison excludes the row itself, so a lookup that finds the row's own
                // current SKU or EAN is not a clash.
                if (bySku != null && bySku.Id != row.Id)
                    return (null, $"Varianta s SKU '{sku}' je již evidována jako {GetProductKey(bySku)}");

                var byEan = await _ottoProductService.GetOttoProductByEanAsync(account.Id, ean);
                if (byEan != null && byEan.Id != row.Id)
                    return (null, $"Varianta s EAN '{ean}' je již evidována jako {GetProductKey(byEan)}");

                row.Sku = sku;
                row.Ean = ean;
                row.ProductReference = productReference;
                changed = true;
            }

            // Requeue returns the row to Pending with zero attempts and no retry time or error,
            // whatever its previous status; DataHash is left untouched.
            if (requeue)
            {
                row.Status = OttoProductStatus.Pending;
                row.Attempts = 0;
                row.NextAttemptOnUtc = null;
                row.LastError = null;
                changed = true;
            }

            // Nothing is written when neither the keys nor the queue state changed.
            if (changed)
                await _ottoProductService.UpdateOttoProductAsync(row);

            return (row, null);
        }

        #endregion

        #region Queueing

        /// <summary>
        /// Queues one Nop product (and all its attribute combinations) for upload
        /// </summary>
        /// <param name="requeue">Resets existing rows to pending</param>
        /// <returns>Queued rows and validation errors</returns>
        protected virtual async Task<(IList<OttoProduct> rows, IList<string> errors)> EnqueueProductAsync(OttoAccount account, Product product, bool requeue)
        {
            var rows = new List<OttoProduct>();
            var errors = new List<string>();

            // The null-conditional access keeps this message buildable when product is null.
            var ineligibility = await GetIneligibilityReasonAsync(account, product);
            if (!string.IsNullOrEmpty(ineligibility))
            {
                errors.Add($"'{product?.Name}' (ID {product?.Id}): {ineligibility}");
                return (rows, errors);
            }

            var name = $"'{product.Name}' (ID {product.Id})";

            // All rows of the product share this reference, so an empty one stops the whole
            // product before any row is read or written.
            var productReference = _productBuilder.GetProductReference(account, product);
            if (string.IsNullOrEmpty(productReference))
            {
                errors.Add($"{name}: Nelze vytvořit SKU pro produktový styl, nevyplněno kategoriální pole {account.ProductKey}.");
                return (rows, errors);
            }

            var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);

            // Without combinations the product itself is the single variant and is stored with
            // combination id 0.
            if (!combinations.Any())
            {
                var (ean, eanError) = _productBuilder.GetEan(product, null);
                if (string.IsNullOrEmpty(ean))
                {
                    errors.Add($"{name}: {eanError ?? "chybí EAN"}");
                    return (rows, errors);
                }

                // The marker is removed only once an EAN exists, so a product that still lacks one
                // keeps its marker.
                await DeleteSkippedProductMarkerAsync(account, product.Id);
                // A null row means a SKU or EAN clash; the product then contributes one error and
                // no row.
                var (row, skuError) = await SaveProductRowAsync(account, product.Id, 0, ean,
                    _productBuilder.GetSku(account, product, null), productReference, requeue);
                if (row == null)
                    errors.Add($"{name}: {skuError}");
                else
                    rows.Add(row);

                return (rows, errors);
            }

            // At least one combination must have an EAN, otherwise the product fails as a whole
            // and no rows are touched. When some do, combinations without an EAN are reported one
            // by one while the others are still saved, so the result can hold both rows and
            // errors.
            if (!combinations.Any(combination => !string.IsNullOrEmpty(_productBuilder.GetEan(product, combination).Ean)))
            {
                errors.Add($"{name}: V produktu nemá žádná varianta přiřazený EAN.");
                return (rows, errors);
            }

            await DeleteSkippedProductMarkerAsync(account, product.Id);
            foreach (var combination in combinations)
            {
                var (ean, eanError) = _productBuilder.GetEan(product, combination);
                if (string.IsNullOrEmpty(ean))
                {
                    errors.Add($"{name} / varianta {combination.Id}: {eanError ?? "chybí EAN"}");
                    continue;
                }

                var sku = _productBuilder.GetSku(account, product, combination);
                var (row, skuError) = await SaveProductRowAsync(account, product.Id, combination.Id, ean, sku,
                    productReference, requeue);
                if (row == null)
                    errors.Add($"{name} / varianta {combination.Id}: {skuError}");
                else
                    rows.Add(row);
            }

            return (rows, errors);
        }

        /// <summary>
        /// Queues the products selected for the automatic run
        /// </summary>
        protected virtual async Task EnqueueAutomaticAsync(OttoAccount account)
        {
            var productIds = await _ottoProductService.GetProductIdsToListAsync(account,
                OttoDefaults.AutoEnqueuePerRun);

            if (!productIds.Any())
                return;

            // Counts products that produced at least one row, not rows: a product with three saved
            // combinations adds 1.
            var queued = 0;
            var errors = new List<string>();
            var products = await _productService.GetProductsByIdsAsync(productIds.ToArray());
            foreach (var product in products)
            {
                var (rows, productErrors) = await EnqueueProductAsync(account, product, false);
                queued += rows.Any() ? 1 : 0;
                errors.AddRange(productErrors);

                // A product that yields no row gets a skipped marker and is passed its errors; a
                // later enqueue that finds an EAN deletes a marker at combination 0 through
                // DeleteSkippedProductMarkerAsync.
                if (!rows.Any())
                    await SaveSkippedProductMarkerAsync(account, product, productErrors);
            }

            // One summary entry per run. It is a Warning with an error count and the
            // newline-joined errors as details when any product failed, otherwise Information.
            await _logService.LogAsync(account, OttoLogType.Product, errors.Any() ? OttoLogLevel.Warning : OttoLogLevel.Information,
                $"Do fronty přidáno {queued} produktů.{(!errors.Any() ? string.Empty : $" Chyb: {errors.Count}.")}",
                errors.Any() ? string.Join(Environment.NewLine, errors) : null);
        }

        protected virtual async Task FailProductAsync(OttoAccount account, OttoProduct row, string error, string issues = null, string details = null, bool log = true,
            bool countAttempt = true, bool refreshStatus = false)
        {
            var settings = await LoadSettingsAsync();
            // At least one attempt is allowed: a MaxAttempts of 0 becomes 1, so the first counted
            // failure abandons the row.
            var maxAttempts = Math.Max(1, settings.MaxAttempts);

            // With countAttempt false the count stays the same, but a row already at the limit
            // still becomes Abandoned below.
            if (countAttempt)
                row.Attempts++;
            row.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
            row.LastIssues = issues;
            row.ProcessId = null;

            // any failure → next sync submits the product again
            row.DataHash = null;
            row.LastPrice = null;

            // Example with MaxAttempts 3: the first and second failures set Error with retry times
            // from GetRetryDelay(1) and GetRetryDelay(2), and the third sets Abandoned with no
            // retry time.
            if (row.Attempts >= maxAttempts)
            {
                row.Status = OttoProductStatus.Abandoned;
                row.NextAttemptOnUtc = null;
            }
            else
            {
                row.Status = OttoProductStatus.Error;
                row.NextAttemptOnUtc = DateTime.UtcNow.Add(GetRetryDelay(row.Attempts));
            }

            await _ottoProductService.UpdateOttoProductAsync(row);

            if (log)
                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                    $"{GetRowText(row)}: chyba ({row.Attempts}/{maxAttempts}) - {error}",
                    details ?? issues, productId: row.ProductId, sku: row.Sku);

            //a row already on OTTO shows its marketplace status again
            if (refreshStatus && IsOnOtto(row))
                await RefreshRowStatusAsync(account, row);
        }

        /// <summary>
        /// Attempts and DataHash are left alone. Only the status, the reason (cut to 4000
        /// characters) and the retry time change before the warning is logged.
        /// </summary>
        protected virtual async Task SkipProductAsync(OttoAccount account, OttoProduct row, string reason)
        {
            row.Status = OttoProductStatus.Skipped;
            row.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);
            row.NextAttemptOnUtc = null;
            await _ottoProductService.UpdateOttoProductAsync(row);

            await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Warning,
                $"{GetRowText(row)} přeskočen: {reason}", productId: row.ProductId, sku: row.Sku);
        }

        /// <summary>
        /// Formats an Otto error entry - code, title and json path
        /// </summary>
        protected static string FormatTaskError(ProductProcessTaskError error)
        {
            if (error == null)
                return "Otto neuvedlo chybu";

            // Example: Code 'X1', Title 'Bad value' and JsonPath '$.price' give 'X1 Bad value
            // ($.price)'; Trim drops the leading space left when Code is empty.
            var path = string.IsNullOrWhiteSpace(error.JsonPath) ? string.Empty : $" ({error.JsonPath})";
            return $"{error.Code} {error.Title}{path}".Trim();
        }

        /// <summary>
        /// Splits prepared variations so that one batch holds whole products - a product is never
        /// split between two batches
        /// </summary>
        protected static IList<List<OttoPreparedVariation>> SplitByProduct(IList<OttoPreparedVariation> items, int batchSize)
        {
            var result = new List<List<OttoPreparedVariation>>();
            var current = new List<OttoPreparedVariation>();

            // GroupBy keeps groups in order of first appearance, so batches follow the input
            // order.
            foreach (var group in items.GroupBy(item => item.Row.ProductId))
            {
                var variations = group.ToList();
                // A batch is closed only if it already holds items and the next whole product
                // would overflow it. Example with batchSize 10 and products of 4, 5 and 3
                // variations: batches [4+5] and [3]. A product of 12 that starts an empty batch
                // stays together, giving a batch larger than batchSize.
                if (current.Any() && current.Count + variations.Count > batchSize)
                {
                    result.Add(current);
                    current = new List<OttoPreparedVariation>();
                }

                current.AddRange(variations);
            }

            if (current.Any())
                result.Add(current);

            return result;
        }

        #endregion
    }
}
