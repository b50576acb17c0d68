using Newtonsoft.Json;

namespace MelveVo.Plugin.Marketplace.Otto.Api;

/// <summary>
/// Model of a hypermedia link of the Otto API.
/// </summary>
public class Link
{
    /// <summary>Gets or sets the relation, e.g. "self" or "next"</summary>
    [JsonProperty("rel")]
    public string? Rel { get; set; }

    /// <summary>Gets or sets the target address</summary>
    [JsonProperty("href")]
    public string? Href { get; set; }
}

/// <summary>
/// Model of the state of an asynchronous product update task (product, price and active status posts).
/// </summary>
public class ProductProcessProgress
{
    /// <summary>Gets or sets the state, e.g. "pending" or "done"</summary>
    [JsonProperty("state")]
    public string? State { get; set; }

    /// <summary>Gets or sets the date after which the task should be polled again</summary>
    [JsonProperty("pingAfter")]
    public string? PingAfter { get; set; }

    /// <summary>Gets or sets the number of succeeded variations</summary>
    [JsonProperty("succeeded")]
    public int? Succeeded { get; set; }

    /// <summary>Gets or sets the number of failed variations</summary>
    [JsonProperty("failed")]
    public int? Failed { get; set; }

    /// <summary>Gets or sets the number of unchanged variations</summary>
    [JsonProperty("unchanged")]
    public int? Unchanged { get; set; }

    /// <summary>Gets or sets the links ("self" names the task)</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}

/// <summary>
/// Model of the failed results of an update task.
/// </summary>
public class ProductProcessResult
{
    /// <summary>Gets or sets the per variation results</summary>
    [JsonProperty("results")]
    public List<ProductProcessTaskResult>? Results { get; set; }
}

/// <summary>
/// Model of the result of one variation within an update task.
/// </summary>
public class ProductProcessTaskResult
{
    /// <summary>Gets or sets the SKU of the variation</summary>
    [JsonProperty("variation")]
    public string? Variation { get; set; }

    /// <summary>Gets or sets the errors</summary>
    [JsonProperty("errors")]
    public List<ProductProcessTaskError>? Errors { get; set; }
}

/// <summary>
/// Model of an error of a variation within an update task.
/// </summary>
public class ProductProcessTaskError
{
    /// <summary>Gets or sets the error code</summary>
    [JsonProperty("code")]
    public string? Code { get; set; }

    /// <summary>Gets or sets the title</summary>
    [JsonProperty("title")]
    public string? Title { get; set; }

    /// <summary>Gets or sets the path within the product document</summary>
    [JsonProperty("jsonPath")]
    public string? JsonPath { get; set; }
}

/// <summary>
/// Model of a product variation of the Otto Products API.
/// </summary>
public class ProductVariation
{
    /// <summary>Gets or sets the reference grouping the variations of one product</summary>
    [JsonProperty("productReference")]
    public string? ProductReference { get; set; }

    /// <summary>Gets or sets the SKU</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the EAN</summary>
    [JsonProperty("ean")]
    public string? Ean { get; set; }

    /// <summary>Gets or sets the manufacturer part number</summary>
    [JsonProperty("mpn")]
    public string? Mpn { get; set; }

    /// <summary>Gets or sets the product description</summary>
    [JsonProperty("productDescription")]
    public ProductDescription? ProductDescription { get; set; }

    /// <summary>Gets or sets the media assets</summary>
    [JsonProperty("mediaAssets")]
    public List<MediaAsset>? MediaAssets { get; set; }

    /// <summary>Gets or sets the pricing</summary>
    [JsonProperty("pricing")]
    public Pricing? Pricing { get; set; }

    /// <summary>Gets or sets the compliance (product safety) data</summary>
    [JsonProperty("compliance")]
    public ProductCompliance? Compliance { get; set; }
}

/// <summary>
/// Model of a page of product variations.
/// </summary>
public class ProductVariationList
{
    /// <summary>Gets or sets the variations</summary>
    [JsonProperty("productVariations")]
    public List<ProductVariation>? ProductVariations { get; set; }

    /// <summary>Gets or sets the links ("next" names the following page)</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}

/// <summary>
/// Model of the description of a product variation.
/// </summary>
public class ProductDescription
{
    /// <summary>Gets or sets the Otto category</summary>
    [JsonProperty("category")]
    public string? Category { get; set; }

    /// <summary>Gets or sets the Otto brand id</summary>
    [JsonProperty("brandId")]
    public string? BrandId { get; set; }

    /// <summary>Gets or sets the product line (name)</summary>
    [JsonProperty("productLine")]
    public string? ProductLine { get; set; }

    /// <summary>Gets or sets the address of the product in the shop</summary>
    [JsonProperty("productUrl")]
    public string? ProductUrl { get; set; }

    /// <summary>Gets or sets the description</summary>
    [JsonProperty("description")]
    public string? Description { get; set; }

    /// <summary>Gets or sets the bullet points</summary>
    [JsonProperty("bulletPoints")]
    public List<string>? BulletPoints { get; set; }

    /// <summary>Gets or sets the attributes</summary>
    [JsonProperty("attributes")]
    public List<ProductAttribute>? Attributes { get; set; }
}

/// <summary>
/// Model of an attribute of a product variation.
/// </summary>
public class ProductAttribute
{
    /// <summary>Gets or sets the attribute name</summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>Gets or sets the values</summary>
    [JsonProperty("values")]
    public List<string>? Values { get; set; }

    /// <summary>Gets or sets whether the attribute is not defined by the category group</summary>
    [JsonProperty("additional")]
    public bool? Additional { get; set; }
}

/// <summary>
/// Model of a media asset (image) of a product variation.
/// </summary>
public class MediaAsset
{
    /// <summary>Gets or sets the asset type, e.g. "image"</summary>
    [JsonProperty("type")]
    public string? Type { get; set; }

    /// <summary>Gets or sets the public address of the asset</summary>
    [JsonProperty("location")]
    public string? Location { get; set; }
}

/// <summary>
/// Model of the pricing of a product variation.
/// </summary>
public class Pricing
{
    /// <summary>Gets or sets the selling price</summary>
    [JsonProperty("standardPrice")]
    public MonetaryAmount? StandardPrice { get; set; }

    /// <summary>Gets or sets the VAT code</summary>
    [JsonProperty("vat")]
    public string? Vat { get; set; }

    /// <summary>Gets or sets the manufacturer's suggested retail price</summary>
    [JsonProperty("msrp")]
    public MonetaryAmount? Msrp { get; set; }
}

/// <summary>
/// Model of an amount of money.
/// </summary>
public class MonetaryAmount
{
    /// <summary>Gets or sets the amount</summary>
    [JsonProperty("amount")]
    public decimal Amount { get; set; }

    /// <summary>Gets or sets the ISO-4217 currency code</summary>
    [JsonProperty("currency")]
    public string? Currency { get; set; }
}

/// <summary>
/// Model of the compliance data of a product variation.
/// </summary>
public class ProductCompliance
{
    /// <summary>Gets or sets the product safety data</summary>
    [JsonProperty("productSafety")]
    public ProductSafety? ProductSafety { get; set; }
}

/// <summary>
/// Model of the product safety data (GPSR) of a product variation.
/// </summary>
public class ProductSafety
{
    /// <summary>Gets or sets the responsible persons' addresses</summary>
    [JsonProperty("addresses")]
    public List<ProductSafetyAddress>? Addresses { get; set; }
}

/// <summary>
/// Model of the address of a person responsible for product safety.
/// </summary>
public class ProductSafetyAddress
{
    /// <summary>Gets or sets the name</summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>Gets or sets the postal address</summary>
    [JsonProperty("address")]
    public string? Address { get; set; }

    /// <summary>Gets or sets the region code</summary>
    [JsonProperty("regionCode")]
    public string? RegionCode { get; set; }

    /// <summary>Gets or sets the e-mail address</summary>
    [JsonProperty("email")]
    public string? Email { get; set; }

    /// <summary>Gets or sets the web address</summary>
    [JsonProperty("url")]
    public string? Url { get; set; }

    /// <summary>Gets or sets the phone number</summary>
    [JsonProperty("phone")]
    public string? Phone { get; set; }

    /// <summary>Gets or sets the roles, e.g. "DISTRIBUTOR"</summary>
    [JsonProperty("roles")]
    public List<string>? Roles { get; set; }
}

/// <summary>
/// Model of the price of one SKU for the price update.
/// </summary>
public class SkuPricing
{
    /// <summary>Gets or sets the SKU</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the selling price</summary>
    [JsonProperty("standardPrice")]
    public MonetaryAmount? StandardPrice { get; set; }
}

/// <summary>
/// Model of the request which activates or deactivates variations.
/// </summary>
public class ActiveStatusListRequest
{
    /// <summary>Gets or sets the active statuses</summary>
    [JsonProperty("status")]
    public List<ActiveStatus>? Status { get; set; }
}

/// <summary>
/// Model of the active status of one SKU.
/// </summary>
public class ActiveStatus
{
    /// <summary>Gets or sets the SKU</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets whether the variation is offered</summary>
    [JsonProperty("active")]
    public bool Active { get; set; }
}

/// <summary>
/// Model of the marketplace status of one SKU.
/// </summary>
public class MarketPlaceStatus
{
    /// <summary>Gets or sets the SKU</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the status, e.g. "PENDING", "ONLINE", "RESTRICTED", "REJECTED", "INACTIVE"</summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>Gets or sets the Otto article number (MOIN)</summary>
    [JsonProperty("moin")]
    public string? Moin { get; set; }

    /// <summary>Gets or sets the date of the last change</summary>
    [JsonProperty("lastModified")]
    public string? LastModified { get; set; }

    /// <summary>Gets or sets the links (the marketplace link names the product page)</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }

    /// <summary>Gets or sets the errors</summary>
    [JsonProperty("errors")]
    public List<MarketPlaceStatusMessage>? Errors { get; set; }

    /// <summary>Gets or sets the informational messages</summary>
    [JsonProperty("information")]
    public List<MarketPlaceStatusMessage>? Information { get; set; }
}

/// <summary>
/// Model of an error or information message of a marketplace status.
/// </summary>
public class MarketPlaceStatusMessage
{
    /// <summary>Gets or sets the code</summary>
    [JsonProperty("code")]
    public string? Code { get; set; }

    /// <summary>Gets or sets the title</summary>
    [JsonProperty("title")]
    public string? Title { get; set; }

    /// <summary>Gets or sets the reasons</summary>
    [JsonProperty("reasons")]
    public List<string>? Reasons { get; set; }

    /// <summary>Gets or sets the proposed solutions</summary>
    [JsonProperty("solutions")]
    public List<string>? Solutions { get; set; }
}

/// <summary>
/// Model of a page of marketplace statuses.
/// </summary>
public class MarketPlaceStatusList
{
    /// <summary>Gets or sets the statuses</summary>
    [JsonProperty("marketPlaceStatus")]
    public List<MarketPlaceStatus>? MarketPlaceStatus { get; set; }

    /// <summary>Gets or sets the links ("next" names the following page)</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}
