namespace MelveVo.Plugin.Marketplace.Otto.Services;

/// <summary>
/// Amount conversions of imported OTTO orders
/// </summary>
public static class OttoAmountExtensions
{
    /// <summary>
    /// Converts an OTTO amount (EUR) into the primary store currency and rounds it to cents
    /// </summary>
    /// <param name="amount">Amount in EUR</param>
    /// <param name="currencyRate">Rate of EUR against the primary store currency</param>
    /// <returns>The amount in the primary store currency</returns>
    public static decimal Round(this decimal amount, decimal currencyRate)
        => Math.Round(currencyRate > 0 ? amount / currencyRate : amount, 2, MidpointRounding.AwayFromZero);
}
