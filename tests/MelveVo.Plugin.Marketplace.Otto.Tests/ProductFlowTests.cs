/*
 * Integration tests for the OTTO marketplace product flow, run against one shared shop fixture and
 * its database. The partial ManagerBehindLicence opens the per-account steps that normally sit
 * behind the licence check, so a test can drive queueing, upload, polling, delivery, status
 * refresh, price and quantity sync and removal one step at a time. Flow tests seed their own
 * category, product, specification attributes and account through SeedAsync, with a counter that
 * keeps names, SKUs and GTINs apart. The Rules region checks the builder's pure conversions and
 * the category, batching and status rules through data rows.
 */
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

/// <summary>The per-account product work behind the licence check, as the public runs call it</summary>
public partial class ManagerBehindLicence
{
    /// <summary>
    /// Queues the account's mapped products as the automatic listing mode would, without running an
    /// upload.
    /// </summary>
    public Task EnqueueAutomaticNowAsync(OttoAccount account) => EnqueueAutomaticAsync(account);
    /// <summary>
    /// Polls open processes with the same 10-second span as the final poll of UploadAccountAsync,
    /// so a test can settle the results of a price, quantity or removal request.
    /// </summary>
    public Task PollAsync(OttoAccount account) => PollProcessesAsync(account, TimeSpan.FromSeconds(10));
    public Task SendDeliveryAsync(OttoAccount account) => SendDeliveryInformationAsync(account);
    public Task RefreshStatusAsync(OttoAccount account) => RefreshMarketplaceStatusAsync(account);
    /// <summary>
    /// Runs the account's price and quantity sync with fixed arguments; the passed result collects
    /// the succeeded and failed counts the tests assert.
    /// </summary>
    public Task PriceQuantityAsync(OttoAccount account, OttoRunResult result) => UpdateAccountPriceQuantityAsync(account, null, 100, false, result);
    public Task<(int removed, int failed)> DeactivateAsync(OttoAccount account, IList<OttoProduct> rows) => DeactivateRowsAsync(account, rows);
    /// <summary>
    /// Static passthroughs, so the Rules tests can check batching and status mapping without a
    /// fixture scope.
    /// </summary>
    public static IList<List<OttoPreparedVariation>> Split(IList<OttoPreparedVariation> items, int size) => SplitByProduct(items, size);
    public static OttoProductStatus? MapStatus(string status) => MapMarketplaceStatus(status);

    /// <summary>The account steps of UploadProductsAsync after its licence check</summary>
    public async Task<OttoRunResult> UploadAccountAsync(OttoAccount account)
    {
        var result = new OttoRunResult();
        // The first poll passes a zero span, before anything of this run is sent; the second one
        // after processing passes 10 seconds.
        await PollProcessesAsync(account, TimeSpan.Zero);
        if (account.ListingMode == ListingMode.Automatic)
            await EnqueueAutomaticAsync(account);
        // Rows due for a retry are processed before the rows waiting for a first export, each list
        // capped at 200, and both add to the same result.
        await ProcessAsync(account, await _ottoProductService.GetDueForUploadAsync(account.Id, DateTime.UtcNow, 200), result);
        await ProcessAsync(account, await _ottoProductService.GetProductsToExportAsync(account.Id, 200), result);
        await PollProcessesAsync(account, TimeSpan.FromSeconds(10));
        await SendDeliveryInformationAsync(account);
        await RefreshMarketplaceStatusAsync(account);
        return result;
    }
}

/// <summary>
/// The fixture is shared by every test of the class, so data from one test stays in the database
/// for the others; that is why each seed uses fresh names.
/// </summary>
public class ProductFlowTests : IClassFixture<ShopFixture>
{
    /// <summary>
    /// Incremented with Interlocked, so seeds running at the same time still get distinct numbers.
    /// </summary>
    private static int _next;
    private readonly ShopFixture _shop;

    public ProductFlowTests(ShopFixture shop) => _shop = shop;

    #region Utilities

    private static T Get<T>(IServiceProvider services) => services.GetRequiredService<T>();

    /// <summary>A shop category mapped to an OTTO category of the seed, with a taxed, stocked product in it, and an account</summary>
    private async Task<(OttoAccount Account, Product Product)> SeedAsync(IServiceProvider services, string ottoCategory = "T-Shirts",
        Action<Product> product = null, Action<OttoAccount> account = null)
    {
        // The number makes the names unique; for n = 3 the SKU is "SH-3" and the GTIN is "40"
        // followed by "00000000003", 13 digits.
        var n = Interlocked.Increment(ref _next);
        var settings = Get<IRepository<Setting>>(services);
        // The 19 % rate for tax category 1 is inserted only once because the database outlives a
        // single test; with price 10 and the account's 10 % markup it gives the 13.09 expected
        // after upload (10 × 1.10 × 1.19).
        if (!settings.Table.Any(setting => setting.Name == "tax.taxcategory.1.rate"))
            await settings.InsertAsync(new Setting { Name = "tax.taxcategory.1.rate", Value = "19" });

        var category = new Category { Name = $"Shirts {n}", Published = true };
        await Get<IRepository<Category>>(services).InsertAsync(category);
        var item = new Product
        {
            Name = $"Shirt {n}", ShortDescription = "<ul><li>Soft cotton</li><li>Slim fit</li></ul>", FullDescription = "<p>A shirt.</p>",
            Sku = $"SH-{n}", Gtin = $"40{n:D11}", Price = 10m, TaxCategoryId = 1, StockQuantity = 7, ManageInventoryMethodId = (int)ManageInventoryMethod.ManageStock,
            ProductTypeId = (int)ProductType.SimpleProduct, Published = true, VisibleIndividually = true, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        };
        // The optional mutator runs before the insert, so a test can seed a product without SKU,
        // with a blank GTIN or limited to stores.
        product?.Invoke(item);
        await Get<IRepository<Product>>(services).InsertAsync(item);
        await Get<IRepository<ProductCategory>>(services).InsertAsync(new ProductCategory { ProductId = item.Id, CategoryId = category.Id });

        //required attributes of "Bekleidung": Größe through the attribute mapping, Farbe by its own name
        foreach (var (name, value) in new[] { ("Size", "M"), ("Farbe", "blau") })
        {
            // Each pair gets its own attribute, one option and a link to the product, so the
            // product carries both values the OTTO category requires.
            var attribute = new SpecificationAttribute { Name = name };
            await Get<IRepository<SpecificationAttribute>>(services).InsertAsync(attribute);
            var option = new SpecificationAttributeOption { SpecificationAttributeId = attribute.Id, Name = value };
            await Get<IRepository<SpecificationAttributeOption>>(services).InsertAsync(option);
            await Get<IRepository<ProductSpecificationAttribute>>(services).InsertAsync(new ProductSpecificationAttribute { ProductId = item.Id, SpecificationAttributeOptionId = option.Id });
        }

        // Manual listing mode keeps products from being queued on their own; tests that need the
        // automatic mode change it through the account mutator.
        var otto = new OttoAccount
        {
            Name = $"Account {n}", Active = true, StoreId = Get<IRepository<Store>>(services).Table.First().Id, ClientId = "demo-client", ClientSecret = "demo-secret",
            Scopes = OttoDefaults.DefaultScopes, ProductKey = ProductKey.Sku, ListingMode = ListingMode.Manual, DefaultBrandId = "BRD0001",
            AttributeMapping = "Size = Größe", IncludeDescription = true, ShippingProfileId = "4f6c1a2e-8b3d-4e5f-9a01-2b3c4d5e6f01", ShippingProfileName = "Paket Standard",
            UploadPrices = true, UploadQuantities = true, PriceMarkupPercent = 10, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        };
        account?.Invoke(otto);
        await Get<OttoAccountService>(services).InsertAccountAsync(otto);
        // Maps the new shop category to the OTTO category, "T-Shirts" unless the test names
        // another.
        await Get<OttoProductService>(services).SaveCategoryMapAsync(otto.Id, category.Id, ottoCategory);

        return (otto, item);
    }

    /// <summary>
    /// Reads the account's row for the product; the third argument is 0 throughout these tests.
    /// </summary>
    private static async Task<OttoProduct> RowAsync(IServiceProvider services, OttoAccount account, Product product)
        => await Get<OttoProductService>(services).GetOttoProductAsync(account.Id, product.Id, 0);

    #endregion

    /// <summary>
    /// Runs one product through upload, a price and stock change, and removal, checking the row
    /// after each step.
    /// </summary>
    [Fact]
    public async Task UploadReadsBackStatusSyncsPriceAndStockAndRemoves()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            var (account, product) = await SeedAsync(services);
            // Queueing returns the number of products accepted and the messages for the refused
            // ones.
            var (queued, errors) = await manager.EnqueueProductsAsync(account.Id, [product.Id]);
            Assert.Equal(1, queued);
            Assert.Empty(errors);

            var result = await manager.UploadAccountAsync(account);
            Assert.Empty(result.Errors);
            var row = await RowAsync(services, account, product);
            Assert.Null(row.LastError);
            Assert.Equal(OttoProductStatus.Online, row.Status);
            Assert.False(string.IsNullOrEmpty(row.Moin));
            Assert.Equal(13.09m, row.LastPrice);
            // The delivery profile stored on the row must equal the one the builder derives from
            // the account.
            Assert.Equal(OttoProductBuilder.GetDeliveryProfile(account), row.DeliveryProfileSent);

            // New values: 20 × 1.10 × 1.19 = 26.18, and the stock of 4 must reach the row as the
            // last quantity.
            product.Price = 20m;
            product.StockQuantity = 4;
            await Get<IRepository<Product>>(services).UpdateAsync(product);
            result = new OttoRunResult();
            await manager.PriceQuantityAsync(account, result);
            // The poll after the sync is what the test expects to clear the price process id.
            await manager.PollAsync(account);
            row = await RowAsync(services, account, product);
            Assert.Equal((1, 0), (result.Succeeded, result.Failed));
            Assert.Equal(26.18m, row.LastPrice);
            Assert.Equal(4, row.LastQuantity);
            Assert.Null(row.PriceProcessId);

            // Removal returns (removed, failed); the row only reads Removed after the following
            // poll.
            var removed = await manager.DeactivateAsync(account, [row]);
            Assert.Equal((1, 0), removed);
            await manager.PollAsync(account);
            row = await RowAsync(services, account, product);
            Assert.Equal(OttoProductStatus.Removed, row.Status);
            Assert.Null(row.LastError);
            return null;
        });
    }

    [Fact]
    public async Task ProcessingTimeInDaysIsSentAsADuration()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            // A processing time of "5" days is expected as the ISO 8601 duration "P5D" appended to
            // the shipping profile id.
            var (account, product) = await SeedAsync(services, account: a => a.ProcessingTime = "5");
            await manager.EnqueueProductsAsync(account.Id, [product.Id]);
            await manager.UploadAccountAsync(account);
            var row = await RowAsync(services, account, product);
            Assert.Equal(($"{account.ShippingProfileId}_P5D", (string)null), (row.DeliveryProfileSent, row.LastError));
            return null;
        });
    }

    [Fact]
    public async Task QueueRefusesProductsWithoutSkuGtinOrStoreAndRemovesNeverSentLocally()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            var (account, good) = await SeedAsync(services);
            // Three refused variants: SKU null, GTIN only a blank, and a product limited to stores
            // with no store mapping.
            var noSku = (await SeedAsync(services, product: p => p.Sku = null)).Product;
            var noGtin = (await SeedAsync(services, product: p => p.Gtin = " ")).Product;
            var otherStore = (await SeedAsync(services, product: p => p.LimitedToStores = true)).Product;

            // One call with all four ids queues the good product and returns one message per
            // refused product, each naming its ID and the reason.
            var (queued, errors) = await manager.EnqueueProductsAsync(account.Id, [good.Id, noSku.Id, noGtin.Id, otherStore.Id]);
            Assert.Equal(1, queued);
            Assert.Equal(3, errors.Count);
            Assert.Contains(errors, error => error.Contains($"ID {noSku.Id}") && error.Contains("SKU"));
            Assert.Contains(errors, error => error.Contains($"ID {noGtin.Id}") && error.Contains("EAN"));
            Assert.Contains(errors, error => error.Contains($"ID {otherStore.Id}") && error.Contains("not assigned to this store"));

            var row = await RowAsync(services, account, good);
            Assert.Equal((OttoProductStatus.Pending, good.Sku, good.Gtin), (row.Status, row.Sku, row.Ean));
            // The good row is still Pending and was never sent, so removal counts it as removed
            // and marks it Removed locally.
            Assert.Equal((1, 0), await manager.DeactivateAsync(account, [row]));
            Assert.Equal(OttoProductStatus.Removed, (await RowAsync(services, account, good)).Status);
            return null;
        });
    }

    [Fact]
    public async Task AutomaticModeQueuesMappedProductsAndMarksTheRefusedOnes()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            var (account, product) = await SeedAsync(services, account: a => a.ListingMode = ListingMode.Automatic);
            // A second product in the same category without a GTIN, so the automatic queue has one
            // product to refuse.
            var noGtin = new Product { Name = "No GTIN", Sku = $"NG-{product.Id}", Price = 5, ProductTypeId = 5, Published = true, VisibleIndividually = true };
            await Get<IRepository<Product>>(services).InsertAsync(noGtin);
            var categoryId = Get<IRepository<ProductCategory>>(services).Table.First(pc => pc.ProductId == product.Id).CategoryId;
            await Get<IRepository<ProductCategory>>(services).InsertAsync(new ProductCategory { ProductId = noGtin.Id, CategoryId = categoryId });

            // Queueing twice must still give exactly two rows, so a repeated run adds no duplicate
            // rows or markers.
            await manager.EnqueueAutomaticNowAsync(account);
            await manager.EnqueueAutomaticNowAsync(account);

            var rows = await Get<OttoProductService>(services).GetProductsAsync(account.Id, null, null);
            Assert.Equal(2, rows.Count);
            Assert.Equal(OttoProductStatus.Pending, rows.Single(row => row.ProductId == product.Id).Status);
            var marker = rows.Single(row => row.ProductId == noGtin.Id);
            // A refused product gets a Skipped row whose SKU starts with the marker prefix instead
            // of a real SKU.
            Assert.Equal(OttoProductStatus.Skipped, marker.Status);
            Assert.StartsWith(OttoDefaults.SkippedProductMarkerPrefix, marker.Sku);
            return null;
        });
    }

    [Fact]
    public async Task CategoryOverrideIsUploaded()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            var (account, product) = await SeedAsync(services);
            await manager.EnqueueProductsAsync(account.Id, [product.Id]);
            // The override " Hemden " is stored trimmed; the call returns 1 for the one row it
            // changed.
            Assert.Equal(1, await manager.SetCategoryOverrideAsync(account.Id, product.Id, " Hemden "));

            await manager.UploadAccountAsync(account);
            var row = await RowAsync(services, account, product);
            // After upload the row keeps the override and records it as the category actually
            // sent, and the product is online.
            Assert.Equal(("Hemden", "Hemden", OttoProductStatus.Online), (row.CategoryOverride, row.OttoCategory, row.Status));
            return null;
        });
    }

    [Fact]
    public async Task RejectedVariationKeepsItsErrorIsRetriedThenAbandoned()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            //without the attribute mapping the required "Größe" is missing
            var (account, product) = await SeedAsync(services, account: a => a.AttributeMapping = null);
            await manager.EnqueueProductsAsync(account.Id, [product.Id]);
            var productService = Get<OttoProductService>(services);
            // The loop runs exactly as many uploads as the settings allow attempts.
            var maxAttempts = (await manager.LoadSettingsAsync()).MaxAttempts;

            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                await manager.UploadAccountAsync(account);
                var row = await RowAsync(services, account, product);
                // Each upload adds one attempt and keeps the marketplace error and the missing
                // attribute on the row.
                Assert.Equal(attempt, row.Attempts);
                Assert.Contains("ATTRIBUTE_MISSING", row.LastError);
                Assert.Contains("Größe", row.LastIssues);
                // Before the last attempt the row is Error with a retry time in the future; on the
                // last it is Abandoned and has none.
                Assert.Equal(attempt < maxAttempts ? OttoProductStatus.Error : OttoProductStatus.Abandoned, row.Status);
                Assert.Equal(attempt < maxAttempts, row.NextAttemptOnUtc > DateTime.UtcNow);

                //not due before its retry time; then made due
                Assert.DoesNotContain(await productService.GetDueForUploadAsync(account.Id, DateTime.UtcNow, 10), due => due.Id == row.Id);
                // Backdating the retry time makes the row due for the next upload of the loop.
                row.NextAttemptOnUtc = DateTime.UtcNow.AddMinutes(-1);
                await productService.UpdateOttoProductAsync(row);
            }

            // Once abandoned, the row is no longer due, although its retry time was backdated.
            Assert.Empty(await productService.GetDueForUploadAsync(account.Id, DateTime.UtcNow, 10));
            return null;
        });
    }

    [Fact]
    public async Task QuantitySyncKeepsOtherErrorsOfTheRow()
    {
        await _shop.BehindLicenceAsync<object>(async (manager, services) =>
        {
            var (account, product) = await SeedAsync(services);
            await manager.EnqueueProductsAsync(account.Id, [product.Id]);
            await manager.UploadAccountAsync(account);
            var row = await RowAsync(services, account, product);
            // An error from another operation is planted, and the last quantity cleared so the
            // sync has a quantity to send.
            row.LastError = "Otto: removing failed";
            row.LastQuantity = null;
            await Get<OttoProductService>(services).UpdateOttoProductAsync(row);

            await manager.PriceQuantityAsync(account, new OttoRunResult());
            row = await RowAsync(services, account, product);
            // The sync sends the seeded stock of 7 and leaves the planted error as it was.
            Assert.Equal((7, "Otto: removing failed"), (row.LastQuantity, row.LastError));
            return null;
        });
    }

    [Fact]
    public async Task PublicRunsAndTasksAreRefusedByTheLicenceAndChangeNothing()
    {
        // A row is first brought online behind the licence, so the refused runs below have
        // something they could change.
        var (accountId, rowId, status) = await _shop.BehindLicenceAsync(async (manager, services) =>
        {
            var (account, product) = await SeedAsync(services);
            await manager.EnqueueProductsAsync(account.Id, [product.Id]);
            await manager.UploadAccountAsync(account);
            var row = await RowAsync(services, account, product);
            return (account.Id, row.Id, row.Status);
        });
        Assert.Equal(OttoProductStatus.Online, status);

        // The schedule tasks are read in their own scope and used below by type name.
        var tasks = await _shop.InScopeAsync(async services => (await Get<IRepository<ScheduleTask>>(services).GetAllAsync()).ToList());

        await _shop.InScopeAsync<object>(async services =>
        {
            // Both tasks are run through the admin endpoint; the request succeeds while the row
            // stays online and without error.
            foreach (var type in new[] { typeof(UploadProductsTask), typeof(SyncPriceQuantityTask) })
            {
                var task = tasks.Single(task => task.Type.StartsWith(type.FullName));
                var response = await _shop.PostAsync($"/Admin/System/RunTask/{task.Id}");
                Assert.True(response.IsSuccessStatusCode);
            }
            var row = await Get<OttoProductService>(services).GetOttoProductByIdAsync(rowId);
            Assert.Equal((OttoProductStatus.Online, (string)null), (row.Status, row.LastError));

            // The manager from the container goes through the licence check, unlike
            // ManagerBehindLicence.
            var manager = Get<OttoManager>(services);
            // Each of the six public entry points must return exactly one error, the plugin's
            // licence message.
            foreach (var result in new[]
            {
                await manager.UploadProductsAsync(accountId), await manager.SyncPriceQuantityAsync(accountId),
                await manager.UploadProductsNowAsync([rowId]), await manager.SyncPriceQuantityNowAsync([rowId]),
                await manager.RefreshStatusNowAsync([rowId]), await manager.RemoveProductsAsync([rowId])
            })
                Assert.Equal([await Get<TestDataPlugin>(services).GetMessageAboutLicenceAsync()], result.Errors);

            //the picked row is set back to pending, and nothing is sent
            row = await Get<OttoProductService>(services).GetOttoProductByIdAsync(rowId);
            Assert.Equal((OttoProductStatus.Pending, (string)null), (row.Status, row.LastError));
            return null;
        });
    }

    #region Rules

    [Theory]
    [InlineData("4006381333931", "4006381333931", null)]
    [InlineData(" 4006-3813 ", "40063813", null)]
    [InlineData("012345678905", "0012345678905", null)]
    [InlineData("12345678901234", "12345678901234", null)]
    [InlineData("2001234567890", null, "excluded")]
    [InlineData("40063813339", null, "EAN-8, EAN-13 or EAN-14")]
    [InlineData("40063813339X", null, "only digits")]
    [InlineData("", null, null)]
    public void EanIsNormalizedOrRefused(string gtin, string ean, string error)
    {
        // Expected by row: spaces and hyphens removed, a 12-digit code padded to 13 digits with a
        // leading zero, 14 digits kept, the 2001… code refused as excluded, 11 digits and a letter
        // refused, and an empty GTIN giving neither EAN nor error.
        var result = OttoProductBuilder.NormalizeEan(gtin);
        Assert.Equal(ean, result.Ean);
        if (error == null)
            Assert.Null(result.Error);
        else
            Assert.Contains(error, result.Error);
    }

    [Theory]
    [InlineData(10, 0, 19, false, 11.90, "TAX_FULL", null)]
    [InlineData(10, 10, 19, false, 13.09, "TAX_FULL", null)]
    [InlineData(10, 0, 7, false, 10.70, "TAX_REDUCED", null)]
    [InlineData(10, 0, 19, true, 10.00, "TAX_NULL", null)]
    [InlineData(10, 0, 16, false, 11.60, "TAX_FULL", "16")]
    [InlineData(0, 10, 19, false, null, null, null)]
    public async Task PriceHasMarkupAndVat(decimal price, decimal markup, decimal rate, bool exempt, double? amount, string vat, string warning)
    {
        await _shop.InScopeAsync<object>(async services =>
        {
            // Each rate gets its own tax category 100 + rate, 119 for 19 %, so the rows do not
            // change category 1 used by SeedAsync.
            var name = $"tax.taxcategory.{100 + (int)rate}.rate";
            var settings = Get<IRepository<Setting>>(services);
            if (!settings.Table.Any(setting => setting.Name == name))
                await settings.InsertAsync(new Setting { Name = name, Value = rate.ToString(System.Globalization.CultureInfo.InvariantCulture) });

            // The old price is twice the price, so the expected recommended retail price is twice
            // the amount.
            var product = new Product { Price = price, OldPrice = price * 2, TaxCategoryId = 100 + (int)rate, IsTaxExempt = exempt };
            // Expected: 10 at 19 % is 11.90, with 10 % markup 13.09, at 7 % 10.70 with the reduced
            // VAT code, tax-exempt 10.00 with the null VAT code, 16 % gives the full code with a
            // warning naming 16, and a price of 0 gives no amount but an error.
            var result = await Get<OttoProductBuilder>(services).GetPriceAsync(new OttoAccount { PriceMarkupPercent = markup }, product, null);
            Assert.Equal((decimal?)amount, result.Amount);
            Assert.Equal(vat, result.Vat);
            Assert.Equal(amount == null ? null : (decimal?)amount * 2, result.Msrp);
            // A warning must be present exactly when the row names one, and contain that text.
            Assert.Equal(warning != null, result.Warning?.Contains(warning) == true);
            Assert.Equal(amount == null, result.Error != null);
            return null;
        });
    }

    [Theory]
    [InlineData("<ul><li>Soft</li><li>ab</li><li>  * Slim fit</li></ul>", 100, new[] { "Soft", "Slim fit" })]
    [InlineData("a long line<br>b long line<br>c long line<br>d long line<br>e long line<br>f long line<br>g long line<br>h long line<br>i long line<br>j long line<br>k long line", 100, new[] { "a long line", "b long line", "c long line", "d long line", "e long line", "f long line", "g long line", "h long line", "i long line", "j long line" })]
    [InlineData("x", 300, new[] { "x" })]
    public async Task BulletPointsKeepOttoLimits(string shortDescription, int repeat, string[] expected)
    {
        await _shop.InScopeAsync<object>(async services =>
        {
            var builder = Get<OttoProductBuilder>(services);
            // Rows with a repeat above 100 ignore the given text and use that many "x" characters
            // instead.
            var text = repeat > 100 ? new string('x', repeat) : shortDescription;
            var points = builder.GetBulletPoints(text);
            // By row: "ab" is dropped, the leading "* " is stripped, eleven lines are cut to the
            // first ten, and 300 characters are cut to the maximum length.
            Assert.Equal(repeat > 100 ? [new string('x', OttoDefaults.MaxBulletPointLength)] : expected, points);
            Assert.All(points, point => Assert.InRange(point.Length, OttoDefaults.MinBulletPointLength, OttoDefaults.MaxBulletPointLength));
            return null;
        });
    }

    [Theory]
    [InlineData(ProductKey.Sku, "PRE-", "A1", null, "PRE-A1")]
    [InlineData(ProductKey.Gtin, "", "A1", null, "4006381333931")]
    [InlineData(ProductKey.Sku, "", "A1", "C1", "C1")]
    [InlineData(ProductKey.Sku, "", "A1", "", "A1-9")]
    [InlineData(ProductKey.Sku, "", null, "", "")]
    [InlineData(ProductKey.Sku, "P", "0123456789012345678901234567890123456789012345678901234", null, "P0123456789012345678901234567890123456789012345678")]
    public async Task SkuFollowsTheProductKeyAndMaxLength(ProductKey key, string prefix, string sku, string combinationSku, string expected)
    {
        await _shop.InScopeAsync<object>(async services =>
        {
            // The product id 3 and combination id 9 are fixed so the expected SKUs can name them.
            var product = new Product { Id = 3, Sku = sku, Gtin = "4006381333931" };
            var combination = combinationSku == null ? null : new ProductAttributeCombination { Id = 9, Sku = combinationSku };
            // Expected: the prefix is put before the SKU, the GTIN key sends the GTIN, a
            // combination SKU wins, an empty combination SKU gives the product SKU with "-9", no
            // SKU at all gives "", and "P" plus 55 characters is cut to 50.
            var result = Get<OttoProductBuilder>(services).GetSku(new OttoAccount { ProductKey = key, SkuPrefix = prefix }, product, combination);
            Assert.Equal(expected, result);
            Assert.True(result.Length <= OttoDefaults.MaxSkuLength);
            return null;
        });
    }

    [Theory]
    [InlineData(true, true, null, "Töpfe")]
    [InlineData(false, true, null, "Pfannen")]
    [InlineData(false, false, null, "Puzzles")]
    [InlineData(true, true, "Hemden", "Hemden")]
    public async Task CategoryIsInheritedAndOverridden(bool mapChild, bool mapParent, string categoryOverride, string expected)
    {
        await _shop.InScopeAsync<object>(async services =>
        {
            var categories = Get<IRepository<Category>>(services);
            var parent = new Category { Name = "Parent", Published = true };
            await categories.InsertAsync(parent);
            var child = new Category { Name = "Child", ParentCategoryId = parent.Id, Published = true };
            await categories.InsertAsync(child);
            var product = new Product { Name = "P", ProductTypeId = 5 };
            await Get<IRepository<Product>>(services).InsertAsync(product);
            await Get<IRepository<ProductCategory>>(services).InsertAsync(new ProductCategory { ProductId = product.Id, CategoryId = child.Id });
            var account = new OttoAccount { Name = "Categories", DefaultCategory = " Puzzles " };
            await Get<OttoAccountService>(services).InsertAccountAsync(account);

            var productService = Get<OttoProductService>(services);
            // Saving null leaves that category without a mapping, so the lookup has to go up to
            // the parent or to the account default.
            await productService.SaveCategoryMapAsync(account.Id, parent.Id, mapParent ? "Pfannen" : null);
            await productService.SaveCategoryMapAsync(account.Id, child.Id, mapChild ? "Töpfe" : null);
            // Expected: the child's own mapping wins, else the parent's, else the trimmed account
            // default "Puzzles"; a row override beats all of them.
            Assert.Equal(expected, await productService.GetEffectiveCategoryAsync(account, product.Id, new OttoProduct { CategoryOverride = categoryOverride }));
            // Seen from the child, the inherited category is the parent's mapping with the parent
            // id, or the default with id 0.
            Assert.Equal(mapParent ? ("Pfannen", parent.Id) : ("Puzzles", 0), await productService.GetInheritedCategoryAsync(account, child.Id));
            return null;
        });
    }

    [Theory]
    [InlineData(new[] { 60, 50 }, 100, new[] { 60, 50 })]
    [InlineData(new[] { 30, 30, 30 }, 100, new[] { 90 })]
    [InlineData(new[] { 120, 1 }, 100, new[] { 120, 1 })]
    public void BatchesHoldWholeProducts(int[] variationsPerProduct, int batchSize, int[] expected)
    {
        // Builds the given number of variations per product, with product ids starting at 1.
        var items = variationsPerProduct.SelectMany((count, product) => Enumerable.Range(0, count)
            .Select(_ => new OttoPreparedVariation { Row = new OttoProduct { ProductId = product + 1 } })).ToList();
        // Batches never split a product: 60 and 50 exceed 100 and go apart, three times 30 fit
        // together as 90, and a product of 120 stays whole above the batch size.
        Assert.Equal(expected, ManagerBehindLicence.Split(items, batchSize).Select(batch => batch.Count));
    }

    /// <summary>
    /// Status text is trimmed and read regardless of case; an unknown status such as INACTIVE and
    /// null map to no row status.
    /// </summary>
    [Theory]
    [InlineData(" online ", OttoProductStatus.Online)]
    [InlineData("ACCEPTED", OttoProductStatus.Accepted)]
    [InlineData("RESTRICTED", OttoProductStatus.Restricted)]
    [InlineData("REJECTED", OttoProductStatus.Rejected)]
    [InlineData("REMOVED", OttoProductStatus.Removed)]
    [InlineData("INACTIVE", null)]
    [InlineData(null, null)]
    public void MarketplaceStatusMapsToRowStatus(string status, OttoProductStatus? expected)
        => Assert.Equal(expected, ManagerBehindLicence.MapStatus(status));

    #endregion
}
