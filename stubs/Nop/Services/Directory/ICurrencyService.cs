// Stand-in for nopCommerce's Nop.Services.Directory.ICurrencyService: currency look-ups and conversion from the primary store currency.
using Nop.Core.Domain.Directory;

namespace Nop.Services.Directory;

/// <summary>
/// Currency service
/// </summary>
public partial interface ICurrencyService
{
    /// <summary>Gets a currency by identifier, or null</summary>
    Task<Currency> GetCurrencyByIdAsync(int currencyId);

    /// <summary>Gets a currency by its ISO code (e.g. "EUR"), or null</summary>
    Task<Currency> GetCurrencyByCodeAsync(string currencyCode);

    /// <summary>Converts an amount in the primary store currency to the target currency</summary>
    Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency);
}
