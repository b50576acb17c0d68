// Stand-in for nopCommerce's Nop.Core.Domain.Stores: Store, StoreMapping and IStoreMappingSupported.
namespace Nop.Core.Domain.Stores;

/// <summary>
/// Represents a store
/// </summary>
public partial class Store : BaseEntity
{
    /// <summary>Gets or sets the name</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the store URL</summary>
    public string Url { get; set; }

    /// <summary>Gets or sets the default language identifier (0 when not set)</summary>
    public int DefaultLanguageId { get; set; }

    /// <summary>Gets or sets the display order</summary>
    public int DisplayOrder { get; set; }
}

/// <summary>
/// Represents an entity's assignment to a store (entities limited to stores)
/// </summary>
public partial class StoreMapping : BaseEntity
{
    /// <summary>Gets or sets the entity identifier</summary>
    public int EntityId { get; set; }

    /// <summary>Gets or sets the entity name</summary>
    public string EntityName { get; set; }

    /// <summary>Gets or sets the store identifier</summary>
    public int StoreId { get; set; }
}

/// <summary>
/// Represents an entity which may be limited to some stores
/// </summary>
public partial interface IStoreMappingSupported
{
    /// <summary>Gets or sets a value indicating whether the entity is limited to some stores</summary>
    bool LimitedToStores { get; set; }
}
