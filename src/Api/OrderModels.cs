using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Otto.Api;

/// <summary>
/// Model of the Otto order list data of the Otto Orders API (partner/orders).
/// </summary>
public class PartnerOrderList
{
    /// <summary>Gets or sets the orders</summary>
    [JsonProperty("resources")]
    public List<PartnerOrder>? Resources { get; set; }

    /// <summary>Gets or sets the paging links</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}

/// <summary>
/// Model of the Otto order data of the Otto Orders API (partner/orders).
/// </summary>
public class PartnerOrder
{
    /// <summary>Gets or sets the Otto order (sales order) id</summary>
    [JsonProperty("salesOrderId")]
    public string? SalesOrderId { get; set; }

    /// <summary>Gets or sets the order number shown to the customer</summary>
    [JsonProperty("orderNumber")]
    public string? OrderNumber { get; set; }

    /// <summary>Gets or sets the order date</summary>
    [JsonProperty("orderDate")]
    public string? OrderDate { get; set; }

    /// <summary>Gets or sets the last modified date</summary>
    [JsonProperty("lastModifiedDate")]
    public string? LastModifiedDate { get; set; }

    /// <summary>Gets or sets the last order lifecycle change info</summary>
    [JsonProperty("orderLifecycleInformation")]
    public OrderLifecycleInformation? OrderLifecycleInformation { get; set; }

    /// <summary>Gets or sets the payment info</summary>
    [JsonProperty("payment")]
    public Payment? Payment { get; set; }

    /// <summary>Gets or sets the delivery address</summary>
    [JsonProperty("deliveryAddress")]
    public OrderAddress? DeliveryAddress { get; set; }

    /// <summary>Gets or sets the invoice address</summary>
    [JsonProperty("invoiceAddress")]
    public OrderAddress? InvoiceAddress { get; set; }

    /// <summary>Gets or sets the initial delivery fees</summary>
    [JsonProperty("initialDeliveryFees")]
    public List<InitialDeliveryFee>? InitialDeliveryFees { get; set; }

    /// <summary>Gets or sets the initial discounts</summary>
    [JsonProperty("initialDiscounts")]
    public List<InitialDiscount>? InitialDiscounts { get; set; }

    /// <summary>Gets or sets the order positions</summary>
    [JsonProperty("positionItems")]
    public List<PositionItem>? PositionItems { get; set; }

    /// <summary>Gets or sets whether the order is a suspected fraud case</summary>
    [JsonProperty("suspectedFraudCase")]
    public bool? SuspectedFraudCase { get; set; }

    /// <summary>Gets or sets the HAL links</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}

/// <summary>
/// Model of the order lifecycle info data of an Otto order.
/// </summary>
public class OrderLifecycleInformation
{
    /// <summary>Gets or sets the last lifecycle change date</summary>
    [JsonProperty("lifecycleChangeDate")]
    public string? LifecycleChangeDate { get; set; }
}

/// <summary>
/// Model of the payment data of an Otto order.
/// </summary>
public class Payment
{
    /// <summary>Gets or sets the payment method</summary>
    [JsonProperty("paymentMethod")]
    public string? PaymentMethod { get; set; }
}

/// <summary>
/// Model of the address data of an Otto order.
/// </summary>
public class OrderAddress
{
    /// <summary>Gets or sets the salutation</summary>
    [JsonProperty("salutation")]
    public string? Salutation { get; set; }

    /// <summary>Gets or sets the first name</summary>
    [JsonProperty("firstName")]
    public string? FirstName { get; set; }

    /// <summary>Gets or sets the last name</summary>
    [JsonProperty("lastName")]
    public string? LastName { get; set; }

    /// <summary>Gets or sets the street</summary>
    [JsonProperty("street")]
    public string? Street { get; set; }

    /// <summary>Gets or sets the house number</summary>
    [JsonProperty("houseNumber")]
    public string? HouseNumber { get; set; }

    /// <summary>Gets or sets the address addition</summary>
    [JsonProperty("addition")]
    public string? Addition { get; set; }

    /// <summary>Gets or sets the zip code</summary>
    [JsonProperty("zipCode")]
    public string? ZipCode { get; set; }

    /// <summary>Gets or sets the city</summary>
    [JsonProperty("city")]
    public string? City { get; set; }

    /// <summary>Gets or sets the ISO 3166 country code</summary>
    [JsonProperty("countryCode")]
    public string? CountryCode { get; set; }

    /// <summary>Gets or sets the phone number</summary>
    [JsonProperty("phoneNumber")]
    public string? PhoneNumber { get; set; }

    /// <summary>Gets or sets the email address</summary>
    [JsonProperty("email")]
    public string? Email { get; set; }
}

/// <summary>
/// Model of the delivery fee data of an Otto order.
/// </summary>
public class InitialDeliveryFee
{
    /// <summary>Gets or sets the name</summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>Gets or sets the delivery fee amount</summary>
    [JsonProperty("deliveryFeeAmount")]
    public Amount? DeliveryFeeAmount { get; set; }

    /// <summary>Gets or sets the vat rate</summary>
    [JsonProperty("vatRate")]
    public decimal? VatRate { get; set; }

    /// <summary>Gets or sets the position item ids the fee applies to</summary>
    [JsonProperty("positionItemIds")]
    public List<string>? PositionItemIds { get; set; }
}

/// <summary>
/// Model of the discount data of an Otto order.
/// </summary>
public class InitialDiscount
{
    /// <summary>Gets or sets the discount (occasion) id</summary>
    [JsonProperty("discountId")]
    public string? DiscountId { get; set; }

    /// <summary>Gets or sets the discount (occasion) name</summary>
    [JsonProperty("discountName")]
    public string? DiscountName { get; set; }

    /// <summary>Gets or sets the name</summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>Gets or sets the discount amount</summary>
    [JsonProperty("discountAmount")]
    public Amount? DiscountAmount { get; set; }

    /// <summary>Gets or sets the vat rate</summary>
    [JsonProperty("vatRate")]
    public decimal? VatRate { get; set; }

    /// <summary>Gets or sets the position item ids the discount applies to</summary>
    [JsonProperty("positionItemIds")]
    public List<string>? PositionItemIds { get; set; }
}

/// <summary>
/// Model of the order position data of an Otto order.
/// </summary>
public class PositionItem
{
    /// <summary>Gets or sets the Otto identifier of the order position item</summary>
    [JsonProperty("positionItemId")]
    public string? PositionItemId { get; set; }

    /// <summary>Gets or sets the fulfillment status</summary>
    [JsonProperty("fulfillmentStatus")]
    public string? FulfillmentStatus { get; set; }

    /// <summary>Gets or sets the product</summary>
    [JsonProperty("product")]
    public OrderProduct? Product { get; set; }

    /// <summary>Gets or sets the item value gross price</summary>
    [JsonProperty("itemValueGrossPrice")]
    public Amount? ItemValueGrossPrice { get; set; }

    /// <summary>Gets or sets the reduced item value gross price</summary>
    [JsonProperty("itemValueReducedGrossPrice")]
    public Amount? ItemValueReducedGrossPrice { get; set; }

    /// <summary>Gets or sets the item value discount</summary>
    [JsonProperty("itemValueDiscount")]
    public Amount? ItemValueDiscount { get; set; }

    /// <summary>Gets or sets the expected delivery date</summary>
    [JsonProperty("expectedDeliveryDate")]
    public string? ExpectedDeliveryDate { get; set; }

    /// <summary>Gets or sets the processable date</summary>
    [JsonProperty("processableDate")]
    public string? ProcessableDate { get; set; }

    /// <summary>Gets or sets the sent date</summary>
    [JsonProperty("sentDate")]
    public string? SentDate { get; set; }

    /// <summary>Gets or sets the cancellation date</summary>
    [JsonProperty("cancellationDate")]
    public string? CancellationDate { get; set; }

    /// <summary>Gets or sets the cancellation reason</summary>
    [JsonProperty("cancellationReason")]
    public string? CancellationReason { get; set; }

    /// <summary>Gets or sets the date the customer returned the item</summary>
    [JsonProperty("returnedDate")]
    public string? ReturnedDate { get; set; }

    /// <summary>Gets or sets the tracking info</summary>
    [JsonProperty("trackingInfo")]
    public TrackingInfo? TrackingInfo { get; set; }

    /// <summary>Gets or sets the deal id</summary>
    [JsonProperty("dealId")]
    public string? DealId { get; set; }

    /// <summary>Gets or sets the deal name</summary>
    [JsonProperty("dealName")]
    public string? DealName { get; set; }

    /// <summary>Gets or sets whether old electrical and electronic equipment gets picked up</summary>
    [JsonProperty("weeePickup")]
    public bool? WeeePickup { get; set; }

    /// <summary>Gets or sets whether the marketplace has accepted the return</summary>
    [JsonProperty("returnAcceptedByMarketplace")]
    public bool? ReturnAcceptedByMarketplace { get; set; }
}

/// <summary>
/// Model of the order product data of an Otto order.
/// </summary>
public class OrderProduct
{
    /// <summary>Gets or sets the SKU</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the Otto article number</summary>
    [JsonProperty("articleNumber")]
    public string? ArticleNumber { get; set; }

    /// <summary>Gets or sets the EAN</summary>
    [JsonProperty("ean")]
    public string? Ean { get; set; }

    /// <summary>Gets or sets the title of the ordered product</summary>
    [JsonProperty("productTitle")]
    public string? ProductTitle { get; set; }

    /// <summary>Gets or sets the URL of the product in the Otto shop</summary>
    [JsonProperty("shopUrl")]
    public string? ShopUrl { get; set; }

    /// <summary>Gets or sets the vat rate</summary>
    [JsonProperty("vatRate")]
    public decimal? VatRate { get; set; }

    /// <summary>Gets or sets the product dimensions</summary>
    [JsonProperty("dimensions")]
    public List<Dimension>? Dimensions { get; set; }
}

/// <summary>
/// Model of the dimension (attribute) data of an Otto order product.
/// </summary>
public class Dimension
{
    /// <summary>Gets or sets the type key</summary>
    [JsonProperty("type")]
    public string? Type { get; set; }

    /// <summary>Gets or sets the display name</summary>
    [JsonProperty("displayName")]
    public string? DisplayName { get; set; }

    /// <summary>Gets or sets the value</summary>
    [JsonProperty("value")]
    public string? Value { get; set; }
}

/// <summary>
/// Model of the amount data of an Otto order.
/// </summary>
public class Amount
{
    /// <summary>Gets or sets the amount</summary>
    [JsonProperty("amount")]
    public decimal? Value { get; set; }

    /// <summary>Gets or sets the currency</summary>
    [JsonProperty("currency")]
    public string? Currency { get; set; }
}

/// <summary>
/// Model of the tracking info data of an Otto order position.
/// </summary>
public class TrackingInfo
{
    /// <summary>Gets or sets the carrier</summary>
    [JsonProperty("carrier")]
    public string? Carrier { get; set; }

    /// <summary>Gets or sets the carrier service code</summary>
    [JsonProperty("carrierServiceCode")]
    public string? CarrierServiceCode { get; set; }

    /// <summary>Gets or sets the tracking number</summary>
    [JsonProperty("trackingNumber")]
    public string? TrackingNumber { get; set; }
}
