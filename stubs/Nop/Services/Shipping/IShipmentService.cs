// Stand-in for nopCommerce's Nop.Services.Shipping.IShipmentService: the shipment look-ups the plug-in calls and the inserts the host's "add shipment" admin action needs.
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Shipping;

/// <summary>
/// Shipment service
/// </summary>
public partial interface IShipmentService
{
    /// <summary>Gets a shipment by identifier, or null</summary>
    Task<Shipment> GetShipmentByIdAsync(int shipmentId);

    /// <summary>Gets the shipments of an order</summary>
    Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId);

    /// <summary>Gets the items of a shipment</summary>
    Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId);

    /// <summary>
    /// Inserts a shipment with its items; publishes ShipmentTrackingNumberSetEvent when it has a tracking number
    /// </summary>
    /// <param name="shipment">Shipment</param>
    /// <param name="items">Items (their ShipmentId is set)</param>
    Task InsertShipmentAsync(Shipment shipment, IList<ShipmentItem> items);
}
