using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Otto.Api;

/// <summary>
/// Model of a brand of the Otto Products API.
/// </summary>
public class Brand
{
    /// <summary>Gets or sets the brand id</summary>
    [JsonProperty("id")]
    public string? Id { get; set; }

    /// <summary>Gets or sets the brand name</summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>Gets or sets whether the brand can be used for new products</summary>
    [JsonProperty("usable")]
    public bool Usable { get; set; }
}

/// <summary>
/// Model of a page of brands.
/// </summary>
public class BrandList
{
    /// <summary>Gets or sets the brands</summary>
    [JsonProperty("brands")]
    public List<Brand>? Brands { get; set; }

    /// <summary>Gets or sets the links ("next" names the following page)</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}

/// <summary>
/// Model of a category group: its categories and the attributes they share.
/// </summary>
public class CategoryGroup
{
    /// <summary>Gets or sets the group name</summary>
    [JsonProperty("categoryGroup")]
    public string? Name { get; set; }

    /// <summary>Gets or sets the title</summary>
    [JsonProperty("title")]
    public string? Title { get; set; }

    /// <summary>Gets or sets the category names</summary>
    [JsonProperty("categories")]
    public List<string>? Categories { get; set; }

    /// <summary>Gets or sets the attribute definitions</summary>
    [JsonProperty("attributes")]
    public List<AttributeDefinition>? Attributes { get; set; }

    /// <summary>Gets or sets the attribute names the variations of a product may differ in</summary>
    [JsonProperty("variationThemes")]
    public List<string>? VariationThemes { get; set; }
}

/// <summary>
/// Model of a page of category groups.
/// </summary>
public class CategoryGroupList
{
    /// <summary>Gets or sets the category groups</summary>
    [JsonProperty("categoryGroups")]
    public List<CategoryGroup>? Groups { get; set; }

    /// <summary>Gets or sets the links ("next" names the following page)</summary>
    [JsonProperty("links")]
    public List<Link>? Links { get; set; }
}

/// <summary>
/// Model of the definition of an attribute of a category group.
/// </summary>
public class AttributeDefinition
{
    /// <summary>Gets or sets the attribute name</summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>Gets or sets the relevance, e.g. "REQUIRED", "HIGH", "LOW"</summary>
    [JsonProperty("relevance")]
    public string? Relevance { get; set; }

    /// <summary>Gets or sets the feature relevances, e.g. "PRODUCT_SELECTION"</summary>
    [JsonProperty("featureRelevance")]
    public List<string>? FeatureRelevance { get; set; }

    /// <summary>Gets or sets the unit</summary>
    [JsonProperty("unit")]
    public string? Unit { get; set; }

    /// <summary>Gets or sets whether the attribute takes several values</summary>
    [JsonProperty("multiValue")]
    public bool? MultiValue { get; set; }

    /// <summary>Gets or sets the allowed values</summary>
    [JsonProperty("allowedValues")]
    public List<string>? AllowedValues { get; set; }

    /// <summary>Gets or sets the recommended values</summary>
    [JsonProperty("recommendedValues")]
    public List<string>? RecommendedValues { get; set; }
}

/// <summary>
/// Model of a shipping profile of the partner.
/// </summary>
public class ShippingProfile
{
    /// <summary>Gets or sets the shipping profile id</summary>
    [JsonProperty("shippingProfileId")]
    public string? ShippingProfileId { get; set; }

    /// <summary>Gets or sets the shipping profile name</summary>
    [JsonProperty("shippingProfileName")]
    public string? ShippingProfileName { get; set; }

    /// <summary>Gets or sets the delivery type, e.g. "PARCEL"</summary>
    [JsonProperty("deliveryType")]
    public string? DeliveryType { get; set; }

    /// <summary>Gets or sets the default processing time in days</summary>
    [JsonProperty("defaultProcessingTime")]
    public int? DefaultProcessingTime { get; set; }

    /// <summary>Gets or sets the transport time in days</summary>
    [JsonProperty("transportTime")]
    public int? TransportTime { get; set; }
}

/// <summary>
/// Model of a page of shipping profiles.
/// </summary>
public class ShippingProfileList
{
    /// <summary>Gets or sets the shipping profiles</summary>
    [JsonProperty("results")]
    public List<ShippingProfile>? Results { get; set; }

    /// <summary>Gets or sets the links, a json object whose "next" value names the following page</summary>
    [JsonProperty("links")]
    public JToken? Links { get; set; }
}
