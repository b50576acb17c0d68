// Stand-in for nopCommerce's Nop.Services.Catalog.ManufacturerService: IManufacturerService over the Manufacturer tables.
using LinqToDB;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Manufacturer service
/// </summary>
public partial class ManufacturerService : IManufacturerService
{
    #region Fields

    protected readonly IRepository<Manufacturer> _manufacturerRepository;
    protected readonly IRepository<ProductManufacturer> _productManufacturerRepository;

    #endregion

    #region Ctor

    public ManufacturerService(IRepository<Manufacturer> manufacturerRepository,
        IRepository<ProductManufacturer> productManufacturerRepository)
    {
        _manufacturerRepository = manufacturerRepository;
        _productManufacturerRepository = productManufacturerRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a manufacturer by identifier, or null</summary>
    public virtual async Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId)
    {
        return manufacturerId > 0 ? await _manufacturerRepository.GetByIdAsync(manufacturerId) : null;
    }

    /// <summary>Gets the manufacturer assignments of a product (of not deleted manufacturers)</summary>
    public virtual async Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false)
    {
        if (productId <= 0)
            return new List<ProductManufacturer>();

        // With showHidden false only Published is checked here, unlike nopCommerce, which also
        // filters the manufacturers by store mapping and customer roles.
        var query = from productManufacturer in _productManufacturerRepository.Table
                    join manufacturer in _manufacturerRepository.Table on productManufacturer.ManufacturerId equals manufacturer.Id
                    where productManufacturer.ProductId == productId && !manufacturer.Deleted && (showHidden || manufacturer.Published)
                    orderby productManufacturer.DisplayOrder, productManufacturer.Id
                    select productManufacturer;

        return await query.ToListAsync();
    }

    #endregion
}
