// Stand-in for nopCommerce's Nop.Services.Attributes namespace: the plug-in imports it (OttoManager.AdminActions.cs) but calls nothing in it; this internal marker keeps the namespace present so the import compiles.
namespace Nop.Services.Attributes;

/// <summary>
/// Marks the namespace the plug-in imports
/// </summary>
internal static class NamespaceDoc
{
}
