using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.Otto.Domain;

/// <summary>
/// Represents the OTTO marketplace account settings.
/// </summary>
public class OttoAccount : BaseEntity
{
    /// <summary>
    /// Gets or sets the display name of the OTTO account.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the value indicating whether this account is active.
    /// </summary>
    public bool Active { get; set; }

    /// <summary>
    /// Gets or sets the store identifier this OTTO configuration belongs to.
    /// </summary>
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the display order.
    /// </summary>
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the Otto technical-user client identifier.
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>
    /// Gets or sets the Otto technical-user client secret.
    /// </summary>
    public string ClientSecret { get; set; }

    /// <summary>
    /// Gets or sets the OAuth scopes requested for the Otto API.
    /// </summary>
    public string Scopes { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the Otto API sandbox
    /// should be used instead of the live API.
    /// </summary>
    public bool UseSandbox { get; set; }

    /// <summary>
    /// Gets or sets the Otto partner identifier.
    /// </summary>
    public string PartnerId { get; set; }

    /// <summary>
    /// Gets or sets the partner name.
    /// </summary>
    public string PartnerName { get; set; }

    /// <summary>
    /// Gets or sets the Otto listing mode.
    /// </summary>
    public int ListingModeId { get; set; }

    /// <summary>
    /// Gets or sets the Otto product identification key.
    /// </summary>
    public int ProductKeyId { get; set; }

    /// <summary>
    /// Gets or sets the SKU prefix.
    /// </summary>
    public string SkuPrefix { get; set; }

    /// <summary>
    /// Gets or sets the email of the virtual Otto customer.
    /// </summary>
    public string VirtualCustomerEmail { get; set; }
    
    /// <summary>
    /// Gets or sets the default Otto category.
    /// </summary>
    public string DefaultCategory { get; set; }

    /// <summary>
    /// Gets or sets the default Otto brand identifier.
    /// </summary>
    public string DefaultBrandId { get; set; }

    /// <summary>
    /// Gets or sets the default Otto brand name.
    /// </summary>
    public string DefaultBrandName { get; set; }

    /// <summary>
    /// Gets or sets the brand mappings.
    /// </summary>
    public string BrandMapping { get; set; }

    /// <summary>
    /// Gets or sets the product attribute mappings.
    /// </summary>
    public string AttributeMapping { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the description is sent to Otto.
    /// </summary>
    public bool IncludeDescription { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether product images are sent to Otto.
    /// </summary>
    public bool IncludeImages { get; set; }

    /// <summary>
    /// Gets or sets the Otto delivery (shipping) profile identifier used for products.
    /// </summary>
    public string ShippingProfileId { get; set; }

    /// <summary>
    /// Gets or sets the delivery (shipping) profile name.
    /// </summary>
    public string ShippingProfileName { get; set; }

    /// <summary>
    /// Gets or sets the processing time of the merchant.
    /// </summary>
    public string ProcessingTime { get; set; }

    /// <summary>
    /// Gets or sets the name of the person responsible for product safety.
    /// </summary>
    public string ProductSafetyName { get; set; }

    /// <summary>
    /// Contact address for product safety.
    /// </summary>
    public string ProductSafetyAddress { get; set; }

    /// <summary>
    /// Contact e-mail address for product safety.
    /// </summary>
    public string ProductSafetyEmail { get; set; }

    /// <summary>
    /// Contact web address for product safety.
    /// </summary>
    public string ProductSafetyUrl { get; set; }

    /// <summary>
    /// Contact phone number for product safety.
    /// </summary>
    public string ProductSafetyPhone { get; set; }

    /// <summary>
    /// Gets or sets the last time the marketplace statuses of this account were checked.
    /// </summary>
    public DateTime? LastMarketplaceStatusUtc { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether prices are uploaded to Otto.
    /// </summary>
    public bool UploadPrices { get; set; }

    /// <summary>
    /// Gets or sets the price markup percent applied to Otto prices.
    /// </summary>
    public decimal PriceMarkupPercent { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether quantities are uploaded to Otto.
    /// </summary>
    public bool UploadQuantities { get; set; }
    /// <summary>
    /// Gets or sets the quantity kept back from Otto.
    /// </summary>
    public int QuantityReserve { get; set; }

    /// <summary>
    /// Gets or sets the maximum quantity sent to Otto.
    /// </summary>
    public int MaxQuantity { get; set; }

    /// <summary>
    /// Gets or sets the default quantity.
    /// </summary>
    public int DefaultQuantity { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether orders are imported from Otto.
    /// </summary>
    public bool ImportOrders { get; set; }

    /// <summary>
    /// Gets or sets the date orders are imported from.
    /// </summary>
    public DateTime? ImportOrdersFromUtc { get; set; }

    /// <summary>
    /// Gets or sets the last time the orders of this account were synchronized.
    /// </summary>
    public DateTime? LastOrdersSyncUtc { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether all Otto orders use one virtual customer.
    /// </summary>
    public bool UseOneCustomerForAllOrders { get; set; }

    /// <summary>
    /// Gets or sets the unknown product behaviour.
    /// </summary>
    public int UnknownProductBehaviourId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether orders are cancelled on OTTO.
    /// </summary>
    public bool CancelOnOtto { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether shipments are uploaded to Otto.
    /// </summary>
    public bool UploadShipments { get; set; }

    /// <summary>
    /// Gets or sets the default carrier.
    /// </summary>
    public string DefaultCarrier { get; set; }

    /// <summary>
    /// Gets or sets the carrier mappings.
    /// </summary>
    public string CarrierMapping { get; set; }
    /// <summary>
    /// Gets or sets the return carrier.
    /// </summary>
    public string ReturnCarrier { get; set; }

    /// <summary>
    /// Gets or sets the return address carrier identifier.
    /// </summary>
    public string ReturnAddressCarrierId { get; set; }

    /// <summary>
    /// Gets or sets the ship-from zip code.
    /// </summary>
    public string ShipFromZipCode { get; set; }

    /// <summary>
    /// Gets or sets the ship-from city.
    /// </summary>
    public string ShipFromCity { get; set; }

    /// <summary>
    /// Gets or sets the UTC creation date.
    /// </summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the UTC date of the last update.
    /// </summary>
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the listing mode.
    /// </summary>
    public ListingMode ListingMode
    {
        get => (ListingMode)ListingModeId;
        set => ListingModeId = (int)value;
    }

    /// <summary>
    /// Gets or sets the product identification key.
    /// </summary>
    public ProductKey ProductKey
    {
        get => (ProductKey)ProductKeyId;
        set => ProductKeyId = (int)value;
    }

    /// <summary>
    /// Gets or sets the unknown product behaviour.
    /// </summary>
    public UnknownProductBehaviour UnknownProductBehaviour
    {
        get => (UnknownProductBehaviour)UnknownProductBehaviourId;
        set => UnknownProductBehaviourId = (int)value;
    }
}
