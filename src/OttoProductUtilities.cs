namespace MelveVo.Plugin.Marketplace.Otto;

/// <summary>
/// Represents helpers of the product rows
/// </summary>
public static class OttoProductUtilities
{
    /// <summary>
    /// The SKU prefix of the marker rows of skipped products. SKUs are trimmed when they are built,
    /// so no real SKU starts with a space; a control character would not do, since culture-aware
    /// comparisons ignore it
    /// </summary>
    public const string ErrorMarker = " SKIPPED:";
}
