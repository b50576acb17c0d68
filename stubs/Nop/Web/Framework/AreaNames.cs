// Stand-in for nopCommerce's Nop.Web.Framework.AreaNames: the MVC area names.
namespace Nop.Web.Framework;

/// <summary>
/// Represents the MVC area names
/// </summary>
public static partial class AreaNames
{
    /// <summary>The admin area</summary>
    public const string ADMIN = "Admin";
}
