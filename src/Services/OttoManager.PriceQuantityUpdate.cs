/*
 * Sends changed prices and stock quantities of an account's Otto rows and records the result on
 * each row. Rows are either taken once from the given list or loaded page by page by id. Each
 * row's current price and quantity are compared with the last uploaded values until maxUpdates
 * distinct rows are queued or have failed. Prices are then posted in batches and each accepted row
 * keeps the returned process id. Quantities are posted in batches too, and a 207 response is
 * resolved per SKU into accepted and rejected rows. At the end the run counters are added to
 * result and summary warnings and a success message are logged.
 */
using System.Globalization;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoManager
{
    #region Utilities

    /// <summary>
    /// Uploads the changed prices and quantities of an account's mapped products to Otto
    /// </summary>
    protected virtual async Task UpdateAccountPriceQuantityAsync(OttoAccount account, IList<OttoProduct> rows, int maxUpdates, bool force, OttoRunResult result)
    {
        var priceUpdates = new List<(OttoProduct Product, decimal Price)>();
        var quantityUpdates = new List<(OttoProduct Product, int Quantity)>();
        // Holds Otto row ids, so a row queued for both a price and a quantity counts once toward
        // the cap.
        var processedProductIds = new HashSet<int>();
        var failedProductIds = new HashSet<int>();
        var errors = new List<string>();
        string priceWarning = null;

        if (account.UploadPrices)
        {
            // The currency is checked once per call. If it is missing, no prices are queued, but
            // quantities are still handled.
            var currency = await _currencyService.GetCurrencyByCodeAsync(OttoDefaults.CurrencyCode);
            if (currency == null)
                priceWarning = "Otto: the currency 'EUR' is not available in this store. Prices cannot be uploaded.";
        }

        var lastRowId = 0;

        // The loop ends when the cap is reached, a page comes back empty, or after the single pass
        // over given rows.
        while (processedProductIds.Count < maxUpdates)
        {
            //given rows are processed once, otherwise the rows are loaded page by page
            var pageRows = rows ?? await _ottoProductService.GetPriceQuantityRowsAsync(account.Id, lastRowId, OttoDefaults.PriceQuantityPageSize);

            if (!pageRows.Any())
                break;

            // Keyset paging: the next page starts after the highest row id seen.
            lastRowId = pageRows.Max(row => row.Id);

            var products = (await _productService.GetProductsByIdsAsync(pageRows.Select(row => row.ProductId).Distinct().ToArray())).ToDictionary(product => product.Id);

            //attribute combinations of the variant rows
            var combinationIds = pageRows.Where(row => row.CombinationId > 0).Select(row => row.CombinationId).Distinct().ToArray();
            // Combinations are loaded in one query per page. Rows with CombinationId 0 find no
            // entry, and their combination stays null.
            var combinations = combinationIds.Any()
                ? (await _productAttributeCombinationRepository.Table
                    .Where(combination => combinationIds.Contains(combination.Id))
                    .ToListAsync()).ToDictionary(combination => combination.Id)
                : new Dictionary<int, ProductAttributeCombination>();

            foreach (var product in pageRows)
            {
                if (processedProductIds.Count >= maxUpdates)
                    break;

                try
                {
                    // A row whose product was not loaded gets a null nopProduct. It is skipped for
                    // prices, but the quantity is still requested.
                    products.TryGetValue(product.ProductId, out var nopProduct);
                    combinations.TryGetValue(product.CombinationId, out var combination);

                    // A price is not queued while the row still holds a PriceProcessId, so a new
                    // price is never posted over an unresolved price process.
                    if (account.UploadPrices && priceWarning == null && nopProduct is { Deleted: false } && string.IsNullOrEmpty(product.PriceProcessId))
                    {
                        var price = await _productBuilder.GetPriceAsync(account, nopProduct, combination);
                        // Price errors are collected for one summary warning. They neither mark
                        // the row as failed nor count toward the cap.
                        if (!string.IsNullOrEmpty(price.Error))
                            errors.Add($"{product.Sku}: {price.Error}");
                        else if (force || product.LastPrice != price.Amount)
                        {
                            priceUpdates.Add((product, price.Amount!.Value));
                            processedProductIds.Add(product.Id);
                        }
                    }

                    if (account.UploadQuantities)
                    {
                        var quantity = await _productBuilder.GetQuantityAsync(account, nopProduct, combination, product.CombinationId > 0);
                        // Example: LastQuantity 3 and a computed quantity of 3 queue nothing
                        // unless force is set.
                        if (force || product.LastQuantity != quantity)
                        {
                            quantityUpdates.Add((product, quantity));
                            processedProductIds.Add(product.Id);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A row that throws counts as processed and failed, so it still uses up part
                    // of the cap.
                    failedProductIds.Add(product.Id);
                    processedProductIds.Add(product.Id);

                    await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Error,
                        $"Failed to synchronize product '{GetRowText(product)}': {exception.Message}", exception.ToString(), productId: product.ProductId, sku: product.Sku);
                }
            }

            if (rows != null)
                break;
        }

        var pricesUploaded = 0;
        var priceProcessIds = new List<string>();
        foreach (var batch in priceUpdates.Chunk(OttoDefaults.PricesBatchSize))
        {
            var response = await _ottoHttpClient.PostPricesAsync(account, batch.Select(item => new SkuPricing
            {
                Sku = item.Product.Sku,
                StandardPrice = new MonetaryAmount { Amount = item.Price, Currency = OttoDefaults.CurrencyCode }
            }).ToList());

            var processId = OttoHttpClient.GetProcessId(response.Data);
            // A success without a process id is treated as a failure. Those rows keep their old
            // LastPrice and are compared again in a later run.
            if (!response.IsSuccess || string.IsNullOrEmpty(processId))
            {
                foreach (var item in batch)
                    failedProductIds.Add(item.Product.Id);

                await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Error,
                    $"Sending {batch.Length} prices to Otto failed: {(response.IsSuccess ? "the response did not contain the mandatory ProcessId" : response.Error)}", response.FormatDetails());
                continue;
            }

            foreach (var item in batch)
            {
                // The stored process id blocks further price uploads for the row, through the
                // check above, until it is cleared.
                item.Product.PriceProcessId = processId;
                item.Product.LastPrice = item.Price;
            }

            await _ottoProductService.UpdateOttoProductsAsync(batch.Select(item => item.Product).ToList());
            pricesUploaded += batch.Length;
            priceProcessIds.Add(processId);
        }

        var quantitiesUploaded = 0;
        foreach (var batch in quantityUpdates.Chunk(OttoDefaults.QuantitiesBatchSize))
        {
            var response = await _ottoHttpClient.PostQuantitiesAsync(account, batch.Select(item => new AvailableQuantityRequest
            {
                Sku = item.Product.Sku,
                Quantity = item.Quantity
            }).ToList());

            if (!response.IsSuccess)
            {
                foreach (var item in batch)
                    failedProductIds.Add(item.Product.Id);

                await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Error,
                    $"Sending {batch.Length} quantities to Otto failed: {response.Error}", response.FormatDetails());
                continue;
            }

            // A 207 response means only part of the batch was accepted. SKUs missing from Results
            // are treated as rejected.
            var multiStatus = response.StatusCode == 207;
            var acceptedSkus = new HashSet<string>(
                response.Data?.Results?.Select(item => item.Sku?.Trim()).Where(sku => !string.IsNullOrEmpty(sku)) ?? [],
                StringComparer.InvariantCultureIgnoreCase);
            var availabilityErrors = !multiStatus ? new List<string>() : ReadAvailabilityErrors(response.Data?.Errors);

            var rowsToUpdate = new List<OttoProduct>();
            foreach (var item in batch)
            {
                // A rejected SKU with a matching error text is failed and gets a prefixed
                // LastError. Without a matching text the row is neither updated nor counted, so
                // its LastQuantity stays old and it is retried in a later run.
                if (multiStatus && !acceptedSkus.Contains(item.Product.Sku))
                {
                    var error = availabilityErrors.FirstOrDefault(text => NamesSku(text, item.Product.Sku));
                    if (error is not null)
                    {
                        failedProductIds.Add(item.Product.Id);
                        item.Product.LastError = Nop.Core.CommonHelper.EnsureMaximumLength(QuantityErrorPrefix + error, 4000);
                        rowsToUpdate.Add(item.Product);
                    }

                    continue;
                }

                item.Product.LastQuantity = item.Quantity;
                // Only a quantity error written earlier is cleared; other LastError texts are
                // kept.
                if (item.Product.LastError?.StartsWith(QuantityErrorPrefix, StringComparison.InvariantCulture) == true)
                    item.Product.LastError = null;

                rowsToUpdate.Add(item.Product);
                quantitiesUploaded++;
            }

            await _ottoProductService.UpdateOttoProductsAsync(rowsToUpdate);

            if (multiStatus)
            {
                // The rejected count is the batch size minus the accepted SKUs, e.g. 3 accepted of
                // 5 gives 2.
                await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Warning,
                    $"Otto rejected {batch.Length - acceptedSkus.Count} of {batch.Length} quantity updates while others were accepted.", response.FormatDetails());
            }
        }

        result.Processed += processedProductIds.Count;
        result.Failed += failedProductIds.Count;
        // Every failed id is also in processedProductIds, so Succeeded cannot go negative.
        // Example: 10 processed and 2 failed add 8.
        result.Succeeded += processedProductIds.Count - failedProductIds.Count;

        // The dictionary is a field kept between calls. An account with no entry yet always gets
        // the warning.
        if (!string.IsNullOrEmpty(priceWarning) && (!_lastWarningLogUtcByAccountId.TryGetValue(account.Id, out var lastLogged) || lastLogged < DateTime.UtcNow.AddDays(-1)))
        {
            //log a repeated warning (e.g. missing currency) at most once a day per account
            _lastWarningLogUtcByAccountId[account.Id] = DateTime.UtcNow;
            await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Warning, priceWarning);
        }

        if (errors.Any())
        {
            // The detail text lists at most the first 500 rows.
            await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Warning,
                $"{errors.Count} rows could not be processed due to missing configuration.", string.Join(Environment.NewLine, errors.Take(500)));
        }

        if (pricesUploaded > 0 || quantitiesUploaded > 0)
        {
            var processIdSuffix = priceProcessIds.Any() ? " Process: " + string.Join(", ", priceProcessIds) + "." : string.Empty;
            // Placeholder {2} holds quantities and {1} the suffix. Example: 4 prices, 0 quantities
            // and process A give "Synchronized 4 prices and 0 quantities. Process: A."
            await _logService.LogAsync(account, OttoLogType.PriceQuantity, OttoLogLevel.Success,
                string.Format(CultureInfo.InvariantCulture, "Synchronized {0} prices and {2} quantities.{1}",
                    pricesUploaded, processIdSuffix, quantitiesUploaded));
        }
    }

    #endregion
}
