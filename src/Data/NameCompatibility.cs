using MelveVo.Plugin.Marketplace.Otto.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Marketplace.Otto.Data;

/// <summary>
/// Maps the plugin's entities to the table names the schema migration creates
/// </summary>
public class NameCompatibility : INameCompatibility
{
    /// <summary>
    /// Gets the table names of the entities
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(OttoAccount), SchemaMigration.AccountTableName },
        { typeof(OttoCategoryMap), SchemaMigration.CategoryMapTableName },
        { typeof(OttoProduct), SchemaMigration.ProductTableName },
        { typeof(OttoOrder), SchemaMigration.OrderTableName },
        { typeof(OttoOrderItem), SchemaMigration.OrderItemTableName },
        { typeof(OttoLog), SchemaMigration.LogTableName }
    };

    /// <summary>
    /// Gets the column names that differ from the property names (none)
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
