// Stand-in for nopCommerce's Nop.Core.Domain.Directory: Currency, Country and CurrencySettings, with the columns the plug-in and the stand-in services use.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Directory;

/// <summary>
/// Represents a currency
/// </summary>
public partial class Currency : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the ISO currency code</summary>
    public string CurrencyCode { get; set; }

    /// <summary>Gets or sets the exchange rate against the primary exchange rate currency</summary>
    public decimal Rate { get; set; }

    /// <summary>Gets or sets a value indicating whether the currency is published</summary>
    public bool Published { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Represents a country
/// </summary>
public partial class Country : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the two letter ISO code</summary>
    public string TwoLetterIsoCode { get; set; }

    /// <summary>Gets or sets the three letter ISO code</summary>
    public string ThreeLetterIsoCode { get; set; }

    /// <summary>Gets or sets a value indicating whether the country is published</summary>
    public bool Published { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Currency settings
/// </summary>
public partial class CurrencySettings : ISettings
{
    /// <summary>Gets or sets the primary store currency identifier</summary>
    public int PrimaryStoreCurrencyId { get; set; }
}
