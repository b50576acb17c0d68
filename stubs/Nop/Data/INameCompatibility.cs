// Stand-in for nopCommerce's Nop.Data.Mapping.INameCompatibility: table and column names that differ
// from the entity's class and property names. The data layer looks up every implementation in the
// loaded assemblies.
namespace Nop.Data.Mapping;

/// <summary>
/// Backward compatibility of table naming
/// </summary>
public partial interface INameCompatibility
{
    /// <summary>Gets table name for mapping with the type</summary>
    Dictionary<Type, string> TableNames { get; }

    /// <summary>Gets column name for mapping with the entity's property and type</summary>
    Dictionary<(Type, string), string> ColumnName { get; }
}
