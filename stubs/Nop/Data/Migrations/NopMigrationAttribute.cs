// Stand-in for nopCommerce's Nop.Data.Migrations.NopMigrationAttribute and MigrationProcessType: a FluentMigrator migration whose
// version comes from a date ("yyyy/MM/dd HH:mm:ss:fffffff" gives the version yyyyMMddHHmmss).
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

/// <summary>
/// Attribute for a migration
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public partial class NopMigrationAttribute : MigrationAttribute
{
    /// <summary>
    /// Initializes a new instance of the attribute
    /// </summary>
    /// <param name="dateTime">The migration date ("yyyy/MM/dd HH:mm:ss:fffffff")</param>
    /// <param name="description">The migration description</param>
    /// <param name="processType">The migration process type</param>
    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType processType)
        : base(GetVersion(dateTime), description)
    {
        ProcessType = processType;
    }

    /// <summary>Gets the migration process type</summary>
    public MigrationProcessType ProcessType { get; }

    /// <summary>
    /// Gets the version (yyyyMMddHHmmss) from the migration date
    /// </summary>
    /// <param name="dateTime">The migration date</param>
    protected static long GetVersion(string dateTime)
    {
        var date = DateTime.ParseExact(dateTime, ["yyyy/MM/dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss"],
            CultureInfo.InvariantCulture, DateTimeStyles.None);

        return long.Parse(date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// Represents the type of migration process
/// </summary>
public enum MigrationProcessType
{
    /// <summary>The type of migration process does not matter</summary>
    NoMatter,

    /// <summary>Installation</summary>
    Installation,

    /// <summary>Update</summary>
    Update
}
