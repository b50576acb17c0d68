// Stand-in for nopCommerce's Nop.Services.Shipping.Date namespace: the plug-in imports it (OttoManager.OrderImportSupport.cs) but calls nothing in it; this internal marker keeps the namespace present so the import compiles.
namespace Nop.Services.Shipping.Date;

/// <summary>
/// Marks the namespace the plug-in imports
/// </summary>
internal static class NamespaceDoc
{
}
