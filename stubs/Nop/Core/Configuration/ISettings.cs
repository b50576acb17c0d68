// Stand-in for nopCommerce's Nop.Core.Configuration.ISettings: the marker of settings classes.
namespace Nop.Core.Configuration;

/// <summary>
/// Marks a settings class, loaded from and saved to the Setting table
/// </summary>
public partial interface ISettings
{
}
