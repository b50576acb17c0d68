// Stand-in for nopCommerce's Nop.Services.Directory.CurrencyService: currencies from the Currency table; a rate is the currency's value of one unit of the exchange rate base, so amount * target.Rate / primary.Rate converts.
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

/// <summary>
/// Currency service
/// </summary>
public partial class CurrencyService : ICurrencyService
{
    #region Fields

    protected readonly CurrencySettings _currencySettings;
    protected readonly IRepository<Currency> _currencyRepository;

    #endregion

    #region Ctor

    public CurrencyService(CurrencySettings currencySettings,
        IRepository<Currency> currencyRepository)
    {
        _currencySettings = currencySettings;
        _currencyRepository = currencyRepository;
    }

    #endregion

    #region Methods

    /// <summary>Gets a currency by identifier, or null</summary>
    public virtual async Task<Currency> GetCurrencyByIdAsync(int currencyId)
    {
        return currencyId > 0 ? await _currencyRepository.GetByIdAsync(currencyId) : null;
    }

    /// <summary>Gets a currency by its ISO code (e.g. "EUR"), or null</summary>
    public virtual async Task<Currency> GetCurrencyByCodeAsync(string currencyCode)
    {
        if (string.IsNullOrWhiteSpace(currencyCode))
            return null;

        var code = currencyCode.Trim().ToUpperInvariant();

        return await _currencyRepository.Table
            .Where(currency => currency.CurrencyCode.ToUpper() == code)
            .OrderBy(currency => currency.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>Converts an amount in the primary store currency to the target currency</summary>
    public virtual async Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency)
    {
        ArgumentNullException.ThrowIfNull(targetCurrency);

        if (targetCurrency.Id == _currencySettings.PrimaryStoreCurrencyId)
            return amount;

        var primaryCurrency = await GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId)
            ?? throw new NopException("Primary store currency cannot be loaded");

        if (primaryCurrency.Rate == decimal.Zero)
            throw new NopException($"Exchange rate of the primary store currency '{primaryCurrency.CurrencyCode}' is not set");

        return amount * targetCurrency.Rate / primaryCurrency.Rate;
    }

    #endregion
}
