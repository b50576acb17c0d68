// Stand-in for nopCommerce's Nop.Core.Domain.Tax: TaxSettings and TaxDisplayType.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Tax;

/// <summary>
/// Tax settings
/// </summary>
public partial class TaxSettings : ISettings
{
    /// <summary>Gets or sets the tax display type</summary>
    public TaxDisplayType TaxDisplayType { get; set; }
}

/// <summary>
/// Represents the tax display type
/// </summary>
public enum TaxDisplayType
{
    /// <summary>Including tax</summary>
    IncludingTax = 0,

    /// <summary>Excluding tax</summary>
    ExcludingTax = 10
}
