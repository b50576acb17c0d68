// Stand-in for nopCommerce's admin order pages: the order list, a minimal order edit page with its widget zone, adding a
// shipment with a tracking number, marking it shipped and cancelling the order.
using LinqToDB;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Orders of the shop
/// </summary>
public class OrderController(IRepository<Order> orderRepository, IOrderService orderService,
    IOrderProcessingService orderProcessingService, IShipmentService shipmentService,
    INotificationService notificationService) : BaseAdminController
{
    /// <summary>Shows the orders, newest first</summary>
    public async Task<IActionResult> List()
        => View(await orderRepository.Table.Where(order => !order.Deleted).OrderByDescending(order => order.Id).ToListAsync());

    /// <summary>Shows one order with its items, shipments and the widgets of the order edit page</summary>
    public async Task<IActionResult> Edit(int id)
    {
        // No permission check is made here; nopCommerce's order pages first check the admin's
        // order permission and build the page from a model factory rather than passing the entity
        // to the view.
        var order = await orderService.GetOrderByIdAsync(id);
        if (order == null || order.Deleted)
            return RedirectToAction(nameof(List));

        ViewBag.Items = await orderService.GetOrderItemsAsync(order.Id);
        ViewBag.Shipments = await shipmentService.GetShipmentsByOrderIdAsync(order.Id);

        return View(order);
    }

    /// <summary>Adds a shipment with the tracking number holding the order items not yet in a shipment</summary>
    [HttpPost]
    public async Task<IActionResult> AddShipment(int id, string trackingNumber)
    {
        var order = await orderService.GetOrderByIdAsync(id);
        if (order == null)
            return RedirectToAction(nameof(List));

        // Every remaining quantity of every item goes into the new shipment here; nopCommerce
        // takes the quantity to ship for each item from the form and leaves out items whose
        // product is not shipped.
        var inShipments = new Dictionary<int, int>();
        foreach (var shipment in await shipmentService.GetShipmentsByOrderIdAsync(order.Id))
            foreach (var item in await shipmentService.GetShipmentItemsByShipmentIdAsync(shipment.Id))
                inShipments[item.OrderItemId] = inShipments.GetValueOrDefault(item.OrderItemId) + item.Quantity;

        var items = (await orderService.GetOrderItemsAsync(order.Id))
            .Where(orderItem => orderItem.Quantity > inShipments.GetValueOrDefault(orderItem.Id))
            .Select(orderItem => new ShipmentItem { OrderItemId = orderItem.Id, Quantity = orderItem.Quantity - inShipments.GetValueOrDefault(orderItem.Id) })
            .ToList();
        if (!items.Any())
        {
            notificationService.ErrorNotification("Every item of the order is in a shipment already.");
            return RedirectToAction(nameof(Edit), new { id });
        }

        await shipmentService.InsertShipmentAsync(new Shipment
        {
            OrderId = order.Id,
            TrackingNumber = trackingNumber?.Trim(),
            CreatedOnUtc = DateTime.UtcNow
        }, items);
        notificationService.SuccessNotification("The shipment has been added.");

        return RedirectToAction(nameof(Edit), new { id });
    }

    /// <summary>Marks a shipment shipped</summary>
    [HttpPost]
    public async Task<IActionResult> Ship(int shipmentId)
    {
        var shipment = await shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment == null)
            return RedirectToAction(nameof(List));

        try
        {
            await orderProcessingService.ShipAsync(shipment, true);
            notificationService.SuccessNotification("The shipment has been marked shipped.");
        }
        catch (NopException exception)
        {
            notificationService.ErrorNotification(exception.Message);
        }

        return RedirectToAction(nameof(Edit), new { id = shipment.OrderId });
    }

    /// <summary>Cancels an order</summary>
    [HttpPost]
    public async Task<IActionResult> Cancel(int id)
    {
        var order = await orderService.GetOrderByIdAsync(id);
        if (order == null)
            return RedirectToAction(nameof(List));

        try
        {
            await orderProcessingService.CancelOrderAsync(order, true);
            notificationService.SuccessNotification("The order has been cancelled.");
        }
        catch (NopException exception)
        {
            notificationService.ErrorNotification(exception.Message);
        }

        return RedirectToAction(nameof(Edit), new { id });
    }
}
