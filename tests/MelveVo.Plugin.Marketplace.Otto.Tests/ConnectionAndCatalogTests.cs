/*
 * Drives the OTTO account and catalogue admin actions over HTTP through the shared ShopFixture,
 * posting form fields as the admin pages would and checking the HTML or JSON that comes back.
 * Accounts are either created by posting the Create form or inserted directly through
 * OttoAccountService inside a fixture scope. The tests then post the account id to the actions
 * under test. JSON answers are read as JsonElement and checked through their success, message and
 * list properties. xUnit gives every test of this class the same ShopFixture instance, so each
 * test creates its own accounts and works only with the ids they receive.
 */
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

/// <summary>Account connection and catalogue jobs, posted to the admin actions as the pages do, against the OTTO stand-in</summary>
public class ConnectionAndCatalogTests : IClassFixture<ShopFixture>
{
    /// <summary>
    /// The one ShopFixture instance that xUnit hands to every test of this class; it supplies the
    /// posts and the service scopes.
    /// </summary>
    private readonly ShopFixture _shop;

    public ConnectionAndCatalogTests(ShopFixture shop) => _shop = shop;

    #region Utilities

    /// <summary>An account saved as the Create form would save it</summary>
    private Task<OttoAccount> AccountAsync(string secret = "demo-secret", bool sandbox = true) => _shop.InScopeAsync(async services =>
    {
        // StoreId comes from the first Store row, so First throws if the shop has no store. The
        // secret and the sandbox flag are the only values a caller can vary.
        var account = new OttoAccount
        {
            Name = "Catalogue", Active = true, StoreId = services.GetRequiredService<IRepository<Store>>().Table.First().Id,
            ClientId = "demo-client", ClientSecret = secret, Scopes = OttoDefaults.DefaultScopes, UseSandbox = sandbox,
            CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        };
        // The tests later post the Id this account carries after the insert, as accountId or id.
        await services.GetRequiredService<OttoAccountService>().InsertAccountAsync(account);
        return account;
    });

    /// <summary>
    /// Each (Name, Value) pair is handed unchanged to the fixture's PostAsync as a form field.
    /// </summary>
    private Task<HttpResponseMessage> PostAsync(string action, params (string Name, object Value)[] values)
        => _shop.PostAsync(action, values);

    /// <summary>
    /// Reads the whole body as JSON, so it suits only actions that answer JSON; an HTML page would
    /// make ReadFromJsonAsync throw.
    /// </summary>
    private async Task<JsonElement> PostJsonAsync(string action, params (string Name, object Value)[] values)
        => await (await PostAsync(action, values)).Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// Collects one property from each item of an array. For example,
    /// {"profiles":[{"name":"Spedition"}]} with list "profiles" gives ["Spedition"]. A missing
    /// property throws.
    /// </summary>
    private static string[] Names(JsonElement json, string list, string name = "name")
        => json.GetProperty(list).EnumerateArray().Select(item => item.GetProperty(name).GetString()).ToArray();

    #endregion

    /// <summary>
    /// The save-test button field asks the Create action to save and then test. With the wrong
    /// secret the account is still saved, but its PartnerId stays null and the page shows the token
    /// failure.
    /// </summary>
    [Theory]
    [InlineData("demo-secret", "Demo Handel GmbH (partner ID 1001)", "1001")]
    [InlineData("wrong", "The connection to Otto failed: The access token could not be obtained: HTTP 401", null)]
    public async Task SaveAndTestConnectsAndStoresThePartner(string secret, string message, string partnerId)
    {
        var response = await PostAsync("/Admin/OttoAccount/Create", ("Name", "Shop"), ("StoreId", 1), ("ClientId", "demo-client"),
            ("ClientSecret", secret), ("UseSandbox", true), ("save-test", "save-test"));

        Assert.Contains(message, await response.Content.ReadAsStringAsync());
        // The new account's id is the last segment of the URI that the final response answered;
        // for example, a URI ending in /7 gives 7. int.Parse throws if that segment is not a
        // number.
        var id = int.Parse(response.RequestMessage.RequestUri.Segments.Last());
        var account = await _shop.InScopeAsync(services => services.GetRequiredService<OttoAccountService>().GetAccountByIdAsync(id));
        Assert.Equal(partnerId, account.PartnerId);
    }

    /// <summary>
    /// Covers three cases: an unsaved form (id 0) with the right typed secret; a saved account with
    /// an empty typed secret, where only the stored secret can succeed; and an unsaved form with a
    /// wrong secret.
    /// </summary>
    [Theory]
    [InlineData(false, "demo-secret", true)]
    [InlineData(true, "", true)]
    [InlineData(false, "wrong", false)]
    public async Task TestConnectionUsesTheTypedOrTheSavedSecret(bool saved, string secret, bool success)
    {
        var id = saved ? (await AccountAsync()).Id : 0;

        var json = await PostJsonAsync("/Admin/OttoAccount/TestConnection", ("Id", id), ("Name", "Shop"), ("ClientId", "demo-client"),
            ("ClientSecret", secret), ("UseSandbox", true));

        Assert.Equal(success, json.GetProperty("success").GetBoolean());
        // Both the outcome and the message text are checked, so a failure must carry the token
        // endpoint's error text.
        Assert.Contains(success ? "Demo Handel GmbH" : "Client authentication failed", json.GetProperty("message").GetString());
    }

    [Fact]
    public async Task ShippingProfilesAreReadOverAllPages()
    {
        var account = await AccountAsync();

        var json = await PostJsonAsync("/Admin/OttoAccount/ShippingProfiles", ("accountId", account.Id));

        Assert.True(json.GetProperty("success").GetBoolean(), json.ToString());
        // Assert.Equal compares the arrays element by element, so all three profiles must come
        // back in this order however many pages were read.
        Assert.Equal(["Paket Standard", "Paket Express", "Spedition"], Names(json, "profiles"));
    }

    [Fact]
    public async Task SearchesReturnTheUsableEntriesHoldingTheText()
    {
        var account = await AccountAsync();

        // Matching ignores case here: the lower-case text hemd must find Hemden.
        var categories = await PostJsonAsync("/Admin/OttoCategoryMap/SearchCategories", ("accountId", account.Id), ("text", "hemd"));
        var brands = await PostJsonAsync("/Admin/OttoCategoryMap/SearchBrands", ("accountId", account.Id), ("text", "werk"));
        // This search must come back empty; by the test's name, entries that hold the text but are
        // not usable are left out.
        var unusable = await PostJsonAsync("/Admin/OttoCategoryMap/SearchBrands", ("accountId", account.Id), ("text", "Alte"));

        Assert.Equal(["Hemden"], Names(categories, "categories"));
        Assert.Equal(["Kochwerk", "Stoffwerk"], Names(brands, "brands"));
        Assert.Empty(unusable.GetProperty("brands").EnumerateArray());
    }

    [Fact]
    public async Task AttributesAreThoseOfTheAskedCategory()
    {
        var account = await AccountAsync();

        var shirts = await PostJsonAsync("/Admin/OttoCategoryMap/Attributes", ("accountId", account.Id), ("category", "T-Shirts"));
        var pots = await PostJsonAsync("/Admin/OttoCategoryMap/Attributes", ("accountId", account.Id), ("category", "Töpfe"));
        // An unknown category does not give an empty list but a failed answer whose message names
        // the category.
        var unknown = await PostJsonAsync("/Admin/OttoCategoryMap/Attributes", ("accountId", account.Id), ("category", "Raumschiffe"));

        Assert.Equal("Bekleidung", shirts.GetProperty("group").GetString());
        Assert.Contains("Größe", Names(shirts, "attributes"));
        Assert.Equal("Haushalt", pots.GetProperty("group").GetString());
        Assert.False(unknown.GetProperty("success").GetBoolean());
        Assert.Contains("Raumschiffe", unknown.GetProperty("message").GetString());
    }

    [Fact]
    public async Task CachedListsBelongToTheirAccountUntilRefreshed()
    {
        var account = await AccountAsync();
        // The second account has a wrong secret. Its searches fail while the first account's
        // succeed, which shows the cached lists are kept per account.
        var other = await AccountAsync("wrong");
        async Task<bool[]> SearchAsync(OttoAccount item) =>
        [
            (await PostJsonAsync("/Admin/OttoCategoryMap/SearchBrands", ("accountId", item.Id), ("text", "werk"))).GetProperty("success").GetBoolean(),
            (await PostJsonAsync("/Admin/OttoCategoryMap/SearchCategories", ("accountId", item.Id), ("text", "hemd"))).GetProperty("success").GetBoolean()
        ];

        Assert.Equal(new[] { true, true }, await SearchAsync(account));
        Assert.Equal(new[] { false, false }, await SearchAsync(other));

        //credentials that stop working: the cached lists are served until the lists are refreshed
        account.ClientSecret = "wrong";
        // InScopeAsync needs a result type, so the lambda returns null as object.
        await _shop.InScopeAsync<object>(async services => { await services.GetRequiredService<OttoAccountService>().UpdateAccountAsync(account); return null; });
        // The stored secret is now wrong, yet both searches still succeed from the cached lists.
        Assert.Equal(new[] { true, true }, await SearchAsync(account));
        // RefreshLists reports success even with the wrong secret, and only the searches after it
        // fail. So the refresh drops the cached lists and leaves the fetch to the next search.
        Assert.True((await PostJsonAsync("/Admin/OttoCategoryMap/RefreshLists", ("accountId", account.Id))).GetProperty("success").GetBoolean());
        Assert.Equal(new[] { false, false }, await SearchAsync(account));
    }

    [Fact]
    public async Task TestOrdersAreMadeInTheSandboxOnly()
    {
        var sandbox = await AccountAsync();
        // Same account data but with UseSandbox false, so this account must be refused the test
        // orders.
        var live = await AccountAsync(sandbox: false);

        //one listed product of the partner in the sandbox: the update task is done after a second
        await _shop.InScopeAsync(async services =>
        {
            var client = services.GetRequiredService<OttoHttpClient>();
            // The product is posted first and its quantity of 5 after it, both for the sandbox
            // account only.
            await client.PostProductsAsync(sandbox, [new ProductVariation
            {
                ProductReference = "Shirt", Sku = "TEST-1", Ean = "4000000000017",
                ProductDescription = new ProductDescription
                {
                    Category = "T-Shirts", BrandId = "BRD0001",
                    Attributes = [new ProductAttribute { Name = "Größe", Values = ["M"] }, new ProductAttribute { Name = "Farbe", Values = ["blau"] }]
                },
                Pricing = new Pricing { StandardPrice = new MonetaryAmount { Amount = 10m, Currency = "EUR" }, Vat = "TAX_FULL" }
            }]);
            return await client.PostQuantitiesAsync(sandbox, [new AvailableQuantityRequest { Sku = "TEST-1", Quantity = 5 }]);
        });
        // 1200 ms leaves 200 ms beyond that second before orders are requested.
        await Task.Delay(1200);

        var created = await (await PostAsync("/Admin/OttoAccount/GenerateTestOrders", ("id", sandbox.Id))).Content.ReadAsStringAsync();
        var refused = await (await PostAsync("/Admin/OttoAccount/GenerateTestOrders", ("id", live.Id))).Content.ReadAsStringAsync();

        Assert.Contains("Test orders have been created on Otto.", created);
        // Reads up to 10 orders from OTTO for the sandbox account. Assert.Single requires exactly
        // one, and its first position must carry the SKU posted above.
        var orders = await _shop.InScopeAsync(services => services.GetRequiredService<OttoHttpClient>().GetOrdersAsync(sandbox, null, null, 10));
        Assert.Equal("TEST-1", Assert.Single(orders.Data.Resources).PositionItems[0].Product.Sku);
        // The live account's page must show the sandbox-only refusal.
        Assert.Contains("possible only in the sandbox environment", refused);
    }
}
