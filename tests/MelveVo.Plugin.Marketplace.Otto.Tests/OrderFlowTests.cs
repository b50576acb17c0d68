/*
 * Exercises the OTTO order flow end to end through the account's HTTP client and the shop's own
 * services. It covers importing generated test orders, picking up changes and reconciling,
 * retrying skipped imports, sending shop shipments, cancelling positions, and licence-refused
 * scheduled tasks that still remove personal data and old logs. The partial part of
 * ManagerBehindLicence wraps protected per-account methods so the tests can call them directly.
 * Each test runs inside the fixture's BehindLicenceAsync or InScopeAsync, which hand over a
 * manager, a service provider or both. The helpers build a uniquely named account and products,
 * list them on OTTO, have OTTO generate an order and import it.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

public partial class ManagerBehindLicence
{
    /// <summary>
    /// Runs the per-account import for one account, adding its counts and errors to result.
    /// </summary>
    public Task ImportAccountOrders(OttoAccount account, OttoRunResult result) => base.ImportAccountOrdersAsync(account, result);
    /// <summary>
    /// Passes null as the third argument, so ImportRules and the amount theory can import a
    /// hand-built PartnerOrder directly without listing anything on OTTO first.
    /// </summary>
    public Task<bool> ImportOrder(OttoAccount account, PartnerOrder order, OttoRunResult result) => base.ImportOrderAsync(account, order, null, result);
    /// <summary>
    /// Passes a moment one minute after the call as the second argument, so the test fixes no time
    /// of its own.
    /// </summary>
    public Task Reconcile(OttoAccount account, OttoRunResult result) => base.ReconcileOrdersAsync(account, DateTime.UtcNow.AddMinutes(1), result);
    /// <summary>
    /// Returns how many shipments were sent and an error text; the shipment test expects (1, null)
    /// after each successful send.
    /// </summary>
    public Task<(int Sent, string Error)> SendOrderShipments(OttoAccount account, OttoOrder record) => base.SendOrderShipmentsAsync(account, record);
    public Task CancelPositionItems(OttoAccount account, Order order, OttoOrder record, IList<OttoOrderItem> open) => base.CancelPositionItemsAsync(account, order, record, open);
    /// <summary>
    /// Used by the retry test on a bare record to count failures and watch the next attempt time
    /// and status move.
    /// </summary>
    public Task FailShipment(OttoOrder record, string error) => base.FailShipmentAsync(record, error);
    /// <summary>
    /// Static, so the retry-delay theory calls it without a fixture or a manager.
    /// </summary>
    public static TimeSpan RetryDelay(int attempts) => GetRetryDelay(attempts);
}

/// <summary>
/// xUnit shares one ShopFixture across all tests of the class. The tests therefore keep apart
/// through random account names, SKUs and sales order ids rather than by resetting the shop.
/// </summary>
public class OrderFlowTests : IClassFixture<ShopFixture>
{
    private readonly ShopFixture _shop;

    public OrderFlowTests(ShopFixture shop) => _shop = shop;

    #region Utilities

    /// <summary>
    /// Builds an active account on the first store with order import, shipment upload and
    /// cancellation on OTTO switched on. A six-character random suffix keeps names distinct.
    /// configure runs before the insert, so overrides such as UnknownProductBehaviour or another
    /// client id are saved with the account.
    /// </summary>
    private static async Task<OttoAccount> NewAccountAsync(IServiceProvider services, Action<OttoAccount> configure = null)
    {
        var now = DateTime.UtcNow;
        var account = new OttoAccount
        {
            Name = "Orders " + Guid.NewGuid().ToString("N")[..6], Active = true, ClientId = "demo-client", ClientSecret = "demo-secret",
            UseSandbox = true, StoreId = (await services.GetRequiredService<IStoreService>().GetAllStoresAsync()).First().Id,
            ImportOrders = true, UploadShipments = true, CancelOnOtto = true, ShipFromZipCode = "22179", ShipFromCity = "Hamburg",
            ImportOrdersFromUtc = now.AddSeconds(-5), CreatedOnUtc = now, UpdatedOnUtc = now
        };
        configure?.Invoke(account);
        await services.GetRequiredService<OttoAccountService>().InsertAccountAsync(account);
        return account;
    }

    /// <summary>
    /// A published simple product at 119 with ten units in managed stock. Giving it the same SKU as
    /// a listing or a hand-built position is what lets imports find it in the shop.
    /// </summary>
    private static async Task<Product> NewProductAsync(IServiceProvider services, string sku)
    {
        var product = new Product
        {
            ProductType = ProductType.SimpleProduct, Name = "Puzzle " + sku, Sku = sku, Price = 119m, Published = true, VisibleIndividually = true,
            ManageInventoryMethod = ManageInventoryMethod.ManageStock, StockQuantity = 10, IsShipEnabled = true, CreatedOnUtc = DateTime.UtcNow
        };
        await services.GetRequiredService<IProductService>().InsertProductAsync(product);
        return product;
    }

    /// <summary>Lists new products (quantity 1, so each is in one test order only) on the stand-in, with or without shop products</summary>
    private static async Task<List<string>> ListOnOttoAsync(IServiceProvider services, OttoAccount account, int count, bool inShop = true)
    {
        var client = services.GetRequiredService<OttoHttpClient>();
        // Each SKU is "OF-" plus ten hex characters of a fresh Guid, so repeated calls never reuse
        // one.
        var skus = Enumerable.Range(0, count).Select(_ => "OF-" + Guid.NewGuid().ToString("N")[..10]).ToList();
        // The predicate ignores the SKU and tests only inShop, so either every SKU gets a shop
        // product or none does; inShop false leaves the SKUs known to OTTO but unknown to the
        // shop.
        foreach (var sku in skus.Where(_ => inShop))
            await NewProductAsync(services, sku);
        // All variations share one category, brand and attribute and a 119 EUR price with full
        // VAT; the helper fails the test unless OTTO accepts the whole batch.
        Assert.True((await client.PostProductsAsync(account, skus.Select(sku => new ProductVariation
        {
            ProductReference = sku, Sku = sku,
            ProductDescription = new ProductDescription
            {
                Category = "Puzzles", BrandId = "BRD0004", ProductLine = "Puzzle " + sku,
                Attributes = [new Api.ProductAttribute { Name = "Teileanzahl", Values = ["1000"] }]
            },
            Pricing = new Pricing { StandardPrice = new MonetaryAmount { Amount = 119m, Currency = "EUR" }, Vat = "TAX_FULL" }
        }).ToList())).IsSuccess);
        await Task.Delay(1100);
        Assert.True((await client.PostQuantitiesAsync(account, skus.Select(sku => new AvailableQuantityRequest { Sku = sku, Quantity = 1 }).ToList())).IsSuccess);
        return skus;
    }

    /// <summary>Generates a test order of new listed products on the stand-in and imports it from just behind the licence check</summary>
    private async Task<(OttoAccount Account, OttoOrder Record, Order Order)> ImportTestOrderAsync(ManagerBehindLicence manager, IServiceProvider services,
        int positions = 2, Action<OttoAccount> configure = null)
    {
        var account = await NewAccountAsync(services, configure);
        await ListOnOttoAsync(services, account, positions);
        // A null return counts as success here. The order OTTO then generates uses the SKUs listed
        // just before.
        Assert.Null(await manager.GenerateTestOrdersAsync(account));
        var result = new OttoRunResult();
        await manager.ImportAccountOrders(account, result);
        // Exactly one order has to succeed. The account is new and each listing has one unit, so a
        // second order or a failed one breaks every test built on this helper.
        Assert.Equal(1, result.Succeeded);
        // Single throws unless this account has exactly one import record, which the callers then
        // use as their anchor.
        var record = (await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id)).Single();
        return (account, record, await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(record.OrderId));
    }

    /// <summary>
    /// Reads OTTO's own view of the order by SalesOrderId, so the tests can compare position states
    /// and addresses with the shop side.
    /// </summary>
    private static async Task<PartnerOrder> GetOnOttoAsync(IServiceProvider services, OttoAccount account, OttoOrder record)
        => (await services.GetRequiredService<OttoHttpClient>().GetOrderAsync(account, record.SalesOrderId)).Data;

    /// <summary>
    /// Acts like the shop admin: it inserts a shipment of one unit of one order item, then marks it
    /// shipped through IOrderProcessingService without notifying the customer. Calling it twice for
    /// the same item gives two shipments.
    /// </summary>
    private static async Task<Shipment> ShipAsync(IServiceProvider services, int orderItemId, string trackingNumber)
    {
        var orderItem = await services.GetRequiredService<IRepository<OrderItem>>().GetByIdAsync(orderItemId);
        var shipment = new Shipment { OrderId = orderItem.OrderId, TrackingNumber = trackingNumber, CreatedOnUtc = DateTime.UtcNow };
        await services.GetRequiredService<IShipmentService>().InsertShipmentAsync(shipment, [new ShipmentItem { OrderItemId = orderItemId, Quantity = 1 }]);
        await services.GetRequiredService<IOrderProcessingService>().ShipAsync(shipment, false);
        return shipment;
    }

    /// <summary>
    /// Filters in the query on the account id, so logs written by other tests' accounts never
    /// match.
    /// </summary>
    private static async Task<List<OttoLog>> LogsAsync(IServiceProvider services, OttoAccount account)
        => await services.GetRequiredService<IRepository<OttoLog>>().Table.Where(log => log.AccountId == account.Id).ToListAsync();

    /// <summary>
    /// One position at the given gross price and VAT rate, plus a 5.95 EUR delivery fee at 19 %,
    /// with identical delivery and invoice addresses. OrderNumber takes the first ten characters of
    /// sku, so sku needs at least ten; the AM- and IR- SKUs have thirteen. The email derived from
    /// sku keeps customers distinct.
    /// </summary>
    private static PartnerOrder HandBuiltOrder(string sku, decimal gross, decimal vatRate, string countryCode = "DEU", string status = "PROCESSABLE")
    {
        var address = new OrderAddress { FirstName = "Erika", LastName = "Mustermann", Street = "Heidestraße", HouseNumber = "17", ZipCode = "51147", City = "Köln", CountryCode = countryCode, Email = $"{sku}@example.org" };
        return new PartnerOrder
        {
            SalesOrderId = Guid.NewGuid().ToString(), OrderNumber = sku[..10], OrderDate = OttoHttpClient.FormatDate(DateTime.UtcNow), DeliveryAddress = address, InvoiceAddress = address,
            InitialDeliveryFees = [new InitialDeliveryFee { DeliveryFeeAmount = new Amount { Value = 5.95m, Currency = "EUR" }, VatRate = 19 }],
            PositionItems = [new PositionItem
            {
                // status sets the fulfilment state of the single position, which lets ImportRules
                // feed in a position already cancelled by the marketplace.
                PositionItemId = Guid.NewGuid().ToString(), FulfillmentStatus = status, ItemValueGrossPrice = new Amount { Value = gross, Currency = "EUR" },
                Product = new OrderProduct { Sku = sku, ProductTitle = "Titel " + sku, VatRate = vatRate }
            }]
        };
    }

    #endregion

    [Fact]
    public Task ImportCreatesShopOrdersWithCustomerAddressesAndItems() => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        var (account, record, order) = await ImportTestOrderAsync(manager, services);

        Assert.Equal((OttoOrderImportStatus.Imported, "NotProcessed"), (record.ImportStatus, record.OttoStatus));
        var customer = await services.GetRequiredService<IRepository<Nop.Core.Domain.Customers.Customer>>().GetByIdAsync(order.CustomerId);
        Assert.True(await services.GetRequiredService<ICustomerService>().IsInCustomerRoleAsync(customer, OttoDefaults.CustomerRoleSystemName, false));
        var onOtto = await GetOnOttoAsync(services, account, record);
        Assert.Equal(onOtto.InvoiceAddress!.Email, customer.Email);
        var shipping = await services.GetRequiredService<IAddressService>().GetAddressByIdAsync(order.ShippingAddressId!.Value);
        Assert.Equal((onOtto.DeliveryAddress!.City, onOtto.DeliveryAddress.ZipCode), (shipping.City, shipping.ZipPostalCode));
        Assert.True(order.BillingAddressId > 0);
        // Two positions at 119 give 238, and 4.95 shipping from the generated order makes 242.95
        // in total.
        Assert.Equal((2, 4.95m, 242.95m), ((await services.GetRequiredService<IOrderService>().GetOrderItemsAsync(order.Id)).Count, order.OrderShippingInclTax, order.OrderTotal));
        Assert.Equal(2, (await services.GetRequiredService<OttoOrderService>().GetItemsAsync(record.Id)).Count(item => item.OrderItemId > 0));
        Assert.Contains((await services.GetRequiredService<IRepository<OrderNote>>().GetAllAsync()).Where(note => note.OrderId == order.Id), note => note.Note.Contains(onOtto.SalesOrderId!));

        //the next run updates the same record, no second shop order
        var again = new OttoRunResult();
        // A second run over the same unchanged order must not create another shop order; Single
        // below fails on a duplicate record.
        await manager.ImportAccountOrders(account, again);
        Assert.Single(await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id));
        return null;
    });

    [Fact]
    public Task ChangedOrdersAndReconciliationUpdateTheShopOrder() => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        var (account, record, order) = await ImportTestOrderAsync(manager, services);
        var client = services.GetRequiredService<OttoHttpClient>();
        var positions = (await GetOnOttoAsync(services, account, record)).PositionItems!;

        //cancelled on OTTO: the changed order comes with the next import
        Assert.True((await client.CancelPositionItemAsync(account, record.SalesOrderId, positions[0].PositionItemId)).IsSuccess);
        await manager.ImportAccountOrders(account, new OttoRunResult());
        var orderService = services.GetRequiredService<OttoOrderService>();
        // One position cancelled and one still processable summarises as PartlyCancelled, as in
        // the ComputeOttoStatus row with those two states.
        Assert.Equal("PartlyCancelled", (await orderService.GetByIdAsync(record.Id)).OttoStatus);

        //sent on OTTO: the reconciliation of open orders completes the shop order
        Assert.True((await client.CreateShipmentAsync(account, new CreateShipmentRequest
        {
            TrackingKey = new TrackingKey { Carrier = "DHL", TrackingNumber = "RC-" + record.Id }, ShipDate = OttoHttpClient.FormatDate(DateTime.UtcNow),
            ShipFromAddress = new ShipFromAddress { City = "Hamburg", CountryCode = "DE", ZipCode = "22179" },
            PositionItems = [new ShipmentPositionItem { PositionItemId = positions[1].PositionItemId, SalesOrderId = record.SalesOrderId }]
        })).IsSuccess);
        // Reconciliation rather than import picks up the shipment made on OTTO. With one position
        // cancelled and the other sent, the record reads Sent and the shop order has nothing left
        // to ship.
        await manager.Reconcile(account, new OttoRunResult());
        record = await orderService.GetByIdAsync(record.Id);
        order = await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(order.Id);
        Assert.Equal(("Sent", OttoShipmentStatus.ConfirmationPending), (record.OttoStatus, record.ShipmentStatus));
        Assert.Equal((OrderStatus.Complete, ShippingStatus.Shipped), (order.OrderStatus, order.ShippingStatus));
        return null;
    });

    [Fact]
    public Task RetryImportImportsASkippedOrderAgain() => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        // SkipOrder, combined with a product that is listed on OTTO but absent from the shop,
        // makes the import skip the order.
        var account = await NewAccountAsync(services, item => item.UnknownProductBehaviour = UnknownProductBehaviour.SkipOrder);
        var sku = (await ListOnOttoAsync(services, account, 1, inShop: false)).Single();
        Assert.Null(await manager.GenerateTestOrdersAsync(account));
        var result = new OttoRunResult();
        await manager.ImportAccountOrders(account, result);
        // A skip is counted separately and not as success; the record is still kept, with OrderId
        // 0, and a warning names the missing SKU.
        Assert.Equal((1, 0), (result.Skipped, result.Succeeded));
        var record = (await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id)).Single();
        Assert.Equal((OttoOrderImportStatus.Skipped, 0), (record.ImportStatus, record.OrderId));
        Assert.Contains(await LogsAsync(services, account), log => log.LogLevel == OttoLogLevel.Warning && log.Message.Contains(sku));

        await NewProductAsync(services, sku);
        // RetryImportAsync returns 1 for the one record it takes back, but the record turns
        // Imported only after the next import run. It stays the same single record rather than
        // becoming a new one.
        Assert.Equal(1, await manager.RetryImportAsync([record.Id]));
        await manager.ImportAccountOrders(account, result = new OttoRunResult());
        record = (await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id)).Single();
        Assert.Equal(OttoOrderImportStatus.Imported, record.ImportStatus);
        Assert.True(record.OrderId > 0);
        return null;
    });

    [Fact]
    public Task ShipmentsMadeInTheShopAreSentToOtto() => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        var (account, record, order) = await ImportTestOrderAsync(manager, services);
        var ottoOrders = services.GetRequiredService<OttoOrderService>();
        var items = (await ottoOrders.GetItemsAsync(record.Id)).Where(item => item.OrderItemId > 0).ToList();
        var attributes = services.GetRequiredService<IGenericAttributeService>();

        //the host's "add shipment" and "mark shipped" publish the events that queue the order
        var first = await ShipAsync(services, items[0].OrderItemId, "TN-" + record.Id);
        // The padded value " RT-1 " is stored trimmed as "RT-1" in a generic attribute of the
        // shipment.
        await manager.SaveReturnTrackingNumberAsync(first, " RT-1 ");
        Assert.Equal("RT-1", await attributes.GetAttributeAsync<string>(first, OttoDefaults.ReturnTrackingNumberAttribute));
        // The shipment has put the record among those due for sending at this moment, with room
        // for up to 100.
        Assert.Contains(await ottoOrders.GetOrdersForShipmentAsync(account.Id, DateTime.UtcNow, 100), queued => queued.Id == record.Id);
        // One shipment sent and no error; only the first position turns SENT, and the record reads
        // Ready while the second position is still open.
        Assert.Equal((1, null), await manager.SendOrderShipments(account, await ottoOrders.GetByIdAsync(record.Id)));
        var positions = (await GetOnOttoAsync(services, account, record)).PositionItems!;
        Assert.Equal("SENT", positions.Single(position => position.PositionItemId == items[0].PositionItemId).FulfillmentStatus);
        Assert.Equal(OttoShipmentStatus.Ready, (await ottoOrders.GetByIdAsync(record.Id)).ShipmentStatus);

        //a tracking number OTTO knows already (409) is answered by the lookup: its shipment id is reused
        var second = await ShipAsync(services, items[1].OrderItemId, "TN-" + record.Id);
        Assert.Equal((1, null), await manager.SendOrderShipments(account, await ottoOrders.GetByIdAsync(record.Id)));
        // Both shop shipments now carry the same OTTO shipment id, and once both positions are
        // sent the record reads Sent.
        Assert.Equal(await attributes.GetAttributeAsync<string>(first, OttoDefaults.ShipmentIdAttribute), await attributes.GetAttributeAsync<string>(second, OttoDefaults.ShipmentIdAttribute));
        Assert.Equal(OttoShipmentStatus.Sent, (await ottoOrders.GetByIdAsync(record.Id)).ShipmentStatus);

        //a parcel without open positions is skipped and warned about once
        await ShipAsync(services, items[0].OrderItemId, "TN-X" + record.Id);
        await manager.SendOrderShipments(account, await ottoOrders.GetByIdAsync(record.Id));
        await manager.SendOrderShipments(account, await ottoOrders.GetByIdAsync(record.Id));
        // Two send runs over the same leftover parcel leave exactly one warning, not one per run.
        Assert.Single(await LogsAsync(services, account), log => log.Message.Contains("no open Otto position"));
        return null;
    });

    [Fact]
    public Task CancellingInTheShopCancelsThePositionsOnOtto() => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        var (account, record, order) = await ImportTestOrderAsync(manager, services);

        //the host's cancel publishes the event; the public path stops at the licence check and says so
        await services.GetRequiredService<IOrderProcessingService>().CancelOrderAsync(order, false);
        Assert.Contains(await LogsAsync(services, account), log => log.LogLevel == OttoLogLevel.Warning && log.Message.Contains("License reason"));

        var ottoOrders = services.GetRequiredService<OttoOrderService>();
        // Passes every item of the record as open, so the behind-licence path cancels all
        // positions on OTTO and stamps CancellationSentUtc on each.
        await manager.CancelPositionItems(account, order, await ottoOrders.GetByIdAsync(record.Id), await ottoOrders.GetItemsAsync(record.Id));
        Assert.All((await GetOnOttoAsync(services, account, record)).PositionItems!, position => Assert.Equal("CANCELLED_BY_PARTNER", position.FulfillmentStatus));
        Assert.All(await services.GetRequiredService<OttoOrderService>().GetItemsAsync(record.Id), item => Assert.NotNull(item.CancellationSentUtc));
        return null;
    });

    [Fact]
    public async Task ImportTaskIsRefusedByTheLicenceButCleansPersonalDataAndOldLogs()
    {
        // BehindLicenceAsync returns whatever the lambda returns, here the helper's tuple, which
        // the test then carries into the next scopes.
        var (account, record, order) = await _shop.BehindLicenceAsync(async (manager, services) =>
        {
            //the second partner, so that the order left waiting reaches no other test
            var imported = await ImportTestOrderAsync(manager, services, 1, a => (a.ClientId, a.ClientSecret) = ("second-client", "second-secret"));
            //a second order waits on OTTO
            await ListOnOttoAsync(services, imported.Account, 1);
            // This second generated order stays on OTTO un-imported; the licence-refused import
            // task below must leave it there.
            Assert.Null(await manager.GenerateTestOrdersAsync(imported.Account));
            return imported;
        });

        await _shop.InScopeAsync<object>(async services =>
        {
            //a shipment waits to be sent
            await ShipAsync(services, (await services.GetRequiredService<IOrderService>().GetOrderItemsAsync(order.Id)).Single().Id, "TRK-WAIT");
            // Reloads the record after shipping so the update below writes the shipment state the
            // shipping step left, and does not overwrite it with the values from the import.
            record = await services.GetRequiredService<OttoOrderService>().GetByIdAsync(record.Id);
            var settingService = services.GetRequiredService<ISettingService>();
            // Both retention periods are set to 30 days, and the order, record and log below are
            // made 31 days old, one day past them.
            var settings = await settingService.LoadSettingAsync<OttoMarketplaceSettings>();
            (settings.PiiRetentionDays, settings.LogRetentionDays) = (30, 30);
            await settingService.SaveSettingAsync(settings);
            // Marks the order complete as well, so the cleanup below deals with a finished, old
            // order.
            order.OrderStatus = OrderStatus.Complete;
            await services.GetRequiredService<IOrderService>().UpdateOrderAsync(order);
            record.LastModifiedUtc = DateTime.UtcNow.AddDays(-31);
            await services.GetRequiredService<OttoOrderService>().UpdateAsync(record);
            // A log dated 31 days back, which has to be gone after the scheduled runs.
            await services.GetRequiredService<IRepository<OttoLog>>().InsertAsync(new OttoLog { AccountId = account.Id, Message = "old", CreatedOnUtc = DateTime.UtcNow.AddDays(-31) });
            return null;
        });

        await _shop.InScopeAsync<object>(async services =>
        {
            //the import and the shipments stop at the licence check: the waiting order and shipment stay
            var tasks = await services.GetRequiredService<IRepository<ScheduleTask>>().GetAllAsync();
            // Runs both tasks through the host's scheduler the same way a scheduled run does, and
            // each run must return null.
            foreach (var type in new[] { typeof(SendShipmentsTask), typeof(ImportOrdersTask) })
                Assert.Null(await Nop.Web.ScheduleTaskRunner.RunAsync(services, tasks.Single(task => task.Type == type.FullName)));
            var records = await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id);
            // Still one record with ShipmentStatus Pending: the waiting order was not imported and
            // the waiting shipment was not sent.
            Assert.Equal(OttoShipmentStatus.Pending, Assert.Single(records).ShipmentStatus);
            var refusal = await services.GetRequiredService<TestDataPlugin>().GetMessageAboutLicenceAsync();
            // Both public entry points report the licence message from TestDataPlugin as their
            // only error, and nothing else.
            Assert.Equal([refusal], (await services.GetRequiredService<OttoManager>().ImportOrdersAsync(account.Id, true)).Errors);
            Assert.Equal([refusal], (await services.GetRequiredService<OttoManager>().SendShipmentsNowAsync([record.Id])).Errors);

            // Personal data is removed despite the refusal: the record gets PiiDeletedOnUtc
            // stamped.
            Assert.NotNull((await services.GetRequiredService<OttoOrderService>().GetByIdAsync(record.Id)).PiiDeletedOnUtc);
            foreach (var addressId in new[] { order.BillingAddressId, order.ShippingAddressId!.Value })
            {
                var address = await services.GetRequiredService<IAddressService>().GetAddressByIdAsync(addressId);
                // Names and street are replaced by the removal text, while phone and email are
                // cleared to null, on both billing and shipping address.
                Assert.Equal((OttoDefaults.PiiRemovedText, OttoDefaults.PiiRemovedText, null, null), (address.FirstName, address.Address1, address.PhoneNumber, address.Email));
            }
            Assert.DoesNotContain(await LogsAsync(services, account), log => log.Message == "old");
            return null;
        });
    }

    #region Rules

    /// <summary>
    /// Each row gives two position states and the summary expected. SENT with PROCESSABLE gives
    /// PartlySent, and SENT with a cancellation gives Sent. RETURNED beside SENT still reads Sent,
    /// while RETURNED beside a cancellation reads Returned. Two cancellations give Cancelled.
    /// </summary>
    [Theory]
    [InlineData("PROCESSABLE,PROCESSABLE", "NotProcessed")]
    [InlineData("SENT,PROCESSABLE", "PartlySent")]
    [InlineData("CANCELLED_BY_PARTNER,PROCESSABLE", "PartlyCancelled")]
    [InlineData("SENT,CANCELLED_BY_MARKETPLACE", "Sent")]
    [InlineData("RETURNED,SENT", "Sent")]
    [InlineData("RETURNED,CANCELLED_BY_PARTNER", "Returned")]
    [InlineData("CANCELLED_BY_PARTNER,CANCELLED_BY_MARKETPLACE", "Cancelled")]
    public void ComputeOttoStatusSummarisesThePositions(string statuses, string expected)
        => Assert.Equal(expected, OttoManager.ComputeOttoStatus(statuses.Split(',')));

    /// <summary>
    /// The mapping lines read "key = carrier", and a key matches either the shipping method's start
    /// or the rate method's system name. The chosen carrier comes out upper-cased. With no mapping
    /// match, the account default applies, and with no default, DHL. SCHENKER is the only row not
    /// counted as a parcel carrier.
    /// </summary>
    [Theory]
    [InlineData("", "Ground", "Shipping.Otto", "hermes", "HERMES", true)]
    [InlineData(null, "Ground", "Shipping.Otto", null, "DHL", true)]
    [InlineData("Ground = dpd\nExpress = UPS", "Express (2 days)", "Shipping.Otto", "GLS", "UPS", true)]
    [InlineData("Shipping.FixedByWeight = Schenker", "Ground", "Shipping.FixedByWeight", "DHL", "SCHENKER", false)]
    public void CarrierComesFromTheMappingThenTheAccountDefault(string mapping, string shippingMethod, string rateMethod, string defaultCarrier, string expected, bool parcel)
    {
        var carrier = OttoManager.ResolveCarrier(new OttoAccount { CarrierMapping = mapping, DefaultCarrier = defaultCarrier },
            new Order { ShippingMethod = shippingMethod, ShippingRateComputationMethodSystemName = rateMethod });
        Assert.Equal((expected, parcel), (carrier, OttoManager.IsParcelCarrier(carrier)));
    }

    /// <summary>
    /// Row 1: 119 at 19 % is 100 net and 19 VAT; the 5.95 fee adds 0.95 VAT, so tax is 19.95 and
    /// the total 124.95. Row 2: 107 at 7 % gives 100 net, 7.95 tax and 112.95. Row 3: EUR at 0.5
    /// against a USD primary doubles everything, giving 200, 39.90 and 249.90.
    /// </summary>
    [Theory]
    [InlineData(119, 19, 1, 100, 19.95, 124.95)]
    [InlineData(107, 7, 1, 100, 7.95, 112.95)]
    [InlineData(119, 19, 0.5, 200, 39.90, 249.90)]
    public async Task ImportedAmountsAreNetOfVatAndInThePrimaryCurrency(decimal gross, decimal vatRate, decimal eurRate, decimal subtotalExclTax, decimal tax, decimal total)
    {
        //primary store currency USD (rate 1), EUR at eurRate
        var primaryId = eurRate == 1 ? 0 : await SetCurrenciesAsync(eurRate, 0);
        // When eurRate is 1 nothing was changed, primaryId stays 0 and nothing is restored.
        // Otherwise the finally block sets EUR back to 1 and restores the former primary currency
        // even when the assertions fail.
        try
        {
            await _shop.BehindLicenceAsync<object>(async (manager, services) =>
            {
                var account = await NewAccountAsync(services);
                var sku = "AM-" + Guid.NewGuid().ToString("N")[..10];
                await NewProductAsync(services, sku);
                await manager.ImportOrder(account, HandBuiltOrder(sku, gross, vatRate), new OttoRunResult());
                var record = (await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id)).Single();
                var order = await services.GetRequiredService<IOrderService>().GetOrderByIdAsync(record.OrderId);
                Assert.Equal((subtotalExclTax, tax, total), (order.OrderSubtotalExclTax, order.OrderTax, order.OrderTotal));
                return null;
            });
        }
        finally
        {
            if (primaryId > 0)
                await SetCurrenciesAsync(1, primaryId);
        }
    }

    /// <summary>Sets the EUR rate and the primary currency (0: a new USD currency); returns the former primary currency id</summary>
    private Task<int> SetCurrenciesAsync(decimal eurRate, int primaryId) => _shop.InScopeAsync(async services =>
    {
        var currencies = services.GetRequiredService<IRepository<Currency>>();
        // The USD currency is built on every call but inserted only when primaryId is 0; on the
        // restoring call it is not used.
        var usd = new Currency { Name = "US Dollar", CurrencyCode = "USD", Rate = 1, Published = true };
        if (primaryId == 0)
            await currencies.InsertAsync(usd);
        // Single requires exactly one EUR currency in the shop.
        var eur = (await currencies.GetAllAsync()).Single(currency => currency.CurrencyCode == "EUR");
        eur.Rate = eurRate;
        await currencies.UpdateAsync(eur);
        // In the tuple assignment below, the right side is evaluated first with the incoming
        // primaryId. So primaryId receives the old primary id to return, while the setting gets
        // the new USD id or the id to restore.
        var settings = await services.GetRequiredService<ISettingService>().LoadSettingAsync<CurrencySettings>();
        (primaryId, settings.PrimaryStoreCurrencyId) = (settings.PrimaryStoreCurrencyId, primaryId == 0 ? usd.Id : primaryId);
        await services.GetRequiredService<ISettingService>().SaveSettingAsync(settings);
        return primaryId;
    });

    /// <summary>
    /// In the last column, an empty prefix matches any SKU, so a shop product is simply expected,
    /// while null means no shop order at all. A product unknown to the shop becomes an "OTTO:"
    /// product, the one "OTTO-VIRTUAL-ORDER" product, or a skip, depending on the behaviour. A
    /// missing country code still imports. A position cancelled by the marketplace is skipped even
    /// when the product exists.
    /// </summary>
    [Theory]
    [InlineData(true, UnknownProductBehaviour.SkipOrder, false, null, "PROCESSABLE", OttoOrderImportStatus.Imported, "")]
    [InlineData(false, UnknownProductBehaviour.CreateUnpublishedProduct, false, "DEU", "PROCESSABLE", OttoOrderImportStatus.Imported, "OTTO:")]
    [InlineData(false, UnknownProductBehaviour.UseOneVirtualProduct, false, "DEU", "PROCESSABLE", OttoOrderImportStatus.Imported, "OTTO-VIRTUAL-ORDER")]
    [InlineData(false, UnknownProductBehaviour.SkipOrder, false, "DEU", "PROCESSABLE", OttoOrderImportStatus.Skipped, null)]
    [InlineData(true, UnknownProductBehaviour.SkipOrder, true, "DEU", "PROCESSABLE", OttoOrderImportStatus.Imported, "")]
    [InlineData(true, UnknownProductBehaviour.SkipOrder, false, "DEU", "CANCELLED_BY_MARKETPLACE", OttoOrderImportStatus.Skipped, null)]
    public Task ImportRules(bool inShop, UnknownProductBehaviour behaviour, bool fraud, string countryCode, string status,
        OttoOrderImportStatus expected, string skuPrefix) => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        var account = await NewAccountAsync(services, item => item.UnknownProductBehaviour = behaviour);
        var sku = "IR-" + Guid.NewGuid().ToString("N")[..10];
        if (inShop)
            await NewProductAsync(services, sku);
        var partnerOrder = HandBuiltOrder(sku, 119, 19, countryCode, status);
        // A suspected fraud case is still imported in its row; it only adds a warning containing
        // "fraud".
        partnerOrder.SuspectedFraudCase = fraud;

        var result = new OttoRunResult();
        await manager.ImportOrder(account, partnerOrder, result);
        // No row may report an error, skipped ones included; a skip is a result, not a failure.
        Assert.Empty(result.Errors);
        var record = (await services.GetRequiredService<OttoOrderService>().SearchAsync(accountId: account.Id)).Single();
        Assert.Equal(expected, record.ImportStatus);
        Assert.Equal(expected == OttoOrderImportStatus.Imported ? 1 : 0, result.Succeeded);
        if (skuPrefix is null)
        {
            Assert.Equal(0, record.OrderId);
            return null;
        }

        var orderItem = (await services.GetRequiredService<IOrderService>().GetOrderItemsAsync(record.OrderId)).Single();
        var product = await services.GetRequiredService<IProductService>().GetProductByIdAsync(orderItem.ProductId);
        Assert.StartsWith(skuPrefix, product.Sku);
        // Shop products are published, while products created for the order stay unpublished, so
        // Published has to equal inShop.
        Assert.Equal(inShop, product.Published);
        Assert.Equal(fraud, (await LogsAsync(services, account)).Any(log => log.LogLevel == OttoLogLevel.Warning && log.Message.Contains("fraud")));
        return null;
    });

    /// <summary>
    /// Attempt 0 waits 5 minutes and attempt 2 waits 15; attempt 50 waits 1440 minutes, one day.
    /// </summary>
    [Theory]
    [InlineData(0, 5)]
    [InlineData(2, 15)]
    [InlineData(50, 1440)]
    public void RetryDelaysGrowPerAttempt(int attempts, int minutes)
        => Assert.Equal(TimeSpan.FromMinutes(minutes), ManagerBehindLicence.RetryDelay(attempts));

    [Fact]
    public Task FailedShipmentsAreRetriedUntilTheMaximumAttempts() => _shop.BehindLicenceAsync<object>(async (manager, services) =>
    {
        // The record has AccountId 1 and OrderId int.MaxValue and is inserted on its own;
        // FailShipment works on it without any shop order or shipment.
        var record = new OttoOrder { AccountId = 1, SalesOrderId = Guid.NewGuid().ToString(), OrderId = int.MaxValue, CreatedOnUtc = DateTime.UtcNow };
        await services.GetRequiredService<OttoOrderService>().InsertAsync(record);
        var maxAttempts = (await manager.LoadSettingsAsync()).MaxAttempts;

        // The first failure sets ReconcileRequired and schedules the next attempt with the
        // attempt-0 delay of 5 minutes.
        await manager.FailShipment(record, "HTTP 500");
        Assert.Equal(OttoShipmentStatus.ReconcileRequired, record.ShipmentStatus);
        // The window starts at 4 minutes because UtcNow here is read after the failure was
        // stamped.
        Assert.InRange(record.NextShipmentAttemptOnUtc!.Value, DateTime.UtcNow.AddMinutes(4), DateTime.UtcNow.AddMinutes(5));
        // The record is not due yet now, but it is due six minutes later.
        Assert.DoesNotContain(await services.GetRequiredService<OttoOrderService>().GetOrdersForShipmentAsync(1, DateTime.UtcNow, 1000), queued => queued.Id == record.Id);
        Assert.Contains(await services.GetRequiredService<OttoOrderService>().GetOrdersForShipmentAsync(1, DateTime.UtcNow.AddMinutes(6), 1000), queued => queued.Id == record.Id);

        // Together with the first failure this makes maxAttempts failures, after which the record
        // is Abandoned and no next attempt time remains.
        for (var attempt = 1; attempt < maxAttempts; attempt++)
            await manager.FailShipment(record, "HTTP 500");
        Assert.Equal((OttoShipmentStatus.Abandoned, null), (record.ShipmentStatus, record.NextShipmentAttemptOnUtc));
        return null;
    });

    #endregion
}
