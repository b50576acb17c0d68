// Stand-in for nopCommerce's data connection (Nop.Data.DataProviders): one linq2db connection to the SQLite database per DI scope.
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>
/// Represents a linq2db data connection to the SQLite database (Microsoft.Data.Sqlite)
/// </summary>
public partial class NopDataConnection : DataConnection
{
    /// <summary>
    /// Opens a connection with the entity mapping
    /// </summary>
    /// <param name="connectionString">SQLite connection string (e.g. "Data Source=nop.db")</param>
    public NopDataConnection(string connectionString)
        : base(CreateOptions(connectionString))
    {
    }

    /// <summary>
    /// Creates the linq2db options for a connection string
    /// </summary>
    /// <param name="connectionString">SQLite connection string</param>
    public static DataOptions CreateOptions(string connectionString)
    {
        return new DataOptions()
            .UseSQLite(connectionString, SQLiteProvider.Microsoft)
            .UseMappingSchema(NopMappingSchema.MappingSchema);
    }
}
