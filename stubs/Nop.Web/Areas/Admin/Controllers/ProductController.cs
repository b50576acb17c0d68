// Stand-in for nopCommerce's admin product pages: the product list, a minimal product edit page with its widget zone, and delete.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Messages;

namespace Nop.Web.Areas.Admin.Controllers;

/// <summary>
/// Products of the shop
/// </summary>
public class ProductController(IProductService productService, INotificationService notificationService) : BaseAdminController
{
    /// <summary>Shows the products</summary>
    public async Task<IActionResult> List()
        => View(await productService.SearchProductsAsync(showHidden: true));

    /// <summary>Shows one product with the widgets of the product edit page</summary>
    public async Task<IActionResult> Edit(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        if (product == null || product.Deleted)
            return RedirectToAction(nameof(List));

        return View(product);
    }

    /// <summary>Deletes a product</summary>
    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        var product = await productService.GetProductByIdAsync(id);
        if (product != null)
        {
            await productService.DeleteProductAsync(product);
            notificationService.SuccessNotification($"The product {product.Name} has been deleted.");
        }

        return RedirectToAction(nameof(List));
    }
}
