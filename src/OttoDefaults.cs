using System;
using System.Threading.Tasks;
using Nop.Core.Caching;

namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>
/// Represents constants concerning the Otto Market plugin
/// </summary>
public class OttoDefaults
{
    /// <summary>
    /// The system name of the plugin
    /// </summary>
    public static string SystemName => "Marketplace.Otto";

    /// <summary>
    /// The prefix for locale resources
    /// </summary>
    public static string ResourcePrefix => "plugins.marketplace.otto";

    /// <summary>
    /// The prefix for locale resource keys that are built by appending a key to it
    /// </summary>
    public static string LocalesPrefix => $"{ResourcePrefix}.";

    /// <summary>
    /// The name of the plugin shown in log messages
    /// </summary>
    public static string ApplicationName => "Otto Marketplace";

    /// <summary>
    /// The route name for the configuration page
    /// </summary>
    public static string ConfigurationRouteName => "Plugin.Marketplace.Otto.Configure";

    /// <summary>
    /// Represents the import-orders task data (system name, type, default period in seconds)
    /// </summary>
    public static (string systemName, string type, int seconds) ImportOrdersTask => (
        $"{SystemName}.ImportOrders", "MelveVo.Plugin.Marketplace.Otto.Services.ImportOrdersTask", 600);

    /// <summary>
    /// Represents the send-shipments task data (system name, type, default period in seconds)
    /// </summary>
    public static (string systemName, string type, int seconds) SendShipmentsTask => (
        $"{SystemName}.SendShipments", "MelveVo.Plugin.Marketplace.Otto.Services.SendShipmentsTask", 600);

    /// <summary>
    /// Represents the upload-products task data (system name, type, default period in seconds)
    /// </summary>
    public static (string systemName, string type, int seconds) UploadProductsTask => (
        $"{SystemName}.UploadProducts", "MelveVo.Plugin.Marketplace.Otto.Services.UploadProductsTask", 1800);

    /// <summary>
    /// Represents the sync-price-quantity task data (system name, type, default period in seconds)
    /// </summary>
    public static (string systemName, string type, int seconds) SyncPriceQuantityTask => (
        $"{SystemName}.SyncPriceQuantity", "MelveVo.Plugin.Marketplace.Otto.Services.SyncPriceQuantityTask", 900);

    #region Payment Methods

    /// <summary>
    /// The system name of the Otto payment method
    /// </summary>
    public static string PaymentMethodSystemName => SystemName;

    #endregion

    #region Shipping Rate Computation Methods

    /// <summary>
    /// The system name of the Otto shipping rate computation method
    /// </summary>
    public static string ShippingRateComputationMethodSystemName => SystemName;

    /// <summary>
    /// The name of the Otto shipping method
    /// </summary>
    public static string ShippingMethodName => "Otto Market";

    #endregion

    #region API

    /// <summary>
    /// The API base URL for live environment
    /// </summary>
    public static string LiveBaseUrl => "https://api.otto.market";

    /// <summary>
    /// The API base URL for sandbox environment
    /// </summary>
    public static string SandboxBaseUrl => "https://api.otto.market/sandbox";

    /// <summary>
    /// The path for the access token endpoint
    /// </summary>
    public static string TokenPath => "v1/authentication/token";

    /// <summary>
    /// The default upload and inventory scopes
    /// </summary>
    public static string DefaultScopes => "v1:products:write v1:inventory:write";

    /// <summary>
    /// User agent for API calls and OAuth token requests
    /// </summary>
    public static string UserAgent => string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0}/{1} ({2})", SystemName, 1m, "https://www.nopcommerce.com");

    /// <summary>
    /// The request timeout in seconds; OTTO recommends 60 seconds
    /// </summary>
    public static int RequestTimeoutSeconds => 60;

    /// <summary>
    /// The number of attempts per API request (initial call plus retries)
    /// </summary>
    public static int MaxAttemptsPerRequest => 3;

    /// <summary>
    /// The maximum time spent waiting between two attempts within a single request; the Retry-After header of the
    /// rate limiting responses is capped at this value
    /// </summary>
    public static TimeSpan MaxRetryDelay => TimeSpan.FromSeconds(20);

    /// <summary>
    /// The safety margin before the expiration date of the access token
    /// </summary>
    public static TimeSpan AccessTokenRenewalMargin => TimeSpan.FromSeconds(60);

    /// <summary>
    /// The minimum accepted lifetime of the OAuth token
    /// </summary>
    public static TimeSpan MinAccessTokenLifetime => TimeSpan.FromSeconds(60);

    /// <summary>
    /// The maximum length of the body of an API call saved in the API log
    /// </summary>
    public static int MaxLoggedBodyLength => 100_000;

    #endregion

    #region Endpoints

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Products
    /// </summary>
    public static string ProductsPath => "v1/products/";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Update Tasks
    /// </summary>
    public static string UpdateTasksPath => "v1/update-tasks/";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Products - Active
    /// </summary>
    public static string ActiveStatusPath => "v1/products/active";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Prices
    /// </summary>
    public static string PricesPath => "v1/products/prices";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Products Marketplace Status
    /// </summary>
    public static string MarketplaceStatusPath => "v1/products/marketplace-status";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Brands
    /// </summary>
    public static string BrandsPath => "v1/brands/";

    /// <summary>
    /// Endpoints for the API OTTO - Categories
    /// </summary>
    public static string CategoriesPath => "v1/categories/";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Quantities
    /// </summary>
    public static string QuantitiesPath => "v1/inventory/quantities";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Delivery Information
    /// </summary>
    public static string DeliveryInformationPath => "v1/inventory/delivery-informations";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Shipping Profiles
    /// </summary>
    public static string ShippingProfilesPath => "v1/shipping-profiles/";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Orders
    /// </summary>
    public static string OrdersPath => "v5/orders";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Orders - Test
    /// </summary>
    public static string TestOrdersPath => "v5/test/orders";

    /// <summary>
    /// Endpoints for the API OTTO SHOP - Shipments
    /// </summary>
    public static string ShipmentsPath => "v1/orders/shipments";

    #endregion

    #region Task Limits

    /// <summary>
    /// The date format OTTO expects for active statuses and offer timestamps
    /// </summary>
    public static string DateFormat => "yyyy-MM-ddTHH:mm:ss";

    /// <summary>
    /// The maximum number of products sent in one create or update request
    /// </summary>
    public static int ProductsBatchSize => 100;

    /// <summary>
    /// The maximum number of prices sent in one request
    /// </summary>
    public static int PricesBatchSize => 100;

    /// <summary>
    /// The maximum number of active statuses sent in one request
    /// </summary>
    public static int ActiveStatusBatchSize => 100;

    /// <summary>
    /// The maximum number of quantities sent in one request
    /// </summary>
    public static int QuantitiesBatchSize => 200;

    /// <summary>
    /// The maximum number of delivery information entries sent in one request
    /// </summary>
    public static int DeliveryInfoBatchSize => 200;

    /// <summary>
    /// The maximum number of purchase orders requested in one page
    /// </summary>
    public static int OrdersPageSize => 128;

    /// <summary>
    /// The maximum number of order pages fetched in one task run
    /// </summary>
    public static int MaxOrderPagesPerRun => 25;

    /// <summary>
    /// The maximum number of products requested in one page of the marketplace-status endpoint
    /// </summary>
    public static int MarketplaceStatusPageSize => 1000;

    /// <summary>
    /// The maximum number of marketplace status pages fetched in one reconcile run
    /// </summary>
    public static int MaxMarketplaceStatusPagesPerRun => 50;

    /// <summary>
    /// The target interval per asynchronous process for an initial polling
    /// </summary>
    public static TimeSpan ProcessPollWait => TimeSpan.FromSeconds(20);

    /// <summary>
    /// The pause between polling attempts for asynchronous processes
    /// </summary>
    public static TimeSpan ProcessPollInterval => TimeSpan.FromSeconds(3);

    /// <summary>
    /// The maximum number of brands requested per page
    /// </summary>
    public static int BrandPageSize => 1000;

    /// <summary>
    /// The maximum number of brand pages fetched during a catalog refresh
    /// </summary>
    public static int MaxBrandPages => 500;

    /// <summary>
    /// The maximum number of categories requested per page
    /// </summary>
    public static int CategoryPageSize => 2000;

    /// <summary>
    /// The maximum number of category pages fetched during a catalog refresh
    /// </summary>
    public static int MaxCategoryPages => 100;

    /// <summary>
    /// The cache time in minutes for brands and categories
    /// </summary>
    public static int CatalogCacheTime => 1440;

    /// <summary>
    /// The minimum interval between two marketplace status reconciliations of an item
    /// </summary>
    public static TimeSpan StatusRefreshInterval => TimeSpan.FromHours(24);

    /// <summary>
    /// The maximum number of items whose marketplace status is reconciled in one run
    /// </summary>
    public static int StatusRefreshPerRun => 200;

    /// <summary>
    /// The maximum number of orders whose status is reconciled in one run
    /// </summary>
    public static int ReconcileOrdersPerRun => 100;

    /// <summary>
    /// The maximum number of products queued automatically in one run of the upload task
    /// </summary>
    public static int AutoEnqueuePerRun => 1000;

    /// <summary>
    /// The maximum number of rows per admin request
    /// </summary>
    public static int MaxRowsPerAdminRequest => 50;

    /// <summary>
    /// The maximum number of shipments sent in one request
    /// </summary>
    public static int ShipmentsBatchSize => 100;

    /// <summary>
    /// The number of assignments read per page while searching for a given SKU
    /// </summary>
    public static int PriceQuantityPageSize => 500;

    #endregion

    #region Product Model Limits

    /// <summary>
    /// The maximum length of an article number
    /// </summary>
    public static int MaxSkuLength => 50;

    /// <summary>
    /// The maximum length of a product line
    /// </summary>
    public static int MaxProductLineLength => 70;

    /// <summary>
    /// The maximum total length of the long descriptions
    /// </summary>
    public static int MaxDescriptionLength => 2000;

    /// <summary>
    /// The length to which a too long description is cut
    /// </summary>
    public static int DescriptionCutLength => 1990;

    /// <summary>
    /// The maximum number of bullet points
    /// </summary>
    public static int MaxBulletPoints => 10;

    /// <summary>
    /// The minimum length of a bullet point
    /// </summary>
    public static int MinBulletPointLength => 3;

    /// <summary>
    /// The maximum length of a bullet point
    /// </summary>
    public static int MaxBulletPointLength => 180;

    /// <summary>
    /// The maximum number of images for an article
    /// </summary>
    public static int MaxImages => 12;

    /// <summary>
    /// The maximum number of products found by the search endpoint
    /// </summary>
    public static int MaxSearchResults => 50;

    /// <summary>
    /// The ISO-3166-1 code of the country OTTO ships to
    /// </summary>
    public static string CountryCode => "DE";

    /// <summary>
    /// The punched-out code for delivery restrictions
    /// </summary>
    public static string RegionCode => "PUNCHEDOUT_BA-RP";

    /// <summary>
    /// The ISO-4217 code of the currency
    /// </summary>
    public static string CurrencyCode => "EUR";

    /// <summary>
    /// The VAT code for the full tax rate
    /// </summary>
    public static string VatFull => "TAX_FULL";

    /// <summary>
    /// The VAT code for the reduced tax rate
    /// </summary>
    public static string VatReduced => "TAX_REDUCED";

    /// <summary>
    /// The VAT code for a tax rate of zero
    /// </summary>
    public static string VatFree => "TAX_NULL";

    /// <summary>
    /// The asset type of a product image
    /// </summary>
    public static string MediaAssetTypeImage => "image";

    /// <summary>
    /// The product-safety role OTTO expects for the product-safety fields
    /// </summary>
    public static string ProductSafetyRoleDistributor => "DISTRIBUTOR";

    /// <summary>
    /// The default handling time
    /// </summary>
    public static string DefaultProcessingTime => "P3D";

    /// <summary>
    /// The default carrier for shipments
    /// </summary>
    public static string DefaultCarrier => "DHL";

    /// <summary>
    /// The default carrier for a return label
    /// </summary>
    public static string DefaultReturnCarrier => "DHL";

    /// <summary>
    /// The marketplace status value for a pending listing
    /// </summary>
    public static string MarketplaceStatusPending => "PENDING";

    /// <summary>
    /// The marketplace status value for an online listing
    /// </summary>
    public static string MarketplaceStatusOnline => "ONLINE";

    /// <summary>
    /// The marketplace status value for a restricted listing
    /// </summary>
    public static string MarketplaceStatusRestricted => "RESTRICTED";

    /// <summary>
    /// The marketplace status value for a rejected listing
    /// </summary>
    public static string MarketplaceStatusRejected => "REJECTED";

    /// <summary>
    /// The marketplace status value for an inactive listing
    /// </summary>
    public static string MarketplaceStatusInactive => "INACTIVE";

    /// <summary>
    /// The fulfillment status value of a new purchase order
    /// </summary>
    public static string FulfillmentAnnounced => "ANNOUNCED";

    /// <summary>
    /// The fulfillment status value of a purchase order which can be shipped
    /// </summary>
    public static string FulfillmentProcessable => "PROCESSABLE";

    /// <summary>
    /// The fulfillment status value of a fully shipped purchase order
    /// </summary>
    public static string FulfillmentSent => "SENT";

    /// <summary>
    /// The fulfillment status value of a returned purchase order
    /// </summary>
    public static string FulfillmentReturned => "RETURNED";

    /// <summary>
    /// The fulfillment status value of an order cancelled by the vendor
    /// </summary>
    public static string FulfillmentCancelledByPartner => "CANCELLED_BY_PARTNER";

    /// <summary>
    /// The fulfillment status value of an order cancelled by OTTO
    /// </summary>
    public static string FulfillmentCancelledByMarketplace => "CANCELLED_BY_MARKETPLACE";

    /// <summary>
    /// The time window added to the last execution of the order import so that orders changed while a run was in
    /// progress are not lost
    /// </summary>
    public static TimeSpan OrdersOverlap => TimeSpan.FromDays(2);

    /// <summary>
    /// The e-mail address of the virtual customer of the Otto orders
    /// </summary>
    public static string DefaultVirtualCustomerEmail => "otto-order@marketplace.otto";

    /// <summary>
    /// The system name of the customer role assigned to the virtual customers of the Otto orders
    /// </summary>
    public static string CustomerRoleSystemName => "VendorsOttoMarket";

    /// <summary>
    /// The display name of the customer role assigned to the virtual customers of the Otto orders
    /// </summary>
    public static string CustomerRoleName => "Vendors - Otto Market";

    /// <summary>
    /// The SKU used for the virtual product in the Otto orders
    /// </summary>
    public static string VirtualProductSku => "OTTO-VIRTUAL-ORDER";

    /// <summary>
    /// The name of the virtual product
    /// </summary>
    public static string VirtualProductName => "Otto Market";

    /// <summary>
    /// The prefix of the SKU used for an order line whose product is unknown in the nopCommerce catalog
    /// </summary>
    public static string UnknownProductSkuPrefix => "OTTO:";

    /// <summary>
    /// The text which replaces removed personal data
    /// </summary>
    public static string PiiRemovedText => "********";

    /// <summary>
    /// The maximum number of orders processed in one run of the personal data cleanup
    /// </summary>
    public static int PiiCleanupBatchSize => 500;

    #endregion

    #region Views

    /// <summary>
    /// The view of the account list
    /// </summary>
    public static string AccountsView => "~/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoAccount/List.cshtml";

    /// <summary>
    /// The view of the account create and edit form
    /// </summary>
    public static string AccountEditView => "~/Plugins/Marketplace.Otto/Areas/Admin/Views/OttoAccount/Edit.cshtml";

    #endregion

    #region Update Tasks

    /// <summary>
    /// The state of a finished update task of OTTO (compared case-insensitively)
    /// </summary>
    public static string FinishedProcessState => "DONE";

    /// <summary>
    /// The error written to a product row whose update task expired before its result was read
    /// </summary>
    public static string ProcessExpiredError => Services.OttoManager.ProductUpdateTaskExpiredMessage;

    /// <summary>
    /// The error of a product row that a new submission keeps, so a second expiry of its update task is recognized
    /// </summary>
    public static string ArchivedLastError => ProcessExpiredError;

    #endregion

    #region Links

    /// <summary>
    /// The register link to customer portal provided by Otto
    /// </summary>
    public static string PartnerConnectUrl => "https://api.otto.market/partner-connect";

    #endregion

    #region Manuals

    /// <summary>
    /// The time to wait for a manual task run
    /// </summary>
    public static TimeSpan ManualRunWait => TimeSpan.FromSeconds(60);

    /// <summary>
    /// The SKU prefix of the marker rows of products that were skipped in a task run
    /// </summary>
    public static string SkippedProductMarkerPrefix => OttoProductUtilities.ErrorMarker;

    #endregion

    #region Cache

    /// <summary>
    /// The cache key for the brands
    /// </summary>
    public static CacheKey BrandsCacheKey => new("nop.fox.plugin.marketplace.otto.catalog.{0}.brands");

    /// <summary>
    /// The cache key for the categories
    /// </summary>
    public static CacheKey CategoriesCacheKey => new("nop.fox.plugin.marketplace.otto.catalog.{0}.categories");

    /// <summary>
    /// The cache key for the categories of a product group
    /// </summary>
    public static CacheKey CategoryGroupCacheKey => new("nop.fox.plugin.marketplace.otto.catalog.{0}.categories.{1}");

    /// <summary>
    /// The cache key prefix for an account state
    /// </summary>
    public static string AccountCacheKeyPrefix => "nop.fox.plugin.marketplace.otto.catalog.{0}.";

    #endregion

    #region Generic Attribute

    /// <summary>
    /// The prefix of the generic attribute keys
    /// </summary>
    public static string GenericAttributePrefix => "MelveVo.Plugin.Marketplace.Otto";

    /// <summary>
    /// The generic attribute key for the Otto shipment ID
    /// </summary>
    public static string ShipmentIdAttribute => $"{GenericAttributePrefix}.Shipment.ID";

    /// <summary>
    /// The generic attribute key for the flag that the shipment has been sent to OTTO
    /// </summary>
    public static string ShipmentSentAttribute => $"{GenericAttributePrefix}.Shipment.Sent";

    /// <summary>
    /// The generic attribute key for the return tracking number
    /// </summary>
    public static string ReturnTrackingNumberAttribute => $"{GenericAttributePrefix}.Return.TrackingNumber";

    #endregion

    #region Blocks

    /// <summary>
    /// The token for hiding the general block
    /// </summary>
    public static string HideGeneralBlock => "otto-general-block-hidden";

    /// <summary>
    /// The token for hiding the tasks block
    /// </summary>
    public static string HideTasksBlock => "otto-tasks-block-hidden";

    /// <summary>
    /// The token for hiding the license block
    /// </summary>
    public static string HideLicenseBlock => "otto-license-block-hidden";

    /// <summary>
    /// The token for hiding the block on the products search page
    /// </summary>
    public static string HideProductSearchBlock => "otto-product-search-block-hidden";

    /// <summary>
    /// The token for hiding the block on the orders search page
    /// </summary>
    public static string HideOrderSearchBlock => "otto-order-search-block-hidden";

    /// <summary>
    /// The token for hiding the block on the log search page
    /// </summary>
    public static string HideLogSearchBlock => "otto-log-search-block-hidden";

    /// <summary>
    /// The token for hiding the block on the product page
    /// </summary>
    public static string HideProductBlock => "otto-product-block-hidden";

    /// <summary>
    /// The token for hiding the block on the category page
    /// </summary>
    public static string HideCategoryBlock => "otto-category-block-hidden";

    /// <summary>
    /// The token for hiding the block on the order pages
    /// </summary>
    public static string HideOrderBlock => "otto-order-block-hidden";

    #endregion

    #region Headers

    /// <summary>
    /// The response headers which announce a deprecation of the API
    /// </summary>
    public static string[] DeprecationHeaders { get; } = ["Warning", "Deprecation", "Sunset"];

    #endregion

    #region Shipments

    /// <summary>
    /// The carriers for parcel shipments
    /// </summary>
    public static string[] ParcelCarriers { get; } =
    [
        "DHL", "DPD", "UPS", "HERMES", "GENERIC", "UNKNOWN_CARRIER", "NOT_DEFINED",
    ];

    /// <summary>
    /// The combined carriers for shipments
    /// </summary>
    public static string[] Carriers { get; } =
    [
        "DHL", "DPD", "UPS", "HERMES", "GENERIC", "UNKNOWN_CARRIER", "NOT_DEFINED", "DBSCHENKER", "BLUEYONDER", "DMY",
        "DORNIER", "DSV", "EFW", "FALKEN", "FIEGE", "FRACHTWERK", "GEODIS", "GEFCO", "GLS", "GO", "HERMESHACKS",
        "HUPIETZSCH", "IEX", "INTERVAL", "KUEHNENAGEL", "LAUSTERER", "LUMEGA", "LUEKKING", "MENLOGISTICS", "MILKRUN",
        "MPH", "ONLOGISTICS", "POST2GO", "RHENUS", "SAEBEN", "SCHENKER", "STAEDELE", "TOPMIX24", "TRANSLEMANKO",
        "TRANSLINGO", "TRANSMEXX", "TRAUBE", "TREUHANDFS", "TNT", "WERNERCO", "WIDMANN", "WITRON", "WISAG",
    ];

    /// <summary>
    /// The carriers for return shipments
    /// </summary>
    public static string[] ReturnCarriers { get; } = ["DHL", "DPD", "UPS"];

    #endregion

    #region Retries

    /// <summary>
    /// The delays between the attempts of a task run
    /// </summary>
    public static TimeSpan[] RetryDelays { get; } =
    [
        TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30), TimeSpan.FromHours(1),
        TimeSpan.FromHours(2), TimeSpan.FromHours(4), TimeSpan.FromHours(8), TimeSpan.FromHours(12),
        TimeSpan.FromHours(24),
    ];

    /// <summary>
    /// The line separators used to write and to read multi line values in the admin form
    /// </summary>
    public static char[] LineSeparators { get; } = ['\r', '\n'];

    #endregion
}
