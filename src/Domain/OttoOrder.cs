using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents an OTTO order imported into the nopCommerce store.
/// </summary>
public class OttoOrder : BaseEntity
{
    /// <summary>
    /// Gets or sets the related OTTO account identifier.
    /// </summary>
    public int AccountId { get; set; }

    /// <summary>
    /// Gets or sets the store identifier the OTTO configuration belongs to.
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO sales order identifier.
    /// </summary>
    public string SalesOrderId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO order number.
    /// </summary>
    public string OrderNumber { get; set; }

    /// <summary>
    /// Gets or sets the corresponding nopCommerce order identifier.
    /// </summary>
    public int OrderId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO order status.
    /// </summary>
    public string OttoStatus { get; set; }

    /// <summary>
    /// Gets or sets the OTTO payment method.
    /// </summary>
    public string PaymentMethod { get; set; }

    /// <summary>
    /// Gets or sets the OTTO order date.
    /// </summary>
    public DateTime? OrderDateUtc { get; set; }

    /// <summary>
    /// Gets or sets the last modified date of the OTTO order.
    /// </summary>
    public DateTime? LastModifiedUtc { get; set; }

    /// <summary>
    /// Gets or sets the last check date.
    /// </summary>
    public DateTime? LastCheckedUtc { get; set; }

    /// <summary>
    /// Gets or sets the import status identifier.
    /// </summary>
    public int ImportStatusId { get; set; }

    /// <summary>
    /// Gets or sets the shipment status identifier.
    /// </summary>
    public int ShipmentStatusId { get; set; }

    /// <summary>
    /// Gets or sets the shipment attempts.
    /// </summary>
    public int ShipmentAttempts { get; set; }

    /// <summary>
    /// Gets or sets the next shipment attempt date.
    /// </summary>
    public DateTime? NextShipmentAttemptOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the last error.
    /// </summary>
    public string LastError { get; set; }

    /// <summary>
    /// Gets or sets the date order personal data were deleted.
    /// </summary>
    public DateTime? PiiDeletedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the creation date.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the update date.
    /// </summary>
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the import status.
    /// </summary>
    public OttoOrderImportStatus ImportStatus
    {
        get => (OttoOrderImportStatus)ImportStatusId;
        set => ImportStatusId = (int)value;
    }

    /// <summary>
    /// Gets or sets the shipment status.
    /// </summary>
    public OttoShipmentStatus ShipmentStatus
    {
        get => (OttoShipmentStatus)ShipmentStatusId;
        set => ShipmentStatusId = (int)value;
    }
}
