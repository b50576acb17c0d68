// Stand-in for nopCommerce's Nop.Data.Extensions.FluentMigratorExtensions: Create.TableFor<T>() creates an entity's table with its
// mapped name and the column-typed properties (Id: identity primary key).
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data.Extensions;

/// <summary>
/// FluentMigrator extensions
/// </summary>
public static partial class FluentMigratorExtensions
{
    /// <summary>
    /// Creates the table of an entity
    /// </summary>
    /// <typeparam name="TEntity">Entity type</typeparam>
    /// <param name="expressionRoot">Root expression for a CREATE operation</param>
    /// <returns>The table builder (more columns may be added)</returns>
    public static ICreateTableWithColumnSyntax TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
    {
        return expressionRoot.TableFor(typeof(TEntity));
    }

    /// <summary>
    /// Creates the table of an entity type
    /// </summary>
    /// <param name="expressionRoot">Root expression for a CREATE operation</param>
    /// <param name="entityType">Entity type</param>
    /// <returns>The table builder (more columns may be added)</returns>
    public static ICreateTableWithColumnSyntax TableFor(this ICreateExpressionRoot expressionRoot, Type entityType)
    {
        var table = expressionRoot.Table(NopMappingSchema.GetTableName(entityType));

        foreach (var property in NopMappingSchema.GetColumnProperties(entityType))
        {
            var columnName = NopMappingSchema.GetColumnName(entityType, property.Name);
            if (property.Name == nameof(BaseEntity.Id))
            {
                table.WithColumn(columnName).AsInt32().PrimaryKey().Identity();
                continue;
            }

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var column = table.WithColumn(columnName);
            ICreateTableColumnOptionOrWithColumnSyntax typed = type switch
            {
                _ when type == typeof(string) => column.AsString(int.MaxValue),
                _ when type == typeof(bool) => column.AsBoolean(),
                _ when type == typeof(byte) => column.AsByte(),
                _ when type == typeof(short) => column.AsInt16(),
                _ when type == typeof(int) => column.AsInt32(),
                _ when type == typeof(long) => column.AsInt64(),
                _ when type == typeof(float) => column.AsFloat(),
                _ when type == typeof(double) => column.AsDouble(),
                _ when type == typeof(decimal) => column.AsDecimal(18, 4),
                _ when type == typeof(DateTime) => column.AsDateTime2(),
                _ when type == typeof(Guid) => column.AsGuid(),
                _ => throw new NotSupportedException($"The type {type} of {entityType.Name}.{property.Name} is not a column type.")
            };

            if (NopMappingSchema.IsNullable(property.PropertyType))
                typed.Nullable();
            else
                typed.NotNullable();
        }

        return table;
    }
}
