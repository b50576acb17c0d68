/*
 * Reconciles one stored Otto order record and its local nopCommerce order with a freshly fetched
 * partner order. Position items from Otto update the matching stored item rows, and those rows
 * then determine the record's aggregate Otto status and its shipment status. The local order is
 * then cancelled when no active item remains, or marked partially or fully shipped from the sent
 * states of the remaining items. Order notes and log entries record cancellations, returns and
 * Otto status changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    /// <summary>
    /// Business logic for the Otto marketplace integration.
    /// </summary>
    public partial class OttoManager
    {
        /// <summary>
        /// A null PositionItems list is treated as empty, so only the status, timestamps and local
        /// order handling run.
        /// </summary>
        protected virtual async Task ApplyOrderStateAsync(OttoAccount account, OttoOrder record, PartnerOrder partnerOrder)
        {
            var items = await _ottoOrderService.GetItemsAsync(record.Id);
            // Holds SKU labels only for items that move into a cancelled state during this call;
            // the returned-item notes are held separately and written after the shipping handling.
            var cancelled = new List<string>();
            var returned = new List<string>();
            foreach (var positionItem in partnerOrder.PositionItems ?? new List<PositionItem>())
            {
                // The incoming id is trimmed and compared case-insensitively with the stored id,
                // and positions with no stored row or a blank status are skipped.
                var row = items.FirstOrDefault(item => string.Equals(item.PositionItemId, positionItem.PositionItemId?.Trim(), StringComparison.InvariantCultureIgnoreCase));
                if (row == null || string.IsNullOrWhiteSpace(positionItem.FulfillmentStatus))
                    continue;
                var status = positionItem.FulfillmentStatus.Trim().ToUpperInvariant();
                // An unchanged status is skipped, so polling the same order again writes no repeat
                // notes or item updates.
                if (string.Equals(row.FulfillmentStatus, status, StringComparison.InvariantCultureIgnoreCase))
                    continue;
                // An item already in a cancelled state is not reported again, even if Otto now
                // sends a different cancelled status.
                if (IsCancelled(status) && !IsCancelled(row.FulfillmentStatus))
                    cancelled.Add(row.Sku + (string.IsNullOrEmpty(positionItem.CancellationReason) ? string.Empty : " (" + positionItem.CancellationReason + ")"));
                // A missing or unparseable return date produces the text "a date not sent" instead
                // of a date.
                if (string.Equals(status, OttoDefaults.FulfillmentReturned, StringComparison.InvariantCultureIgnoreCase))
                    returned.Add("Otto confirmed return of " + row.Sku + " on " + (OttoHttpClient.ParseDate(positionItem.ReturnedDate)?.ToString("yyyy-MM-dd") ?? "a date not sent"));
                row.FulfillmentStatus = CommonHelper.EnsureMaximumLength(status, 30);
                // The ??= keeps the first sent and cancellation dates stored, so later values from
                // Otto never overwrite them.
                row.SentOnUtc ??= OttoHttpClient.ParseDate(positionItem.SentDate);
                row.CancelledOnUtc ??= OttoHttpClient.ParseDate(positionItem.CancellationDate);
                await _ottoOrderService.UpdateItemAsync(row);
            }
            var previousStatus = record.OttoStatus;
            // Computed from every stored item, including rows that the loop above skipped.
            record.OttoStatus = ComputeOttoStatus(items.Select(item => item.FulfillmentStatus).ToList());
            // Keeps the previous modification time when Otto sends none or it cannot be parsed.
            record.LastModifiedUtc = OttoHttpClient.ParseDate(partnerOrder.LastModifiedDate) ?? record.LastModifiedUtc;
            record.LastCheckedUtc = DateTime.UtcNow;
            var order = await _orderService.GetOrderByIdAsync(record.OrderId);
            // With no local order to drive, shipment tracking is set to not required and the
            // record is saved, skipping the return notes and the status-change note.
            if (order == null || order.Deleted)
            {
                record.ShipmentStatus = OttoShipmentStatus.NotRequired;
                await _ottoOrderService.UpdateAsync(record);
                return;
            }
            var active = items.Where(item => !IsCancelled(item.FulfillmentStatus)).ToList();
            // Also reached when the record has no stored items, but then nothing was newly
            // cancelled, so the local order is left alone.
            if (!active.Any())
            {
                record.ShipmentStatus = OttoShipmentStatus.NotRequired;
                await _ottoOrderService.UpdateAsync(record);
                // Cancellation is attempted only if at least one item was newly cancelled in this
                // call and the local order is not cancelled already.
                if (order.OrderStatus != OrderStatus.Cancelled && cancelled.Any())
                {
                    // Only orders with nothing shipped are cancelled automatically; any other
                    // shipping status gets a note and a warning instead.
                    switch (order.ShippingStatus)
                    {
                        case ShippingStatus.ShippingNotRequired:
                        case ShippingStatus.NotYetShipped:
                            try
                            {
                                await _orderProcessingService.CancelOrderAsync(order, true);
                                await AddOrderNoteAsync(order.Id, "Order was cancelled because Otto cancelled all items in this handling unit (" + string.Join(", ", cancelled) + ").");
                                await _logService.LogAsync(account, OttoLogType.ProcessOrder, OttoLogLevel.Information, $"Cancelled local order {record.OrderNumber} (custom number {order.CustomOrderNumber}) after Otto cancelled all items.", null, order.Id, 0, record.SalesOrderId);
                            }
                            catch (Exception exception)
                            {
                                await AddOrderNoteAsync(order.Id, "Could not cancel order after Otto cancelled all items: " + exception.Message);
                                await _logService.LogAsync(account, OttoLogType.ProcessOrder, OttoLogLevel.Warning, $"Could not cancel local order {record.OrderNumber} (custom number {order.CustomOrderNumber}): {exception.Message}", exception.ToString(), order.Id, 0, record.SalesOrderId);
                            }
                            break;
                        default:
                            await AddOrderNoteAsync(order.Id, "Otto cancelled all items in this handling unit, but the nopCommerce order could not be cancelled automatically.");
                            await _logService.LogAsync(account, OttoLogType.ProcessOrder, OttoLogLevel.Warning, $"Otto cancelled all items in local order {record.OrderNumber} (custom number {order.CustomOrderNumber}), but original basket could not be cancelled automatically.", null, order.Id, 0, record.SalesOrderId);
                            break;
                    }
                }
            }
            else
            {
                if (cancelled.Any())
                {
                    await AddOrderNoteAsync(order.Id, "Otto cancelled " + string.Join(", ", cancelled) + " in this handling unit. The remaining items were kept open.");
                    await _logService.LogAsync(account, OttoLogType.ProcessOrder, OttoLogLevel.Warning, $"Otto order {record.OrderNumber}: Otto cancelled {string.Join(", ", cancelled)}, remaining items were kept open in local order {order.CustomOrderNumber}", null, order.Id, 0, record.SalesOrderId);
                }
                if (active.All(item => IsSent(item.FulfillmentStatus)))
                {
                    // A record already marked Sent is never moved back. Otherwise it becomes Sent
                    // only if every active item has a shipment id; for example, two sent items
                    // where one has ShipmentId 0 give ConfirmationPending.
                    if (record.ShipmentStatus != OttoShipmentStatus.Sent)
                        record.ShipmentStatus = active.All(item => item.ShipmentId > 0) ? OttoShipmentStatus.Sent : OttoShipmentStatus.ConfirmationPending;
                    if (order.OrderStatus != OrderStatus.Cancelled)
                    {
                        // Only unshipped or partially shipped orders are promoted to Shipped and
                        // Complete; orders in any other shipping state are left as they are.
                        switch (order.ShippingStatus)
                        {
                            case ShippingStatus.NotYetShipped:
                            case ShippingStatus.PartiallyShipped:
                                order.ShippingStatus = ShippingStatus.Shipped;
                                order.OrderStatus = OrderStatus.Complete;
                                await _orderService.UpdateOrderAsync(order);
                                await AddOrderNoteAsync(order.Id, "All relevant Otto items in this handling unit are sent.");
                                break;
                        }
                    }
                }
                else if (active.Any(item => IsSent(item.FulfillmentStatus)) && order.OrderStatus != OrderStatus.Cancelled && order.ShippingStatus == ShippingStatus.NotYetShipped)
                {
                    // Only an order that is not yet shipped is changed here, so an order already
                    // marked partially shipped gets no repeated note.
                    order.ShippingStatus = ShippingStatus.PartiallyShipped;
                    await _orderService.UpdateOrderAsync(order);
                    await AddOrderNoteAsync(order.Id, "At least one Otto item in this handling unit is sent. The remaining items are waiting for Otto shipment.");
                }
            }
            // Return notes are added whatever path the shipping logic took, once the local order
            // is known to exist.
            foreach (var message in returned)
            {
                await AddOrderNoteAsync(order.Id, message);
            }
            // Skipped when there was no previous status, so the first sync of a record writes no
            // change note.
            if (!string.IsNullOrEmpty(previousStatus) && !string.Equals(previousStatus, record.OttoStatus, StringComparison.InvariantCultureIgnoreCase))
            {
                await AddOrderNoteAsync(order.Id, $"Otto status changed from {previousStatus} to {record.OttoStatus}.");
                await _logService.LogAsync(account, OttoLogType.ProcessOrder, OttoLogLevel.Information, $"Otto order {record.OrderNumber} status is now {record.OttoStatus}, local order {order.CustomOrderNumber} status is now {order.OrderStatus}, {order.ShippingStatus}", null, order.Id, 0, record.SalesOrderId);
            }
            // Saves the status, timestamps and shipment status set above.
            await _ottoOrderService.UpdateAsync(record);
        }
    }
}
