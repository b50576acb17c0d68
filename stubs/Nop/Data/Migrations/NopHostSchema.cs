// Stand-in for nopCommerce's installation schema: creates the host's own tables (every Nop.Core.Domain entity) with TableFor,
// holding only the columns the plug-in and the stand-in use. Tables that exist are left as they are.
using FluentMigrator;
using Nop.Core;
using Nop.Data.Extensions;
using Nop.Data.Mapping;

namespace Nop.Data.Migrations;

/// <summary>
/// Creates the host's tables
/// </summary>
public static partial class NopHostSchema
{
    /// <summary>
    /// Gets the host's entity types (the entities of Nop.Core.Domain)
    /// </summary>
    public static IList<Type> HostEntityTypes => typeof(BaseEntity).Assembly.GetTypes()
        .Where(type => type.IsClass && !type.IsAbstract && typeof(BaseEntity).IsAssignableFrom(type)
            && type.Namespace?.StartsWith("Nop.Core.Domain", StringComparison.Ordinal) == true)
        .OrderBy(type => type.FullName, StringComparer.Ordinal)
        .ToList();

    /// <summary>
    /// Creates the host's tables that do not exist yet
    /// </summary>
    /// <param name="connectionString">SQLite connection string</param>
    public static Task CreateHostTablesAsync(string connectionString)
    {
        MigrationRunnerStandIn.Up(connectionString, new HostTablesMigration());

        return Task.CompletedTask;
    }

    /// <summary>
    /// The migration creating the host's tables (run without version tracking)
    /// </summary>
    private sealed class HostTablesMigration : Migration
    {
        public override void Up()
        {
            foreach (var type in HostEntityTypes)
            {
                if (!Schema.Table(NopMappingSchema.GetTableName(type)).Exists())
                    Create.TableFor(type);
            }
        }

        public override void Down()
        {
        }
    }
}
