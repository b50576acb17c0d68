/*
 * Admin MVC controller for the plugin's marketplace accounts: a paged grid, create and edit forms,
 * a connection test, shipping-profile lookup, test-order generation and deletion. GET actions
 * build or load an OttoAccount and turn it into an AccountModel through PrepareModelAsync. POST
 * actions check that the chosen store exists and copy the form back onto the entity through
 * MapModelToAccountAsync, which trims, truncates and fills defaults. They then save through
 * OttoAccountService and may run a connection test. Edit detects credential or environment
 * changes, clears the stored partner identity and the catalog cache for that account. Every public
 * action requires the manage-plugins permission.
 */
using MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Areas.Admin.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Controllers;

/// <summary>
/// The JSON endpoints (AccountList, TestConnection, ShippingProfiles) return data for client
/// script, while the form actions finish with a notification and a redirect.
/// </summary>
public class OttoAccountController : BaseAdminController
{
    #region Fields

    protected readonly IDateTimeHelper _dateTimeHelper;
    protected readonly ILocalizationService _localizationService;
    protected readonly INotificationService _notificationService;
    protected readonly IStoreService _storeService;
    /// <summary>
    /// Account persistence; the manager below runs the remote connection test and test-order
    /// generation, and the catalog service holds per-account cached data that is cleared when
    /// credentials change or the account is deleted.
    /// </summary>
    protected readonly OttoAccountService _accountService;
    protected readonly OttoCatalogService _catalogService;
    protected readonly OttoManager _ottoManager;
    protected readonly OttoProductService _ottoProductService;

    #endregion

    #region Ctor

    public OttoAccountController(IDateTimeHelper dateTimeHelper,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreService storeService,
        OttoAccountService accountService,
        OttoCatalogService catalogService,
        OttoManager ottoManager,
        OttoProductService ottoProductService)
    {
        _dateTimeHelper = dateTimeHelper;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeService = storeService;
        _accountService = accountService;
        _catalogService = catalogService;
        _ottoManager = ottoManager;
        _ottoProductService = ottoProductService;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Fills every drop-down on the edit form. It is called both when a model is first built and
    /// when an invalid POST re-renders the view, because the option lists come from here and not
    /// from the form. AvailableStores is appended to rather than replaced, so it runs once per
    /// model.
    /// </summary>
    protected async Task PrepareListsAsync(AccountModel model)
    {
        foreach (var store in await _storeService.GetAllStoresAsync())
            model.AvailableStores.Add(new SelectListItem { Text = store.Name, Value = store.Id.ToString() });
        // The enum member used here only picks the enum type; passing false marks no option as
        // selected, so the selection comes from the model's id property.
        model.AvailableListingModes = (await ListingMode.Manual.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableProductKeys = (await ProductKey.Sku.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableUnknownProductBehaviours = (await UnknownProductBehaviour.CreateUnpublishedProduct.ToSelectListAsync(false)).Select(item => new SelectListItem(item.Text, item.Value)).ToList();
        model.AvailableCarriers = OttoDefaults.Carriers.Select(carrier => new SelectListItem(carrier, carrier)).ToList();
        model.AvailableReturnCarriers = OttoDefaults.ReturnCarriers.Select(carrier => new SelectListItem(carrier, carrier)).ToList();
    }

    /// <summary>
    /// Builds the edit model from a stored or freshly defaulted account and then adds the drop-down
    /// lists.
    /// </summary>
    protected async Task<AccountModel> PrepareModelAsync(OttoAccount account)
    {
        // Both timestamps are stored in UTC and nullable; a null stays null, otherwise the value
        // is converted to the current user's time zone for display.
        var importOrdersFrom = account.ImportOrdersFromUtc is null
            ? null
            : (DateTime?)await _dateTimeHelper.ConvertToUserTimeAsync((DateTime)account.ImportOrdersFromUtc, DateTimeKind.Utc);
        var lastOrdersSync = account.LastOrdersSyncUtc is null
            ? null
            : (DateTime?)await _dateTimeHelper.ConvertToUserTimeAsync((DateTime)account.LastOrdersSyncUtc, DateTimeKind.Utc);

        // Only the presence of a client secret is copied into HasClientSecret, never the secret
        // itself. A blank processing time is shown as the plugin default.
        var model = new AccountModel
        {
            Id = account.Id,
            Name = account.Name,
            Active = account.Active,
            StoreId = account.StoreId,
            DisplayOrder = account.DisplayOrder,
            ClientId = account.ClientId,
            HasClientSecret = !string.IsNullOrEmpty(account.ClientSecret),
            Scopes = OttoAccountService.GetScopes(account),
            UseSandbox = account.UseSandbox,
            PartnerId = account.PartnerId,
            PartnerName = account.PartnerName,
            ListingModeId = account.ListingModeId,
            ProductKeyId = account.ProductKeyId,
            SkuPrefix = account.SkuPrefix,
            DefaultCategory = account.DefaultCategory,
            DefaultBrandId = account.DefaultBrandId,
            DefaultBrandName = account.DefaultBrandName,
            BrandMapping = account.BrandMapping,
            AttributeMapping = account.AttributeMapping,
            IncludeDescription = account.IncludeDescription,
            IncludeImages = account.IncludeImages,
            ShippingProfileId = account.ShippingProfileId,
            ShippingProfileName = account.ShippingProfileName,
            ProcessingTime = string.IsNullOrWhiteSpace(account.ProcessingTime) ? OttoDefaults.DefaultProcessingTime : account.ProcessingTime,
            ProductSafetyName = account.ProductSafetyName,
            ProductSafetyAddress = account.ProductSafetyAddress,
            ProductSafetyEmail = account.ProductSafetyEmail,
            ProductSafetyUrl = account.ProductSafetyUrl,
            ProductSafetyPhone = account.ProductSafetyPhone,
            UploadPrices = account.UploadPrices,
            PriceMarkupPercent = account.PriceMarkupPercent,
            UploadQuantities = account.UploadQuantities,
            QuantityReserve = account.QuantityReserve,
            MaxQuantity = account.MaxQuantity,
            DefaultQuantity = account.DefaultQuantity,
            ImportOrders = account.ImportOrders,
            ImportOrdersFrom = importOrdersFrom,
            LastOrdersSync = lastOrdersSync,
            UseOneCustomerForAllOrders = account.UseOneCustomerForAllOrders,
            VirtualCustomerEmail = account.VirtualCustomerEmail,
            UnknownProductBehaviourId = account.UnknownProductBehaviourId,
            CancelOnOtto = account.CancelOnOtto,
            UploadShipments = account.UploadShipments,
            DefaultCarrier = account.DefaultCarrier,
            CarrierMapping = account.CarrierMapping,
            ReturnCarrier = account.ReturnCarrier,
            ReturnAddressCarrierId = account.ReturnAddressCarrierId,
            ShipFromZipCode = account.ShipFromZipCode,
            ShipFromCity = account.ShipFromCity
        };

        await PrepareListsAsync(model);

        return model;
    }

    /// <summary>
    /// Copies form values onto an entity; Create, Edit and TestConnection all rely on it, so its
    /// trimming, length limits and defaults apply to every path that writes or tests an account.
    /// </summary>
    protected async Task MapModelToAccountAsync(AccountModel model, OttoAccount account)
    {
        account.Name = model.Name?.Trim();
        account.Active = model.Active;
        account.StoreId = model.StoreId;
        account.DisplayOrder = model.DisplayOrder;
        account.ClientId = model.ClientId?.Trim();
        // A blank secret field leaves the stored secret unchanged, which lets an edit form that
        // never shows the secret be saved without wiping it.
        if (!string.IsNullOrWhiteSpace(model.ClientSecret))
            account.ClientSecret = model.ClientSecret.Trim();
        // Scopes are normalised to single spaces: "  a   b " splits into "a" and "b" and joins
        // back as "a b". A blank value falls back to the default scopes.
        account.Scopes = string.IsNullOrWhiteSpace(model.Scopes)
            ? OttoDefaults.DefaultScopes
            : string.Join(' ', model.Scopes.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        account.UseSandbox = model.UseSandbox;

        account.ListingModeId = model.ListingModeId;
        account.ProductKeyId = model.ProductKeyId;
        // CutValue trims and caps each text field at the length given; a null becomes an empty
        // string.
        account.SkuPrefix = CutValue(model.SkuPrefix, 50);
        account.DefaultCategory = CutValue(model.DefaultCategory, 200);
        account.DefaultBrandId = CutValue(model.DefaultBrandId, 50);
        // A brand name is kept only when a brand id is present, so the entity never holds a name
        // without an id. The shipping profile name further down follows the same rule.
        account.DefaultBrandName = string.IsNullOrEmpty(account.DefaultBrandId) ? string.Empty : CutValue(model.DefaultBrandName, 200);
        account.BrandMapping = model.BrandMapping?.Trim() ?? string.Empty;
        account.AttributeMapping = model.AttributeMapping?.Trim() ?? string.Empty;
        account.IncludeDescription = model.IncludeDescription;
        account.IncludeImages = model.IncludeImages;
        account.ShippingProfileId = CutValue(model.ShippingProfileId, 50);
        account.ShippingProfileName = string.IsNullOrEmpty(account.ShippingProfileId) ? string.Empty : CutValue(model.ShippingProfileName, 200);
        // A non-blank processing time is trimmed and upper-cased; a blank one takes the default
        // value.
        account.ProcessingTime = string.IsNullOrWhiteSpace(model.ProcessingTime) ? OttoDefaults.DefaultProcessingTime : model.ProcessingTime.Trim().ToUpperInvariant();
        account.ProductSafetyName = CutValue(model.ProductSafetyName, 100);
        account.ProductSafetyAddress = CutValue(model.ProductSafetyAddress, 200);
        account.ProductSafetyEmail = CutValue(model.ProductSafetyEmail, 100);
        account.ProductSafetyUrl = CutValue(model.ProductSafetyUrl, 200);
        account.ProductSafetyPhone = CutValue(model.ProductSafetyPhone, 20);

        account.UploadPrices = model.UploadPrices;
        account.PriceMarkupPercent = model.PriceMarkupPercent;
        account.UploadQuantities = model.UploadQuantities;
        account.QuantityReserve = model.QuantityReserve;
        account.MaxQuantity = model.MaxQuantity;
        account.DefaultQuantity = model.DefaultQuantity;

        account.ImportOrders = model.ImportOrders;
        // A date from the form is read in the current user's time zone and converted to UTC. With
        // no date, the existing UTC value is kept, and only when that is also null is the current
        // time used. A new account without a date therefore imports from now, and clearing the
        // field never moves an existing start point.
        account.ImportOrdersFromUtc = model.ImportOrdersFrom.HasValue
            ? _dateTimeHelper.ConvertToUtcTime(model.ImportOrdersFrom.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync())
            : account.ImportOrdersFromUtc ?? DateTime.UtcNow;
        account.UseOneCustomerForAllOrders = model.UseOneCustomerForAllOrders;
        // A blank virtual customer email falls back to the plugin default, so the field is never
        // stored empty.
        account.VirtualCustomerEmail = string.IsNullOrWhiteSpace(model.VirtualCustomerEmail)
            ? OttoDefaults.DefaultVirtualCustomerEmail
            : model.VirtualCustomerEmail.Trim();
        account.UnknownProductBehaviourId = model.UnknownProductBehaviourId;
        account.CancelOnOtto = model.CancelOnOtto;

        account.UploadShipments = model.UploadShipments;
        // Carrier codes are trimmed and upper-cased, so " abc " is stored as "ABC". A blank value
        // takes the default carrier; the return carrier below is handled the same way.
        account.DefaultCarrier = string.IsNullOrWhiteSpace(model.DefaultCarrier)
            ? OttoDefaults.DefaultCarrier
            : model.DefaultCarrier.Trim().ToUpperInvariant();
        account.CarrierMapping = model.CarrierMapping?.Trim() ?? string.Empty;
        account.ReturnCarrier = string.IsNullOrWhiteSpace(model.ReturnCarrier)
            ? OttoDefaults.DefaultReturnCarrier
            : model.ReturnCarrier.Trim().ToUpperInvariant();
        // These shipping fields are capped at 50, 10 and 60 characters after trimming.
        account.ReturnAddressCarrierId = CutValue(model.ReturnAddressCarrierId, 50);
        account.ShipFromZipCode = CutValue(model.ShipFromZipCode, 10);
        account.ShipFromCity = CutValue(model.ShipFromCity, 60);
    }

    /// <summary>
    /// Runs the remote test on a saved account and reports the result as notifications. An error
    /// string returns before UpdateAccountAsync, so only a successful test saves the account a
    /// second time. A warning is shown in addition to the success message.
    /// </summary>
    protected async Task TestConnectionAsync(OttoAccount account)
    {
        var (scope, error, warning) = await _ottoManager.TestConnectionAsync(account);
        if (!string.IsNullOrEmpty(error))
        {
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.Connection.Error"), error));
            return;
        }

        await _accountService.UpdateAccountAsync(account);

        _notificationService.SuccessNotification(await FormatConnectionSuccessAsync(account, scope));
        if (!string.IsNullOrEmpty(warning))
            _notificationService.WarningNotification(warning);
    }

    /// <summary>
    /// The summary resource is filled as {0} environment label, {1} partner name, {2} partner id
    /// and {3} scope. Null partner values and scope become empty strings, so string.Format never
    /// receives null for them.
    /// </summary>
    protected async Task<string> FormatConnectionSuccessAsync(OttoAccount account, string scope)
    {
        var environment = await _localizationService.GetResourceAsync(account.UseSandbox
            ? "Plugins.MelveVo.Otto.Account.Environment.Sandbox"
            : "Plugins.MelveVo.Otto.Account.Environment.Production");
        var message = await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.Connection.Success.Summary");
        return string.Format(message, environment, account.PartnerName ?? string.Empty, account.PartnerId ?? string.Empty, scope ?? string.Empty);
    }

    #endregion

    #region List

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public IActionResult List()
    {
        var searchModel = new AccountSearchModel();
        // Applies the configured grid page size before the view renders the account grid.
        searchModel.SetGridPageSize();

        return View(OttoDefaults.AccountsView, searchModel);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> AccountList(AccountSearchModel searchModel)
    {
        // Stores and product status counts are each loaded once for the whole page and then looked
        // up per row, so no per-account query runs.
        var accounts = (await _accountService.GetAllAccountsAsync(false)).ToPagedList(searchModel);
        var stores = (await _storeService.GetAllStoresAsync()).ToDictionary(store => store.Id, store => store.Name);
        var counts = await _ottoProductService.GetOttoSummaryAsync();

        // Each grid row gets the account's localized status counts joined by new lines. An account
        // with 5 items in one status and 2 in another gets two lines such as "Status: 5", ordered
        // by status value. An unknown store id gives a null store name.
        var model = await new AccountListModel().PrepareToGridAsync(searchModel, accounts, () =>
            accounts.SelectAwait(async account =>
            {
                var productCounts = new List<string>();
                var statusCounts = counts.Where(item => item.AccountId == account.Id)
                    .OrderBy(item => item.Status);

                // The format keeps the localized status name and its count on one line per status.
                foreach (var statusCount in statusCounts)
                    productCounts.Add(string.Format("{0}: {1}", await _localizationService.GetLocalizedEnumAsync(statusCount.Status), statusCount.Count));

                return new AccountModel
                {
                    Id = account.Id,
                    Name = account.Name,
                    Active = account.Active,
                    StoreName = stores.GetValueOrDefault(account.StoreId),
                    PartnerId = account.PartnerId,
                    PartnerName = account.PartnerName,
                    UseSandbox = account.UseSandbox,
                    ListingMode = await _localizationService.GetLocalizedEnumAsync(account.ListingMode),
                    ProductCounts = string.Join(Environment.NewLine, productCounts),
                    ImportOrders = account.ImportOrders,
                    LastOrdersSync = account.LastOrdersSyncUtc is null
                        ? null
                        : await _dateTimeHelper.ConvertToUserTimeAsync((DateTime)account.LastOrdersSyncUtc, DateTimeKind.Utc),
                    DisplayOrder = account.DisplayOrder
                };
            }));

        return Json(model);
    }

    #endregion

    #region Create / Edit

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create()
    {
        var stores = await _storeService.GetAllStoresAsync();

        // Defaults for a new account. With no stores configured the store id is 0, which the POST
        // store check then rejects.
        var account = new OttoAccount
        {
            Active = true,
            StoreId = stores.FirstOrDefault()?.Id ?? 0,
            Scopes = OttoDefaults.DefaultScopes,
            UseSandbox = false,
            ListingMode = ListingMode.Manual,
            ProductKey = ProductKey.Sku,
            IncludeDescription = true,
            IncludeImages = true,
            ProcessingTime = OttoDefaults.DefaultProcessingTime,
            UploadPrices = true,
            UploadQuantities = true,
            ImportOrders = true,
            ImportOrdersFromUtc = DateTime.UtcNow,
            UseOneCustomerForAllOrders = true,
            VirtualCustomerEmail = OttoDefaults.DefaultVirtualCustomerEmail,
            UnknownProductBehaviour = UnknownProductBehaviour.CreateUnpublishedProduct,
            CancelOnOtto = true,
            UploadShipments = true,
            DefaultCarrier = OttoDefaults.DefaultCarrier,
            ReturnCarrier = OttoDefaults.DefaultReturnCarrier
        };

        var model = await PrepareModelAsync(account);

        return View(OttoDefaults.AccountEditView, model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue", "save-test")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Create(AccountModel model, bool continueEditing, IFormCollection form)
    {
        // The store id must point to an existing store; otherwise an error is attached to the
        // StoreId field and the form is shown again.
        if (await _storeService.GetStoreByIdAsync(model.StoreId) is null)
            ModelState.AddModelError("StoreId", await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.NoStore"));

        // Select lists are rebuilt because the re-rendered view needs them and the posted model
        // does not carry them.
        if (!ModelState.IsValid)
        {
            await PrepareListsAsync(model);

            return View(OttoDefaults.AccountEditView, model);
        }

        var now = DateTime.UtcNow;
        // Both timestamps start at the same instant before the form values are copied on.
        var account = new OttoAccount { CreatedOnUtc = now, UpdatedOnUtc = now };
        await MapModelToAccountAsync(model, account);
        await _accountService.InsertAccountAsync(account);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.Saved"));

        // The test runs only after the insert, so the account has an id to redirect to. The editor
        // is reopened whether the test succeeds or fails.
        if (form.ContainsKey("save-test"))
        {
            await TestConnectionAsync(account);

            return RedirectToAction("Edit", new { id = account.Id });
        }

        // continueEditing is true when the save-continue button was used; plain save returns to
        // the list.
        return continueEditing
            ? RedirectToAction("Edit", new { id = account.Id })
            : RedirectToAction("List");
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(int id)
    {
        var account = await _accountService.GetAccountByIdAsync(id);
        // A missing account sends the user back to the list instead of showing an empty form.
        if (account is null)
            return RedirectToAction("List");

        var model = await PrepareModelAsync(account);

        return View(OttoDefaults.AccountEditView, model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [FormValueRequired("save", "save-continue", "save-test")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Edit(AccountModel model, bool continueEditing, IFormCollection form)
    {
        // The stored account is loaded first so that the values the form does not edit can be
        // restored if validation fails.
        var account = await _accountService.GetAccountByIdAsync(model.Id);
        if (account is null)
            return RedirectToAction("List");

        if (await _storeService.GetStoreByIdAsync(model.StoreId) is null)
            ModelState.AddModelError("StoreId", await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.NoStore"));

        if (!ModelState.IsValid)
        {
            // These display-only values come from the stored account, not from the posted model,
            // so the re-rendered form still shows the saved secret state, partner and last sync
            // time.
            model.HasClientSecret = !string.IsNullOrEmpty(account.ClientSecret);
            model.PartnerId = account.PartnerId;
            model.PartnerName = account.PartnerName;
            model.LastOrdersSync = account.LastOrdersSyncUtc is null
                ? null
                : await _dateTimeHelper.ConvertToUserTimeAsync((DateTime)account.LastOrdersSyncUtc, DateTimeKind.Utc);
            await PrepareListsAsync(model);

            return View(OttoDefaults.AccountEditView, model);
        }

        // Evaluated before MapModelToAccountAsync overwrites the fields. A reconnect is detected
        // on a changed trimmed client id, any newly entered secret, or a sandbox toggle. A stored
        // "abc" against a posted " abc " is not a change; scope edits alone never count.
        var reconnect = !string.Equals(account.ClientId, model.ClientId?.Trim(), StringComparison.InvariantCulture) ||
            !string.IsNullOrWhiteSpace(model.ClientSecret) ||
            account.UseSandbox != model.UseSandbox;

        await MapModelToAccountAsync(model, account);
        // The stored partner identity belongs to the old credentials or environment, so it is
        // cleared before saving.
        if (reconnect)
        {
            account.PartnerId = null;
            account.PartnerName = null;
        }

        await _accountService.UpdateAccountAsync(account);

        // The cache is cleared only after the update, so anything that refills it reads the new
        // credentials.
        if (reconnect)
            await _catalogService.ClearCacheAsync(account.Id);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.Saved"));

        if (form.ContainsKey("save-test"))
        {
            await TestConnectionAsync(account);

            return RedirectToAction("Edit", new { id = account.Id });
        }

        return continueEditing
            ? RedirectToAction("Edit", new { id = account.Id })
            : RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> TestConnection(AccountModel model)
    {
        // Builds an unsaved account seeded with the stored secret and import date, then overlays
        // the form. A test from an unsaved form thus still uses the stored secret when the field
        // is left blank. This action itself calls no insert or update.
        var existingAccount = model.Id > 0 ? await _accountService.GetAccountByIdAsync(model.Id) : null;
        var account = new OttoAccount
        {
            Id = existingAccount?.Id ?? 0,
            ClientSecret = existingAccount?.ClientSecret,
            ImportOrdersFromUtc = existingAccount?.ImportOrdersFromUtc
        };
        await MapModelToAccountAsync(model, account);

        // The result goes back as JSON with a success flag and message; the warning is passed
        // through and may be null.
        var (scope, error, warning) = await _ottoManager.TestConnectionAsync(account);
        if (!string.IsNullOrEmpty(error))
            return Json(new { success = false, message = string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.Connection.Error"), error) });

        return Json(new
        {
            success = true,
            message = await FormatConnectionSuccessAsync(account, scope),
            warning
        });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ShippingProfiles(int accountId)
    {
        // Shipping profiles are fetched for the saved account, so the stored credentials are used,
        // not the values currently in the form.
        var account = await _accountService.GetAccountByIdAsync(accountId);
        if (account is null)
            return Json(new { success = false, message = await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.ShippingProfile.NoAccount") });

        // There are three failure answers: unknown account, an error from the catalog service, or
        // an empty profile list. Each returns success false with a localized message.
        var (profiles, error) = await _catalogService.GetShippingProfilesAsync(account);
        if (!string.IsNullOrEmpty(error))
            return Json(new { success = false, message = string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.ShippingProfile.Error"), error) });
        if (!profiles.Any())
            return Json(new { success = false, message = await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.ShippingProfile.Empty") });

        // Profiles are flattened to the camel-case fields the edit page's script reads.
        return Json(new
        {
            success = true,
            profiles = profiles.Select(profile => new
            {
                id = profile.ShippingProfileId,
                name = profile.ShippingProfileName,
                deliveryType = profile.DeliveryType,
                processingTime = profile.DefaultProcessingTime,
                transportTime = profile.TransportTime
            })
        });
    }

    #endregion

    #region Test

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> GenerateTestOrders(int id)
    {
        // Unlike the other actions, a missing account redirects to Edit with no id.
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account is null)
            return RedirectToAction("Edit");

        // An empty error string means success; otherwise the error text is placed into the
        // localized failure message.
        var error = await _ottoManager.GenerateTestOrdersAsync(account);
        if (string.IsNullOrEmpty(error))
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.TestOrders.Generated"));
        else
            _notificationService.ErrorNotification(string.Format(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.TestOrders.Error"), error));

        return RedirectToAction("Edit", new { id = account.Id });
    }

    #endregion

    #region Delete

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Delete(int id)
    {
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account is null)
            return RedirectToAction("List");

        // The cache is cleared with the id parameter after the entity is deleted, so cached
        // catalog data for the removed account does not remain.
        await _accountService.DeleteAccountAsync(account);
        await _catalogService.ClearCacheAsync(id);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.Otto.Account.Deleted"));

        return RedirectToAction("List");
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Shared normaliser for text fields. The input is trimmed, null becomes empty and the result
    /// is cut to maxLength. For example, "  ABCDEF " with 3 gives "ABC", and a null gives "".
    /// </summary>
    internal static string CutValue(string value, int maxLength)
    {
        return CommonHelper.EnsureMaximumLength(value?.Trim() ?? string.Empty, maxLength);
    }

    #endregion
}
