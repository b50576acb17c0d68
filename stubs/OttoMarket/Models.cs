// Stand-in for the OTTO Market partner API: seed data and the JSON shapes of its answers (camelCase, nulls left out).
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace OttoMarket;

/// <summary>Seed data file (seed.json) loaded at start</summary>
public class Seed
{
    /// <summary>Key the access tokens are signed with (HS256)</summary>
    public string TokenSigningKey { get; set; }

    /// <summary>Lifetime of an access token in seconds</summary>
    public int TokenLifetimeSeconds { get; set; } = 1800;

    /// <summary>Partners with their client credentials</summary>
    public List<SeedPartner> Partners { get; set; } = [];

    /// <summary>Category groups with their attribute definitions</summary>
    public List<CategoryGroup> CategoryGroups { get; set; } = [];

    /// <summary>Brands</summary>
    public List<Brand> Brands { get; set; } = [];

    /// <summary>Shipping profiles (shared by all partners)</summary>
    public List<ShippingProfile> ShippingProfiles { get; set; } = [];

    /// <summary>Addresses of the customers of test orders</summary>
    public List<OrderAddress> TestCustomers { get; set; } = [];
}

/// <summary>Partner with its client credentials</summary>
public class SeedPartner
{
    /// <summary>OAuth client id</summary>
    public string ClientId { get; set; }

    /// <summary>OAuth client secret</summary>
    public string ClientSecret { get; set; }

    /// <summary>Partner id (token claim partner_id)</summary>
    public string PartnerId { get; set; }

    /// <summary>Partner name (token claim partner_name)</summary>
    public string PartnerName { get; set; }

    /// <summary>Scopes the partner may request</summary>
    public List<string> Scopes { get; set; } = [];
}

/// <summary>Category group: its categories and the attributes they share</summary>
public class CategoryGroup
{
    /// <summary>Group name</summary>
    [JsonPropertyName("categoryGroup")]
    public string Name { get; set; }

    /// <summary>Title</summary>
    public string Title { get; set; }

    /// <summary>Category names</summary>
    public List<string> Categories { get; set; } = [];

    /// <summary>Attribute definitions</summary>
    public List<AttributeDefinition> Attributes { get; set; } = [];

    /// <summary>Attribute names the variations of a product may differ in</summary>
    public List<string> VariationThemes { get; set; } = [];
}

/// <summary>Definition of an attribute of a category group</summary>
public class AttributeDefinition
{
    /// <summary>Attribute name</summary>
    public string Name { get; set; }

    /// <summary>Relevance: REQUIRED, HIGH or LOW</summary>
    public string Relevance { get; set; }

    /// <summary>Feature relevances</summary>
    public List<string> FeatureRelevance { get; set; }

    /// <summary>Unit</summary>
    public string Unit { get; set; }

    /// <summary>Whether several values are allowed</summary>
    public bool? MultiValue { get; set; }

    /// <summary>Allowed values; none means free text</summary>
    public List<string> AllowedValues { get; set; }

    /// <summary>Recommended values</summary>
    public List<string> RecommendedValues { get; set; }
}

/// <summary>Brand</summary>
public class Brand
{
    /// <summary>Brand id</summary>
    public string Id { get; set; }

    /// <summary>Brand name</summary>
    public string Name { get; set; }

    /// <summary>Whether new products may use the brand</summary>
    public bool Usable { get; set; }
}

/// <summary>Shipping profile</summary>
public class ShippingProfile
{
    /// <summary>Profile id</summary>
    public string ShippingProfileId { get; set; }

    /// <summary>Profile name</summary>
    public string ShippingProfileName { get; set; }

    /// <summary>Delivery type</summary>
    public string DeliveryType { get; set; }

    /// <summary>Default processing time in days</summary>
    public int? DefaultProcessingTime { get; set; }

    /// <summary>Transport time in days</summary>
    public int? TransportTime { get; set; }
}

/// <summary>Hypermedia link</summary>
public record Link(string Rel, string Href);

/// <summary>Error entry of the error envelope {errors:[...]}</summary>
public class ApiError
{
    /// <summary>Path of the failed element in the request</summary>
    public string Path { get; set; }

    /// <summary>Title</summary>
    public string Title { get; set; }

    /// <summary>Code</summary>
    public string Code { get; set; }

    /// <summary>Detail</summary>
    public string Detail { get; set; }
}

/// <summary>Error of a variation in an update task</summary>
public record TaskError(string Code, string Title, string JsonPath);

/// <summary>Error or information message of a marketplace status</summary>
public class StatusMessage
{
    /// <summary>Code</summary>
    public string Code { get; set; }

    /// <summary>Title</summary>
    public string Title { get; set; }

    /// <summary>Reasons</summary>
    public List<string> Reasons { get; set; }

    /// <summary>Proposed solutions</summary>
    public List<string> Solutions { get; set; }
}

/// <summary>Stored product variation of a partner with its marketplace state</summary>
public class Variation
{
    /// <summary>SKU</summary>
    public string Sku { get; set; }

    /// <summary>Variation as last accepted (or as first posted while never accepted)</summary>
    public JsonObject Data { get; set; }

    /// <summary>Whether an accepted version exists</summary>
    public bool Valid { get; set; }

    /// <summary>Marketplace status: PENDING, ONLINE, INACTIVE, REJECTED</summary>
    public string Status { get; set; } = "PENDING";

    /// <summary>Whether the partner offers the variation</summary>
    public bool Active { get; set; } = true;

    /// <summary>OTTO article number, given on the first acceptance</summary>
    public string Moin { get; set; }

    /// <summary>Last change of the marketplace status</summary>
    public DateTime LastModified { get; set; }

    /// <summary>Errors of the last refused version</summary>
    public List<StatusMessage> Errors { get; set; } = [];

    /// <summary>Available quantity</summary>
    public long Quantity { get; set; }

    /// <summary>Shipping profile of the delivery information</summary>
    public string ShippingProfileId { get; set; }

    /// <summary>Processing time of the delivery information (ISO 8601 duration)</summary>
    public string ProcessingTime { get; set; }
}

/// <summary>Asynchronous update task of a product, price or active-status post</summary>
public class UpdateTask
{
    /// <summary>Process id</summary>
    public string Id { get; set; }

    /// <summary>Creation time</summary>
    public DateTime CreatedUtc { get; set; }

    /// <summary>Whether the task is done</summary>
    public bool Done { get; set; }

    /// <summary>Errors per refused SKU</summary>
    public Dictionary<string, List<TaskError>> Failures { get; set; } = [];

    /// <summary>Number of accepted changes</summary>
    public int Succeeded { get; set; }

    /// <summary>Number of entries that changed nothing</summary>
    public int Unchanged { get; set; }

    /// <summary>Checks the entries against the state at completion, applies the accepted ones and fills the counts</summary>
    [JsonIgnore]
    public Action<UpdateTask> Apply { get; set; }
}

/// <summary>Order of a partner (OTTO Orders API shape)</summary>
public class Order
{
    /// <summary>Internal sequence, the order of creation</summary>
    [JsonIgnore] public long Seq { get; set; }

    /// <summary>Order date as date</summary>
    [JsonIgnore] public DateTime OrderDateUtc { get; set; }

    /// <summary>Last change as date</summary>
    [JsonIgnore] public DateTime LastModifiedUtc { get; set; }

    /// <summary>Sales order id</summary>
    public string SalesOrderId { get; set; }

    /// <summary>Order number</summary>
    public string OrderNumber { get; set; }

    /// <summary>Order date</summary>
    public string OrderDate { get; set; }

    /// <summary>Last change</summary>
    public string LastModifiedDate { get; set; }

    /// <summary>Last lifecycle change</summary>
    public JsonObject OrderLifecycleInformation { get; set; }

    /// <summary>Payment</summary>
    public JsonObject Payment { get; set; }

    /// <summary>Delivery address</summary>
    public OrderAddress DeliveryAddress { get; set; }

    /// <summary>Invoice address</summary>
    public OrderAddress InvoiceAddress { get; set; }

    /// <summary>Delivery fees</summary>
    public List<DeliveryFee> InitialDeliveryFees { get; set; } = [];

    /// <summary>Position items, one per unit</summary>
    public List<PositionItem> PositionItems { get; set; } = [];

    /// <summary>Links</summary>
    public List<Link> Links { get; set; } = [];
}

/// <summary>Address of an order</summary>
public class OrderAddress
{
    /// <summary>Salutation</summary>
    public string Salutation { get; set; }
    /// <summary>First name</summary>
    public string FirstName { get; set; }
    /// <summary>Last name</summary>
    public string LastName { get; set; }
    /// <summary>Street</summary>
    public string Street { get; set; }
    /// <summary>House number</summary>
    public string HouseNumber { get; set; }
    /// <summary>Addition</summary>
    public string Addition { get; set; }
    /// <summary>Zip code</summary>
    public string ZipCode { get; set; }
    /// <summary>City</summary>
    public string City { get; set; }
    /// <summary>ISO 3166-1 alpha-3 country code</summary>
    public string CountryCode { get; set; }
    /// <summary>Phone number</summary>
    public string PhoneNumber { get; set; }
    /// <summary>E-mail address</summary>
    public string Email { get; set; }
}

/// <summary>Amount of money</summary>
public record Money([property: System.Text.Json.Serialization.JsonPropertyName("amount")] decimal Value, string Currency);

/// <summary>Delivery fee of an order</summary>
public record DeliveryFee(string Name, Money DeliveryFeeAmount, decimal VatRate, List<string> PositionItemIds);

/// <summary>Position item (one unit) of an order</summary>
public class PositionItem
{
    /// <summary>Position item id</summary>
    public string PositionItemId { get; set; }
    /// <summary>Fulfillment status</summary>
    public string FulfillmentStatus { get; set; }
    /// <summary>Ordered product</summary>
    public JsonObject Product { get; set; }
    /// <summary>Gross price</summary>
    public Money ItemValueGrossPrice { get; set; }
    /// <summary>Reduced gross price</summary>
    public Money ItemValueReducedGrossPrice { get; set; }
    /// <summary>Expected delivery date</summary>
    public string ExpectedDeliveryDate { get; set; }
    /// <summary>Processable date</summary>
    public string ProcessableDate { get; set; }
    /// <summary>Sent date</summary>
    public string SentDate { get; set; }
    /// <summary>Cancellation date</summary>
    public string CancellationDate { get; set; }
    /// <summary>Tracking info of the shipment</summary>
    public JsonObject TrackingInfo { get; set; }
}

/// <summary>Registered shipment</summary>
public class Shipment
{
    /// <summary>Shipment id</summary>
    public string ShipmentId { get; set; }
    /// <summary>Creation date</summary>
    public string CreationDate { get; set; }
    /// <summary>Carrier and tracking number</summary>
    public JsonNode TrackingKey { get; set; }
    /// <summary>Ship date</summary>
    public string ShipDate { get; set; }
    /// <summary>Ship-from address</summary>
    public JsonNode ShipFromAddress { get; set; }
    /// <summary>Shipped position items</summary>
    public JsonNode PositionItems { get; set; }
}
