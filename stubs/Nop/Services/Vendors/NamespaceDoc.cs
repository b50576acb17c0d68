// Stand-in for nopCommerce's Nop.Services.Vendors namespace: the plug-in imports it (OttoProductService.Lookups.cs) but calls nothing in it; this internal marker keeps the namespace present so the import compiles.
namespace Nop.Services.Vendors;

/// <summary>
/// Marks the namespace the plug-in imports
/// </summary>
internal static class NamespaceDoc
{
}
