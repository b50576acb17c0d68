/*
 * Coordinates the plugin's work with the OTTO marketplace API inside a nopCommerce store. It holds
 * the store services and the OTTO-specific services it receives through the constructor, and it
 * offers shared helpers to the rest of the partial class. The connection test requests an access
 * token and copies partner claims onto the given account object. It then probes the order and
 * product lists, and a failed probe becomes a warning rather than an error. Other helpers load the
 * module settings on every call, filter active accounts, pick retry delays, parse "key = value"
 * mapping text, combine position fulfillment statuses into one status and convert gross prices to
 * net.
 */
using System.Collections.Concurrent;
using MelveVo.Plugin.Marketplace.Otto.Api;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// OTTO Marketplace manager
/// </summary>
public partial class OttoManager
{
    #region Constants

    /// <summary>
    /// Fixed prefixes for error texts about delivery information and quantity, available to the
    /// other parts of this partial class.
    /// </summary>
    protected const string DeliveryInformationErrorPrefix = "Delivery information: ";
    protected const string QuantityErrorPrefix = "Quantity: ";

    /// <summary>
    /// Internal rather than protected, so code elsewhere in the plugin assembly can use the same
    /// text.
    /// </summary>
    internal const string ProductUpdateTaskExpiredMessage = "The update task of OTTO expired before its result was read, the variation is sent again";

    #endregion

    #region Fields

    /// <summary>
    /// Store settings and nopCommerce services, each assigned once in the constructor and never
    /// reassigned.
    /// </summary>
    protected readonly AddressSettings _addressSettings;
    protected readonly CurrencySettings _currencySettings;
    protected readonly CustomerSettings _customerSettings;
    protected readonly FNSLogger _zendatraLogger;

    protected readonly IAddressService _addressService;
    protected readonly ICountryService _countryService;
    protected readonly ICurrencyService _currencyService;
    protected readonly ICustomerService _customerService;
    protected readonly ICustomNumberFormatter _customNumberFormatter;
    protected readonly IEncryptionService _encryptionService;
    protected readonly IEventPublisher _eventPublisher;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILanguageService _languageService;
    protected readonly ILogger _logger;
    protected readonly IOrderProcessingService _orderProcessingService;
    protected readonly IOrderService _orderService;
    protected readonly IProductAttributeFormatter _productAttributeFormatter;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    protected readonly ISettingService _settingService;
    protected readonly IShipmentService _shipmentService;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IStoreService _storeService;

    protected readonly TaxSettings _taxSettings;

    /// <summary>
    /// OTTO-specific services: accounts, catalog cache, HTTP access, the plugin's own log, orders
    /// and product building.
    /// </summary>
    protected readonly OttoAccountService _accountService;
    protected readonly OttoCatalogService _catalogService;
    protected readonly OttoHttpClient _ottoHttpClient;
    protected readonly OttoLogService _logService;
    protected readonly OttoOrderService _ottoOrderService;
    protected readonly OttoProductBuilder _productBuilder;
    protected readonly OttoProductService _ottoProductService;
    protected readonly TestDataPlugin _vsn;

    #endregion

    #region Ctor

    /// <summary>
    /// Copies each dependency into its field with no null checks, so a missing dependency shows up
    /// only when the member that uses it runs.
    /// </summary>
    public OttoManager(AddressSettings addressSettings,
        CurrencySettings currencySettings,
        CustomerSettings customerSettings,
        FNSLogger zendatraLogger,
        IAddressService addressService,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        ICustomNumberFormatter customNumberFormatter,
        IEncryptionService encryptionService,
        IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService,
        ILanguageService languageService,
        ILogger logger,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IProductAttributeFormatter productAttributeFormatter,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        ISettingService settingService,
        IShipmentService shipmentService,
        IStoreMappingService storeMappingService,
        IStoreService storeService,
        TaxSettings taxSettings,
        OttoAccountService accountService,
        OttoCatalogService catalogService,
        OttoHttpClient ottoHttpClient,
        OttoLogService logService,
        OttoOrderService ottoOrderService,
        OttoProductBuilder productBuilder,
        OttoProductService ottoProductService,
        TestDataPlugin vsn)
    {
        _addressSettings = addressSettings;
        _currencySettings = currencySettings;
        _customerSettings = customerSettings;
        _zendatraLogger = zendatraLogger;
        _addressService = addressService;
        _countryService = countryService;
        _currencyService = currencyService;
        _customerService = customerService;
        _customNumberFormatter = customNumberFormatter;
        _encryptionService = encryptionService;
        _eventPublisher = eventPublisher;
        _genericAttributeService = genericAttributeService;
        _languageService = languageService;
        _logger = logger;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
        _productAttributeFormatter = productAttributeFormatter;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _productRepository = productRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _settingService = settingService;
        _shipmentService = shipmentService;
        _storeMappingService = storeMappingService;
        _storeService = storeService;
        _taxSettings = taxSettings;
        _accountService = accountService;
        _catalogService = catalogService;
        _ottoHttpClient = ottoHttpClient;
        _logService = logService;
        _ottoOrderService = ottoOrderService;
        _productBuilder = productBuilder;
        _ottoProductService = ottoProductService;
        _vsn = vsn;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Logs a message when the debug mode is enabled
    /// </summary>
    /// <param name="message">The message to log</param>
    protected async Task LogMessageAsync(string message)
    {
        // Settings are loaded on each call rather than kept in a field, so a change to
        // showDebugInfo applies to the next message.
        var settings = await LoadSettingsAsync();
        if (settings.showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Checks the plugin license and returns the license message if the trial period has expired
    /// </summary>
    /// <returns>The license message, or <c>null</c> when the license is in order</returns>
    protected async Task<string> CheckLicenseAsync()
    {
        // Any exception from the license check is returned as its message, so a failing check
        // still yields a non-null text that callers handle like a license message.
        try
        {
            var licenseStatus = await _vsn.GetLicenseStatusAsync();
            // Only Expired and TrialExpired produce a message; every other status falls through to
            // null.
            if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
                return await _vsn.GetMessageAboutLicenceAsync();

            return null;
        }
        catch (Exception exception)
        {
            return exception.Message;
        }
    }

    /// <summary>
    /// Gets the active OTTO accounts
    /// </summary>
    /// <param name="accountId">Account identifier; <c>null</c> or <c>0</c> gets all active accounts</param>
    /// <param name="predicate">Optional additional filter</param>
    /// <returns>The accounts</returns>
    protected async Task<IList<OttoAccount>> GetActiveAccountsAsync(int? accountId = null,
        Func<OttoAccount, bool> predicate = null)
    {
        // The lifted comparison accountId > 0 is false for null, so null, 0 or a negative id keep
        // all accounts, while 3 keeps only the account with Id 3. A null predicate applies no
        // extra filter.
        return (await _accountService.GetAllAccountsAsync(true))
            .Where(account => !(accountId > 0) || account.Id == accountId.Value)
            .Where(account => predicate == null || predicate(account))
            .ToList();
    }

    /// <summary>
    /// Gets the retry delay for the 1-based attempt number
    /// </summary>
    /// <param name="attempts">Attempt number</param>
    /// <returns>The delay</returns>
    protected static TimeSpan GetRetryDelay(int attempts)
    {
        // The attempt number is clamped before indexing. Attempt 0 or below gets the first delay,
        // and with three delays attempt 5 maps to index 2, the last one. RetryDelays must hold at
        // least one entry, or Clamp throws because its minimum would exceed its maximum.
        return OttoDefaults.RetryDelays[Math.Clamp(attempts, 1, OttoDefaults.RetryDelays.Length) - 1];
    }

    /// <summary>
    /// Parses a setting text as lines of the "a = b" form
    /// </summary>
    /// <param name="text">The text</param>
    /// <returns>The key-value pairs</returns>
    public static IList<(string Key, string Value)> ParseMapping(string text)
    {
        // Null text is treated as empty and yields an empty list. Empty lines are dropped and each
        // line is trimmed before it is parsed.
        return (text ?? string.Empty)
            .Split(OttoDefaults.LineSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line =>
            {
                // Only the first '=' splits, so "a = b = c" becomes key "a" and value "b = c". A
                // line with no '=', or one that starts with '=', becomes a null pair.
                var index = line.IndexOf('=');
                return index > 0
                    ? (Key: line[..index].Trim(), Value: line[(index + 1)..].Trim())
                    : (Key: null, Value: null);
            })
            .Where(pair => !string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
            .ToList();
    }

    #endregion

    #region General

    /// <summary>
    /// Loads the module settings
    /// </summary>
    /// <returns>The settings</returns>
    public virtual async Task<OttoMarketplaceSettings> LoadSettingsAsync()
    {
        return await _settingService.LoadSettingAsync<OttoMarketplaceSettings>();
    }

    /// <summary>
    /// Tests the connection by requesting an access token and two API calls
    /// </summary>
    /// <param name="account">The account to test; its client secret can be a new, not yet saved one</param>
    /// <returns>The scope, the error and warnings from partial failures</returns>
    public virtual async Task<(string Scope, string Error, string Warnings)> TestConnectionAsync(OttoAccount account)
    {
        // A null account throws, while an account without credentials gets an error result and no
        // network call.
        ArgumentNullException.ThrowIfNull(account);

        if (!OttoAccountService.HasCredentials(account))
            return (null, "Enter a client ID, a client secret and a scope.", null);

        // An empty access token means the test has failed: the token error is logged and returned
        // with no scope. On success, PartnerId and PartnerName are written onto the passed-in
        // account, and this method does not save it.
        var (accessToken, scope, tokenError) = await _ottoHttpClient.GetAccessTokenAsync(account, true);
        if (string.IsNullOrEmpty(accessToken))
        {
            await _logService.LogAsync(account, OttoLogType.Connection, OttoLogLevel.Error,
                $"{OttoDefaults.ApplicationName}: connection test failed: {tokenError}");

            return (null, tokenError, null);
        }

        (account.PartnerId, account.PartnerName) = OttoHttpClient.ReadTokenClaims(accessToken);

        // Failures of the two list probes are collected as warnings, so a valid token still counts
        // as a working connection.
        var warnings = new List<string>();

        // Requests the order list; a failure adds an "Order import" warning and logs the response
        // details.
        var orders = await _ottoHttpClient.GetOrdersAsync(account, null, null, 1);
        if (!orders.IsSuccess)
        {
            warnings.Add($"Order import: {orders.Error}");
            await _logService.LogAsync(account, OttoLogType.Connection, OttoLogLevel.Warning,
                $"Connection test: order list retrieval has not worked: {orders.Error}", orders.FormatDetails());
        }

        // Requests the product list; its details are attached to both the warning and the final
        // success entry.
        var products = await _ottoHttpClient.GetProductsAsync(account, 1);
        if (!products.IsSuccess)
        {
            warnings.Add($"Product import: {products.Error}");
            await _logService.LogAsync(account, OttoLogType.Connection, OttoLogLevel.Warning,
                $"Connection test: product list retrieval has not worked: {products.Error}", products.FormatDetails());
        }

        // Success is logged even when one or both probes produced warnings, and it names the
        // environment, the partner and the scope.
        await _logService.LogAsync(account, OttoLogType.Connection, OttoLogLevel.Success,
            $"Connection test in the {(account.UseSandbox ? "sandbox" : "production")} environment " +
            $"has worked (partner: {account.PartnerName} ({account.PartnerId}), scope: {scope})",
            products.FormatDetails());

        // Warnings are joined one per line; the value is null when there are none.
        return (scope, null, warnings.Any() ? string.Join(Environment.NewLine, warnings) : null);
    }

    /// <summary>
    /// Generates test data in the sandbox environment
    /// </summary>
    /// <param name="account">The account</param>
    /// <returns>The error, <c>null</c> on success</returns>
    public virtual async Task<string> GenerateTestOrdersAsync(OttoAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        // The sandbox flag is checked before any request, so production accounts never call the
        // test-data endpoint.
        if (!account.UseSandbox)
            return "Generating test data is possible only in the sandbox environment.";

        var response = await _ottoHttpClient.CreateTestOrdersAsync(account);
        // On failure the API error is both logged with the response details and returned to the
        // caller.
        if (!response.IsSuccess)
        {
            await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Error,
                $"Generating test data in the sandbox environment has not worked: {response.Error}",
                response.FormatDetails());

            return response.Error;
        }

        await _logService.LogAsync(account, OttoLogType.OrderImport, OttoLogLevel.Success,
            "Generating test data in the sandbox environment has been requested", response.FormatDetails());

        // Null signals success to the caller.
        return null;
    }

    /// <summary>
    /// Clears the OTTO cache
    /// </summary>
    /// <param name="accountId">Account identifier; <c>0</c> clears the cache of all accounts</param>
    public virtual async Task ClearCacheAsync(int accountId)
    {
        await _catalogService.ClearCacheAsync(accountId);
    }

    /// <summary>
    /// Deletes the OTTO log records older than the configured retention period
    /// </summary>
    public virtual async Task DeleteOldLogRecordsAsync()
    {
        var settings = await LoadSettingsAsync();
        // A retention of zero or fewer days disables deletion entirely.
        if (settings.LogRetentionDays <= 0)
            return;

        // The cutoff is computed in UTC. With 30 days, records older than the current time minus
        // 30 days are deleted.
        await _logService.DeleteOlderThanAsync(DateTime.UtcNow.AddDays(-settings.LogRetentionDays));
    }

    #endregion
    #region Orders

    /// <summary>
    /// Adds a note to an order
    /// </summary>
    /// <param name="orderId">Order identifier</param>
    /// <param name="note">The note</param>
    protected async Task AddOrderNoteAsync(int orderId, string note)
    {
        // The note gets the "OTTO: " prefix, stays hidden from the customer and is stamped in UTC.
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = orderId,
            Note = $"OTTO: {note}",
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Determines whether the fulfillment status is a cancellation
    /// </summary>
    /// <param name="fulfillmentStatus">The status</param>
    /// <returns>The result</returns>
    protected static bool IsCancelled(string fulfillmentStatus)
    {
        // Compares case-insensitively with the invariant culture. A cancellation by the partner
        // and one by the marketplace count alike.
        return string.Equals(fulfillmentStatus, OttoDefaults.FulfillmentCancelledByPartner, StringComparison.InvariantCultureIgnoreCase)
            || string.Equals(fulfillmentStatus, OttoDefaults.FulfillmentCancelledByMarketplace, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Determines whether the fulfillment status means the position has been sent
    /// </summary>
    /// <param name="fulfillmentStatus">The status</param>
    /// <returns>The result</returns>
    protected static bool IsSent(string fulfillmentStatus)
    {
        // A returned position counts as sent, because a return follows a shipment.
        return string.Equals(fulfillmentStatus, OttoDefaults.FulfillmentSent, StringComparison.InvariantCultureIgnoreCase)
            || string.Equals(fulfillmentStatus, OttoDefaults.FulfillmentReturned, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Computes a common user-interface status from the fulfillment statuses of the positions
    /// </summary>
    /// <param name="statuses">The statuses</param>
    /// <returns>The status</returns>
    public static string ComputeOttoStatus(IList<string> statuses)
    {
        // Cancelled positions are removed first, so an empty input list or an all-cancelled list
        // yields "Cancelled". A null list throws.
        var fulfillmentStatuses = statuses.Where(status => !IsCancelled(status)).ToList();
        if (!fulfillmentStatuses.Any())
            return "Cancelled";

        // Returned is checked before Sent because IsSent is also true for returned positions;
        // otherwise an all-returned order would report "Sent".
        if (fulfillmentStatuses.All(status =>
            string.Equals(status, OttoDefaults.FulfillmentReturned, StringComparison.InvariantCultureIgnoreCase)))
            return "Returned";

        // For example, one sent and one cancelled position leave only the sent one, so the result
        // is "Sent".
        if (fulfillmentStatuses.All(IsSent))
            return "Sent";

        if (fulfillmentStatuses.Any(IsSent))
            return "PartlySent";

        // An equal count means nothing was cancelled. With three positions, one cancelled and two
        // neither sent nor cancelled, 2 < 3 gives "PartlyCancelled".
        return fulfillmentStatuses.Count >= statuses.Count ? "NotProcessed" : "PartlyCancelled";
    }

    /// <summary>
    /// Gets the gross unit price of a position
    /// </summary>
    /// <param name="item">The position</param>
    /// <returns>The price</returns>
    protected static decimal GetUnitGross(PositionItem item)
    {
        // The reduced gross price wins over the regular one; if neither is present the price is 0.
        return item.ItemValueReducedGrossPrice?.Value ?? item.ItemValueGrossPrice?.Value ?? 0;
    }

    /// <summary>
    /// Computes the net value of a gross value
    /// </summary>
    /// <param name="gross">The gross value</param>
    /// <param name="vatRate">The VAT rate</param>
    /// <returns>The net value</returns>
    protected static decimal GetNet(decimal gross, decimal vatRate)
    {
        // vatRate is a percentage. Gross 119 at 19 gives 119 / 1.19 = 100.00, and gross 10 gives
        // 8.403…, rounded to 8.40. Midpoints round away from zero. A rate of -100 divides by zero
        // and throws.
        return Math.Round(gross / (1 + vatRate / 100), 2, MidpointRounding.AwayFromZero);
    }
    #endregion
    #region Customers

    /// <summary>
    /// Determines whether the customer is an OTTO customer
    /// </summary>
    /// <param name="customer">The customer</param>
    /// <returns>The result</returns>
    protected virtual async Task<bool> IsOttoCustomerAsync(Customer customer)
    {
        // Passing false counts the role even when it is inactive, so customers stay recognised
        // after the role is deactivated.
        return await _customerService.IsInCustomerRoleAsync(customer, OttoDefaults.CustomerRoleSystemName, false);
    }

    #endregion
}
