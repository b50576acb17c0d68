/*
 * Writes the plug-in's localized texts into the nopCommerce resource table and removes them:
 * _resources holds the plug-in's own keys, and _hostResources holds host keys that its pages read.
 * InstallAsync delegates to UpdateAsync, so install and update share one path: every plug-in key
 * is written, overwriting stored texts, then each host key is written only if its lookup comes
 * back missing. UnInstallAsync deletes the plug-in keys alone. EnumKey builds enum keys as
 * "Enums.", the full type name, a dot and the member name, so each member string must match the
 * enum exactly. Both dictionaries compare keys case-insensitively, so a later key differing only
 * in case replaces an earlier one rather than throwing.
 */
using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>
/// Adds, updates and removes the locale resources the plug-in reads
/// </summary>
public static class InstallLocaleResources
{
    #region Resources

    /// <summary>
    /// Gets the resource key nopCommerce reads for an enum value (ToSelectListAsync, GetLocalizedEnumAsync)
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="value">Name of the enum value</param>
    private static string EnumKey<TEnum>(string value) where TEnum : Enum => $"Enums.{typeof(TEnum).FullName}.{value}";

    /// <summary>
    /// The plug-in's own resources (added or updated on install and update, removed on uninstall)
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> _resources = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
    {
        // Admin menu (AdminMenuCreatedEventConsumer)
        [OttoDefaults.ResourcePrefix + "Menu.Title.Marketplace"] = "Otto Market",
        [OttoDefaults.ResourcePrefix + "Menu.Accounts"] = "Accounts",
        [OttoDefaults.ResourcePrefix + "Menu.Configuration"] = "Configuration",
        [OttoDefaults.ResourcePrefix + "Menu.Account"] = "Account",
        [OttoDefaults.ResourcePrefix + "Menu.Mappings"] = "Category mapping",
        [OttoDefaults.ResourcePrefix + "Menu.Logs"] = "Log",

        // Settings page validation (ConfigurationValidator)
        [OttoDefaults.ResourcePrefix + "Config.LogRetentionDays.Invalid"] = "The log retention period must be 0 days or more.",
        [OttoDefaults.ResourcePrefix + "Config.PiiRetentionDays.Invalid"] = "The personal data retention period must be between 1 and 365 days.",
        [OttoDefaults.ResourcePrefix + "Config.Scheduler.MaxAttempts.Invalid"] = "The maximum number of attempts must be between 1 and 100.",
        [OttoDefaults.ResourcePrefix + "Config.Scheduler.ProductsPerRun.Invalid"] = "The number of products per run must be between 1 and 5000.",
        [OttoDefaults.ResourcePrefix + "Config.Scheduler.PriceQuantityPerRun.Invalid"] = "The number of prices and quantities per run must be between 1 and 10000.",

        // Model factory: account lists and manual runs (OttoModelFactory)
        [OttoDefaults.LocalesPrefix + "Inactive"] = "(inactive)",
        [OttoDefaults.LocalesPrefix + "Admin.Products.Run.Busy"] = "Another Otto run is in progress. Please try again in a moment.",

        // Settings page fields (ConfigurationModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Settings.showDebugInfo"] = "Write debug log file",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Settings.SerialNumber"] = "Serial number",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Settings.StoreUrl"] = "Store URL",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Fields.LogMode"] = "Log mode",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Fields.LogRetentionDays"] = "Keep log entries (days)",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Fields.PiiRetentionDays"] = "Keep personal data of orders (days)",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Fields.MaxAttempts"] = "Maximum attempts",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Fields.ProductsPerRun"] = "Products per run",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Fields.PriceQuantityPerRun"] = "Prices and quantities per run",

        // Settings page: manual runs (OttoMarketplaceController; {0} processed, {1} succeeded, {2} failed, {3} skipped)
        ["Plugins.MelveVo.OttoMarketplace.Runs.Busy"] = "Another Otto run is in progress. Please try again in a moment.",
        ["Plugins.MelveVo.OttoMarketplace.Runs.Imported"] = "Order import finished: {0} processed, {1} imported, {2} failed, {3} skipped.",
        ["Plugins.MelveVo.OttoMarketplace.Runs.Shipments"] = "Shipment confirmation finished: {0} processed, {1} sent, {2} failed, {3} skipped.",
        ["Plugins.MelveVo.OttoMarketplace.Runs.Products"] = "Product upload finished: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["Plugins.MelveVo.OttoMarketplace.Runs.PriceQuantity"] = "Price and quantity sync finished: {0} processed, {1} succeeded, {2} failed, {3} skipped.",

        // Account fields (AccountModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.Name"] = "Name",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.Active"] = "Active",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.StoreId"] = "Store",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DisplayOrder"] = "Display order",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ClientId"] = "Client ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ClientSecret"] = "Client secret",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.Scopes"] = "Scopes",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UseSandbox"] = "Use sandbox",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.PartnerId"] = "Partner ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.PartnerName"] = "Partner name",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ListingMode"] = "Listing mode",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductKey"] = "Product key",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.SkuPrefix"] = "SKU prefix",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultCategory"] = "Default Otto category",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultBrand"] = "Default brand",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.BrandMapping"] = "Brand mapping",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.AttributeMapping"] = "Attribute mapping",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.IncludeDescription"] = "Include description",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.IncludeImages"] = "Include images",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ShippingProfile"] = "Shipping profile",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProcessingTime"] = "Processing time (days)",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyName"] = "Product safety: responsible person",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyAddress"] = "Product safety: address",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyEmail"] = "Product safety: e-mail",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyUrl"] = "Product safety: URL",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ProductSafetyPhone"] = "Product safety: phone",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UploadPrices"] = "Upload prices",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.PriceMarkupPercent"] = "Price markup (%)",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UploadQuantities"] = "Upload stock quantities",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.QuantityReserve"] = "Stock reserve",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.MaxQuantity"] = "Maximum quantity",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultQuantity"] = "Default quantity",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ImportOrders"] = "Import orders",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ImportOrdersFrom"] = "Import orders from",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.LastOrdersSync"] = "Last order sync",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UseOneCustomerForAllOrders"] = "Use one customer for all orders",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.VirtualCustomerEmail"] = "Customer e-mail for Otto orders",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UnknownProductBehaviour"] = "Unknown products in orders",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.CancelOnOtto"] = "Cancel on Otto when the order is cancelled",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.UploadShipments"] = "Send shipments to Otto",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.DefaultCarrier"] = "Default carrier",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.CarrierMapping"] = "Carrier mapping",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ReturnCarrier"] = "Return carrier",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ReturnAddressCarrierId"] = "Return address ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ShipFromZipCode"] = "Ship from: ZIP code",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Account.Fields.ShipFromCity"] = "Ship from: city",

        // Account validation (AccountValidator)
        ["Admin.Plugins.ZENDATRA.Otto.Fields.Name.Required"] = "Please enter a name.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.StoreId.Required"] = "Please select a store.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ClientId.Required"] = "Please enter the client ID.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ClientSecret.Required"] = "Please enter the client secret.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.Scopes.Unsupported"] = "The scopes contain an unsupported value.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ShippingProfileId.Invalid"] = "The shipping profile must be empty or a valid ID (GUID).",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ProcessingTime.Invalid"] = "The processing time must be empty, P3D or a number of days between 1 and 99.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyAddress.Required"] = "Please enter the address of the person responsible for product safety.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyName.Required"] = "Please enter the name of the person responsible for product safety.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ProductSafetyEmail.Required"] = "Please enter a product safety e-mail address or URL.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.PriceMarkupPercent.Invalid"] = "The price markup must be between -90 and 1000 percent.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.QuantityReserve.Invalid"] = "The stock reserve must be 0 or more.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.MaxQuantity.Invalid"] = "The maximum quantity must be 0 or more.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.DefaultQuantity.Invalid"] = "The default quantity must be 0 or more.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.VirtualCustomerEmail.Required"] = "Please enter a valid customer e-mail address for the Otto orders.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.DefaultCarrier.Invalid"] = "Please select a carrier supported by Otto.",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ReturnCarrier.Invalid"] = "Please select a return carrier supported by Otto (DHL, DPD or UPS).",
        ["Admin.Plugins.ZENDATRA.Otto.Fields.ReturnAddressCarrierId.Invalid"] = "The return address ID must be empty or a valid ID (GUID).",

        // Account pages (OttoAccountController; Connection.Error, ShippingProfile.Error and TestOrders.Error: {0} error;
        // Connection.Success.Summary: {0} environment, {1} partner name, {2} partner ID, {3} scopes)
        ["Plugins.MelveVo.Otto.Account.Connection.Error"] = "The connection to Otto failed: {0}",
        ["Plugins.MelveVo.Otto.Account.Connection.Success.Summary"] = "Connected to Otto ({0}) as {1} (partner ID {2}). Granted scopes: {3}",
        ["Plugins.MelveVo.Otto.Account.Environment.Sandbox"] = "sandbox",
        ["Plugins.MelveVo.Otto.Account.Environment.Production"] = "production",
        ["Plugins.MelveVo.Otto.Account.NoStore"] = "The selected store does not exist.",
        ["Plugins.MelveVo.Otto.Account.Saved"] = "The account has been saved.",
        ["Plugins.MelveVo.Otto.Account.Deleted"] = "The account has been deleted.",
        ["Plugins.MelveVo.Otto.Account.ShippingProfile.NoAccount"] = "Please save the account before loading the shipping profiles.",
        ["Plugins.MelveVo.Otto.Account.ShippingProfile.Error"] = "The shipping profiles could not be loaded: {0}",
        ["Plugins.MelveVo.Otto.Account.ShippingProfile.Empty"] = "No shipping profiles are defined on Otto for this account.",
        ["Plugins.MelveVo.Otto.Account.TestOrders.Generated"] = "Test orders have been created on Otto.",
        ["Plugins.MelveVo.Otto.Account.TestOrders.Error"] = "The test orders could not be created: {0}",

        // Category mapping fields (CategoryMapModel, CategoryMapSearchModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Category"] = "Category",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.OttoCategory"] = "Otto category",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.InheritedCategory"] = "Inherited Otto category",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Search.Account"] = "Account",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Search.CategoryName"] = "Category name",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.CategoryMap.Search.MappedOnly"] = "Mapped categories only",

        // Category mapping pages (OttoCategoryMapController)
        ["MelveVo.Otto.CategoryMaps.DefaultValue"] = "Account default",
        ["MelveVo.Otto.CategoryMaps.Updated"] = "The category mapping has been saved.",
        ["MelveVo.Otto.CategoryMaps.ErrorList"] = "The Otto categories could not be loaded: the account was not found.",
        ["MelveVo.Otto.CategoryMaps.EmptyList"] = "No Otto category matches the search.",
        ["MelveVo.Otto.CategoryMaps.CategoryRequired"] = "Please enter an Otto category.",
        ["MelveVo.Otto.BrandList.EmptyList"] = "No Otto brand matches the search.",
        ["MelveVo.Otto.BrandList.Updated"] = "The cached Otto brand and category lists have been cleared.",
        ["MelveVo.Otto.Product.Messages.AccountNotFound"] = "The Otto account (or the category) was not found.",
        ["MelveVo.Otto.Product.Messages.CategoryNotFound"] = "The Otto category was not found.",

        // Category panel (OttoCategoryPanelViewComponent)
        ["Plugins.Marketplace.Otto.Admin.Category.Default"] = "Account default",

        // Product search fields (OttoProductSearchModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.Account"] = "Account",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.Status"] = "Status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.SearchText"] = "Search text",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Search.Category"] = "Category",

        // Product fields (OttoProductModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.ProductName"] = "Product",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Sku"] = "SKU",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Ean"] = "EAN",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Moin"] = "MOIN",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.ShopUrl"] = "Otto shop URL",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.OttoCategory"] = "Otto category",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Status"] = "Status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastPrice"] = "Last price sent",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastQuantity"] = "Last quantity sent",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastError"] = "Last error",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastIssues"] = "Issues reported by Otto",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.Attempts"] = "Attempts",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.NextAttemptOn"] = "Next attempt on",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.SubmittedOn"] = "Submitted on",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.LastStatusCheck"] = "Last status check",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Product.UpdatedOn"] = "Updated on",

        // Product pages (OttoProductController; run results: {0} processed, {1} succeeded, {2} failed, {3} skipped;
        // FailedRetried: {0} rows; Add.SuccessText: {0} queued, {1} errors)
        ["ZENDATRA.Otto.Common.All"] = "All",
        ["ZENDATRA.Otto.Product.NoSelected"] = "Please select at least one product.",
        ["ZENDATRA.Otto.Product.Upload.Success"] = "Upload finished: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["ZENDATRA.Otto.Product.Refresh.Success"] = "Status refresh finished: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["ZENDATRA.Otto.Product.Sync.Success"] = "Price and quantity sync finished: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["ZENDATRA.Otto.Product.Delete.Success"] = "Removal from Otto finished: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["ZENDATRA.Otto.Product.FailedRetried"] = "{0} failed product(s) will be uploaded again.",
        ["ZENDATRA.Otto.Product.Add.SuccessText"] = "{0} product(s) added to the Otto upload queue, {1} error(s).",
        ["ZENDATRA.Otto.Product.Add.Success"] = "The product has been added to the Otto upload queue.",
        ["ZENDATRA.Otto.Product.CategorySet.NoRows"] = "The product is not listed on this Otto account.",
        ["ZENDATRA.Otto.Product.CategorySet.Success"] = "The Otto category of the product has been saved.",

        // Order fields (OttoOrderModel, OttoOrderSearchModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Account"] = "Account",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.OrderNumber"] = "Otto order number",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.SalesOrderId"] = "Sales order ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.OrderId"] = "Order",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Store"] = "Store",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.OttoStatus"] = "Otto status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.PaymentMethod"] = "Payment method",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.OrderDate"] = "Order date",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.ImportStatus"] = "Import status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.ShipmentStatus"] = "Shipment status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.LastError"] = "Last error",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.Account"] = "Account",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.ImportStatus"] = "Import status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.ShipmentStatus"] = "Shipment status",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderNumber"] = "Otto order number",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderId"] = "Order ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderedFrom"] = "Ordered from",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Order.Search.OrderedTo"] = "Ordered to",

        // Order pages (OttoOrderController; SendShipments and SendShipments.Result: {0} processed, {1} succeeded,
        // {2} failed, {3} skipped; RetryQueued: {0} orders)
        ["MelveVo.OttoMarketplace.Admin.Filter.AllFilter"] = "All",
        ["MelveVo.OttoMarketplace.Orders.SelectOrders"] = "Please select at least one order.",
        ["MelveVo.OttoMarketplace.Orders.SendShipments"] = "Shipments sent to Otto: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["MelveVo.OttoMarketplace.Orders.SendShipments.Result"] = "Shipments of this order sent to Otto: {0} processed, {1} succeeded, {2} failed, {3} skipped.",
        ["MelveVo.OttoMarketplace.Orders.RetryQueued"] = "{0} order(s) will be imported again on the next run.",
        ["MelveVo.OttoMarketplace.Orders.NotFound"] = "This order is not an Otto order.",
        ["MelveVo.OttoMarketplace.Orders.ReturnTracking.Saved"] = "The return tracking number has been saved.",

        // Log fields (LogModel, LogSearchModel)
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Account"] = "Account",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Store"] = "Store",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.LogType"] = "Type",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.LogLevel"] = "Level",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.OrderId"] = "Order ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.ProductId"] = "Product ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Sku"] = "SKU",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Message"] = "Message",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Details"] = "Details",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.CreatedOn"] = "Created on",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.CreatedFrom"] = "Created from",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.CreatedTo"] = "Created to",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.Account"] = "Account",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.LogType"] = "Type",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.LogLevel"] = "Level",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.OrderId"] = "Order ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.ProductId"] = "Product ID",
        ["Admin.MelveVo.Plugin.Marketplace.Otto.Log.Search.SearchText"] = "Search text",

        // Enum: OttoProductStatus (products grid, account product counts)
        [EnumKey<OttoProductStatus>("Pending")] = "Pending",
        [EnumKey<OttoProductStatus>("Submitted")] = "Submitted",
        [EnumKey<OttoProductStatus>("Accepted")] = "Accepted",
        [EnumKey<OttoProductStatus>("Online")] = "Online",
        [EnumKey<OttoProductStatus>("Restricted")] = "Restricted",
        [EnumKey<OttoProductStatus>("Rejected")] = "Rejected",
        [EnumKey<OttoProductStatus>("Removed")] = "Removed",
        [EnumKey<OttoProductStatus>("Error")] = "Error",
        [EnumKey<OttoProductStatus>("Abandoned")] = "Abandoned",
        [EnumKey<OttoProductStatus>("Skipped")] = "Skipped",
        [EnumKey<OttoProductStatus>("Timeout")] = "Timed out",

        // Enum: OttoLogType (log grid and filter)
        [EnumKey<OttoLogType>("Catalog")] = "Catalog",
        [EnumKey<OttoLogType>("Connection")] = "Connection",
        [EnumKey<OttoLogType>("Housekeeping")] = "Housekeeping",
        [EnumKey<OttoLogType>("ListingDelisted")] = "Listing delisted",
        [EnumKey<OttoLogType>("Order")] = "Order",
        [EnumKey<OttoLogType>("OrderImport")] = "Order import",
        [EnumKey<OttoLogType>("OrderStatus")] = "Order status",
        [EnumKey<OttoLogType>("Price")] = "Price",
        [EnumKey<OttoLogType>("PriceQuantity")] = "Price and quantity",
        [EnumKey<OttoLogType>("ProcessOrder")] = "Order processing",
        [EnumKey<OttoLogType>("Product")] = "Product",
        [EnumKey<OttoLogType>("Shipment")] = "Shipment",
        [EnumKey<OttoLogType>("Submission")] = "Submission",
        [EnumKey<OttoLogType>("Upload")] = "Upload",

        // Enum: OttoLogLevel (log grid and filter)
        [EnumKey<OttoLogLevel>("Information")] = "Information",
        [EnumKey<OttoLogLevel>("Info")] = "Information",
        [EnumKey<OttoLogLevel>("Success")] = "Success",
        [EnumKey<OttoLogLevel>("Warning")] = "Warning",
        [EnumKey<OttoLogLevel>("Error")] = "Error",

        // Enum: IntegrationLogMode (settings page)
        [EnumKey<IntegrationLogMode>("All")] = "Everything",
        [EnumKey<IntegrationLogMode>("WarningsAndErrors")] = "Warnings and errors",
        [EnumKey<IntegrationLogMode>("ErrorsOnly")] = "Errors only",

        // Enum: OttoShipmentStatus (order grid, filter and panel; the pairs are one status under two names)
        [EnumKey<OttoShipmentStatus>("None")] = "Not tracked",
        [EnumKey<OttoShipmentStatus>("Pending")] = "Waiting to be sent",
        [EnumKey<OttoShipmentStatus>("ReadyForShipment")] = "Waiting to be sent",
        [EnumKey<OttoShipmentStatus>("Ready")] = "Ready",
        [EnumKey<OttoShipmentStatus>("ConfirmationPending")] = "Confirmation pending",
        [EnumKey<OttoShipmentStatus>("PartiallyShipped")] = "Partially shipped",
        [EnumKey<OttoShipmentStatus>("Sent")] = "Sent",
        [EnumKey<OttoShipmentStatus>("Failed")] = "Failed (will be retried)",
        [EnumKey<OttoShipmentStatus>("ReconcileRequired")] = "Failed (will be retried)",
        [EnumKey<OttoShipmentStatus>("Abandoned")] = "Abandoned",
        [EnumKey<OttoShipmentStatus>("NotRequired")] = "Not required",
        [EnumKey<OttoShipmentStatus>("NotNeeded")] = "Not required",

        // Enum: OttoOrderImportStatus (order grid, filter and panel)
        [EnumKey<OttoOrderImportStatus>("NotImported")] = "Not imported",
        [EnumKey<OttoOrderImportStatus>("Imported")] = "Imported",
        [EnumKey<OttoOrderImportStatus>("Skipped")] = "Skipped",
        [EnumKey<OttoOrderImportStatus>("Failed")] = "Failed",

        // Enum: ListingMode, ProductKey, UnknownProductBehaviour (account page)
        [EnumKey<ListingMode>("Manual")] = "Manual (products added by hand)",
        [EnumKey<ListingMode>("Automatic")] = "Automatic (all products of the store)",
        [EnumKey<ProductKey>("Sku")] = "SKU",
        [EnumKey<ProductKey>("Gtin")] = "GTIN (EAN)",
        [EnumKey<ProductKey>("ManufacturerPartNumber")] = "Manufacturer part number",
        [EnumKey<ProductKey>("Id")] = "Product ID",
        [EnumKey<UnknownProductBehaviour>("CreateUnpublishedProduct")] = "Create an unpublished product",
        [EnumKey<UnknownProductBehaviour>("UseOneVirtualProduct")] = "Use one virtual product",
        [EnumKey<UnknownProductBehaviour>("SkipOrder")] = "Skip the order",
    };

    /// <summary>
    /// The host's resources the plug-in reads; added only where the host lacks them and never removed
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> _hostResources = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
    {
        // Log file and settings notifications (OttoMarketplaceController; the two errors: {0} error)
        ["Admin.Plugins.Saved"] = "The settings have been saved.",
        ["Admin.Common.TheLogFileHasBeenSuccessfullyCleared"] = "The log file has been cleared.",
        ["Admin.Common.AnErrorOccurredWhileClearingTheLogFile"] = "An error occurred while clearing the log file: {0}",
        ["Admin.Common.LogFileNotFound"] = "The log file was not found.",
        ["Admin.Common.AnErrorOccurredWhileGettingTheLogFile"] = "An error occurred while reading the log file: {0}",

        // Log pages (OttoLogController)
        ["Admin.Common.All"] = "All",
        ["Admin.Common.Deleted"] = "The item has been deleted.",

        // Account validation (AccountValidator)
        ["Admin.Common.WrongEmail"] = "Wrong e-mail address.",

        // Add products popup (AddProductSearchModel)
        ["Admin.Catalog.Products.List.SearchProductName"] = "Product name",
        ["Admin.Catalog.Products.List.SearchCategory"] = "Category",
    };

    #endregion

    #region Methods

    /// <summary>
    /// Adds the plug-in's resources (and the host resources it reads that are missing)
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public static Task InstallAsync() => UpdateAsync();

    /// <summary>
    /// Adds or updates the plug-in's resources and adds the host resources it reads that are missing
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public static async Task UpdateAsync()
    {
        // The class is static and has no constructor to receive services, so the localization
        // service is taken from the nopCommerce engine's container each time the method runs. This
        // works only once that container has been built.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        // _resources is typed as a read-only dictionary, so its entries are copied into a new
        // Dictionary to match the overload that takes a dictionary of key and text. The copy gets
        // the default, case-sensitive comparer. That is harmless here because the source keys are
        // already unique regardless of case. This write runs every time without a check, so a
        // plug-in text an administrator edited in the host is reset to the text listed above on
        // each install or update.
        await localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>(_resources));

        //a missing resource comes back empty or as its own key
        var missing = new Dictionary<string, string>();
        // The host keys are checked one at a time, each with its own awaited lookup, so the ten
        // keys cost ten calls to the service. Each key and text pair of the read-only dictionary
        // is deconstructed straight into the loop variables.
        foreach (var (key, text) in _hostResources)
        {
            // No language is passed, so the lookup is answered for the language the service uses
            // by default. A host text that exists in that language counts as present, even if
            // another language lacks it.
            var current = await localizationService.GetResourceAsync(key);
            // Worked case: if "Admin.Common.All" is stored as "All" or as any edited text, current
            // is neither empty nor the key, so nothing is queued and the host's text survives. If
            // the key is absent, current is "" or the key itself, possibly in a different casing,
            // which is why the compare ignores case; then the default "All" is queued. A stored
            // text that is literally equal to its own key is treated as missing and rewritten.
            if (string.IsNullOrEmpty(current) || string.Equals(current, key, StringComparison.InvariantCultureIgnoreCase))
                missing[key] = text;
        }

        // When every host key was found, missing stays empty and the second write is skipped, so
        // no call goes out with nothing to add. Unlike the first write, this one only carries keys
        // the loop judged missing, so host texts that are present are never overwritten.
        if (missing.Any())
            await localizationService.AddOrUpdateLocaleResourceAsync(missing);
    }

    /// <summary>
    /// Removes the plug-in's resources (the host's stay)
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public static async Task UnInstallAsync()
    {
        // Resolved from the engine's container for the same reason as in UpdateAsync, since the
        // static class cannot receive the service through a constructor.
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        // Only the keys of _resources are handed over, including the enum keys, and they are
        // materialized into a list for the service's list parameter. _hostResources is never
        // passed, so any host keys that UpdateAsync filled in remain after the plug-in is
        // uninstalled.
        await localizationService.DeleteLocaleResourcesAsync(_resources.Keys.ToList());
    }

    #endregion
}
