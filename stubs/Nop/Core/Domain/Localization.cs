// Stand-in for nopCommerce's Nop.Core.Domain.Localization: Language and LocaleStringResource.
namespace Nop.Core.Domain.Localization;

/// <summary>
/// Represents a language
/// </summary>
public partial class Language : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the language culture (e.g. de-DE)</summary>
    public string LanguageCulture { get; set; }

    /// <summary>Gets or sets a value indicating whether the language is published</summary>
    public bool Published { get; set; }

    /// <summary>Gets or sets a value indicating whether the language is limited to some stores</summary>
    public bool LimitedToStores { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Represents a locale string resource
/// </summary>
public partial class LocaleStringResource : BaseEntity
{
    /// <summary>Gets or sets the language identifier</summary>
    public int LanguageId { get; set; }

    /// <summary>Gets or sets the resource name</summary>
    public string ResourceName { get; set; }

    /// <summary>Gets or sets the resource value</summary>
    public string ResourceValue { get; set; }
}
