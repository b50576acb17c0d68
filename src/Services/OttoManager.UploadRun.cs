using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Mapping;
using Newtonsoft.Json;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Represents Otto Market Place manager
    /// </summary>
    public partial class OttoManager
    {
        #region Utilities

        /// <summary>
        /// Saves a marketplace status back to its row. The flow status only changes for a listed row
        /// without a pending process id.
        /// </summary>
        protected virtual async Task ApplyMarketplaceStatusAsync(OttoAccount account, OttoProduct row,
            MarketPlaceStatus status, DateTime utcNow)
        {
            var previousStatus = row.Status;

            row.Moin = string.IsNullOrWhiteSpace(status.Moin) ? row.Moin : CommonHelper.EnsureMaximumLength(status.Moin.Trim(), 50);
            row.ShopUrl = string.IsNullOrWhiteSpace(status.Links?.FirstOrDefault(link =>
                string.Equals(link.Rel, OttoJsonDefaults.LinkRelMarketPlaceLink, StringComparison.InvariantCultureIgnoreCase))?.Href)
                    ? row.ShopUrl : CommonHelper.EnsureMaximumLength(status.Links.FirstOrDefault(link =>
                        string.Equals(link.Rel, OttoJsonDefaults.LinkRelMarketPlaceLink, StringComparison.InvariantCultureIgnoreCase))!.Href.Trim(), 1000);
            row.MarketplaceStatusUtc = OttoHttpClient.ParseDate(status.LastModified) ?? row.MarketplaceStatusUtc;
            row.LastStatusCheckUtc = utcNow;

            var marketplaceStatus = MapMarketplaceStatus(status.Status);
            var firstError = status.Errors?.FirstOrDefault();

            if (OttoProductService.GetListedStatusIds().Contains(row.StatusId) &&
                string.IsNullOrEmpty(row.ProcessId) &&
                marketplaceStatus.HasValue)
            {
                row.Status = marketplaceStatus.Value;
                row.LastIssues = (status.Errors?.Count ?? 0) == 0 && (status.Information?.Count ?? 0) == 0 ? null
                    : JsonConvert.SerializeObject(new { errors = status.Errors, information = status.Information }, Formatting.Indented);
                row.LastError = firstError == null || row.Status == OttoProductStatus.Online ? null
                    : CommonHelper.EnsureMaximumLength($@"Otto: {firstError.Code} - {firstError.Title}", 4000);
            }

            await _ottoProductService.UpdateOttoProductAsync(row);

            if (previousStatus == row.Status)
                return;

            var errors = (status.Errors?.Count ?? 0) == 0 ? string.Empty 
                : ": " + string.Join(", ", status.Errors!.Select(error => error.Title));
            var level = row.Status is OttoProductStatus.Restricted or OttoProductStatus.Rejected ? OttoLogLevel.Warning : OttoLogLevel.Information;

            await _logService.LogAsync(account, OttoLogType.Product, level,
                $"Otto: article {GetRowText(row)} is {status.Status}{(string.IsNullOrEmpty(row.Moin) ? string.Empty : ", MOIN " + row.Moin)}{errors}",
                row.LastIssues, productId: row.ProductId, sku: row.Sku);
        }

        /// <summary>
        /// Refreshes the marketplace status of a single row right away. Returns an error text when the
        /// status could not be reached, <c>null</c> on success.
        /// </summary>
        /// <param name="account">The account, the status is queried for</param>
        /// <param name="row">The article, the status is saved to</param>
        /// <returns><c>null</c> on success, the error text otherwise</returns>
        protected virtual async Task<string> RefreshRowStatusAsync(OttoAccount account, OttoProduct row)
        {
            var response = await _ottoHttpClient.GetMarketplaceStatusAsync(account, row.Sku);
            var utcNow = DateTime.UtcNow;

            // A 404 or an empty body means the article is not on Otto - an accepted size gets the
            // matching error text.
            if (response.StatusCode == 404 || response.IsSuccess && response.Data == null)
            {
                row.LastStatusCheckUtc = utcNow;

                if (row.Status == OttoProductStatus.Accepted)
                {
                    row.LastError = OttoJsonDefaults.ErrorGone;
                }

                await _ottoProductService.UpdateOttoProductAsync(row);

                return null;
            }

            if (!response.IsSuccess)
            {
                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                    $"Otto: querying the status of article {GetRowText(row)} failed - {response.Error}",
                    response.FormatDetails(), productId: row.ProductId, sku: row.Sku);

                return response.Error ?? OttoJsonDefaults.ErrorQueryingStatus;
            }

            await ApplyMarketplaceStatusAsync(account, row, response.Data, utcNow);

            return null;
        }

        /// <summary>
        /// Transfers the marketplace status to the local rows, page by page since the account's
        /// watermark. Rows without a status are then queried one by one in small portions per run.
        /// </summary>
        /// <param name="account">The account</param>
        protected virtual async Task RefreshMarketplaceStatusAsync(OttoAccount account)
        {
            var utcNow = DateTime.UtcNow;
            // The query starts one hour before the last watermark, so records overlap between runs.
            var fromDate = account.LastMarketplaceStatusUtc?.AddHours(-1);
            var watermark = account.LastMarketplaceStatusUtc;

            for (var page = 0; page < OttoDefaults.MaxMarketplaceStatusPagesPerRun; page++)
            {
                var response = await _ottoHttpClient.GetMarketplaceStatusListAsync(account, fromDate, page);

                if (!response.IsSuccess)
                {
                    await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                        $"Otto: querying the marketplace status failed - {response.Error}", response.FormatDetails());

                    break;
                }

                var statuses = response.Data?.MarketPlaceStatus ?? [];
                var rows = await _ottoProductService.GetOttoProductsBySkusAsync(account.Id, statuses.Select(status => status.Sku));

                foreach (var status in statuses)
                {
                    if (!string.IsNullOrWhiteSpace(status.Sku) && rows.TryGetValue(status.Sku.Trim(), out var row))
                    {
                        await ApplyMarketplaceStatusAsync(account, row, status, utcNow);
                    }

                    var lastModified = OttoHttpClient.ParseDate(status.LastModified);

                    if (lastModified.HasValue && (!watermark.HasValue || lastModified.Value > watermark.Value))
                    {
                        watermark = lastModified;
                    }
                }

                if (statuses.Count == 0 || !OttoHttpClient.HasNextLink(response.Data?.Links))
                    break;
            }

            if (watermark != account.LastMarketplaceStatusUtc)
            {
                account.LastMarketplaceStatusUtc = watermark;
                await _accountService.UpdateAccountAsync(account);
            }

            foreach (var row in await _ottoProductService.GetSentFirstCheckAsync(account.Id,
                utcNow.Add(-OttoDefaults.StatusRefreshInterval), OttoDefaults.StatusRefreshPerRun))
            {
                await RefreshRowStatusAsync(account, row);
            }
        }

        /// <summary>
        /// Deactivates the rows in batches. Sizes never sent are removed locally right away. A failed
        /// batch keeps its rows with the error text.
        /// </summary>
        /// <param name="account">The account</param>
        /// <param name="rows">The rows to deactivate</param>
        /// <returns>The removed and the failed row count</returns>
        protected virtual async Task<(int removed, int failed)> DeactivateRowsAsync(OttoAccount account,
            IList<OttoProduct> rows)
        {
            var removed = 0;
            var failed = 0;

            var neverSent = rows.Where(row => !row.SubmittedOnUtc.HasValue && string.IsNullOrEmpty(row.Moin)).ToList();

            foreach (var row in neverSent)
            {
                MarkProductRemoved(row, null);
                removed++;
            }

            await _ottoProductService.UpdateOttoProductsAsync(neverSent);

            foreach (var chunk in rows.Except(neverSent).Chunk(OttoDefaults.ActiveStatusBatchSize))
            {
                var response = await _ottoHttpClient.PostActiveStatusAsync(account, new ActiveStatusListRequest()
                {
                    Status = chunk.Select(row => new ActiveStatus()
                    {
                        Sku = row.Sku,
                        Active = false
                    }).ToList()
                });

                var processId = OttoHttpClient.GetProcessId(response.Data);

                if (!response.IsSuccess || string.IsNullOrEmpty(processId))
                {
                    var error = response.IsSuccess ? OttoJsonDefaults.ErrorMissingProcessIdWithStatus : response.Error;

                    foreach (var row in chunk)
                    {
                        row.LastError = CommonHelper.EnsureMaximumLength($@"Otto: {error}", 4000);
                    }

                    await _ottoProductService.UpdateOttoProductsAsync(chunk);

                    failed += chunk.Length;

                    await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                        $"Otto: removing {chunk.Length} products failed - {error}", response.FormatDetails(),
                        productId: chunk.Length == 1 ? chunk[0].ProductId : 0, sku: chunk.Length == 1 ? chunk[0].Sku : null);

                    continue;
                }

                foreach (var row in chunk)
                {
                    MarkProductRemoved(row, processId);
                }

                await _ottoProductService.UpdateOttoProductsAsync(chunk);

                removed += chunk.Length;

                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Information,
                    $"Otto: {chunk.Length} products removed, result process {processId}.", response.FormatDetails(),
                    productId: chunk.Length == 1 ? chunk[0].ProductId : 0, sku: chunk.Length == 1 ? chunk[0].Sku : null);
            }

            return (removed, failed);
        }

        /// <summary>
        /// Groups the rows by their active account
        /// </summary>
        protected virtual async Task<IList<(OttoAccount account, IList<OttoProduct> rows)>> GroupByAccountAsync(
            IList<OttoProduct> rows)
        {
            var groups = new List<(OttoAccount account, IList<OttoProduct> rows)>();

            // Rows of an account that is not active are skipped.
            var accounts = (await GetActiveAccountsAsync()).ToDictionary(account => account.Id);

            foreach (var group in rows.GroupBy(row => row.AccountId))
            {
                if (accounts.TryGetValue(group.Key, out var account))
                {
                    groups.Add((account, group.ToList()));
                }
            }

            return groups;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uploads the products to Otto
        /// </summary>
        /// <param name="accountId">Restricts the run to one account</param>
        /// <param name="waitForRun">
        /// <c>true</c> waits for a concurrently running upload, <c>false</c> (the default) skips
        /// instead.
        /// </param>
        /// <returns>
        /// The run result - <see cref="OttoRunResult.IsBusy" /> indicates that another upload was
        /// running and this one did nothing
        /// </returns>
        public virtual async Task<OttoRunResult> UploadProductsAsync(int? accountId = null, bool waitForRun = false)
        {
            var result = new OttoRunResult();

            // Only one upload runs at a time.
            if (!await _productRunLock.WaitAsync(waitForRun ? OttoDefaults.ManualRunWait : TimeSpan.Zero))
            {
                result.IsBusy = true;

                return result;
            }

            try
            {
                var uploadError = await CheckLicenseAsync();

                if (!string.IsNullOrEmpty(uploadError))
                {
                    result.Errors.Add(uploadError);

                    return result;
                }

                var settings = await LoadSettingsAsync();

                foreach (var account in await GetActiveAccountsAsync(accountId))
                {
                    try
                    {
                        // The result poll runs first, before anything else is sent.
                        await PollProcessesAsync(account, TimeSpan.Zero);

                        if (account.ListingMode == ListingMode.Automatic)
                        {
                            await EnqueueAutomaticAsync(account);
                        }

                        var limit = Math.Max(1, settings.ProductsPerRun);
                        var rows = await _ottoProductService.GetDueForUploadAsync(account.Id, DateTime.UtcNow, limit);

                        await ProcessAsync(account, rows, result);

                        if (rows.Count < limit)
                        {
                            // The remaining capacity goes to changed rows.
                            rows = await _ottoProductService.GetProductsToExportAsync(account.Id, limit - rows.Count);

                            await ProcessAsync(account, rows, result);
                        }

                        await PollProcessesAsync(account, OttoDefaults.ProcessPollWait);
                        await SendDeliveryInformationAsync(account);
                        await RefreshMarketplaceStatusAsync(account);
                    }
                    catch (Exception ex)
                    {
                        result.Errors.Add(account.Name + ": " + ex.Message);

                        await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                            $"Otto: upload run of account {account.Name} failed - {ex.Message}", ex.ToString());
                    }
                }
            }
            finally
            {
                _productRunLock.Release();
            }

            return result;
        }

        #endregion
    }
}
