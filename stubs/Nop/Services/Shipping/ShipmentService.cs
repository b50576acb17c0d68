// Stand-in for nopCommerce's Nop.Services.Shipping.ShipmentService: IShipmentService over the Shipment tables.
using LinqToDB;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Events;

namespace Nop.Services.Shipping;

/// <summary>
/// Shipment service
/// </summary>
public partial class ShipmentService : IShipmentService
{
    #region Fields

    protected readonly IEventPublisher _eventPublisher;
    protected readonly IRepository<Shipment> _shipmentRepository;
    protected readonly IRepository<ShipmentItem> _shipmentItemRepository;

    #endregion

    #region Ctor

    public ShipmentService(IEventPublisher eventPublisher,
        IRepository<Shipment> shipmentRepository,
        IRepository<ShipmentItem> shipmentItemRepository)
    {
        _eventPublisher = eventPublisher;
        _shipmentRepository = shipmentRepository;
        _shipmentItemRepository = shipmentItemRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a shipment by identifier, or null</summary>
    public virtual async Task<Shipment> GetShipmentByIdAsync(int shipmentId)
    {
        return shipmentId > 0 ? await _shipmentRepository.GetByIdAsync(shipmentId) : null;
    }

    /// <summary>Gets the shipments of an order</summary>
    public virtual async Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId)
    {
        if (orderId <= 0)
            return new List<Shipment>();

        return await _shipmentRepository.Table
            .Where(shipment => shipment.OrderId == orderId)
            .OrderBy(shipment => shipment.CreatedOnUtc)
            .ThenBy(shipment => shipment.Id)
            .ToListAsync();
    }

    /// <summary>Gets the items of a shipment</summary>
    public virtual async Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId)
    {
        if (shipmentId <= 0)
            return new List<ShipmentItem>();

        return await _shipmentItemRepository.Table
            .Where(item => item.ShipmentId == shipmentId)
            .OrderBy(item => item.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Inserts a shipment with its items; publishes ShipmentTrackingNumberSetEvent when it has a tracking number
    /// </summary>
    public virtual async Task InsertShipmentAsync(Shipment shipment, IList<ShipmentItem> items)
    {
        ArgumentNullException.ThrowIfNull(shipment);

        await _shipmentRepository.InsertAsync(shipment);

        // Each item gets the inserted shipment's Id and is stored in this same call, and a null
        // list inserts none; nopCommerce's own InsertShipmentAsync takes only the shipment, and
        // its items are inserted by a separate call.
        foreach (var item in items ?? new List<ShipmentItem>())
        {
            item.ShipmentId = shipment.Id;
            await _shipmentItemRepository.InsertAsync(item);
        }

        if (!string.IsNullOrWhiteSpace(shipment.TrackingNumber))
            await _eventPublisher.PublishAsync(new ShipmentTrackingNumberSetEvent(shipment));
    }

    #endregion
}
