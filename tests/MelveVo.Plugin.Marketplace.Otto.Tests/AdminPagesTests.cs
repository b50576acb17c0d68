/*
 * Drives the plugin's admin pages through the fixture's HTTP client the way a browser would: fetch
 * a page, scrape one form with regular expressions, post it back with a few fields changed, then
 * check the returned HTML or JSON and the stored data read through a service scope. ReadForm and
 * PostFormAsync do the scraping and posting, while InScopeAsync, LoadSettingsAsync and
 * InsertAccountAsync reach services and seed data. The validator theories change one property of
 * an otherwise valid model and expect either no error or exactly one error carrying the localized
 * resource text. All tests share one ShopFixture through xUnit's class fixture, so each test that
 * inserts an account gives it its own name.
 */
using System.Net;
using System.Text.RegularExpressions;
using FluentValidation;
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

/// <summary>
/// The settings, account and category mapping pages as a browser uses them, the admin menu, and the rules of the two validators
/// </summary>
public class AdminPagesTests : IClassFixture<ShopFixture>
{
    /// <summary>
    /// Shared by every test of this class; it supplies the HTTP client, scoped service access and a
    /// direct form post helper.
    /// </summary>
    private readonly ShopFixture _shop;

    public AdminPagesTests(ShopFixture shop) => _shop = shop;

    #region Utilities

    /// <summary>
    /// Reads the fields of a form of the page as a browser posts them (checked boxes, selected options), with changes
    /// </summary>
    private static List<KeyValuePair<string, string>> ReadForm(string page, string formId, params (string Name, string Value)[] changes)
    {
        // Finds the first attribute of that name preceded by whitespace, so "data-name" is not
        // taken for "name", and decodes entities; a missing attribute yields an empty string
        // because a failed match's group is empty.
        static string Attribute(string tag, string name) =>
            WebUtility.HtmlDecode(Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value);

        // The lazy match stops at the first closing form tag after the form with this id; an
        // unknown id gives an empty string and so no fields.
        var form = Regex.Match(page, $"<form id=\"{formId}\".*?</form>", RegexOptions.Singleline).Value;
        var fields = new List<KeyValuePair<string, string>>();
        // Singleline lets a select or textarea whose content spans lines match as one element,
        // options and text included.
        foreach (Match field in Regex.Matches(form, "<input\\b[^>]*>|<select\\b[^>]*>.*?</select>|<textarea\\b[^>]*>.*?</textarea>", RegexOptions.Singleline))
        {
            // Only the opening tag is searched for attributes, so name, type and value of inner
            // option elements are not mistaken for the element's own.
            var tag = Regex.Match(field.Value, "<[^>]*>").Value;
            var name = Attribute(tag, "name");
            var type = Attribute(tag, "type");
            // Like a browser, this skips nameless fields and unchecked checkboxes; "checked" is a
            // plain substring test on the opening tag.
            if (name == string.Empty || type == "checkbox" && !tag.Contains("checked"))
                continue;

            // A select posts its selected option, or its first option when none is marked; a
            // textarea posts its decoded content minus one leading line break; a password field
            // posts empty whatever value it carries; anything else posts its value attribute.
            var value = field.Value.StartsWith("<select")
                ? Attribute(Regex.Match(field.Value, "<option selected[^>]*>") is { Success: true } selected ? selected.Value : Regex.Match(field.Value, "<option[^>]*>").Value, "value")
                : field.Value.StartsWith("<textarea")
                    ? WebUtility.HtmlDecode(Regex.Match(field.Value, ">\\r?\\n?(.*)</textarea>", RegexOptions.Singleline).Groups[1].Value)
                    : type == "password" ? string.Empty : Attribute(tag, "value");
            // Order and duplicate names are kept, so a checkbox and a hidden field of the same
            // name are both posted.
            fields.Add(new(name, value));
        }

        // Each change replaces the first field of that name or is appended, which is how a submit
        // button's name such as "save" gets added; later duplicates of a replaced name stay as
        // read.
        foreach (var (name, value) in changes)
        {
            var index = fields.FindIndex(field => field.Key == name);
            if (index < 0)
                fields.Add(new(name, value));
            else
                fields[index] = new(name, value);
        }

        return fields;
    }

    /// <summary>
    /// Posts a form of the page to its action (or to the given one, as a button's formaction does) and reads the answer
    /// </summary>
    private async Task<string> PostFormAsync(string page, string formId, string url = null, params (string Name, string Value)[] changes)
    {
        // Without an explicit url the form's action attribute is used, read only when it follows
        // the id inside the opening tag; a given url plays the part of a button's formaction.
        url ??= WebUtility.HtmlDecode(Regex.Match(page, $"<form id=\"{formId}\"[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        var response = await _shop.Client.PostAsync(url, new FormUrlEncodedContent(ReadForm(page, formId, changes)));
        // A non-success status throws, so a refused form must come back as a normal page that
        // shows the validation message.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    private Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action) => _shop.InScopeAsync(action);

    /// <summary>
    /// Reads the persisted settings rather than the page, showing what a post actually stored.
    /// </summary>
    private Task<OttoMarketplaceSettings> LoadSettingsAsync() =>
        InScopeAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<OttoMarketplaceSettings>());

    private Task<OttoAccount> InsertAccountAsync(string name) => InScopeAsync(async services =>
    {
        // Fixed credentials in store 1; callers rely on the Id the account has after insertion.
        var account = new OttoAccount { Name = name, Active = true, StoreId = 1, ClientId = "demo-client", ClientSecret = "demo-secret", UseSandbox = true };
        await services.GetRequiredService<OttoAccountService>().InsertAccountAsync(account);
        return account;
    });

    #endregion

    [Fact]
    public async Task SettingsPageSavesAndRefusesABadValueWithTheValidatorsMessage()
    {
        var page = await _shop.Client.GetStringAsync("/Admin/OttoMarketplace/Configure");
        foreach (var button in new[] { "run-import", "run-shipments", "run-products", "run-pricequantity" })
            Assert.Contains($"name=\"{button}\"", page);

        // PiiRetentionDays 0 is out of range, so MaxAttempts 7 posted with it must not be saved;
        // the stored value is expected to stay 5.
        var refused = await PostFormAsync(page, "settings-form", null, ("PiiRetentionDays", "0"), ("MaxAttempts", "7"), ("save", ""));
        Assert.Contains("The personal data retention period must be between 1 and 365 days.", refused);
        Assert.Equal(5, (await LoadSettingsAsync()).MaxAttempts);

        // The assertion below ties LogModeId 30 to IntegrationLogMode.ErrorsOnly.
        var saved = await PostFormAsync(page, "settings-form", null, ("PiiRetentionDays", "90"), ("MaxAttempts", "7"), ("LogModeId", "30"), ("save", ""));
        Assert.Contains("alert-success", saved);
        var settings = await LoadSettingsAsync();
        Assert.Equal((90, 7, IntegrationLogMode.ErrorsOnly), (settings.PiiRetentionDays, settings.MaxAttempts, settings.LogMode));
    }

    [Theory]
    [InlineData("run-import", "Order import finished")]
    [InlineData("run-shipments", "Shipment confirmation finished")]
    [InlineData("run-products", "Product upload finished")]
    [InlineData("run-pricequantity", "Price and quantity sync finished")]
    public async Task RunNowButtonsReachTheirRunWhichTheLicenceRefuses(string button, string summary)
    {
        var page = await _shop.Client.GetStringAsync("/Admin/OttoMarketplace/Configure");

        // The pressed button is posted by name with value 1, and that name tells the controller
        // which run to start.
        var answer = await PostFormAsync(page, "tasks-form", null, (button, "1"));

        Assert.Contains(summary + ": 0 processed", answer);
        // The refusal text is expected in at least two danger alerts of the answer.
        Assert.True(Regex.Matches(answer, "class=\"alert alert-danger\">The licence of this plugin is refused").Count >= 2);
    }

    [Fact]
    public async Task ExtendTrialShowsTheLicenceErrorsAndDebugLogFileDownloadsAndClears()
    {
        // Turns on showDebugInfo and saves only that property; the settings object is returned
        // only because InScopeAsync needs a result.
        await InScopeAsync(async services =>
        {
            var settingService = services.GetRequiredService<ISettingService>();
            var settings = await settingService.LoadSettingAsync<OttoMarketplaceSettings>();
            settings.showDebugInfo = true;
            await settingService.SaveSettingAsync(settings, x => x.showDebugInfo);
            return settings;
        });

        var page = await _shop.Client.GetStringAsync("/Admin/OttoMarketplace/ExtendTrial");
        Assert.Contains("alert-danger\">Renewing the trial period:", page);

        // The debug log download is expected as plain text holding the trial renewal message just
        // produced.
        var file = await _shop.Client.GetAsync("/Admin/OttoMarketplace/GetLogFile");
        Assert.Equal("text/plain", file.Content.Headers.ContentType?.MediaType);
        Assert.Contains("Renewing the trial period", await file.Content.ReadAsStringAsync());

        // After clearing, a fresh download must no longer contain that message.
        Assert.Contains("The log file has been cleared.", await _shop.Client.GetStringAsync("/Admin/OttoMarketplace/ClearLogFile"));
        Assert.DoesNotContain("Renewing the trial period", await _shop.Client.GetStringAsync("/Admin/OttoMarketplace/GetLogFile"));
    }

    [Fact]
    public async Task AccountIsCreatedOnlyWithValidFields()
    {
        var page = await _shop.Client.GetStringAsync("/Admin/OttoAccount/Create");
        (string, string)[] fields = [("Name", "Created shop"), ("ClientId", "demo-client"), ("ClientSecret", "demo-secret"), ("UseSandbox", "true"), ("save", "")];

        // ProcessingTime 100 lies outside 1 to 99 and is neither empty nor P3D, so this post must
        // be refused with that message.
        var refused = await PostFormAsync(page, "account-form", null, [.. fields, ("ProcessingTime", "100")]);
        Assert.Contains("The processing time must be empty, P3D or a number of days between 1 and 99.", refused);

        // Without the ProcessingTime change the field is posted as the create page renders it, and
        // the account is saved.
        var list = await PostFormAsync(page, "account-form", null, fields);
        Assert.Contains("The account has been saved.", list);
        var accounts = await InScopeAsync(services => services.GetRequiredService<OttoAccountService>().GetAllAccountsAsync(false));
        var account = Assert.Single(accounts, account => account.Name == "Created shop");
        // Scopes is not among the changes, so it comes from the rendered form and must equal
        // OttoDefaults.DefaultScopes.
        Assert.Equal(("demo-secret", OttoDefaults.DefaultScopes, true), (account.ClientSecret, account.Scopes, account.UseSandbox));
    }

    [Fact]
    public async Task AccountIsListedEditedAndDeleted()
    {
        var account = await InsertAccountAsync("Listed shop");

        var listPage = await _shop.Client.GetStringAsync("/Admin/OttoAccount/List");
        // The search form posts to the list endpoint, which answers with JSON rows.
        Assert.Contains("\"name\":\"Listed shop\"", await PostFormAsync(listPage, "search-form"));

        var editPage = await _shop.Client.GetStringAsync($"/Admin/OttoAccount/Edit/{account.Id}");
        // ReadForm posts the password field empty, and the assertion below expects the stored
        // client secret to remain unchanged.
        await PostFormAsync(editPage, "account-form", null, ("Name", "Edited shop"), ("save-continue", ""));
        var edited = await InScopeAsync(services => services.GetRequiredService<OttoAccountService>().GetAccountByIdAsync(account.Id));
        Assert.Equal(("Edited shop", "demo-secret"), (edited.Name, edited.ClientSecret));

        // The edit form is posted to the Delete URL, as a delete button's formaction would post
        // it.
        var deleted = await PostFormAsync(editPage, "account-form", $"/Admin/OttoAccount/Delete/{account.Id}");
        Assert.Contains("The account has been deleted.", deleted);
        Assert.Null(await InScopeAsync(services => services.GetRequiredService<OttoAccountService>().GetAccountByIdAsync(account.Id)));
    }

    [Fact]
    public async Task CategoryMappingIsListedAndSaved()
    {
        var account = await InsertAccountAsync("Mapping shop");
        var category = await InScopeAsync(async services =>
        {
            var category = new Category { Name = "Mapped category", Published = true };
            // Inserted directly through the repository, so the category exists without going
            // through the catalog admin pages.
            await services.GetRequiredService<IRepository<Category>>().InsertAsync(category);
            return category;
        });

        var page = await _shop.Client.GetStringAsync($"/Admin/OttoCategoryMap/List?accountId={account.Id}");
        // The accountId from the query string must come back as the selected account in the page's
        // dropdown.
        Assert.Contains($"<option selected=\"selected\" value=\"{account.Id}\">", page);

        // Saving a mapping is posted directly as three fields, as the page's script would, and
        // answers with JSON.
        var saved = await _shop.PostAsync("/Admin/OttoCategoryMap/Save", ("accountId", account.Id), ("categoryId", category.Id), ("ottoCategory", "T-Shirts"));
        Assert.Contains("\"success\":true", await saved.Content.ReadAsStringAsync());

        // MappedOnly filters the rows to mapped categories; the expected JSON fragment fixes both
        // field order and values.
        var rows = await PostFormAsync(page, "search-form", null, ("MappedOnly", "true"));
        Assert.Contains($"\"categoryId\":{category.Id},\"categoryName\":\"Mapped category\",\"name\":\"Mapped category\",\"ottoCategory\":\"T-Shirts\"", rows);
    }

    [Fact]
    public async Task AdminMenuEntriesOpenPages()
    {
        var home = await _shop.Client.GetStringAsync("/Admin");
        // Collects the distinct admin links starting with /Admin/Otto from the home page; exactly
        // five are expected and each must answer 200.
        var links = Regex.Matches(home, "href=\"(/Admin/Otto[^\"]*)\"").Select(match => match.Groups[1].Value).Distinct().ToList();

        Assert.Equal(5, links.Count);
        foreach (var link in links)
            Assert.Equal(HttpStatusCode.OK, (await _shop.Client.GetAsync(link)).StatusCode);
    }

    [Fact]
    public async Task SystemWarningsPageShowsTheLicenceWarning()
    {
        var refusal = await InScopeAsync(services => services.GetRequiredService<TestDataPlugin>().GetMessageAboutLicenceAsync());
        // The warnings page is expected to list the licence message as " : message" closing its
        // list item.
        Assert.Contains($" : {refusal}</li>", await _shop.Client.GetStringAsync("/Admin/System/Warnings"));
    }

    [Theory]
    [InlineData(null, null, null)]
    [InlineData(nameof(ConfigurationModel.LogRetentionDays), -1, "Config.LogRetentionDays.Invalid")]
    [InlineData(nameof(ConfigurationModel.PiiRetentionDays), 0, "Config.PiiRetentionDays.Invalid")]
    [InlineData(nameof(ConfigurationModel.MaxAttempts), 101, "Config.Scheduler.MaxAttempts.Invalid")]
    [InlineData(nameof(ConfigurationModel.ProductsPerRun), 0, "Config.Scheduler.ProductsPerRun.Invalid")]
    [InlineData(nameof(ConfigurationModel.PriceQuantityPerRun), 10001, "Config.Scheduler.PriceQuantityPerRun.Invalid")]
    public async Task ConfigurationValidatorRefusesValuesOutOfRange(string property, object value, string resource)
    {
        // Every value here is within range, so the first row, which changes nothing, must validate
        // without error.
        var model = new ConfigurationModel { LogRetentionDays = 30, PiiRetentionDays = 30, MaxAttempts = 5, ProductsPerRun = 200, PriceQuantityPerRun = 500 };
        await AssertValidationAsync(model, property, value, resource == null ? null : OttoDefaults.ResourcePrefix + resource);
    }

    [Theory]
    [InlineData(null, null, null)]
    [InlineData(nameof(AccountModel.Name), "", "Admin.Plugins.ZENDATRA.Otto.Fields.Name.Required")]
    [InlineData(nameof(AccountModel.StoreId), 0, "Admin.Plugins.ZENDATRA.Otto.Fields.StoreId.Required")]
    [InlineData(nameof(AccountModel.ClientId), " ", "Admin.Plugins.ZENDATRA.Otto.Fields.ClientId.Required")]
    [InlineData(nameof(AccountModel.ClientSecret), "", "Admin.Plugins.ZENDATRA.Otto.Fields.ClientSecret.Required")]
    [InlineData(nameof(AccountModel.Scopes), "orders,products", "Admin.Plugins.ZENDATRA.Otto.Fields.Scopes.Unsupported")]
    [InlineData(nameof(AccountModel.ShippingProfileId), "profile-1", "Admin.Plugins.ZENDATRA.Otto.Fields.ShippingProfileId.Invalid")]
    [InlineData(nameof(AccountModel.ProcessingTime), "0", "Admin.Plugins.ZENDATRA.Otto.Fields.ProcessingTime.Invalid")]
    [InlineData(nameof(AccountModel.ProductSafetyAddress), "Hauptstr. 1", "Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyName.Required")]
    [InlineData(nameof(AccountModel.ProductSafetyEmail), "no-address", "Admin.Common.WrongEmail")]
    [InlineData(nameof(AccountModel.PriceMarkupPercent), -91, "Admin.Plugins.ZENDATRA.Otto.Fields.PriceMarkupPercent.Invalid")]
    [InlineData(nameof(AccountModel.QuantityReserve), -1, "Admin.Plugins.ZENDATRA.Otto.Fields.QuantityReserve.Invalid")]
    [InlineData(nameof(AccountModel.MaxQuantity), -1, "Admin.Plugins.ZENDATRA.Otto.Fields.MaxQuantity.Invalid")]
    [InlineData(nameof(AccountModel.DefaultQuantity), -1, "Admin.Plugins.ZENDATRA.Otto.Fields.DefaultQuantity.Invalid")]
    [InlineData(nameof(AccountModel.VirtualCustomerEmail), "otto", "Admin.Plugins.ZENDATRA.Otto.Fields.VirtualCustomerEmail.Required")]
    [InlineData(nameof(AccountModel.DefaultCarrier), "POST", "Admin.Plugins.ZENDATRA.Otto.Fields.DefaultCarrier.Invalid")]
    [InlineData(nameof(AccountModel.ReturnCarrier), "HERMES", "Admin.Plugins.ZENDATRA.Otto.Fields.ReturnCarrier.Invalid")]
    [InlineData(nameof(AccountModel.ReturnAddressCarrierId), "return-1", "Admin.Plugins.ZENDATRA.Otto.Fields.ReturnAddressCarrierId.Invalid")]
    public async Task AccountValidatorRefusesBadValues(string property, object value, string resource)
    {
        // A valid baseline; each row breaks one rule, for example setting only
        // ProductSafetyAddress makes the missing safety name the single error.
        var model = new AccountModel
        {
            Name = "Shop", StoreId = 1, ClientId = "demo-client", ClientSecret = "demo-secret", Scopes = OttoDefaults.DefaultScopes,
            ProcessingTime = "P3D", ImportOrders = true, VirtualCustomerEmail = OttoDefaults.DefaultVirtualCustomerEmail,
            UploadShipments = true, DefaultCarrier = OttoDefaults.DefaultCarrier, ReturnCarrier = OttoDefaults.DefaultReturnCarrier
        };
        await AssertValidationAsync(model, property, value, resource);
    }

    /// <summary>
    /// Validates the model with one property changed: no error, or one error with the resource's text
    /// </summary>
    private Task AssertValidationAsync<T>(T model, string property, object value, string resource) => InScopeAsync<object>(async services =>
    {
        if (property != null)
        {
            var info = typeof(T).GetProperty(property);
            // Convert.ChangeType turns the inline value, such as the int -1 or the string "0",
            // into the property's type before setting it.
            info.SetValue(model, Convert.ChangeType(value, info.PropertyType));
        }

        var result = await services.GetRequiredService<IValidator<T>>().ValidateAsync(model);

        if (resource == null)
        {
            // The joined errors become the failure message, showing which rule fired on a model
            // expected to be valid.
            Assert.True(result.IsValid, string.Join("; ", result.Errors));
            return null;
        }
        // Exactly one error is required, so a changed property must break only its own rule.
        var error = Assert.Single(result.Errors);
        var text = await services.GetRequiredService<ILocalizationService>().GetResourceAsync(resource);
        Assert.Equal(text, error.ErrorMessage);
        // This guards against the lookup returning the key itself, so the equality above compares
        // real resource text.
        Assert.NotEqual(resource, text);
        return null;
    });
}
