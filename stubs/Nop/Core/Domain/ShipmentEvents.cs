// Stand-in for nopCommerce's shipment events in Nop.Core.Domain.Shipping: published when a shipment is sent or gets a tracking number.
namespace Nop.Core.Domain.Shipping;

/// <summary>
/// Shipment sent event
/// </summary>
public partial class ShipmentSentEvent
{
    /// <summary>Initializes the event</summary>
    /// <param name="shipment">Shipment</param>
    public ShipmentSentEvent(Shipment shipment)
    {
        Shipment = shipment;
    }

    /// <summary>Gets the shipment</summary>
    public Shipment Shipment { get; }
}

/// <summary>
/// Shipment tracking number set event
/// </summary>
public partial class ShipmentTrackingNumberSetEvent
{
    /// <summary>Initializes the event</summary>
    /// <param name="shipment">Shipment</param>
    public ShipmentTrackingNumberSetEvent(Shipment shipment)
    {
        Shipment = shipment;
    }

    /// <summary>Gets the shipment</summary>
    public Shipment Shipment { get; }
}
