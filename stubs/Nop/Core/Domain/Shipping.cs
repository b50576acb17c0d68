// Stand-in for nopCommerce's Nop.Core.Domain.Shipping entities and enums: only the columns the plug-in and the stand-in services use.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Represents a shipment
/// </summary>
public partial class Shipment : BaseEntity
{
    /// <summary>Gets or sets the order identifier</summary>
    public int OrderId { get; set; }

    /// <summary>Gets or sets the tracking number</summary>
    public string TrackingNumber { get; set; }

    /// <summary>Gets or sets the date the shipment was sent (null while not shipped)</summary>
    public DateTime? ShippedDateUtc { get; set; }

    /// <summary>Gets or sets the delivery date</summary>
    public DateTime? DeliveryDateUtc { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }
}

/// <summary>
/// Represents a shipment item
/// </summary>
public partial class ShipmentItem : BaseEntity
{
    /// <summary>Gets or sets the shipment identifier</summary>
    public int ShipmentId { get; set; }

    /// <summary>Gets or sets the order item identifier</summary>
    public int OrderItemId { get; set; }

    /// <summary>Gets or sets the quantity</summary>
    public int Quantity { get; set; }
}

/// <summary>
/// Represents a shipping status
/// </summary>
public enum ShippingStatus
{
    /// <summary>Shipping not required</summary>
    ShippingNotRequired = 10,

    /// <summary>Not yet shipped</summary>
    NotYetShipped = 20,

    /// <summary>Partially shipped</summary>
    PartiallyShipped = 25,

    /// <summary>Shipped</summary>
    Shipped = 30,

    /// <summary>Delivered</summary>
    Delivered = 40
}
