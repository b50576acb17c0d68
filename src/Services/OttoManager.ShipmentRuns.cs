/*
 * Sends shipment confirmations to Otto, either automatically across accounts or manually for
 * chosen records, and holds a few row and address helpers. Both shipment runs take the static
 * _shipmentRunLock so only one runs at a time in the process. Each run hands every order record to
 * SendOrderShipmentsAsync and tallies the outcome into an OttoRunResult; a thrown exception marks
 * the record through FailShipmentAsync. The remaining helpers store a return tracking number,
 * overwrite an address's personal data, build the product/combination key used in duplicate
 * messages, and reset a row to Removed.
 */
using FluentValidation.Results;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;
using System.Collections.Concurrent;
using System.Threading;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Otto Marketplace integration manager
    /// </summary>
    public partial class OttoManager
    {
        #region Fields

        /// <summary>
        /// This and the other semaphores here are static with a count of 1, one per run kind. They
        /// are shared by every OttoManager instance, so each kind of run executes at most once at a
        /// time in the process, while different kinds can overlap.
        /// </summary>
        private static readonly SemaphoreSlim _productRunLock = new(1, 1);

        private static readonly SemaphoreSlim _priceQuantityRunLock = new(1, 1);

        /// <summary>
        /// Static and concurrent, so entries keyed by account id are shared by all instances and
        /// threads.
        /// </summary>
        private static readonly ConcurrentDictionary<int, DateTime>
            _lastWarningLogUtcByAccountId = new();

        private static readonly SemaphoreSlim _orderRunLock = new(1, 1);

        /// <summary>
        /// Singleton lock for shipments-listing only.
        /// </summary>
        private static readonly SemaphoreSlim _shipmentRunLock = new(1, 1);

        #endregion

        #region Methods

        /// <summary>
        /// Sends pending shipment confirmations
        /// </summary>
        public virtual async Task<OttoRunResult> SendShipmentsAsync(int? accountId = null, bool waitForRun = false)
        {
            var result = new OttoRunResult();
            // Without waitForRun the wait is zero, so a run already in progress returns at once
            // with IsBusy set. The lock is taken before the try, so the finally releases only a
            // lock that is actually held.
            if (!await _shipmentRunLock.WaitAsync(waitForRun ? OttoDefaults.ManualRunWait : TimeSpan.Zero))
            {
                result.IsBusy = true;
                return result;
            }

            try
            {
                // The licence check sits inside the try, so the lock is released on this early
                // return too.
                var licenseError = await CheckLicenseAsync();
                if (!string.IsNullOrEmpty(licenseError))
                {
                    result.Errors.Add(licenseError);
                    return result;
                }

                // Only active accounts with UploadShipments on are used, and records due at the
                // current UTC time are fetched, at most ShipmentsBatchSize per account per run.
                var accounts = await GetActiveAccountsAsync(accountId, account => account.UploadShipments);
                foreach (var account in accounts)
                {
                    try
                    {
                        var records = await _ottoOrderService.GetOrdersForShipmentAsync(account.Id, DateTime.UtcNow, OttoDefaults.ShipmentsBatchSize);
                        foreach (var record in records)
                        {
                            result.Processed++;
                            try
                            {
                                var shipmentResult = await SendOrderShipmentsAsync(account, record);
                                // An error returned by SendOrderShipmentsAsync only counts as
                                // Failed here; this method adds nothing to Errors and logs nothing
                                // for it.
                                if (!string.IsNullOrEmpty(shipmentResult.Error))
                                {
                                    result.Failed++;
                                    continue;
                                }
                                // A result with nothing sent and no error counts as Skipped.
                                if (shipmentResult.Sent > 0)
                                    result.Succeeded++;
                                else
                                {
                                    result.Skipped++;
                                    continue;
                                }
                            }
                            catch (Exception exception)
                            {
                                result.Failed++;
                                await FailShipmentAsync(record, exception.Message);
                                await _logService.LogAsync(account, OttoLogType.Shipment, OttoLogLevel.Error,
                                    $"Otto shipment sync failed for order {record.OrderNumber}: {exception.Message}",
                                    exception.ToString(), record.OrderId, salesOrderId: record.SalesOrderId);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // An account-level failure, such as one while loading its records, goes to
                        // Errors and the log, and the loop continues with the next account.
                        result.Errors.Add($"{account.Name}: {exception.Message}");
                        await _logService.LogAsync(account, OttoLogType.Shipment, OttoLogLevel.Error,
                            $"Otto shipment sync failed for account {account.Name}: {exception.Message}", exception.ToString());
                    }
                }
            }
            finally
            {
                _shipmentRunLock.Release();
            }
            return result;
        }

        /// <summary>
        /// Sends selected shipment confirmations manually
        /// </summary>
        public virtual async Task<OttoRunResult> SendShipmentsNowAsync(IList<int> recordIds)
        {
            var result = new OttoRunResult();
            // Unlike the automatic run, this run checks the licence and reads the records before
            // it requests the lock.
            var licenseError = await CheckLicenseAsync();
            if (!string.IsNullOrEmpty(licenseError))
            {
                result.Errors.Add(licenseError);
                return result;
            }

            var requestedRecords = await _ottoOrderService.GetByIdsAsync(recordIds);

            // Records without an order or with NotNeeded status are dropped, and at most
            // MaxRowsPerAdminRequest records are kept.
            var records = requestedRecords
                .Where(record => record.OrderId > 0 && record.ShipmentStatus != OttoShipmentStatus.NotNeeded)
                .Take(OttoDefaults.MaxRowsPerAdminRequest)
                .ToList();

            // Every requested id that is not kept counts as Skipped. Example: 5 ids, one not found
            // and one NotNeeded, give 3 records and Skipped 2.
            result.Skipped = recordIds.Count - records.Count;

            // Waits up to ManualRunWait; a busy result still carries the Skipped count set above.
            if (!await _shipmentRunLock.WaitAsync(OttoDefaults.ManualRunWait))
            {
                result.IsBusy = true;
                return result;
            }

            try
            {
                // Fetches active accounts without the UploadShipments filter that the automatic
                // run applies. A record whose account is not in this set adds to Skipped, not to
                // Processed.
                var accounts = (await GetActiveAccountsAsync()).ToDictionary(account => account.Id);
                foreach (var record in records)
                {
                    if (!accounts.TryGetValue(record.AccountId, out var account))
                    {
                        result.Skipped++;
                        continue;
                    }

                    result.Processed++;
                    record.ShipmentAttempts = 0; // manual dispatch: reset retry counter

                    try
                    {
                        var shipmentResult = await SendOrderShipmentsAsync(account, record);
                        if (!string.IsNullOrEmpty(shipmentResult.Error))
                        {
                            result.Failed++;
                            // Unlike the automatic run, failures are reported in Errors together
                            // with the order number.
                            result.Errors.Add($"{record.OrderNumber}: {shipmentResult.Error}");
                            continue;
                        }
                        if (shipmentResult.Sent > 0)
                            result.Succeeded++;
                        else
                        {
                            result.Skipped++;
                            continue;
                        }
                    }
                    catch (Exception exception)
                    {
                        result.Failed++;
                        result.Errors.Add($"{record.OrderNumber}: {exception.Message}");
                        await FailShipmentAsync(record, exception.Message);
                    }
                }
            }
            finally
            {
                _shipmentRunLock.Release();
            }

            return result;
        }

        #region Shipping / customer data exposure

        /// <summary>
        /// Stores the return tracking number for a shipment as a generic attribute.
        /// Trims and bounds the value; an empty string clears it.
        /// </summary>
        public virtual async Task SaveReturnTrackingNumberAsync(Shipment shipment, string returnTrackingNumber)
        {
            // Null or whitespace-only input also stores null; any other value is trimmed and then
            // cut to 100 characters.
            await _genericAttributeService.SaveAttributeAsync(shipment, OttoDefaults.ReturnTrackingNumberAttribute,
                string.IsNullOrWhiteSpace(returnTrackingNumber)
                    ? null
                    : CommonHelper.EnsureMaximumLength(returnTrackingNumber.Trim(), 100));
        }

        /// <summary>
        /// Anonymises the address with the given identifier: names and street are replaced with
        /// <see cref="OttoDefaults.PiiRemovedText"/>, the remaining personal fields are cleared.
        /// </summary>
        private async Task FlushAddressPiiAsync(int? addressId)
        {
            // The pattern check is true for null, zero and negative ids; an address that cannot be
            // loaded also ends the method without any change.
            if (addressId is not > 0 || await _addressService.GetAddressByIdAsync(addressId.Value) is not Address address)
                return;

            // Only these eight fields change; all other address fields keep their values.
            address.FirstName = address.LastName = address.Address1 = OttoDefaults.PiiRemovedText;
            address.Address2 = address.Company = address.PhoneNumber = address.FaxNumber = address.Email = null;
            await _addressService.UpdateAddressAsync(address);
        }

        #endregion

        #endregion

        /// <summary>
        /// Example: product 42 without a combination gives '42', and with combination 7 gives
        /// '42:7'.
        /// </summary>
        internal static string GetProductKey(OttoProduct row) =>
            $"{row.ProductId}{(row.CombinationId > 0 ? $":{row.CombinationId}" : string.Empty)}";

        /// <summary>
        /// Changes the row in memory only, so the caller must save it. Because DataHash is cleared,
        /// a later ProcessAsync pass never skips the row as unchanged and, if the row has a Moin,
        /// requests its activation after upload. Sku, Moin and LastError are kept.
        /// </summary>
        internal static void MarkProductRemoved(OttoProduct row, string processId)
        {
            row.Status = OttoProductStatus.Removed;
            row.ProcessId = processId;
            row.DataHash = null;
            row.LastPrice = null;
            row.LastQuantity = null;
            row.DeliveryProfileSent = null;
            row.Attempts = 0;
            row.NextAttemptOnUtc = null;
        }
    }
}
