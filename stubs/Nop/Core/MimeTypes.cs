// Stand-in for nopCommerce's Nop.Core.MimeTypes: the MIME type names the plug-in uses.
namespace Nop.Core;

/// <summary>
/// Collection of MimeType constants for using to avoid typos
/// </summary>
public static partial class MimeTypes
{
    /// <summary>text/plain</summary>
    public const string TextPlain = "text/plain";
}
