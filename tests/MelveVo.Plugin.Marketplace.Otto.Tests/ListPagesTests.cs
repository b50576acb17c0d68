/*
 * Exercises the plugin's admin list pages, its widget panels on the host's product, category and
 * order edit pages, and its reactions to the host's own admin actions, through GETs and POSTs on
 * the fixture's client. Rows are set up with direct IRepository inserts in fixture scopes, so each
 * test builds only the product, order and OTTO records it needs. Afterwards the test reloads them
 * to check what an action changed. AccountAsync reuses the first stored account, so once one
 * exists every test of the class works on it. Grid actions answer JSON, read as JsonNode; pages
 * answer HTML, checked by substrings.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

/// <summary>
/// The product, order and log pages, the three widget panels on the host's edit pages and the host's admin actions, used as a browser does
/// </summary>
public class ListPagesTests : IClassFixture<ShopFixture>
{
    private readonly ShopFixture _shop;
    public ListPagesTests(ShopFixture shop) => _shop = shop;

    #region Utilities

    private Task<string> GetAsync(string url) => _shop.Client.GetStringAsync(url);

    /// <summary>Posts fields with the antiforgery token, as the page's form or script does</summary>
    private async Task<string> PostAsync(string url, params (string Name, object Value)[] fields)
    {
        var response = await _shop.PostAsync(url, fields);
        // A non-success status throws here, so a refused post fails the test at once rather than
        // in a later assertion.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// JsonNode.Parse throws if the body is not JSON, so this helper is only for actions that
    /// answer JSON.
    /// </summary>
    private async Task<JsonNode> PostJsonAsync(string url, params (string Name, object Value)[] fields)
        => JsonNode.Parse(await PostAsync(url, fields));

    /// <summary>
    /// Inserts in its own scope and hands back the same entity object, whose Id callers then use.
    /// </summary>
    private Task<T> InsertAsync<T>(T entity) where T : BaseEntity
        => _shop.InScopeAsync(async services => { await services.GetRequiredService<IRepository<T>>().InsertAsync(entity); return entity; });

    /// <summary>
    /// Fetches a fresh copy by Id in a new scope. After a delete it gives null, which the import
    /// retry test relies on.
    /// </summary>
    private Task<T> ReloadAsync<T>(T entity) where T : BaseEntity
        => _shop.InScopeAsync(services => services.GetRequiredService<IRepository<T>>().GetByIdAsync(entity.Id));

    /// <summary>
    /// Reads every row of the type, including rows left by earlier tests.
    /// </summary>
    private Task<IList<T>> AllAsync<T>() where T : BaseEntity
        => _shop.InScopeAsync(services => services.GetRequiredService<IRepository<T>>().GetAllAsync());

    /// <summary>
    /// Reuses the first stored account, whatever its settings. Otherwise it inserts a sandbox
    /// account with manual listing, SKU as the product key, unknown products created unpublished
    /// and shipment upload on; no client secret is set.
    /// </summary>
    private async Task<OttoAccount> AccountAsync()
        => (await AllAsync<OttoAccount>()).FirstOrDefault() ?? await InsertAsync(new OttoAccount
        {
            Name = "Demo", Active = true, StoreId = 1, ClientId = "demo-client", UseSandbox = true, ListingModeId = (int)ListingMode.Manual,
            ProductKeyId = (int)ProductKey.Sku, UnknownProductBehaviourId = (int)UnknownProductBehaviour.CreateUnpublishedProduct,
            UploadShipments = true, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        });

    /// <summary>
    /// The product is published and visible, with managed stock of 10, so it can be listed and
    /// ordered.
    /// </summary>
    private Task<Product> ProductAsync(string sku, string gtin) => InsertAsync(new Product
    {
        ProductTypeId = (int)ProductType.SimpleProduct, Name = "Sneaker " + sku, Sku = sku, Gtin = gtin, Published = true, VisibleIndividually = true,
        Price = 59.9m, StockQuantity = 10, ManageInventoryMethodId = (int)ManageInventoryMethod.ManageStock, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
    });

    /// <summary>
    /// Attempts starts at 3 so that a reset to 0 by the retry action can be seen; SKU and EAN are
    /// copied from the product.
    /// </summary>
    private async Task<OttoProduct> RowAsync(OttoAccount account, Product product, OttoProductStatus status) => await InsertAsync(new OttoProduct
    {
        AccountId = account.Id, ProductId = product.Id, Sku = product.Sku, Ean = product.Gtin, StatusId = (int)status, Attempts = 3,
        CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
    });

    /// <summary>A shop order of one item with its imported OTTO record and position</summary>
    private async Task<(Order Order, OttoOrder Record)> OrderAsync(OttoAccount account, string orderNumber)
    {
        // The product's SKU is the order number, so each order gets its own product.
        var product = await ProductAsync(orderNumber, "4006381333900");
        var order = await InsertAsync(new Order
        {
            OrderGuid = Guid.NewGuid(), StoreId = 1, CustomerId = 1, OrderStatusId = (int)OrderStatus.Processing, ShippingStatusId = (int)ShippingStatus.NotYetShipped,
            PaymentStatusId = 30, CustomerCurrencyCode = "EUR", CurrencyRate = 1, OrderTotal = 59.9m, CreatedOnUtc = DateTime.UtcNow
        });
        var item = await InsertAsync(new OrderItem { OrderItemGuid = Guid.NewGuid(), OrderId = order.Id, ProductId = product.Id, Quantity = 1, PriceInclTax = 59.9m });
        // The record links the OTTO sales order so-<number> to the shop order, marked as imported
        // and with its shipment Ready.
        var record = await InsertAsync(new OttoOrder
        {
            AccountId = account.Id, StoreId = 1, SalesOrderId = "so-" + orderNumber, OrderNumber = orderNumber, OrderId = order.Id, OttoStatus = "PROCESSABLE",
            ImportStatusId = (int)OttoOrderImportStatus.Imported, ShipmentStatusId = (int)OttoShipmentStatus.Ready, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        });
        // The position id pi-<number> is what the order edit page is expected to show.
        await InsertAsync(new OttoOrderItem { OttoOrderId = record.Id, PositionItemId = "pi-" + orderNumber, OrderItemId = item.Id, Sku = product.Sku, FulfillmentStatus = "PROCESSABLE", GrossPrice = 59.9m });

        return (order, record);
    }

    #endregion

    [Fact]
    public async Task ProductListShowsTheRowsTheAddProductsPopupQueues()
    {
        var account = await AccountAsync();
        var product = await ProductAsync("POP-1", "4006381333955");
        Assert.Contains("search-form", await GetAsync($"/Admin/OttoProduct/List?accountId={account.Id}"));
        Assert.Contains("SelectedProductIds", await GetAsync($"/Admin/OttoProduct/ProductAddPopup?accountId={account.Id}"));

        // The popup search must list the product as not yet on OTTO.
        var found = await PostJsonAsync("/Admin/OttoProduct/ProductAddPopupList", ("AccountId", account.Id), ("SearchProductName", "POP-1"), ("Length", 7));
        Assert.False((bool)found["data"][0]["isOnOtto"]);
        // Saving the popup with the product selected must report one product added.
        Assert.Contains("1 product(s) added", await PostAsync("/Admin/OttoProduct/ProductAddPopup", ("AccountId", account.Id), ("SelectedProductIds", product.Id), ("save", "save")));

        var grid = await PostJsonAsync("/Admin/OttoProduct/ProductList", ("AccountId", account.Id), ("SearchText", "POP-1"), ("Length", 15));
        Assert.Equal(1, (int)grid["recordsTotal"]);
        // The queued row shows in the product grid with status Pending.
        Assert.Equal("Pending", (string)grid["data"][0]["status"]);
    }

    /// <summary>
    /// Every listed action, whether on selected rows or on a single product or order, must answer
    /// success false with a message mentioning the licence.
    /// </summary>
    [Theory]
    [InlineData("/Admin/OttoProduct/UploadSelected")]
    [InlineData("/Admin/OttoProduct/RefreshSelected")]
    [InlineData("/Admin/OttoProduct/SyncSelected")]
    [InlineData("/Admin/OttoProduct/RemoveSelected")]
    [InlineData("/Admin/OttoProduct/UploadProduct")]
    [InlineData("/Admin/OttoProduct/SyncProduct")]
    [InlineData("/Admin/OttoProduct/RefreshProduct")]
    [InlineData("/Admin/OttoProduct/RemoveProduct")]
    [InlineData("/Admin/OttoOrder/SendShipmentsSelected")]
    [InlineData("/Admin/OttoOrder/SendShipments")]
    public async Task LicensedActionsShowTheLicenceRefusal(string url)
    {
        var account = await AccountAsync();
        // GetHashCode makes the SKU and order number differ between the cases of this theory,
        // which all share one class fixture.
        var product = await ProductAsync("LIC-" + url.GetHashCode(), "4006381333962");
        var row = await RowAsync(account, product, OttoProductStatus.Online);
        var (order, record) = await OrderAsync(account, "LIC-ORDER-" + url.GetHashCode());

        // The order actions get the OTTO order record id in selectedIds, and the product actions
        // get the product row id. All other fields are sent to every action so that each finds the
        // parameter it binds.
        var result = await PostJsonAsync(url, ("selectedIds", url.Contains("Order") ? record.Id : row.Id),
            ("accountId", account.Id), ("productId", product.Id), ("orderId", order.Id));

        Assert.False((bool)result["success"]);
        Assert.Contains("licence", (string)result["message"]);
    }

    [Fact]
    public async Task RetryFailedQueuesTheFailedRowsAgain()
    {
        var account = await AccountAsync();
        var row = await RowAsync(account, await ProductAsync("ERR-1", "4006381333979"), OttoProductStatus.Error);

        // RetryFailed works on the whole account, not on selected rows.
        Assert.True((bool)(await PostJsonAsync("/Admin/OttoProduct/RetryFailed", ("accountId", account.Id)))["success"]);

        row = await ReloadAsync(row);
        // The Error row is back to Pending, and its attempts go from 3 to 0.
        Assert.Equal(OttoProductStatus.Pending, row.Status);
        Assert.Equal(0, row.Attempts);
    }

    [Fact]
    public async Task ProductPanelAddsTheProductAndSetsItsCategory()
    {
        var account = await AccountAsync();
        var product = await ProductAsync("PANEL-1", "4006381333986");
        // The host's product list must link to the edit page where the panel appears.
        Assert.Contains($"/Admin/Product/Edit/{product.Id}", await GetAsync("/Admin/Product/List"));
        Assert.Contains("otto-product-panel", await GetAsync($"/Admin/Product/Edit/{product.Id}"));

        Assert.True((bool)(await PostJsonAsync("/Admin/OttoProduct/AddProduct", ("accountId", account.Id), ("productId", product.Id)))["success"]);
        // The category set through the panel is stored for this product alone, and the page marks
        // it as an override.
        Assert.True((bool)(await PostJsonAsync("/Admin/OttoProduct/SetCategory", ("accountId", account.Id), ("productId", product.Id), ("category", "Sneaker")))["success"]);

        var page = await GetAsync($"/Admin/Product/Edit/{product.Id}");
        Assert.Contains("Sneaker (override)", page);
        // The row that AddProduct made is shown as Pending.
        Assert.Contains("<td>Pending</td>", page);
    }

    [Fact]
    public async Task CategoryPanelSavesTheMapping()
    {
        var account = await AccountAsync();
        var category = await InsertAsync(new Category { Name = "Shoes", Published = true });
        Assert.Contains($"/Admin/Category/Edit/{category.Id}", await GetAsync("/Admin/Category/List"));
        Assert.Contains("otto-category-panel", await GetAsync($"/Admin/Category/Edit/{category.Id}"));

        // Maps the host category to an OTTO category name for this account.
        var result = await PostJsonAsync("/Admin/OttoCategoryMap/Save", ("accountId", account.Id), ("categoryId", category.Id), ("ottoCategory", "Sneaker"));

        Assert.True((bool)result["success"]);
        // Reopening the edit page shows the saved name in the panel's input.
        Assert.Contains("value=\"Sneaker\"", await GetAsync($"/Admin/Category/Edit/{category.Id}"));
    }

    [Fact]
    public async Task OrderListShowsTheRecordsAndRetriesFailedImports()
    {
        var account = await AccountAsync();
        await OrderAsync(account, "LIST-1");
        // A failed import with no shop order or store set.
        var failed = await InsertAsync(new OttoOrder
        {
            AccountId = account.Id, SalesOrderId = "so-failed", OrderNumber = "LIST-FAILED", ImportStatusId = (int)OttoOrderImportStatus.Failed,
            CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        });
        Assert.Contains("search-form", await GetAsync("/Admin/OttoOrder/List"));

        // The search text matches the order number, and the first grid row carries the sales order
        // id made from it.
        var grid = await PostJsonAsync("/Admin/OttoOrder/OrderList", ("SearchText", "LIST-1"), ("Length", 15));
        Assert.Equal("so-LIST-1", (string)grid["data"][0]["salesOrderId"]);

        Assert.True((bool)(await PostJsonAsync("/Admin/OttoOrder/RetryImportSelected", ("selectedIds", failed.Id)))["success"]);
        // Retrying a failed import deletes its record, so the reload finds nothing.
        Assert.Null(await ReloadAsync(failed));
    }

    [Fact]
    public async Task OrderListShipmentFilterOffersWaitingOrdersAndNoSecondZero()
    {
        // ShipmentStatusId must appear inside the opening tag, since [^>]* cannot pass a >. The
        // lazy .*? ends the match at the first </select> after it.
        var select = Regex.Match(await GetAsync("/Admin/OttoOrder/List"), "<select[^>]*ShipmentStatusId.*?</select>", RegexOptions.Singleline).Value;
        // Collects every numeric option value of that select; for example, value="10" gives 10.
        var values = Regex.Matches(select, "value=\"(\\d+)\"").Select(match => match.Groups[1].Value).ToList();

        Assert.Contains(((int)OttoShipmentStatus.Pending).ToString(), values);
        // Exactly one option may have the value 0.
        Assert.Single(values, "0");
    }

    [Fact]
    public async Task OrderPageAddsAndShipsAShipmentAndThePanelSavesTheReturnTracking()
    {
        var (order, record) = await OrderAsync(await AccountAsync(), "SHIP-1");
        // The order edit page lists the order's OTTO position.
        Assert.Contains("pi-SHIP-1", await GetAsync($"/Admin/Order/Edit/{order.Id}"));

        // AddShipment must create the order's only shipment, with the given tracking number;
        // Single throws on none or more.
        await PostAsync($"/Admin/Order/AddShipment/{order.Id}", ("trackingNumber", "TRACK-1"));
        var shipment = (await AllAsync<Shipment>()).Single(shipment => shipment.OrderId == order.Id);
        Assert.Equal("TRACK-1", shipment.TrackingNumber);
        // Shipping it must set the ship date and move the OTTO record's shipment status from Ready
        // to Pending.
        await PostAsync($"/Admin/Order/Ship?shipmentId={shipment.Id}");

        Assert.NotNull((await ReloadAsync(shipment)).ShippedDateUtc);
        Assert.Equal(OttoShipmentStatus.Pending, (await ReloadAsync(record)).ShipmentStatus);

        // The return tracking number is saved per shipment and shown again in the panel.
        Assert.True((bool)(await PostJsonAsync("/Admin/OttoOrder/SaveReturnTracking", ("shipmentId", shipment.Id), ("number", "RET-1")))["success"]);
        Assert.Contains("value=\"RET-1\"", await GetAsync($"/Admin/Order/Edit/{order.Id}"));
    }

    [Fact]
    public async Task CancellingAnOrderStopsItsShipments()
    {
        var (order, record) = await OrderAsync(await AccountAsync(), "CANCEL-1");

        // Cancelling through the host's action must set the shop order to Cancelled and the OTTO
        // record's shipment status from Ready to NotRequired.
        await PostAsync($"/Admin/Order/Cancel/{order.Id}");

        Assert.Equal(OrderStatus.Cancelled, (await ReloadAsync(order)).OrderStatus);
        Assert.Equal(OttoShipmentStatus.NotRequired, (await ReloadAsync(record)).ShipmentStatus);
    }

    [Fact]
    public async Task DeletingAListedProductLogsTheDelisting()
    {
        var product = await ProductAsync("DEL-1", "4006381333993");
        await RowAsync(await AccountAsync(), product, OttoProductStatus.Online);

        // The product row stays after the host's delete, with Deleted set, and a ListingDelisted
        // log for it must exist.
        await PostAsync($"/Admin/Product/Delete/{product.Id}");

        Assert.True((await ReloadAsync(product)).Deleted);
        Assert.Contains(await AllAsync<OttoLog>(), log => log.ProductId == product.Id && log.LogTypeId == (int)OttoLogType.ListingDelisted);
    }

    [Fact]
    public async Task LogPagesListViewAndDelete()
    {
        var account = await AccountAsync();
        var logs = new List<OttoLog>();
        // Three error logs share ProductId 4242, so the grid filter and the later deletes can be
        // checked on them alone.
        foreach (var message in new[] { "first", "second", "third" })
            logs.Add(await InsertAsync(new OttoLog
            {
                AccountId = account.Id, StoreId = 1, LogTypeId = (int)OttoLogType.Product, LogLevelId = (int)OttoLogLevel.Error, ProductId = 4242,
                Message = message, Details = "details of " + message, CreatedOnUtc = DateTime.UtcNow
            }));

        var grid = await PostJsonAsync("/Admin/OttoLog/LogList", ("ProductId", 4242), ("Length", 15));
        // Filtering by ProductId finds all three.
        Assert.Equal(3, (int)grid["recordsTotal"]);
        Assert.Contains("details of first", await GetAsync($"/Admin/OttoLog/View/{logs[0].Id}"));

        // A single delete and a delete of selected ids each remove one log, leaving only the
        // third.
        await PostAsync($"/Admin/OttoLog/Delete/{logs[0].Id}");
        await PostAsync("/Admin/OttoLog/DeleteSelected", ("selectedIds", logs[1].Id));
        Assert.Equal(new[] { logs[2].Id }, (await AllAsync<OttoLog>()).Where(log => log.ProductId == 4242).Select(log => log.Id));

        // ClearAll removes every log, not just these, so no log of any account may remain.
        await PostAsync("/Admin/OttoLog/ClearAll");
        Assert.Empty(await AllAsync<OttoLog>());
    }
}
