// Stand-in for nopCommerce's Nop.Services.Directory.ICountryService: the country look-up the plug-in calls.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Directory;

/// <summary>
/// Country service
/// </summary>
public partial interface ICountryService
{
    /// <summary>Gets a country by its three-letter ISO code (e.g. "DEU"), or null</summary>
    Task<Country> GetCountryByThreeLetterIsoCodeAsync(string threeLetterIsoCode);
}
