// Stand-in for nopCommerce's Nop.Core.Domain.Orders entities and enums: only the columns the plug-in and the stand-in services use.
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;

namespace Nop.Core.Domain.Orders;

/// <summary>
/// Represents an order
/// </summary>
public partial class Order : BaseEntity
{
    /// <summary>Gets or sets the order GUID</summary>
    public Guid OrderGuid { get; set; }

    /// <summary>Gets or sets the store identifier</summary>
    public int StoreId { get; set; }

    /// <summary>Gets or sets the customer identifier</summary>
    public int CustomerId { get; set; }

    /// <summary>Gets or sets the billing address identifier</summary>
    public int BillingAddressId { get; set; }

    /// <summary>Gets or sets the shipping address identifier</summary>
    public int? ShippingAddressId { get; set; }

    /// <summary>Gets or sets a value indicating whether the customer picks up in store</summary>
    public bool PickupInStore { get; set; }

    /// <summary>Gets or sets the order status identifier</summary>
    public int OrderStatusId { get; set; }

    /// <summary>Gets or sets the shipping status identifier</summary>
    public int ShippingStatusId { get; set; }

    /// <summary>Gets or sets the payment status identifier</summary>
    public int PaymentStatusId { get; set; }

    /// <summary>Gets or sets the payment method system name</summary>
    public string PaymentMethodSystemName { get; set; }

    /// <summary>Gets or sets the customer currency code</summary>
    public string CustomerCurrencyCode { get; set; }

    /// <summary>Gets or sets the currency rate</summary>
    public decimal CurrencyRate { get; set; }

    /// <summary>Gets or sets the customer tax display type identifier</summary>
    public int CustomerTaxDisplayTypeId { get; set; }

    /// <summary>Gets or sets the VAT number</summary>
    public string VatNumber { get; set; }

    /// <summary>Gets or sets the order subtotal (incl. tax)</summary>
    public decimal OrderSubtotalInclTax { get; set; }

    /// <summary>Gets or sets the order subtotal (excl. tax)</summary>
    public decimal OrderSubtotalExclTax { get; set; }

    /// <summary>Gets or sets the order subtotal discount (incl. tax)</summary>
    public decimal OrderSubTotalDiscountInclTax { get; set; }

    /// <summary>Gets or sets the order subtotal discount (excl. tax)</summary>
    public decimal OrderSubTotalDiscountExclTax { get; set; }

    /// <summary>Gets or sets the order shipping (incl. tax)</summary>
    public decimal OrderShippingInclTax { get; set; }

    /// <summary>Gets or sets the order shipping (excl. tax)</summary>
    public decimal OrderShippingExclTax { get; set; }

    /// <summary>Gets or sets the payment method additional fee (incl. tax)</summary>
    public decimal PaymentMethodAdditionalFeeInclTax { get; set; }

    /// <summary>Gets or sets the payment method additional fee (excl. tax)</summary>
    public decimal PaymentMethodAdditionalFeeExclTax { get; set; }

    /// <summary>Gets or sets the tax rates</summary>
    public string TaxRates { get; set; }

    /// <summary>Gets or sets the order tax</summary>
    public decimal OrderTax { get; set; }

    /// <summary>Gets or sets the order discount</summary>
    public decimal OrderDiscount { get; set; }

    /// <summary>Gets or sets the order total</summary>
    public decimal OrderTotal { get; set; }

    /// <summary>Gets or sets the refunded amount</summary>
    public decimal RefundedAmount { get; set; }

    /// <summary>Gets or sets the checkout attribute description</summary>
    public string CheckoutAttributeDescription { get; set; }

    /// <summary>Gets or sets the checkout attributes (XML)</summary>
    public string CheckoutAttributesXml { get; set; }

    /// <summary>Gets or sets the customer language identifier</summary>
    public int CustomerLanguageId { get; set; }

    /// <summary>Gets or sets the affiliate identifier</summary>
    public int AffiliateId { get; set; }

    /// <summary>Gets or sets the customer IP address</summary>
    public string CustomerIp { get; set; }

    /// <summary>Gets or sets a value indicating whether storing of credit card number is allowed</summary>
    public bool AllowStoringCreditCardNumber { get; set; }

    /// <summary>Gets or sets the card type</summary>
    public string CardType { get; set; }

    /// <summary>Gets or sets the card name</summary>
    public string CardName { get; set; }

    /// <summary>Gets or sets the card number</summary>
    public string CardNumber { get; set; }

    /// <summary>Gets or sets the masked credit card number</summary>
    public string MaskedCreditCardNumber { get; set; }

    /// <summary>Gets or sets the card CVV2</summary>
    public string CardCvv2 { get; set; }

    /// <summary>Gets or sets the card expiration month</summary>
    public string CardExpirationMonth { get; set; }

    /// <summary>Gets or sets the card expiration year</summary>
    public string CardExpirationYear { get; set; }

    /// <summary>Gets or sets the paid date</summary>
    public DateTime? PaidDateUtc { get; set; }

    /// <summary>Gets or sets the shipping method</summary>
    public string ShippingMethod { get; set; }

    /// <summary>Gets or sets the shipping rate computation method system name</summary>
    public string ShippingRateComputationMethodSystemName { get; set; }

    /// <summary>Gets or sets the custom values (XML)</summary>
    public string CustomValuesXml { get; set; }

    /// <summary>Gets or sets a value indicating whether the order is deleted</summary>
    public bool Deleted { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>Gets or sets the custom order number</summary>
    public string CustomOrderNumber { get; set; }

    /// <summary>Gets or sets the order status</summary>
    public OrderStatus OrderStatus
    {
        get => (OrderStatus)OrderStatusId;
        set => OrderStatusId = (int)value;
    }

    /// <summary>Gets or sets the payment status</summary>
    public PaymentStatus PaymentStatus
    {
        get => (PaymentStatus)PaymentStatusId;
        set => PaymentStatusId = (int)value;
    }

    /// <summary>Gets or sets the shipping status</summary>
    public ShippingStatus ShippingStatus
    {
        get => (ShippingStatus)ShippingStatusId;
        set => ShippingStatusId = (int)value;
    }

    /// <summary>Gets or sets the customer tax display type</summary>
    public TaxDisplayType CustomerTaxDisplayType
    {
        get => (TaxDisplayType)CustomerTaxDisplayTypeId;
        set => CustomerTaxDisplayTypeId = (int)value;
    }
}

/// <summary>
/// Represents an order item
/// </summary>
public partial class OrderItem : BaseEntity
{
    /// <summary>Gets or sets the order item GUID</summary>
    public Guid OrderItemGuid { get; set; }

    /// <summary>Gets or sets the order identifier</summary>
    public int OrderId { get; set; }

    /// <summary>Gets or sets the product identifier</summary>
    public int ProductId { get; set; }

    /// <summary>Gets or sets the quantity</summary>
    public int Quantity { get; set; }

    /// <summary>Gets or sets the unit price (incl. tax)</summary>
    public decimal UnitPriceInclTax { get; set; }

    /// <summary>Gets or sets the unit price (excl. tax)</summary>
    public decimal UnitPriceExclTax { get; set; }

    /// <summary>Gets or sets the price (incl. tax)</summary>
    public decimal PriceInclTax { get; set; }

    /// <summary>Gets or sets the price (excl. tax)</summary>
    public decimal PriceExclTax { get; set; }

    /// <summary>Gets or sets the discount amount (incl. tax)</summary>
    public decimal DiscountAmountInclTax { get; set; }

    /// <summary>Gets or sets the discount amount (excl. tax)</summary>
    public decimal DiscountAmountExclTax { get; set; }

    /// <summary>Gets or sets the original cost of the product</summary>
    public decimal OriginalProductCost { get; set; }

    /// <summary>Gets or sets the attribute description</summary>
    public string AttributeDescription { get; set; }

    /// <summary>Gets or sets the attributes (XML)</summary>
    public string AttributesXml { get; set; }

    /// <summary>Gets or sets the download count</summary>
    public int DownloadCount { get; set; }

    /// <summary>Gets or sets a value indicating whether the download is activated</summary>
    public bool IsDownloadActivated { get; set; }

    /// <summary>Gets or sets the license download identifier</summary>
    public int? LicenseDownloadId { get; set; }

    /// <summary>Gets or sets the total weight of one item</summary>
    public decimal? ItemWeight { get; set; }

    /// <summary>Gets or sets the rental start date</summary>
    public DateTime? RentalStartDateUtc { get; set; }

    /// <summary>Gets or sets the rental end date</summary>
    public DateTime? RentalEndDateUtc { get; set; }
}

/// <summary>
/// Represents an order note
/// </summary>
public partial class OrderNote : BaseEntity
{
    /// <summary>Gets or sets the order identifier</summary>
    public int OrderId { get; set; }

    /// <summary>Gets or sets the note</summary>
    public string Note { get; set; }

    /// <summary>Gets or sets a value indicating whether the customer can see the note</summary>
    public bool DisplayToCustomer { get; set; }

    /// <summary>Gets or sets the date of creation</summary>
    public DateTime CreatedOnUtc { get; set; }
}

/// <summary>
/// Represents an order status
/// </summary>
public enum OrderStatus
{
    /// <summary>Pending</summary>
    Pending = 10,

    /// <summary>Processing</summary>
    Processing = 20,

    /// <summary>Complete</summary>
    Complete = 30,

    /// <summary>Cancelled</summary>
    Cancelled = 40
}
