// Stand-in for nopCommerce's Nop.Services.Payments namespace: the plug-in imports it (OttoManager.CancellationAndPriceQuantity.cs and OttoManager.ShipmentRuns.cs) but calls nothing in it; this internal marker keeps the namespace present so the import compiles.
namespace Nop.Services.Payments;

/// <summary>
/// Marks the namespace the plug-in imports
/// </summary>
internal static class NamespaceDoc
{
}
