// Stand-in for nopCommerce's Nop.Services.Catalog.IManufacturerService: the manufacturer look-ups the plug-in calls.
using Nop.Core.Domain.Catalog;

namespace Nop.Services.Catalog;

/// <summary>
/// Manufacturer service
/// </summary>
public partial interface IManufacturerService
{
    /// <summary>Gets a manufacturer by identifier, or null</summary>
    Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);

    /// <summary>Gets the manufacturer assignments of a product (of not deleted manufacturers)</summary>
    /// <param name="productId">Product identifier</param>
    /// <param name="showHidden">Whether to include unpublished manufacturers</param>
    Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
}
