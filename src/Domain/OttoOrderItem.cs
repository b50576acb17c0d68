using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents an OTTO order item.
/// </summary>
public class OttoOrderItem : BaseEntity
{
    /// <summary>
    /// Gets or sets the local OTTO order identifier.
    /// </summary>
    public int OttoOrderId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO position item identifier.
    /// </summary>
    public string PositionItemId { get; set; }

    /// <summary>
    /// Gets or sets the corresponding nopCommerce order item identifier.
    /// </summary>
    public int OrderItemId { get; set; }

    /// <summary>
    /// Gets or sets the SKU.
    /// </summary>
    public string Sku { get; set; }
    
    /// <summary>
    /// Gets or sets the EAN.
    /// </summary>
    public string Ean { get; set; }

    /// <summary>
    /// Gets or sets the OTTO fulfillment status.
    /// </summary>
    public string FulfillmentStatus { get; set; }

    /// <summary>
    /// Gets or sets the shipment identifier.
    /// </summary>
    public int ShipmentId { get; set; }

    /// <summary>
    /// Gets or sets the OTTO shipment identifier.
    /// </summary>
    public string OttoShipmentId { get; set; }

    /// <summary>
    /// Gets or sets the shipment date.
    /// </summary>
    public DateTime? SentOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the cancellation date.
    /// </summary>
    public DateTime? CancelledOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the cancellation sent date.
    /// </summary>
    public DateTime? CancellationSentUtc { get; set; }

    /// <summary>
    /// Gets or sets the gross price of the order item.
    /// </summary>
    public decimal GrossPrice { get; set; }
}
