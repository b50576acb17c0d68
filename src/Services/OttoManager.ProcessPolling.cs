using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoManager
{
    #region Methods

    /// <summary>
    /// Polls the /update-tasks of still running product and price processes and applies
    /// the result after they are finished. Stops when the given time budget is used up.
    /// </summary>
    /// <param name="account">otto.de account</param>
    /// <param name="budget">time budget</param>
    protected virtual async Task PollProcessesAsync(OttoAccount account, TimeSpan budget)
    {
        var deadline = DateTime.UtcNow.Add(budget);

        var (pendingProcessIds, pendingPriceProcessIds) = await _ottoProductService.GetOttoProcessIdsAsync(account.Id);

        var pending = pendingProcessIds
            .Select(id => (ProcessId: id, IsPrice: false))
            .Concat(pendingPriceProcessIds.Select(id => (ProcessId: id, IsPrice: true)))
            .ToList();

        while (pending.Any())
        {
            var stillPending = new List<(string ProcessId, bool IsPrice)>();
            var wait = OttoDefaults.ProcessPollInterval;

            foreach (var (processId, isPrice) in pending)
            {
                var response = await _ottoHttpClient.GetUpdateTaskAsync(account, processId);

                //unknown process id - no history available, the process can no longer be tracked
                if (response.StatusCode == 404)
                {
                    await ExpireProcessAsync(account, processId, isPrice, response);
                    continue;
                }

                if (!response.IsSuccess || response.Data == null)
                {
                    await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                        $"Unable to get update-tasks for process {processId}: {response.Error}", response.FormatDetails());
                    continue;
                }

                if (string.Equals(response.Data.State, OttoDefaults.FinishedProcessState, StringComparison.InvariantCultureIgnoreCase))
                {
                    await ApplyFinishedProcessAsync(account, response.Data, processId, isPrice);
                    continue;
                }

                //the process is still running - poll again when indicated, but not sooner than after 500 ms
                stillPending.Add((processId, isPrice));

                var pingAfter = OttoHttpClient.ParseDate(response.Data.PingAfter);
                if (pingAfter.HasValue)
                {
                    var pingDelay = pingAfter.Value - DateTime.UtcNow;
                    if (pingDelay < wait)
                        wait = pingDelay > TimeSpan.FromMilliseconds(500) ? pingDelay : TimeSpan.FromMilliseconds(500);
                }
            }

            pending = stillPending;
            if (!pending.Any())
                break;

            //stop if there is not enough time left for the next poll
            if (DateTime.UtcNow.Add(wait) > deadline)
                break;

            await Task.Delay(wait);
        }
    }

    /// <summary>
    /// Handles a process which is unknown to the otto.de API (/update-tasks returns 404):
    /// price rows lose the process and the last price, product rows return to pending state, so they are sent again
    /// </summary>
    /// <param name="account">otto.de account</param>
    /// <param name="processId">process id</param>
    /// <param name="isPrice">True - price process, False - product process</param>
    /// <param name="response">response which caused the expiration</param>
    protected virtual async Task ExpireProcessAsync(OttoAccount account, string processId, bool isPrice,
        OttoResponse<ProductProcessProgress> response)
    {
        if (isPrice)
        {
            var priceRows = await _ottoProductService.GetOttoProductsByPriceProcessAsync(account.Id, processId);
            foreach (var row in priceRows)
            {
                row.PriceProcessId = null;
                row.LastPrice = null;
            }

            await _ottoProductService.UpdateOttoProductsAsync(priceRows);

            await _logService.LogAsync(account, OttoLogType.Price, OttoLogLevel.Warning,
                $"Price process {processId} was processed by otto.de more than 24 hours ago and is no longer handled. " +
                $"Prices of {priceRows.Count} rows can be verified by a new upload.", response.FormatDetails());
            return;
        }

        //the rows return to pending state, removed products only lose the process
        var rows = await _ottoProductService.GetOttoProductsByProcessAsync(account.Id, processId);
        foreach (var row in rows)
        {
            if (row.Status == OttoProductStatus.Removed)
            {
                row.ProcessId = null;
                await _ottoProductService.UpdateOttoProductAsync(row);
                continue;
            }

            //the process of this product already expired before - it is failed instead of resent
            if (string.Equals(row.LastError, OttoDefaults.ProcessExpiredError, StringComparison.InvariantCulture))
            {
                await FailProductAsync(account, row, "Repeated process rejection", null, response.FormatDetails(), false);
                continue;
            }

            row.Status = OttoProductStatus.Pending;
            row.ProcessId = null;
            row.DataHash = null;
            row.LastError = OttoDefaults.ProcessExpiredError;
            await _ottoProductService.UpdateOttoProductAsync(row);
        }

        await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Warning,
            $"Process {processId} was processed by otto.de more than 24 hours ago and is no longer handled. " +
            $"{rows.Count} products will be resent.", response.FormatDetails());
    }

    /// <summary>
    /// Sends the delivery information for all rows whose delivery profile is not sent yet
    /// </summary>
    /// <param name="account">otto.de account</param>
    protected virtual async Task SendDeliveryInformationAsync(OttoAccount account)
    {
        var expectedProfile = OttoProductBuilder.GetDeliveryProfile(account);
        if (string.IsNullOrEmpty(expectedProfile))
        {
            if (await _ottoProductService.HasSellableRowsAsync(account.Id))
            {
                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Warning,
                    "Delivery information can't be sent: the shipping profile is not configured.");
            }

            return;
        }

        var rows = await _ottoProductService.GetCachedSellableAsync(account.Id, expectedProfile,
            OttoDefaults.DeliveryInfoBatchSize * 5);
        var sent = 0;

        foreach (var chunk in rows.Chunk(OttoDefaults.DeliveryInfoBatchSize))
        {
            var response = await _ottoHttpClient.PostDeliveryInformationAsync(account, chunk
                .Select(row => new ProductDeliveryInformationRequest
                {
                    Sku = row.Sku,
                    ShippingProfileId = account.ShippingProfileId.Trim(),
                    ProcessingTime = OttoProductBuilder.GetProcessingTime(account)
                })
                .ToList());

            if (!response.IsSuccess)
            {
                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error,
                    $"Delivery information: {chunk.Length} products could not be sent: {response.Error}", response.FormatDetails());
                break;
            }

            IList<string> errors = response.StatusCode == 207
                ? ReadAvailabilityErrors(response.Data?.Errors)
                : new List<string>();

            var failed = 0;
            foreach (var row in chunk)
            {
                var error = errors.FirstOrDefault(text => NamesSku(text, row.Sku));
                if (error != null)
                {
                    failed++;
                    row.LastError = CommonHelper.EnsureMaximumLength(DeliveryInformationErrorPrefix + error, 4000);
                }
                else
                {
                    row.DeliveryProfileSent = expectedProfile;
                    if (row.LastError?.StartsWith(DeliveryInformationErrorPrefix, StringComparison.InvariantCulture) ?? false)
                        row.LastError = null;
                }
            }

            await _ottoProductService.UpdateOttoProductsAsync(chunk);
            sent += chunk.Length - failed;

            if (response.StatusCode == 207)
            {
                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Warning,
                    $"Delivery information: {failed} of {chunk.Length} products were rejected by otto.de.", response.FormatDetails());
            }
        }

        if (sent > 0)
        {
            await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Information,
                $"{sent} products got the delivery profile {account.ShippingProfileName} ({account.ShippingProfileId}), " +
                $"processing time {OttoProductBuilder.GetProcessingTime(account)}");
        }
    }

    /// <summary>
    /// Extracts error texts from the error list of a delivery information response (207 errors)
    /// </summary>
    /// <param name="errors">raw error list</param>
    /// <returns>error texts</returns>
    protected static IList<string> ReadAvailabilityErrors(JToken? errors)
    {
        return ApiErrorEnvelope.ReadErrors(errors)
            .Select(error => string.Join(" – ",
                new[] { error.Title, error.Detail }.Where(part => !string.IsNullOrWhiteSpace(part))))
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .ToList();
    }

    /// <summary>
    /// Gets whether an error text names the SKU itself, not only as a part of a longer SKU
    /// </summary>
    /// <param name="text">error text</param>
    /// <param name="sku">SKU</param>
    protected static bool NamesSku(string text, string sku)
        => Regex.IsMatch(text, $@"(?<![\w-]){Regex.Escape(sku)}(?![\w-])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Maps the otto.de marketplace status to the status of the mapping entity
    /// </summary>
    /// <param name="status">otto.de status</param>
    /// <returns>status of the mapping entity; null - status is not supported</returns>
    protected static OttoProductStatus? MapMarketplaceStatus(string? status)
    {
        return status?.Trim().ToUpperInvariant() switch
        {
            "ACCEPTED" => OttoProductStatus.Accepted,
            "ONLINE" => OttoProductStatus.Online,
            "RESTRICTED" => OttoProductStatus.Restricted,
            "REJECTED" => OttoProductStatus.Rejected,
            "REMOVED" => OttoProductStatus.Removed,
            _ => null
        };
    }

    #endregion
}
