// Stand-in for nopCommerce's Nop.Services.Directory.CountryService: countries from the Country table.
using LinqToDB;
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Country service
/// </summary>
public partial class CountryService : ICountryService
{
    #region Fields

    protected readonly IRepository<Country> _countryRepository;

    #endregion

    #region Ctor

    public CountryService(IRepository<Country> countryRepository)
    {
        _countryRepository = countryRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a country by its three-letter ISO code (e.g. "DEU"), or null</summary>
    public virtual async Task<Country> GetCountryByThreeLetterIsoCodeAsync(string threeLetterIsoCode)
    {
        if (string.IsNullOrWhiteSpace(threeLetterIsoCode))
            return null;

        var code = threeLetterIsoCode.Trim().ToUpperInvariant();

        return await _countryRepository.Table
            .Where(country => country.ThreeLetterIsoCode.ToUpper() == code)
            .OrderBy(country => country.Id)
            .FirstOrDefaultAsync();
    }

    #endregion
}
