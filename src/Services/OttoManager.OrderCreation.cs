/*
 * Turns one OTTO partner order into a paid store order. Non-cancelled position items are grouped
 * by SKU and each group is resolved to a product first; an unknown SKU stops the import with a
 * NotImported record. Then the customer is chosen, totals are built from gross prices, addresses,
 * the order and its notes are stored, one order item per SKU group is created with one
 * OttoOrderItem per position, and stock is reduced. Cancelled positions get records only, after
 * which the placed and paid events are published and the import is logged; the saved OttoOrder
 * record is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

public partial class OttoManager
{
    /// <summary>
    /// Products are resolved before anything is written, so an order with an unknown SKU leaves no
    /// customer, address or order behind; its record is saved with Sent as shipment status and the
    /// SKU and EAN in the error.
    /// </summary>
    protected virtual async Task<OttoOrder> CreateOrderAsync(OttoAccount account,
        PartnerOrder partnerOrder, OttoOrder record)
    {
        var salesOrderId = partnerOrder.SalesOrderId.Trim();
        var positionItems = partnerOrder.PositionItems ?? new List<PositionItem>();
        // Cancelled positions are left out of lines, totals and stock changes; they are recorded
        // separately near the end.
        var activeItems = positionItems.Where(item => !IsCancelled(item.FulfillmentStatus)).ToList();

        //group the order items by SKU
        var lines = new List<(IList<PositionItem> Items, Product Product, ProductAttributeCombination Combination)>();
        // Each position item stands for one unit, so three positions with SKU "A" become one line
        // of quantity 3; items without SKU share the empty key, and the first item of each group
        // is used to find the product.
        foreach (var group in activeItems.GroupBy(item => item.Product?.Sku?.Trim() ?? string.Empty))
        {
            var (foundProduct, combination) = await ResolveProductAsync(group.First(), account);
            if (foundProduct is null)
                return await SaveOrderRecordAsync(account, record, partnerOrder, OttoOrderImportStatus.NotImported, 0,
                    OttoShipmentStatus.Sent, $"The product with SKU {group.Key} NOT found.\tEAN: {group.First().Product?.Ean}.");

            lines.Add((group.ToList(), foundProduct, combination));
        }

        //the virtual customer is used when one customer is set for all orders or the buyer e-mail is missing.
        //An already existing store customer that is not an Otto customer is replaced by the virtual customer too
        var virtualEmail = string.IsNullOrWhiteSpace(account.VirtualCustomerEmail)
            ? OttoDefaults.DefaultVirtualCustomerEmail
            : account.VirtualCustomerEmail.Trim();
        var buyerEmail = partnerOrder.InvoiceAddress?.Email?.Trim();
        // The virtual customer is used when the account uses one customer for all orders or the
        // buyer e-mail is blank.
        var customerEmail = account.UseOneCustomerForAllOrders || string.IsNullOrEmpty(buyerEmail)
            ? virtualEmail
            : buyerEmail;
        // A buyer e-mail that already belongs to a store customer not marked as an Otto customer
        // is replaced, so the import is not attached to that account.
        if (!string.Equals(customerEmail, virtualEmail, StringComparison.InvariantCultureIgnoreCase) &&
            await _customerService.GetCustomerByEmailAsync(customerEmail) is { } storeCustomer && !await IsOttoCustomerAsync(storeCustomer))
            customerEmail = virtualEmail;

        var customer = await GetOrCreateCustomerAsync(customerEmail, account.StoreId);
        var store = await _storeService.GetStoreByIdAsync(account.StoreId);

        var primaryCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        // A missing primary currency or zero rate throws before any address or order is stored.
        if (primaryCurrency is null || primaryCurrency.Rate == decimal.Zero)
            throw new NopException("Primary exchange rate currency is not set");
        var eurCurrency = await _currencyService.GetCurrencyByCodeAsync(OttoDefaults.CurrencyCode);
        // The rate is the EUR rate over the primary rate, e.g. 1.0 over 0.5 gives 2; when EUR is
        // missing or its rate is not positive it is 1 and a note says so below.
        var currencyRate = eurCurrency is { Rate: > 0 } ? eurCurrency.Rate / primaryCurrency.Rate : 1;

        //totals: the item gross prices already contain the VAT, net values follow the VAT rate.
        //The grand total is simply the sum of item gross prices and initial delivery fees
        var subTotalInclTax = 0M;
        var subTotalExclTax = 0M;
        foreach (var (items, _, _) in lines)
        {
            // The VAT rate comes from the first item of the group; the net is derived from the
            // summed gross, so if the net of 119.00 is 100.00 the group adds 19.00 to the tax
            // total.
            var vatRate = items.First().Product?.VatRate ?? 0;
            var gross = items.Sum(GetUnitGross);
            subTotalInclTax += gross;
            subTotalExclTax += GetNet(gross, vatRate);
        }

        var deliveryFees = partnerOrder.InitialDeliveryFees ?? new List<InitialDeliveryFee>();
        // Fees without an amount count as 0; each fee is taken to net with its own VAT rate.
        var shippingInclTax = deliveryFees.Sum(fee => fee.DeliveryFeeAmount?.Value ?? 0);
        var shippingExclTax = deliveryFees.Sum(fee => GetNet(fee.DeliveryFeeAmount?.Value ?? 0, fee.VatRate ?? 0));
        var taxTotal = subTotalInclTax - subTotalExclTax + shippingInclTax - shippingExclTax;
        // The total is gross items plus gross shipping with no further deduction; order discounts
        // are only written to notes below.
        var orderTotal = subTotalInclTax + shippingInclTax;

        // The invoice address stands in when there is no delivery address; with neither the import
        // throws.
        var deliveryAddress = partnerOrder.DeliveryAddress ?? partnerOrder.InvoiceAddress
                                                           ?? throw new NopException("Neither the delivery address nor the invoice address is provided for the order.");

        //addresses
        var shippingAddress = await PrepareAddressAsync(deliveryAddress,
            string.IsNullOrWhiteSpace(deliveryAddress.Email) ? customer.Email : deliveryAddress.Email.Trim());
        await _addressService.InsertAddressAsync(shippingAddress);

        var billingAddress = await PrepareAddressAsync(partnerOrder.InvoiceAddress ?? deliveryAddress, customer.Email);
        await _addressService.InsertAddressAsync(billingAddress);

        //the order is considered paid already
        var language = await GetOrderLanguageAsync(account.StoreId);
        // An unparsable or missing order date falls back to now and sets both the paid and created
        // dates.
        var paidDateUtc = OttoHttpClient.ParseDate(partnerOrder.OrderDate) ?? DateTime.UtcNow;
        // All sent gives Shipped and a Complete order, some sent gives PartiallyShipped, none
        // gives NotYetShipped. With no active items 0 equals 0, so such an order is stored as
        // Complete and Shipped.
        var sentCount = activeItems.Count(item => IsSent(item.FulfillmentStatus));
        var allSent = sentCount == activeItems.Count;
        var shippingStatus = allSent ? ShippingStatus.Shipped : sentCount > 0 ? ShippingStatus.PartiallyShipped : ShippingStatus.NotYetShipped;

        var order = new Order
        {
            StoreId = account.StoreId,
            OrderGuid = Guid.NewGuid(),
            CustomerId = customer.Id,
            CustomerLanguageId = language.Id,
            CustomerTaxDisplayType = _taxSettings.TaxDisplayType,
            CustomerIp = "127.0.0.1",
            OrderSubtotalInclTax = subTotalInclTax.Round(currencyRate),
            OrderSubtotalExclTax = subTotalExclTax.Round(currencyRate),
            OrderSubTotalDiscountInclTax = decimal.Zero,
            OrderSubTotalDiscountExclTax = decimal.Zero,
            OrderShippingInclTax = shippingInclTax.Round(currencyRate),
            OrderShippingExclTax = shippingExclTax.Round(currencyRate),
            PaymentMethodAdditionalFeeInclTax = decimal.Zero,
            PaymentMethodAdditionalFeeExclTax = decimal.Zero,
            TaxRates = string.Empty,
            OrderTax = taxTotal.Round(currencyRate),
            OrderTotal = orderTotal.Round(currencyRate),
            RefundedAmount = decimal.Zero,
            OrderDiscount = decimal.Zero,
            CheckoutAttributeDescription = string.Empty,
            CheckoutAttributesXml = string.Empty,
            CustomerCurrencyCode = OttoDefaults.CurrencyCode,
            CurrencyRate = currencyRate,
            AffiliateId = 0,
            OrderStatus = allSent ? OrderStatus.Complete : OrderStatus.Processing,
            AllowStoringCreditCardNumber = false,
            CardType = string.Empty,
            CardName = string.Empty,
            CardNumber = string.Empty,
            MaskedCreditCardNumber = string.Empty,
            CardCvv2 = string.Empty,
            CardExpirationMonth = string.Empty,
            CardExpirationYear = string.Empty,
            PaymentMethodSystemName = OttoDefaults.PaymentMethodSystemName,
            PaymentStatus = PaymentStatus.Paid,
            PaidDateUtc = paidDateUtc,
            BillingAddressId = billingAddress.Id,
            ShippingAddressId = shippingAddress.Id,
            ShippingStatus = shippingStatus,
            ShippingMethod = OttoDefaults.ShippingMethodName,
            PickupInStore = false,
            ShippingRateComputationMethodSystemName = OttoDefaults.ShippingRateComputationMethodSystemName,
            CustomValuesXml = null,
            VatNumber = string.Empty,
            CreatedOnUtc = paidDateUtc,
            CustomOrderNumber = string.Empty
        };
        // The order is inserted first because the custom number is generated from the stored order
        // and then saved with a second update.
        await _orderService.InsertOrderAsync(order);
        order.CustomOrderNumber = _customNumberFormatter.GenerateOrderCustomNumber(order);
        await _orderService.UpdateOrderAsync(order);

        // The record is marked Imported with the new order id; its id links the position records
        // inserted below. Anything short of all sent is stored as PartiallyShipped, even when
        // nothing is sent yet.
        record = await SaveOrderRecordAsync(account, record, partnerOrder, OttoOrderImportStatus.Imported, order.Id,
            allSent ? OttoShipmentStatus.Sent : OttoShipmentStatus.PartiallyShipped);

        //notes with the order conditions
        var notes = new List<string>
        {
            $"Otto order {partnerOrder.OrderNumber}, sales order ID: {salesOrderId}, payment: {partnerOrder.Payment?.PaymentMethod}"
            + (eurCurrency is null ? " Otto uses EUR, but any other currency found." : string.Empty)
        };

        // Only non-blank salutations are listed, each labelled with its address, e.g. "Frau
        // (Delivery)".
        var salutation = new[] { ("Delivery", partnerOrder.DeliveryAddress?.Salutation), ("Invoice", partnerOrder.InvoiceAddress?.Salutation) }
            .Where(item => !string.IsNullOrWhiteSpace(item.Item2))
            .Select(item => $"{item.Item2} ({item.Item1})")
            .ToList();
        if (salutation.Any())
            notes.Add("Salutation: " + string.Join(", ", salutation));

        // The earliest parsable expected delivery date of all positions, cancelled ones included,
        // is noted; when none parses, Min returns null and no note is added.
        if (positionItems.Select(item => item.ExpectedDeliveryDate).Select(OttoHttpClient.ParseDate).Where(date => date is not null).Min() is { } expectedDeliveryDate)
            notes.Add($"Expected delivery date: {expectedDeliveryDate:dd.MM.yyyy}");

        // Deal and WEEE notes are built from active items and made distinct, so several units of
        // one SKU give a single note.
        foreach (var deal in activeItems.Where(item => !string.IsNullOrWhiteSpace(item.DealName)).Select(item => $"{item.Product?.Sku}, deal name: {item.DealName}").Distinct())
            notes.Add("Deal, SKU: " + deal);

        foreach (var sku in activeItems.Where(item => item.WeeePickup == true).Select(item => item.Product?.Sku).Distinct())
            notes.Add($"WEEE pickup request for the product with SKU {sku}. Contact the customer.");

        // Discounts are noted with invariant formatting, e.g. "amount: 5.00 EUR", and are not
        // applied to any total.
        foreach (var discount in partnerOrder.InitialDiscounts ?? new List<InitialDiscount>())
            notes.Add(string.Format(CultureInfo.InvariantCulture, "Discount (outside Otto marketplace): {0}, amount: {1:0.00} {2}",
                discount.DiscountName ?? discount.Name, discount.DiscountAmount?.Value ?? 0, discount.DiscountAmount?.Currency ?? OttoDefaults.CurrencyCode));

        if (partnerOrder.SuspectedFraudCase == true)
            notes.Add("Otto has flagged a suspicion of fraud in this order.");

        foreach (var note in notes)
            await AddOrderNoteAsync(order.Id, note);

        if (partnerOrder.SuspectedFraudCase == true)
            await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Warning,
                $"Otto order {partnerOrder.OrderNumber} imported as {order.CustomOrderNumber}, but is flagged as a suspected fraud case.",
                orderId: order.Id, salesOrderId: salesOrderId);

        //order items and 1:1 position records
        foreach (var (items, product, combination) in lines)
        {
            var quantity = items.Count;
            var vatRate = items.First().Product?.VatRate ?? 0;
            var gross = items.Sum(GetUnitGross);
            // The discount per item is its item value minus the price paid, floored at 0: a value
            // of 50.00 paid at 45.00 adds 5.00.
            var discount = items.Sum(item => Math.Max(decimal.Zero, (item.ItemValueGrossPrice?.Value ?? 0) - GetUnitGross(item)));
            // The unit price is rounded to 2 places away from zero, so 10.00 over 3 units gives
            // 3.33 while the line price stays 10.00.
            var unitGross = Math.Round(gross / quantity, 2, MidpointRounding.AwayFromZero);
            var attributesXml = combination?.AttributesXml;
            // An attribute description is only formatted when the resolved combination carries
            // attributes XML.
            var attributes = string.IsNullOrEmpty(attributesXml) ? string.Empty :
                await _productAttributeFormatter.FormatAttributesAsync(product, attributesXml, customer, store,
                    "<br />", true, true, true, true, true);

            var orderItem = new OrderItem
            {
                OrderItemGuid = Guid.NewGuid(),
                OrderId = order.Id,
                ProductId = product.Id,
                UnitPriceInclTax = unitGross.Round(currencyRate),
                UnitPriceExclTax = GetNet(unitGross, vatRate).Round(currencyRate),
                PriceInclTax = gross.Round(currencyRate),
                PriceExclTax = GetNet(gross, vatRate).Round(currencyRate),
                OriginalProductCost = product.ProductCost,
                AttributeDescription = attributes,
                AttributesXml = attributesXml,
                Quantity = quantity,
                DiscountAmountInclTax = discount.Round(currencyRate),
                DiscountAmountExclTax = GetNet(discount, vatRate).Round(currencyRate),
                DownloadCount = 0,
                IsDownloadActivated = false,
                LicenseDownloadId = 0,
                ItemWeight = product.Weight,
                RentalStartDateUtc = null,
                RentalEndDateUtc = null
            };
            await _orderService.InsertOrderItemAsync(orderItem);

            // Every position of the group gets its own record tied to the same order item, keeping
            // one record per OTTO position for later cancellation and shipping.
            foreach (var positionItem in items)
                await _ottoOrderService.InsertItemAsync(new OttoOrderItem
                {
                    OttoOrderId = record.Id,
                    PositionItemId = positionItem.PositionItemId?.Trim() ?? string.Empty,
                    OrderItemId = orderItem.Id,
                    Sku = CommonHelper.EnsureMaximumLength(positionItem.Product?.Sku, 50),
                    Ean = CommonHelper.EnsureMaximumLength(positionItem.Product?.Ean, 20),
                    FulfillmentStatus = CommonHelper.EnsureMaximumLength(positionItem.FulfillmentStatus, 30),
                    SentOnUtc = OttoHttpClient.ParseDate(positionItem.SentDate),
                    GrossPrice = GetUnitGross(positionItem)
                });

            // Stock is reduced by the line quantity for the combination's attributes; cancelled
            // positions after this loop get records with OrderItemId 0 and no stock change.
            await _productService.AdjustInventoryAsync(product, -quantity,
                attributesXml ?? string.Empty, $"Otto order {partnerOrder.OrderNumber}");
        }

        //cancelled item positions, 1:1 records only (OrderItemId = 0, nothing is imported for them)
        foreach (var item in positionItems.Where(item => IsCancelled(item.FulfillmentStatus)))
            await _ottoOrderService.InsertItemAsync(new OttoOrderItem
            {
                OttoOrderId = record.Id,
                PositionItemId = item.PositionItemId?.Trim() ?? string.Empty,
                OrderItemId = 0,
                Sku = CommonHelper.EnsureMaximumLength(item.Product?.Sku, 50),
                Ean = CommonHelper.EnsureMaximumLength(item.Product?.Ean, 20),
                FulfillmentStatus = CommonHelper.EnsureMaximumLength(item.FulfillmentStatus, 30),
                CancelledOnUtc = OttoHttpClient.ParseDate(item.CancellationDate),
                GrossPrice = GetUnitGross(item)
            });

        //order placed and paid events
        try
        {
            // Events are sent only after all data is stored; a failing handler is logged and does
            // not undo the import.
            await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));
            await _eventPublisher.PublishAsync(new OrderPaidEvent(order));
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync($"{OttoDefaults.SystemName}: order {order.Id} has been imported, but the events failed: {exception.Message}",
                exception);
        }

        // Items counts active positions and lines counts SKU groups, so 3 positions of one SKU log
        // "Items: 3, lines: 1".
        await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Information,
            $"Otto order {partnerOrder.OrderNumber} imported as {order.CustomOrderNumber}. Items: {activeItems.Count}, lines: {lines.Count}.",
            orderId: order.Id, salesOrderId: salesOrderId);

        return record;
    }
}
