using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Otto.Api;

/// <summary>
/// Model of the multi-status error envelope, which the Otto API uses for all responses, both on
/// individual HTTP status codes and as list bodies together with results.
/// </summary>
public class ApiErrorEnvelope
{
    /// <summary>Gets or sets the errors, either an array or a single error object</summary>
    [JsonProperty("errors")]
    public JToken? Errors { get; set; }

    /// <summary>Gets or sets the warnings, either an array or a single warning object</summary>
    [JsonProperty("warnings")]
    public JToken? Warnings { get; set; }

    /// <summary>Materializes an errors or warnings json value into a list of error objects</summary>
    /// <param name="token">The json value</param>
    public static IList<ApiError> ReadErrors(JToken? token)
    {
        try
        {
            return token switch
            {
                JArray array => array.OfType<JObject>().Select(item => item.ToObject<ApiError>()!).Where(item => item != null).ToList(),
                JObject obj => [obj.ToObject<ApiError>()!],
                _ => []
            };
        }
        catch
        {
            return [];
        }
    }
}

/// <summary>
/// Single error or warning entry within the multi-status error envelope.
/// </summary>
public class ApiError
{
    /// <summary>Gets or sets the path of the failed element within the request</summary>
    [JsonProperty("path")]
    public string? Path { get; set; }

    /// <summary>Gets or sets the title</summary>
    [JsonProperty("title")]
    public string? Title { get; set; }

    /// <summary>Gets or sets the error code</summary>
    [JsonProperty("code")]
    public string? Code { get; set; }

    /// <summary>Gets or sets the detail info</summary>
    [JsonProperty("detail")]
    public string? Detail { get; set; }

    /// <summary>Gets or sets the path within the Otto product document</summary>
    [JsonProperty("jsonPath")]
    public string? JsonPath { get; set; }

    /// <summary>Gets or sets the log reference of an internal server error</summary>
    [JsonProperty("logref")]
    public string? Logref { get; set; }

    /// <summary>Gets or sets the message, used by the product and offer apis</summary>
    [JsonProperty("message")]
    public string? Message { get; set; }

    /// <summary>Gets or sets the field the validation error refers to</summary>
    [JsonProperty("field")]
    public string? Field { get; set; }

    /// <summary>Formats the error as single line info</summary>
    public string Format()
    {
        var text = string.Join(": ", new[] { Title, Detail ?? Message }.Where(part => !string.IsNullOrWhiteSpace(part)));
        var path = !string.IsNullOrWhiteSpace(JsonPath) ? JsonPath : Field;
        if (!string.IsNullOrWhiteSpace(path))
            text += $" ({path})";
        return text;
    }
}

/// <summary>
/// Model of the offer sku/quantity data of the Otto Offers API.
/// </summary>
public class AvailableQuantityRequest
{
    /// <summary>Gets or sets the SKU of the offer</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the quantity of the offer</summary>
    [JsonProperty("quantity")]
    public long Quantity { get; set; }
}

/// <summary>
/// Model of the multi-status response of the bulk available quantity update.
/// </summary>
public class UpdateQuantityMultiStatusResponse
{
    /// <summary>Gets or sets the per sku results</summary>
    [JsonProperty("results")]
    public List<AvailableQuantityResponse>? Results { get; set; }

    /// <summary>Gets or sets the response errors, if any</summary>
    [JsonProperty("errors")]
    public JToken? Errors { get; set; }
}

/// <summary>
/// Model of a single entry of the bulk available quantity update result.
/// </summary>
public class AvailableQuantityResponse
{
    /// <summary>Gets or sets the SKU the result refers to</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the processed quantity</summary>
    [JsonProperty("quantity")]
    public long? Quantity { get; set; }

    /// <summary>Gets or sets the last modified date</summary>
    [JsonProperty("lastModified")]
    public string? LastModified { get; set; }
}

/// <summary>
/// Model of the Otto Offers API errors.
/// </summary>
public class QuantityApiError
{
    /// <summary>Gets or sets the error code</summary>
    [JsonProperty("code")]
    public string? Code { get; set; }

    /// <summary>Gets or sets the title</summary>
    [JsonProperty("title")]
    public string? Title { get; set; }

    /// <summary>Gets or sets the detail info</summary>
    [JsonProperty("detail")]
    public string? Detail { get; set; }

    /// <summary>Gets or sets the path of the failed element within the request</summary>
    [JsonProperty("path")]
    public string? Path { get; set; }

    /// <summary>Gets or sets the log reference of an internal server error</summary>
    [JsonProperty("logref")]
    public string? Logref { get; set; }
}

/// <summary>
/// Model of the product delivery information data of the Otto Products API.
/// </summary>
public class ProductDeliveryInformationRequest
{
    /// <summary>Gets or sets the SKU</summary>
    [JsonProperty("sku")]
    public string? Sku { get; set; }

    /// <summary>Gets or sets the shipping profile</summary>
    [JsonProperty("shippingProfileId")]
    public string? ShippingProfileId { get; set; }

    /// <summary>Gets or sets the processing time</summary>
    [JsonProperty("processingTime")]
    public string? ProcessingTime { get; set; }
}

/// <summary>
/// Model of the multi-status response of the batch update of the product delivery information.
/// </summary>
public class ProductDeliveryInformationMultiStatusResponse
{
    /// <summary>Gets or sets the response message</summary>
    [JsonProperty("message")]
    public string? Message { get; set; }

    /// <summary>Gets or sets the per sku results</summary>
    [JsonProperty("results")]
    public List<ProductDeliveryInformationRequest>? Results { get; set; }

    /// <summary>Gets or sets the response errors, if any</summary>
    [JsonProperty("errors")]
    public JToken? Errors { get; set; }
}
