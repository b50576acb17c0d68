// Stand-in for nopCommerce's Nop.Services.Payments namespace: the plug-in imports it (OttoManager.6.cs and OttoManager.12.cs) but calls nothing in it; this internal marker keeps the namespace present so the import compiles.
namespace Nop.Services.Payments;

/// <summary>
/// Marks the namespace the plug-in imports
/// </summary>
internal static class NamespaceDoc
{
}
