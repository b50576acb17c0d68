// Stand-in registration of nopCommerce's shop services (Nop.Services.Catalog, Media, Seo, Tax, Directory, Stores, Shipping, Orders, Customers, Common) for the host: each implementation as scoped.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace Nop.Services;

/// <summary>
/// Registers the shop services of the nopCommerce stand-in
/// </summary>
public static class ShopServicesStandInExtensions
{
    /// <summary>
    /// Adds the shop services (catalog, media, SEO, tax, directory, stores, shipping, orders, customers, common) as scoped
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <returns>The service collection</returns>
    public static IServiceCollection AddNopShopServices(this IServiceCollection services)
    {
        //catalog
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<ICategoryService, CategoryService>();
        services.AddScoped<IProductAttributeService, ProductAttributeService>();
        services.AddScoped<IProductAttributeParser, ProductAttributeParser>();
        services.AddScoped<IProductAttributeFormatter, ProductAttributeFormatter>();
        services.AddScoped<ISpecificationAttributeService, SpecificationAttributeService>();
        services.AddScoped<IManufacturerService, ManufacturerService>();

        //media, SEO, tax
        services.AddScoped<IPictureService, PictureService>();
        services.AddScoped<IUrlRecordService, UrlRecordService>();
        services.AddScoped<ITaxService, TaxService>();

        //directory, stores
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<ICountryService, CountryService>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<IStoreMappingService, StoreMappingService>();

        //orders, shipping
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<IOrderProcessingService, OrderProcessingService>();
        services.AddScoped<ICustomNumberFormatter, CustomNumberFormatter>();
        services.AddScoped<IShipmentService, ShipmentService>();

        //customers, common
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IGenericAttributeService, GenericAttributeService>();
        services.AddScoped<IAddressService, AddressService>();

        return services;
    }
}
