/*
 * Names and texts used when reading OTTO's JSON answers: the link relation of the otto.de product
 * page in a marketplace status, and the error texts written to a product row.
 */
namespace MelveVo.Plugin.Marketplace.Otto.Mapping;

/// <summary>
/// Represents constants for reading OTTO's JSON answers
/// </summary>
public static class OttoJsonDefaults
{
    /// <summary>
    /// The link relation ("rel") of the link to the product page on otto.de in a marketplace status
    /// </summary>
    public const string LinkRelMarketPlaceLink = "marketplace";

    /// <summary>
    /// The error written to an accepted row when OTTO no longer knows the article (404 or empty answer)
    /// </summary>
    public const string ErrorGone = "The article is no longer on OTTO Market (no marketplace status found).";

    /// <summary>
    /// The error returned when querying the marketplace status failed without an error text
    /// </summary>
    public const string ErrorQueryingStatus = "Querying the marketplace status failed.";

    /// <summary>
    /// The error written when OTTO answered with a success status but without a process id
    /// </summary>
    public const string ErrorMissingProcessIdWithStatus = "OTTO accepted the request but returned no process id.";
}
