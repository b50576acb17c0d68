using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Response model
/// </summary>
public class OttoResponse<TResult>
{
    #region Properties

    /// <summary>
    /// Gets or sets whether is success
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Gets or sets status code of response
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets HTTP method of the request
    /// </summary>
    public string Method { get; set; }

    /// <summary>
    /// Gets or sets request URL
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// Gets or sets request body (JSON)
    /// </summary>
    public string RequestBody { get; set; }

    /// <summary>
    /// Gets or sets response body (raw JSON string)
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Gets or sets deserialized response data
    /// </summary>
    public TResult Data { get; set; }

    /// <summary>
    /// Gets or sets transport / parsing error description when the request failed
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// Gets or sets the HTTP <c>Retry-After</c> header value
    /// </summary>
    public string RetryAfter { get; set; }

    /// <summary>
    /// Gets or sets the duration of the HTTP round-trip, in milliseconds
    /// </summary>
    public int DurationMs { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Formats the response as a readable single log-row string: request line, request body,
    /// status line (status, duration, retry-after), response body, and any transport error.
    /// Empty parts are skipped.
    /// </summary>
    public string FormatDetails()
    {
        var sb = new StringBuilder();

        sb.AppendLine($"{Method} {Url}");

        if (!string.IsNullOrEmpty(RequestBody))
            sb.AppendLine(PrettyPrint(RequestBody));

        sb.AppendLine();

        sb.AppendLine(StatusCode > 0
            ? $"{StatusCode} | {DurationMs} ms{(string.IsNullOrEmpty(RetryAfter) ? string.Empty : $" | Retry-After: {RetryAfter}")}"
            : "Request failed");

        if (!string.IsNullOrEmpty(Body))
            sb.AppendLine(PrettyPrint(Body));

        if (!string.IsNullOrEmpty(Error))
        {
            sb.AppendLine();
            sb.AppendLine($"Error: {Error}");
        }

        return OttoLogService.Truncate(sb.ToString().TrimEnd(), OttoDefaults.MaxLoggedBodyLength);
    }

    /// <summary>
    /// Re-serializes a JSON string with indentation for easier reading in the log.
    /// Returns the original string unchanged if it is not valid JSON.
    /// </summary>
    private static string PrettyPrint(string json)
    {
        try
        {
            return JsonConvert.DeserializeObject<JToken>(json, OttoHttpClient.SerializerSettings)?
                .ToString(Formatting.Indented) ?? json;
        }
        catch
        {
            return json;
        }
    }

    #endregion
}
