/*
 * Settles a finished Otto update process for an account. When failures are reported or unknown, it
 * fetches the failed task results. It then walks every row bound to the process id and matches
 * each row to a failure by SKU. Price rows lose their price process id, and failed ones also lose
 * their recorded price. Status rows become Accepted, stay Removed, or go through FailProductAsync.
 * A summary of the process counts and the affected rows is logged last.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using NopDomainOrder = Nop.Core.Domain.Orders.Order;
using NopDomainProduct = Nop.Core.Domain.Catalog.Product;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoManager
{
    private async Task ApplyFinishedProcessAsync(OttoAccount account, ProductProcessProgress progress, string processId, bool isPrice)
    {
        var failedResults = new List<ProductProcessTaskResult>();
        string failedDetails = null;

        // A missing Failed count is read as 1, so an unknown count still fetches the failures.
        // Only an explicit 0 skips the call and treats every row as successful.
        if (progress.Failed.GetValueOrDefault(1) > 0)
        {
            var failedResponse = await _ottoHttpClient.GetUpdateTaskFailedAsync(account, processId);
            if (!failedResponse.IsSuccess)
            {
                await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error, $"Не удалось получить ошибки задачи {processId}: {failedResponse.Error}", failedResponse.FormatDetails());
                // Returning here updates no row, so all rows stay bound to this process id.
                return;
            }

            failedResults = failedResponse.Data?.Results ?? new List<ProductProcessTaskResult>();
            failedDetails = failedResponse.FormatDetails();
        }

        // isPrice picks which process id column binds the rows to this process.
        var rows = isPrice
            ? await _ottoProductService.GetOttoProductsByPriceProcessAsync(account.Id, processId)
            : await _ottoProductService.GetOttoProductsByProcessAsync(account.Id, processId);

        var affected = 0;

        foreach (var row in rows)
        {
            // Null means the row's SKU is not among the failed variations, which counts as success
            // for that row.
            var result = FindProcessResult(failedResults, row);
            // Issues stay null when the failure lists no errors.
            var issues = result?.Errors?.Any() == true
                ? JsonConvert.SerializeObject(result.Errors, Formatting.Indented)
                : null;

            if (isPrice)
            {
                // Every price row is released from the process, whether it failed or not.
                row.PriceProcessId = null;

                if (result != null)
                {
                    affected++;
                    row.LastPrice = null;
                    // Only the first error goes into the message, which is capped at 4000
                    // characters.
                    row.LastError = CommonHelper.EnsureMaximumLength("Цена не принята Otto: " + FormatTaskError(result.Errors?.FirstOrDefault()), 4000);
                    row.LastIssues = issues;
                }

                await _ottoProductService.UpdateOttoProductAsync(row);
                continue;
            }

            if (result != null)
            {
                affected++;

                // A failed removal keeps the row Removed and only records the error, unlike a
                // failed listing.
                if (row.Status == OttoProductStatus.Removed)
                {
                    row.ProcessId = null;
                    row.LastError = CommonHelper.EnsureMaximumLength("Удаление Otto не подтверждено: " + FormatTaskError(result.Errors?.FirstOrDefault()), 4000);
                    row.LastIssues = issues;
                    await _ottoProductService.UpdateOttoProductAsync(row);
                    await _logService.LogAsync(account, OttoLogType.Product, OttoLogLevel.Error, $"[{GetRowText(row)}] {row.LastError}", issues, productId: row.ProductId, sku: row.Sku);
                }
                else
                {
                    // The same issues JSON is passed for both issue arguments.
                    await FailProductAsync(account, row, FormatTaskError(result.Errors?.FirstOrDefault()), issues, issues, countAttempt: true);
                }
            }
            else
            {
                row.ProcessId = null;

                // Removed rows only lose the process id. All other rows are reset to Accepted with
                // a clean retry state.
                if (row.Status != OttoProductStatus.Removed)
                {
                    row.Status = OttoProductStatus.Accepted;
                    row.Attempts = 0;
                    row.NextAttemptOnUtc = null;
                    row.LastError = null;
                    row.LastIssues = null;
                    row.LastStatusCheckUtc = null;
                }

                await _ottoProductService.UpdateOttoProductAsync(row);
            }
        }

        // Placeholder {1} takes processId and {0} takes the kind, so the arguments follow the
        // index numbers, not the order in the text.
        var message = string.Format(CultureInfo.InvariantCulture,
            "Обработана задача Otto {1}: {0}. РЈСЃРїРµС…: {2}, ошибок: {3}, без изменений: {4}, найдено: {5}, затронуто: {6}",
            isPrice ? "цены" : "статусы",
            processId,
            progress.Succeeded.GetValueOrDefault(),
            progress.Failed.GetValueOrDefault(),
            progress.Unchanged.GetValueOrDefault(),
            rows.Count,
            affected);

        // The level is Warning as soon as one row was affected. failedDetails is null when no
        // failures were fetched.
        await _logService.LogAsync(account, isPrice ? OttoLogType.Price : OttoLogType.Product, affected > 0 ? OttoLogLevel.Warning : OttoLogLevel.Information, message, failedDetails);
    }

    /// <summary>
    /// Finds the failed result of an update task whose variation is the row's SKU
    /// </summary>
    /// <param name="results">Failed results of the update task</param>
    /// <param name="row">OTTO product row</param>
    /// <returns>The result, or <c>null</c> when the row's variation did not fail</returns>
    private static ProductProcessTaskResult FindProcessResult(IList<ProductProcessTaskResult> results, OttoProduct row)
        => results.FirstOrDefault(result => string.Equals(result.Variation, row.Sku, StringComparison.OrdinalIgnoreCase));
}
