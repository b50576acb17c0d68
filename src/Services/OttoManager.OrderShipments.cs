/*
 * Uploads an order's shipped parcels to Otto and keeps the local Otto order record and its
 * position items in step with what Otto accepted. SendOrderShipmentsAsync walks the order's
 * shipped shipments in id order and skips any parcel already marked through generic attributes.
 * For each remaining parcel it claims open position items for the shipment's items, builds one
 * create-shipment request, and on HTTP 409 tries to reuse the Otto shipment already registered
 * under the same tracking number. After a success it marks the parcel and links the items; the
 * first error ends the loop. QueueShipmentAsync only sets an eligible record back to Pending with
 * cleared retry state; the upload itself happens in SendOrderShipmentsAsync.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using System.Globalization;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    public partial class OttoManager
    {
        /// <summary>
        /// Returns how many parcels Otto accepted during this call and the error that stopped the
        /// loop. A null error means the record was saved as Sent or Ready with its retry state
        /// cleared.
        /// </summary>
        protected virtual async Task<(int Sent, string Error)> SendOrderShipmentsAsync(OttoAccount account, OttoOrder record)
        {
            var order = await _orderService.GetOrderByIdAsync(record.OrderId);
            // A missing, deleted or cancelled order needs no upload, so the record is closed as
            // NotRequired and nothing is sent.
            if (order == null || order.Deleted || order.OrderStatus == OrderStatus.Cancelled)
            {
                record.ShipmentStatus = OttoShipmentStatus.NotRequired;
                await _ottoOrderService.UpdateAsync(record);
                return (0, null);
            }

            var items = await _ottoOrderService.GetItemsAsync(record.Id);
            // Only shipments with a ship date are uploaded. Ascending id order lets earlier
            // parcels claim position items first.
            var shipments = (await _shipmentService.GetShipmentsByOrderIdAsync(order.Id))
                .Where(shipment => shipment.ShippedDateUtc != null)
                .OrderBy(shipment => shipment.Id)
                .ToList();

            var sent = 0;
            string error = null;

            foreach (var shipment in shipments)
            {
                // A parcel counts as handled if either the Otto shipment id or the sent marker is
                // stored. Skipped parcels store only the sent marker, so both attributes must be
                // checked.
                var alreadyMarked = !string.IsNullOrEmpty(
                    await _genericAttributeService.GetAttributeAsync<string>(shipment, OttoDefaults.ShipmentIdAttribute));

                if (!alreadyMarked)
                {
                    alreadyMarked = !string.IsNullOrEmpty(
                        await _genericAttributeService.GetAttributeAsync<string>(shipment, OttoDefaults.ShipmentSentAttribute));
                }

                if (alreadyMarked)
                    continue;

                var positionItems = new List<OttoOrderItem>();
                // Each shipment item claims up to its Quantity of position items for the same
                // order item that have no shipment link and are neither cancelled nor sent.
                // Example: quantity 2 with open items 5, 7 and 9 claims 5 and 7. The Contains
                // check stops two shipment items for one order item from claiming the same
                // position item.
                foreach (var shipmentItem in await _shipmentService.GetShipmentItemsByShipmentIdAsync(shipment.Id))
                {
                    positionItems.AddRange(items
                        .Where(item => item.OrderItemId == shipmentItem.OrderItemId
                            && item.ShipmentId == 0
                            && !IsCancelled(item.FulfillmentStatus)
                            && !IsSent(item.FulfillmentStatus)
                            && !positionItems.Contains(item))
                        .OrderBy(item => item.Id)
                        .Take(shipmentItem.Quantity));
                }

                if (!positionItems.Any())
                {
                    // Nothing open on Otto for this parcel (e.g. Otto already cancelled the position,
                    // or it was confirmed manually) - mark it skipped (an empty value is not stored) so the
                    // shop never runs an upload retry loop.
                    await _genericAttributeService.SaveAttributeAsync(shipment, OttoDefaults.ShipmentSentAttribute, "skipped");
                    await _logService.LogAsync(account, OttoLogType.Shipment, OttoLogLevel.Warning,
                        $"Shipment #{shipment.Id} of order #{order.CustomOrderNumber} contains no open Otto position item. Parcel skipped.",
                        orderId: order.Id, salesOrderId: record.SalesOrderId);

                    continue;
                }

                // The ship-from address applies to every parcel of the account, so a missing one
                // stops the loop instead of skipping only this parcel.
                if (string.IsNullOrWhiteSpace(account.ShipFromZipCode) || string.IsNullOrWhiteSpace(account.ShipFromCity))
                {
                    error = "Account is missing the ship-from address. Shipment cannot be sent (HTTP 400).";

                    break;
                }

                var carrier = ResolveCarrier(account, order);
                var trackingNumber = shipment.TrackingNumber?.Trim();

                // A parcel carrier needs a tracking number. A value that is blank after trimming
                // counts as missing.
                if (string.IsNullOrEmpty(trackingNumber) && IsParcelCarrier(carrier))
                {
                    error = $"Shipment #{shipment.Id} carrier ({carrier}) requires tracking number. Shipment cannot be sent (HTTP 400).";

                    break;
                }

                var returnTrackingNumber = (await _genericAttributeService.GetAttributeAsync<string>(shipment,
                    OttoDefaults.ReturnTrackingNumberAttribute))?.Trim();

                // The return tracking number falls back to the outbound one. If both are empty, no
                // ReturnTrackingKey is sent for the positions.
                if (string.IsNullOrEmpty(returnTrackingNumber))
                    returnTrackingNumber = trackingNumber;

                var returnCarrier = string.IsNullOrWhiteSpace(account.ReturnCarrier)
                    ? OttoDefaults.DefaultReturnCarrier
                    : account.ReturnCarrier.Trim();

                // All claimed position items of the parcel go into one request under the same
                // carrier, ship date and ship-from address.
                var request = new CreateShipmentRequest
                {
                    TrackingKey = new TrackingKey
                        {Carrier = carrier, TrackingNumber = string.IsNullOrEmpty(trackingNumber) ? null : trackingNumber},
                    ShipDate = OttoHttpClient.FormatDate(shipment.ShippedDateUtc!.Value),
                    ShipFromAddress = new ShipFromAddress
                    {
                        City = account.ShipFromCity.Trim(),
                        CountryCode = OttoDefaults.CountryCode,
                        ZipCode = account.ShipFromZipCode.Trim()
                    },
                    PositionItems = positionItems.Select(item => new ShipmentPositionItem
                    {
                        PositionItemId = item.PositionItemId,
                        SalesOrderId = record.SalesOrderId,
                        ReturnTrackingKey = !string.IsNullOrEmpty(returnTrackingNumber)
                            ? new ReturnTrackingKey {Carrier = returnCarrier, TrackingNumber = returnTrackingNumber}
                            : null,
                        ReturnAddressCarrierId = string.IsNullOrWhiteSpace(account.ReturnAddressCarrierId)
                            ? null
                            : account.ReturnAddressCarrierId.Trim()
                    }).ToList()
                };

                var response = await _ottoHttpClient.CreateShipmentAsync(account, request);
                // ottoShipmentId stays null on a failed response or on a success without a
                // shipment id. Unless the 409 lookup below finds an id, this leads to the error
                // branch.
                var ottoShipmentId = response.IsSuccess ? response.Data?.ShipmentId : null;
                var details = response.FormatDetails();

                // HTTP 409 Conflict = tracking number was already registered on Otto.
                // Reuse the existing Otto shipment ID instead of blocking the order forever.
                if (!response.IsSuccess && response.StatusCode == 409 && !string.IsNullOrEmpty(trackingNumber))
                {
                    var lookup = await _ottoHttpClient.GetShipmentByTrackingNumberAsync(account, carrier, trackingNumber);
                    // The lookup response is appended to the details, so the logged text shows
                    // both calls.
                    details += Environment.NewLine + Environment.NewLine + lookup.FormatDetails();

                    if (lookup.IsSuccess)
                    {
                        var existingShipmentId = lookup.Data?.ShipmentId;

                        if (!string.IsNullOrEmpty(existingShipmentId))
                        {
                            ottoShipmentId = existingShipmentId;

                            await _logService.LogAsync(account, OttoLogType.Shipment, OttoLogLevel.Warning,
                                $"Shipment #{shipment.Id} of order #{order.CustomOrderNumber} ({carrier}/{trackingNumber}) " +
                                $"already registered on Otto as {ottoShipmentId}. Existing Otto shipment ID reused.",
                                details, order.Id, salesOrderId: record.SalesOrderId);
                        }
                    }
                }

                // The first failed parcel stops the loop and leaves later parcels for another
                // attempt. Parcels already accepted in this call stay marked.
                if (string.IsNullOrEmpty(ottoShipmentId))
                {
                    error = $"Shipment #{shipment.Id}: {response.Error ?? "no error details"}";

                    await _logService.LogAsync(account, OttoLogType.Shipment, OttoLogLevel.Error,
                        $"Shipment #{shipment.Id} of order #{order.CustomOrderNumber} ({carrier}/{trackingNumber}) " +
                        $"was NOT sent to Otto. Error: {response.Error}",
                        details, order.Id, salesOrderId: record.SalesOrderId);

                    break;
                }

                var sentOn = DateTime.UtcNow;

                // Both markers are written, so the check at the top of the loop skips this parcel
                // on any later call. The sent time uses the round-trip "O" format.
                await _genericAttributeService.SaveAttributeAsync(shipment, OttoDefaults.ShipmentIdAttribute, ottoShipmentId);
                await _genericAttributeService.SaveAttributeAsync(shipment, OttoDefaults.ShipmentSentAttribute,
                    sentOn.ToString("O", CultureInfo.InvariantCulture));

                foreach (var item in positionItems)
                {
                    item.ShipmentId = shipment.Id;
                    // The Otto id is cut to at most 50 characters before it is stored on the item.
                    item.OttoShipmentId = CommonHelper.EnsureMaximumLength(ottoShipmentId, 50);
                    // The parcel's ship date is normally present because of the filter above;
                    // sentOn is used only if it is null.
                    item.SentOnUtc = shipment.ShippedDateUtc ?? sentOn;
                    item.FulfillmentStatus = OttoDefaults.FulfillmentSent;

                    await _ottoOrderService.UpdateItemAsync(item);
                }

                sent++;

                await AddOrderNoteAsync(order.Id,
                    $"Shipment #{shipment.Id} sent to Otto ({carrier}/{trackingNumber}, Otto shipment {ottoShipmentId}).");

                await _logService.LogAsync(account, OttoLogType.Shipment, OttoLogLevel.Info,
                    $"Shipment #{shipment.Id} of order #{order.CustomOrderNumber} sent to Otto ({carrier}/{trackingNumber}, " +
                    $"Positions: {positionItems.Count}, Otto shipment ID: {ottoShipmentId}).",
                    details, order.Id, salesOrderId: record.SalesOrderId);
            }

            // OttoStatus is recomputed from all items, including those just updated in the loop,
            // before the error check, so it also changes on a failed run.
            record.OttoStatus = ComputeOttoStatus(items.Select(item => item.FulfillmentStatus).ToList());

            if (!string.IsNullOrEmpty(error))
            {
                // On error the record goes to FailShipmentAsync and the retry reset below is
                // skipped. sent still reports the parcels accepted before the failure.
                await FailShipmentAsync(record, error);

                return (sent, error);
            }

            // Sent requires at least one item, each one cancelled, linked to a shipment or sent.
            // Example: three items with two sent and one open gives Ready. A record with no items
            // also stays Ready.
            record.ShipmentStatus = items.Any() && items.All(item =>
                                        IsCancelled(item.FulfillmentStatus) || item.ShipmentId > 0 || IsSent(item.FulfillmentStatus))
                ? OttoShipmentStatus.Sent
                : OttoShipmentStatus.Ready;

            // A run without error clears the retry counter, the scheduled retry time and the last
            // error.
            record.ShipmentAttempts = 0;
            record.NextShipmentAttemptOnUtc = null;
            record.LastError = null;
            record.UpdatedOnUtc = DateTime.UtcNow;

            await _ottoOrderService.UpdateAsync(record);

            return (sent, null);
        }

        /// <summary>
        /// Queues a newly created shipment for the next shipment upload run.
        /// </summary>
        public virtual async Task QueueShipmentAsync(Shipment shipment)
        {
            // A null shipment or one without a ship date is not queued.
            if (shipment?.ShippedDateUtc is null)
                return;

            var record = await _ottoOrderService.GetByOrderIdAsync(shipment.OrderId);
            // Records that do not exist, have status None or are already Sent are left unchanged.
            if (record is null
                || record.ShipmentStatus == OttoShipmentStatus.None
                || record.ShipmentStatus == OttoShipmentStatus.Sent)
                return;

            var account = await _accountService.GetAccountByIdAsync(record.AccountId);
            // The account must exist and have UploadShipments enabled.
            if (account is not {UploadShipments: true})
                return;

            // Setting Pending with zero attempts and no scheduled retry time makes the record
            // eligible for the next upload run without waiting out an earlier retry delay.
            record.ShipmentStatus = OttoShipmentStatus.Pending;
            record.ShipmentAttempts = 0;
            record.NextShipmentAttemptOnUtc = null;
            record.UpdatedOnUtc = DateTime.UtcNow;

            await _ottoOrderService.UpdateAsync(record);
        }
    }
}
