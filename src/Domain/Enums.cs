/*
 * The plug-in's enumerations. Entities keep the numbers in their *Id columns, so the numbers are
 * part of the stored data: OttoProductService and its partials compare StatusId with 10, 30, 80
 * and the listed/sellable sets {30,40,50,60}/{30,40,50}. Admin search forms use 0 for "all", so
 * values that can be searched for start above 0. Where the code names one state two ways, the
 * second name is an alias of the first (same number), so both names select the same rows.
 */
namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents the state of a product variation on OTTO Market
/// </summary>
public enum OttoProductStatus
{
    /// <summary>Waiting to be submitted</summary>
    Pending = 10,

    /// <summary>Submitted; the update task of OTTO is not finished yet</summary>
    Submitted = 20,

    /// <summary>Accepted by OTTO</summary>
    Accepted = 30,

    /// <summary>Online on otto.de</summary>
    Online = 40,

    /// <summary>Listed, but restricted by OTTO</summary>
    Restricted = 50,

    /// <summary>Rejected by OTTO</summary>
    Rejected = 60,

    /// <summary>Removed from OTTO Market</summary>
    Removed = 70,

    /// <summary>Failed; retried after NextAttemptOnUtc</summary>
    Error = 80,

    /// <summary>Given up after the maximum number of attempts</summary>
    Abandoned = 90,

    /// <summary>Not eligible for OTTO; not submitted</summary>
    Skipped = 100,

    /// <summary>The update task expired before its result was read</summary>
    Timeout = 110
}

/// <summary>
/// Represents the area a log entry belongs to
/// </summary>
public enum OttoLogType
{
    /// <summary>Product data</summary>
    Product = 10,

    /// <summary>Product submissions</summary>
    Submission = 20,

    /// <summary>Product uploads</summary>
    Upload = 30,

    /// <summary>Prices</summary>
    Price = 40,

    /// <summary>Price and stock synchronization</summary>
    PriceQuantity = 50,

    /// <summary>Listings taken off OTTO</summary>
    ListingDelisted = 60,

    /// <summary>Catalog data (brands, categories, shipping profiles)</summary>
    Catalog = 70,

    /// <summary>Orders</summary>
    Order = 80,

    /// <summary>Order import</summary>
    OrderImport = 90,

    /// <summary>Order status</summary>
    OrderStatus = 100,

    /// <summary>Processing of imported orders</summary>
    ProcessOrder = 110,

    /// <summary>Shipments</summary>
    Shipment = 120,

    /// <summary>Connection to OTTO</summary>
    Connection = 130,

    /// <summary>Clean-up jobs</summary>
    Housekeeping = 140
}

/// <summary>
/// Represents the severity of a log entry (ordered: Information and Success are below Warning,
/// Warning is below Error)
/// </summary>
public enum OttoLogLevel
{
    /// <summary>Information</summary>
    Information = 10,

    /// <summary>Information (the same level as <see cref="Information"/>)</summary>
    Info = Information,

    /// <summary>Success</summary>
    Success = 20,

    /// <summary>Warning</summary>
    Warning = 30,

    /// <summary>Error</summary>
    Error = 40
}

/// <summary>
/// Represents which log entries are stored
/// </summary>
public enum IntegrationLogMode
{
    /// <summary>All entries</summary>
    All = 10,

    /// <summary>Warnings and errors</summary>
    WarningsAndErrors = 20,

    /// <summary>Errors only</summary>
    ErrorsOnly = 30
}

/// <summary>
/// Represents the state of the shipment notifications of an OTTO order
/// </summary>
public enum OttoShipmentStatus
{
    /// <summary>Not tracked</summary>
    None = 0,

    /// <summary>A shipment is queued to be sent to OTTO</summary>
    Pending = 10,

    /// <summary>A shipment is queued to be sent to OTTO (the same state as <see cref="Pending"/>)</summary>
    ReadyForShipment = Pending,

    /// <summary>Shipments were sent; open positions wait for further shipments of the shop</summary>
    Ready = 20,

    /// <summary>Imported; not all positions are sent yet</summary>
    PartiallyShipped = 30,

    /// <summary>OTTO reports every position sent, not every one was confirmed by the plug-in</summary>
    ConfirmationPending = 40,

    /// <summary>All positions are sent</summary>
    Sent = 50,

    /// <summary>Sending failed; retried after NextShipmentAttemptOnUtc</summary>
    Failed = 60,

    /// <summary>Sending failed; retried after NextShipmentAttemptOnUtc (the same state as <see cref="Failed"/>)</summary>
    ReconcileRequired = Failed,

    /// <summary>Given up after the maximum number of attempts</summary>
    Abandoned = 70,

    /// <summary>No shipment needs to be sent (order cancelled, deleted or gone)</summary>
    NotRequired = 80,

    /// <summary>No shipment needs to be sent (the same state as <see cref="NotRequired"/>)</summary>
    NotNeeded = NotRequired
}

/// <summary>
/// Represents the import state of an OTTO order
/// </summary>
public enum OttoOrderImportStatus
{
    /// <summary>Imported as a shop order</summary>
    Imported = 20,

    /// <summary>Skipped on purpose</summary>
    Skipped = 30,

    /// <summary>Not imported, e.g. a product was not found (the same state as <see cref="Skipped"/>)</summary>
    NotImported = Skipped,

    /// <summary>The import failed</summary>
    Failed = 40
}

/// <summary>
/// Represents how products get onto OTTO
/// </summary>
public enum ListingMode
{
    /// <summary>Products are added by hand</summary>
    Manual = 10,

    /// <summary>Eligible products are added automatically</summary>
    Automatic = 20
}

/// <summary>
/// Represents the product field that identifies a product on OTTO
/// </summary>
public enum ProductKey
{
    /// <summary>SKU</summary>
    Sku = 10,

    /// <summary>GTIN</summary>
    Gtin = 20,

    /// <summary>Manufacturer part number</summary>
    ManufacturerPartNumber = 30,

    /// <summary>Product identifier</summary>
    Id = 40
}

/// <summary>
/// Represents what the order import does with an order position whose product is unknown
/// </summary>
public enum UnknownProductBehaviour
{
    /// <summary>Create an unpublished product</summary>
    CreateUnpublishedProduct = 10,

    /// <summary>Use one virtual product for all unknown positions</summary>
    UseOneVirtualProduct = 20,

    /// <summary>Skip the order</summary>
    SkipOrder = 30
}
