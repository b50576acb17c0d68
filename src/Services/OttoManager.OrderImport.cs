/*
 * Runs the Otto order import under a single run lock: for each active importing account it pages
 * through partner orders changed since a sync point, turns each one into an import decision, and
 * then rechecks already imported orders. ImportOrdersAsync takes the lock and loops over the
 * accounts. ImportAccountOrdersAsync reads the pages and calls ImportOrderAsync per order.
 * ImportOrderAsync refreshes, skips, creates or marks each order as failed, and tallies everything
 * into the one shared OttoRunResult. The account's LastOrdersSyncUtc works as a cursor: it moves
 * forward only after a complete, failure-free listing, and RetryImportAsync can push it back under
 * the same lock so that rejected orders come back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    public partial class OttoManager
    {
        /// <summary>
        /// Returns true only when the order could not be imported and no shop order exists for it;
        /// the caller then leaves the account cursor where it is so the order is listed again on
        /// the next run.
        /// </summary>
        protected virtual async Task<bool> ImportOrderAsync(OttoAccount account, PartnerOrder partnerOrder,
            OttoOrder record, OttoRunResult result)
        {
            // An order without a sales order id is ignored and is not counted as processed.
            if (string.IsNullOrWhiteSpace(partnerOrder.SalesOrderId))
                return false;

            result.Processed++;

            try
            {
                //already imported and update it with the current check status
                if (record?.ImportStatus == OttoOrderImportStatus.Imported && record.OrderId > 0)
                {
                    // The shop order already exists, so only its state is brought in line with
                    // Otto; nothing is created again.
                    await ApplyOrderStateAsync(account, record, partnerOrder);
                    result.Succeeded++;

                    return false;
                }

                //a previously skipped order - only refresh its check data
                if (record?.ImportStatus == OttoOrderImportStatus.Skipped)
                {
                    // A skipped order is never re-evaluated here; only its timestamps move.
                    // RetryImportAsync deletes such a record so that the order is judged afresh.
                    record.LastModifiedUtc = OttoHttpClient.ParseDate(partnerOrder.LastModifiedDate) ?? record.LastModifiedUtc;
                    record.LastCheckedUtc = DateTime.UtcNow;
                    
                    await _ottoOrderService.UpdateAsync(record);

                    result.Skipped++;

                    return false;
                }

                var orderDate = OttoHttpClient.ParseDate(partnerOrder.OrderDate);

                // Orders placed before the account's import start date are recorded as Skipped
                // with no shipment required. If either date is missing or cannot be parsed, this
                // check is bypassed.
                if (account.ImportOrdersFromUtc is not null && orderDate is not null &&
                    orderDate.Value < account.ImportOrdersFromUtc.Value)
                {
                    await SaveOrderRecordAsync(account, record, partnerOrder, OttoOrderImportStatus.Skipped,
                        shipmentStatus: OttoShipmentStatus.NotRequired,
                        note: $"Customer order date is before account start date ({account.ImportOrdersFromUtc.Value:u}).");

                    result.Skipped++;

                    return false;
                }

                // Covers a missing or empty position list as well as one in which every position
                // is cancelled, so an order with no deliverable items never becomes a shop order.
                if (partnerOrder.PositionItems?.Any() != true ||
                    partnerOrder.PositionItems.All(item => IsCancelled(item.FulfillmentStatus)))
                {
                    await SaveOrderRecordAsync(account, record, partnerOrder, OttoOrderImportStatus.Skipped,
                        shipmentStatus: OttoShipmentStatus.NotRequired,
                        note: "All positions are declined - nothing to import.");

                    result.Skipped++;

                    return false;
                }

                // The record returned here replaces the local one. Its status decides whether this
                // counts as a success or as a logged skip.
                record = await CreateOrderAsync(account, partnerOrder, record);

                if (record.ImportStatus == OttoOrderImportStatus.Skipped)
                {
                    await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Warning,
                        $"Order {record.OrderNumber} was not imported: {record.LastError}",
                        salesOrderId: record.SalesOrderId);

                    result.Skipped++;

                    return false;
                }

                result.Succeeded++;

                return false;
            }
            catch (Exception exception)
            {
                result.Failed++;
                
                // The stored record is looked up again by sales order id rather than using the
                // passed-in record, so whatever is persisted at this point is what gets updated.
                var current = await _ottoOrderService.GetBySalesOrderIdAsync(partnerOrder.SalesOrderId);

                // A linked shop order already exists, so its import status is kept and only the
                // error text is attached. Returning false lets the cursor advance, because nothing
                // remains to be created.
                if (current?.OrderId > 0)
                {
                    current.LastError = CommonHelper.EnsureMaximumLength("Import failed: " + exception.Message, 4000);
                    
                    await _ottoOrderService.UpdateAsync(current);

                    await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                        $"Order {partnerOrder.OrderNumber} import failed: {exception.Message}", exception.ToString(),
                        orderRecordId: current.OrderId, salesOrderId: partnerOrder.SalesOrderId);

                    return false;
                }

                // The record is written as Failed with no shipment required, inserting it when
                // none exists yet.
                await SaveOrderRecordAsync(account, current, partnerOrder, OttoOrderImportStatus.Failed,
                    shipmentStatus: OttoShipmentStatus.NotRequired, note: exception.Message);

                await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                    $"Order {partnerOrder.OrderNumber} was not imported: {exception.Message}", exception.ToString(),
                    salesOrderId: partnerOrder.SalesOrderId);

                return true;
            }
        }
        
        protected virtual async Task ReconcileOrdersAsync(OttoAccount account, DateTime runStartUtc, OttoRunResult result)
        {
            // Loads at most ReconcileOrdersPerRun records for this account, using the run start
            // time as the reference, and checks each one individually against Otto.
            var records = await _ottoOrderService.GetOrdersToReconcileAsync(account.Id,
                runStartUtc, OttoDefaults.ReconcileOrdersPerRun);

            foreach (var record in records)
            {
                try
                {
                    var response = await _ottoHttpClient.GetOrderAsync(account, record.SalesOrderId);

                    // A 404 means Otto no longer has the order. The record stops expecting a
                    // shipment, and a note on the shop order asks staff to cancel it by hand; the
                    // order is not cancelled automatically.
                    if (response.StatusCode == 404)
                    {
                        record.ShipmentStatus = OttoShipmentStatus.NotRequired;
                        record.LastCheckedUtc = DateTime.UtcNow;
                        record.LastError = "Order no longer exists on Otto (deleted by the customer).";

                        await _ottoOrderService.UpdateAsync(record);
                        
                        await AddOrderNoteAsync(record.OrderId,
                            "Otto: The order has been deleted by the customer. The order is no longer available in the Otto Market. Please cancel the order.");

                        continue;
                    }

                    // Failed responses are only logged and are not added to result.Errors. Thrown
                    // exceptions, handled below, are added to both.
                    if (!response.IsSuccess || response.Data is null)
                    {
                        await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                            $"Otto order {record.OrderNumber} status check failed: {response.Error}",
                            response.FormatDetails(), orderRecordId: record.OrderId, salesOrderId: record.SalesOrderId);

                        continue;
                    }
                    
                    await ApplyOrderStateAsync(account, record, response.Data);
                }
                catch (Exception exception)
                {
                    // The catch is per record, so one failing status check does not stop the rest
                    // of the batch.
                    result.Errors.Add($"{record.OrderNumber}: {exception.Message}");

                    await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                        $"Otto order {record.OrderNumber} status check failed: {exception.Message}", exception.ToString(),
                        orderRecordId: record.OrderId, salesOrderId: record.SalesOrderId);
                }
            }
        }
        
        protected virtual async Task ImportAccountOrdersAsync(OttoAccount account, OttoRunResult result)
        {
            // Captured before any page is fetched. If the cursor advances to this value, orders
            // changed during the run still fall inside the next query window.
            var runStartUtc = DateTime.UtcNow;
            // The window starts at the last successful sync, otherwise the import start date,
            // otherwise the account creation date, minus OrdersOverlap. For example, with a last
            // sync at 10:00 and a 5-minute overlap, orders changed since 09:55 are queried again;
            // already imported ones are then only refreshed.
            var since = (account.LastOrdersSyncUtc ?? account.ImportOrdersFromUtc ?? account.CreatedOnUtc) - OttoDefaults.OrdersOverlap;
            
            var complete = true;
            string cursor = null;
            var page = 0;
            List<PartnerOrder> partnerOrders;

            do
            {
                // The page cap bounds a single run. Stopping here marks the listing incomplete, so
                // the next run repeats the window from the same starting point.
                if (page >= OttoDefaults.MaxOrderPagesPerRun)
                {
                    complete = false;

                    break;
                }
                
                var response = await _ottoHttpClient.GetOrdersAsync(account, since, cursor, OttoDefaults.OrdersPageSize);
                
                if (!response.IsSuccess)
                {
                    complete = false;

                    result.Errors.Add($"{account.Name}: {response.Error}");

                    await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                        $"Otto order list query failed: {response.Error}", response.FormatDetails());

                    break;
                }
                
                partnerOrders = response.Data?.Resources ?? new List<PartnerOrder>();
                
                // Existing records for the whole page are fetched in one call. The lookup below
                // uses trimmed sales order ids as keys.
                var records = await _ottoOrderService.GetBySalesOrderIdsAsync(partnerOrders.Select(order => order.SalesOrderId).ToList());

                foreach (var partnerOrder in partnerOrders)
                {
                    OttoOrder record = null;

                    if (!string.IsNullOrWhiteSpace(partnerOrder.SalesOrderId))
                        records.TryGetValue(partnerOrder.SalesOrderId.Trim(), out record);

                    //the order belongs to another account - its own occurrence handles it
                    if (record is not null && record.AccountId != account.Id)
                        continue;

                    // Any order that failed without a shop order marks the listing incomplete, but
                    // the remaining orders on the page are still processed.
                    if (await ImportOrderAsync(account, partnerOrder, record, result))
                        complete = false;
                }

                cursor = OttoHttpClient.GetNextCursor(response.Data?.Links);

                page++;
            } while (!string.IsNullOrEmpty(cursor) && partnerOrders.Any());

            //only advance the sync time once the whole listing was read - 429s and
            //failures leave it untouched so the orders are picked up next time
            if (complete)
            {
                account.LastOrdersSyncUtc = runStartUtc;

                await _accountService.UpdateAccountAsync(account);
            }

            // Reconciliation runs even when the listing was incomplete or failed.
            await ReconcileOrdersAsync(account, runStartUtc, result);
        }

        public virtual async Task<OttoRunResult> ImportOrdersAsync(int? accountId = null, bool waitForRun = false)
        {
            var result = new OttoRunResult();

            //only one import run may execute at a time
            if (!await _orderRunLock.WaitAsync(
                    waitForRun ? OttoDefaults.ManualRunWait : TimeSpan.Zero))
            {
                result.IsBusy = true;

                return result;
            }

            try
            {
                // The license check sits inside the try so that the lock is released even on this
                // early return.
                var licenseError = await CheckLicenseAsync();

                if (!string.IsNullOrEmpty(licenseError))
                {
                    result.Errors.Add(licenseError);

                    return result;
                }

                var accounts = await GetActiveAccountsAsync(accountId, account => account.ImportOrders);

                foreach (var account in accounts)
                {
                    // Each account's failure is caught separately, so the other accounts are still
                    // imported and all of them report into the same result.
                    try
                    {
                        await ImportAccountOrdersAsync(account, result);
                    }
                    catch (Exception exception)
                    {
                        result.Errors.Add($"{account.Name}: {exception.Message}");

                        await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                            $"Otto order import for {account.Name} failed: {exception.Message}", exception.ToString());
                    }
                }
            }
            finally
            {
                // The release in finally is needed because the lock is held across every account.
                _orderRunLock.Release();
            }

            return result;
        }
        
        /// <summary>
        /// Queues records for a fresh import and returns how many were queued. When the lock cannot
        /// be taken within ManualRunWait, nothing is queued and 0 is returned.
        /// </summary>
        public virtual async Task<int> RetryImportAsync(IList<int> recordIds)
        {
            var queued = 0;

            //the cursor is pushed back under the import lock, so a running import can't overwrite it
            if (!await _orderRunLock.WaitAsync(OttoDefaults.ManualRunWait))
                return queued;

            try
            {
                foreach (var record in await _ottoOrderService.GetByIdsAsync(recordIds))
                {
                    // Only records with no linked shop order that are not marked Imported qualify;
                    // the others are left alone and not counted.
                    if (record.OrderId <= 0 && record.ImportStatus != OttoOrderImportStatus.Imported)
                    {
                        //push the account cursor back so the order is picked up again
                        var account = await _accountService.GetAccountByIdAsync(record.AccountId);
                        var orderModifiedUtc = record.LastModifiedUtc ?? record.OrderDateUtc;

                        // The cursor is moved only when the order's time falls before the current
                        // query window, which starts at LastOrdersSyncUtc minus OrdersOverlap. For
                        // example, with an order changed at 08:00, a cursor of 12:00 and a
                        // 5-minute overlap: 08:00 is before 11:55, so the cursor becomes 08:04 and
                        // the next query starts at 07:59, which includes the order.
                        if (account?.LastOrdersSyncUtc is not null && orderModifiedUtc is not null &&
                            orderModifiedUtc.Value < account.LastOrdersSyncUtc.Value - OttoDefaults.OrdersOverlap)
                        {
                            account.LastOrdersSyncUtc = orderModifiedUtc.Value + OttoDefaults.OrdersOverlap - TimeSpan.FromMinutes(1);

                            await _accountService.UpdateAccountAsync(account);
                        }

                        // Deleting the record makes the next listing treat the order as unseen.
                        // This happens even when the account was not found and the cursor
                        // therefore stayed where it was.
                        await _ottoOrderService.DeleteAsync(record);

                        queued++;
                    }
                }
            }
            finally
            {
                _orderRunLock.Release();
            }

            return queued;
        }
    }
}
