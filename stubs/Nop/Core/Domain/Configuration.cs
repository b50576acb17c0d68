// Stand-in for nopCommerce's Nop.Core.Domain.Configuration.Setting: one stored setting (classname.property).
namespace Nop.Core.Domain.Configuration;

/// <summary>
/// Represents a setting
/// </summary>
public partial class Setting : BaseEntity
{
    /// <summary>Gets or sets the name (classname.property, lower case)</summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the value</summary>
    public string Value { get; set; }

    /// <summary>Gets or sets the store identifier (0 for all stores)</summary>
    public int StoreId { get; set; }
}
