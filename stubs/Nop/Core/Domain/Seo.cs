// Stand-in for nopCommerce's Nop.Core.Domain.Seo.UrlRecord: an entity's search engine friendly name.
namespace Nop.Core.Domain.Seo;

/// <summary>
/// Represents a URL record (slug of an entity)
/// </summary>
public partial class UrlRecord : BaseEntity
{
    /// <summary>Gets or sets the entity identifier</summary>
    public int EntityId { get; set; }

    /// <summary>Gets or sets the entity name</summary>
    public string EntityName { get; set; }

    /// <summary>Gets or sets the slug</summary>
    public string Slug { get; set; }

    /// <summary>Gets or sets a value indicating whether the record is active</summary>
    public bool IsActive { get; set; }

    /// <summary>Gets or sets the language identifier (0 for all)</summary>
    public int LanguageId { get; set; }
}
