// Stand-in for nopCommerce's migration manager (Nop.Data.Migrations): runs an assembly's FluentMigrator migrations against SQLite,
// as the host does when it installs or uninstalls a plug-in.
using System.Reflection;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Data.Migrations;

/// <summary>
/// Runs migrations with FluentMigrator against the SQLite database
/// </summary>
public static partial class MigrationRunnerStandIn
{
    /// <summary>
    /// Builds a FluentMigrator runner for the connection string, scanning the assembly for migrations
    /// </summary>
    /// <param name="connectionString">SQLite connection string</param>
    /// <param name="assembly">Assembly with the migrations</param>
    /// <param name="action">What to do with the runner</param>
    private static void Run(string connectionString, Assembly assembly, Action<IMigrationRunner> action)
    {
        using var provider = new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner
                .AddSQLite()
                .WithGlobalConnectionString(connectionString)
                .ScanIn(assembly).For.Migrations())
            .BuildServiceProvider(false);

        using var scope = provider.CreateScope();
        action(scope.ServiceProvider.GetRequiredService<IMigrationRunner>());
    }

    /// <summary>
    /// Applies every migration of the assembly not applied yet (plug-in install)
    /// </summary>
    /// <param name="connectionString">SQLite connection string</param>
    /// <param name="assembly">Assembly with the migrations</param>
    public static void MigrateUp(string connectionString, Assembly assembly)
    {
        Run(connectionString, assembly, runner => runner.MigrateUp());
    }

    /// <summary>
    /// Reverts every applied migration of the assembly (plug-in uninstall)
    /// </summary>
    /// <param name="connectionString">SQLite connection string</param>
    /// <param name="assembly">Assembly with the migrations</param>
    public static void MigrateDown(string connectionString, Assembly assembly)
    {
        Run(connectionString, assembly, runner => runner.MigrateDown(0));
    }

    /// <summary>
    /// Runs one migration's Up without version tracking (used for the host's own tables)
    /// </summary>
    /// <param name="connectionString">SQLite connection string</param>
    /// <param name="migration">The migration</param>
    internal static void Up(string connectionString, FluentMigrator.IMigration migration)
    {
        Run(connectionString, migration.GetType().Assembly, runner => runner.Up(migration));
    }
}
