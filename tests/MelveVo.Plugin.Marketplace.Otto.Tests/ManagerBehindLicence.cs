/*
 * Declares the constructor of a test subclass of OttoManager, and nothing else. Everything the
 * tests call on it comes either from the base class or from partial parts declared next to the
 * tests, which wrap protected base methods. The constructor takes the services, settings,
 * repositories and plugin services the base needs and forwards them untouched. An instance
 * therefore runs the same code as the real manager, wired to the same dependencies.
 */
using System.Collections.Concurrent;
using MelveVo.Plugin.Marketplace.Otto.Services;
using MelveVo.Plugin.Marketplace.Otto.Domain;
using MelveVo.Plugin.Marketplace.Otto.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Marketplace.Otto.Tests;

/// <summary>
/// Test-only subclass of the manager: the per-account work just behind the licence check, which the
/// public runs reach only with a licence. Each test file adds what it calls in a partial part.
/// </summary>
public partial class ManagerBehindLicence : OttoManager
{
    /// <summary>
    /// Each argument goes to the base in the same position it has here, and the class neither
    /// stores nor checks anything itself. Any change to the base constructor's parameter list has
    /// to be mirrored in this list and in the forwarding call. The parameter types are all
    /// distinct, so a mismatch usually shows up as a compile error rather than as a silently
    /// swapped service. zendatraLogger and vsn are passed under their own names.
    /// </summary>
    public ManagerBehindLicence(AddressSettings addressSettings,
        CurrencySettings currencySettings,
        CustomerSettings customerSettings,
        FNSLogger zendatraLogger,
        IAddressService addressService,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        ICustomNumberFormatter customNumberFormatter,
        IEncryptionService encryptionService,
        IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService,
        ILanguageService languageService,
        ILogger logger,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IProductAttributeFormatter productAttributeFormatter,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        ISettingService settingService,
        IShipmentService shipmentService,
        IStoreMappingService storeMappingService,
        IStoreService storeService,
        TaxSettings taxSettings,
        OttoAccountService accountService,
        OttoCatalogService catalogService,
        OttoHttpClient ottoHttpClient,
        OttoLogService logService,
        OttoOrderService ottoOrderService,
        OttoProductBuilder productBuilder,
        OttoProductService ottoProductService,
        TestDataPlugin vsn)
        : base(addressSettings, currencySettings, customerSettings, zendatraLogger, addressService, countryService, currencyService, customerService, customNumberFormatter, encryptionService, eventPublisher, genericAttributeService, languageService, logger, orderProcessingService, orderService, productAttributeFormatter, productAttributeService, productService, productRepository, productAttributeCombinationRepository, settingService, shipmentService, storeMappingService, storeService, taxSettings, accountService, catalogService, ottoHttpClient, logService, ottoOrderService, productBuilder, ottoProductService, vsn)
    {
    }
}
