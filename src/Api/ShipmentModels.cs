using Newtonsoft.Json;

namespace MelveVo.Plugin.Marketplace.Otto.Api;

/// <summary>
/// Model of the request which confirms the shipment of position items.
/// </summary>
public class CreateShipmentRequest
{
    /// <summary>Gets or sets the carrier and tracking number of the parcel</summary>
    [JsonProperty("trackingKey")]
    public TrackingKey? TrackingKey { get; set; }

    /// <summary>Gets or sets the shipping date (ISO 8601, UTC)</summary>
    [JsonProperty("shipDate")]
    public string? ShipDate { get; set; }

    /// <summary>Gets or sets the address the parcel is shipped from</summary>
    [JsonProperty("shipFromAddress")]
    public ShipFromAddress? ShipFromAddress { get; set; }

    /// <summary>Gets or sets the shipped position items</summary>
    [JsonProperty("positionItems")]
    public List<ShipmentPositionItem>? PositionItems { get; set; }
}

/// <summary>
/// Model of the carrier and tracking number of a parcel.
/// </summary>
public class TrackingKey
{
    /// <summary>Gets or sets the carrier, e.g. "DHL"</summary>
    [JsonProperty("carrier")]
    public string? Carrier { get; set; }

    /// <summary>Gets or sets the tracking number</summary>
    [JsonProperty("trackingNumber")]
    public string? TrackingNumber { get; set; }
}

/// <summary>
/// Model of the carrier and tracking number of the return parcel.
/// </summary>
public class ReturnTrackingKey : TrackingKey
{
}

/// <summary>
/// Model of the address a parcel is shipped from.
/// </summary>
public class ShipFromAddress
{
    /// <summary>Gets or sets the city</summary>
    [JsonProperty("city")]
    public string? City { get; set; }

    /// <summary>Gets or sets the ISO-3166-1 country code</summary>
    [JsonProperty("countryCode")]
    public string? CountryCode { get; set; }

    /// <summary>Gets or sets the zip code</summary>
    [JsonProperty("zipCode")]
    public string? ZipCode { get; set; }
}

/// <summary>
/// Model of a position item within a shipment.
/// </summary>
public class ShipmentPositionItem
{
    /// <summary>Gets or sets the position item id</summary>
    [JsonProperty("positionItemId")]
    public string? PositionItemId { get; set; }

    /// <summary>Gets or sets the sales order id</summary>
    [JsonProperty("salesOrderId")]
    public string? SalesOrderId { get; set; }

    /// <summary>Gets or sets the return parcel's carrier and tracking number</summary>
    [JsonProperty("returnTrackingKey")]
    public ReturnTrackingKey? ReturnTrackingKey { get; set; }

    /// <summary>Gets or sets the carrier id of the return address</summary>
    [JsonProperty("returnAddressCarrierId")]
    public string? ReturnAddressCarrierId { get; set; }
}

/// <summary>
/// Model of the response naming a shipment (created or found by tracking number).
/// </summary>
public class ShipmentResponse
{
    /// <summary>Gets or sets the shipment id</summary>
    [JsonProperty("shipmentId")]
    public string? ShipmentId { get; set; }
}
