/*
 * Creates and removes the database schema for the Otto Marketplace plugin as a FluentMigrator
 * migration that runs at installation. Up first creates six tables from their entity types, then
 * adds indices through AddNonClusteredIndex, except the log date index, which it builds inline.
 * Every table and index is checked for existence before it is created, so running Up again after a
 * partial install adds only what is missing. Down drops the tables in a fixed order, skipping any
 * that are absent.
 */
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using MelveVo.Plugin.Marketplace.Otto.Domain;

namespace MelveVo.Plugin.Marketplace.Otto.Data;

/// <summary>
/// Schema version 1.0.0 — base tables and indices for the Otto Marketplace plugin.
/// </summary>
[NopMigration("2026/10/12 12:20:00:0000000",
              "MelveVo.OttoMarketplace base schema",
              MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    #region Constants

    /// <summary>
    /// Up and Down use these names only to check and drop tables. Creation goes through TableFor,
    /// so the checks skip a table only if its constant equals the name TableFor gives it.
    /// </summary>
    public const string AccountTableName     = "ZENDATRA_OttoMarketplace_Account";
    public const string CategoryMapTableName = "ZENDATRA_OttoMarketplace_CategoryMap";
    public const string ProductTableName     = "ZENDATRA_OttoMarketplace_Product";
    public const string OrderTableName       = "ZENDATRA_OttoMarketplace_Order";
    public const string OrderItemTableName   = "ZENDATRA_OttoMarketplace_OrderItem";
    public const string LogTableName         = "ZENDATRA_OttoMarketplace_Log";

    /// <summary>
    /// Indices are found by name alone. Renaming a constant makes Up add a second index under the
    /// new name on an existing install and leaves the old one in place.
    /// </summary>
    private const string IndexCategoryMapAccountCategory = "IX_ZENDATRA_OttoMarketplace_CategoryMap_AccountId_CategoryId";

    private const string IndexProductAccountSku      = "IX_ZENDATRA_OttoMarketplace_Product_AccountId_Sku";
    private const string IndexProductAccountEan      = "IX_ZENDATRA_OttoMarketplace_Product_AccountId_Ean";
    private const string IndexProductAccountStatus   = "IX_ZENDATRA_OttoMarketplace_Product_AccountId_StatusId";
    private const string IndexProductProduct         = "IX_ZENDATRA_OttoMarketplace_Product_ProductId";
    private const string IndexProductProcess         = "IX_ZENDATRA_OttoMarketplace_Product_ProcessId";
    private const string IndexProductPriceProcess    = "IX_ZENDATRA_OttoMarketplace_Product_PriceProcessId";

    private const string IndexOrderSalesOrder        = "IX_ZENDATRA_OttoMarketplace_Order_SalesOrderId";
    private const string IndexOrderOrder             = "IX_ZENDATRA_OttoMarketplace_Order_OrderId";
    private const string IndexOrderAccountShipment   = "IX_ZENDATRA_OttoMarketplace_Order_AccountId_ShipmentStatusId";

    private const string IndexOrderItemPosition      = "IX_ZENDATRA_OttoMarketplace_OrderItem_PositionItemId";
    private const string IndexOrderItemOttoOrder     = "IX_ZENDATRA_OttoMarketplace_OrderItem_OttoOrderId";
    private const string IndexOrderItemOrder         = "IX_ZENDATRA_OttoMarketplace_OrderItem_OrderItemId";

    private const string IndexLogCreatedOnUtc        = "IX_ZENDATRA_OttoMarketplace_Log_CreatedOnUtc";
    private const string IndexLogOrder               = "IX_ZENDATRA_OttoMarketplace_Log_OrderId";
    private const string IndexLogProduct             = "IX_ZENDATRA_OttoMarketplace_Log_ProductId";

    #endregion

    #region Helpers

    /// <summary>
    /// Builds a non-clustered index named <paramref name="indexName"/> on
    /// <paramref name="tableName"/> over the given ordered <paramref name="columns"/>,
    /// with the specified <paramref name="unique"/> flag. Does nothing if an
    /// index with that name already exists.
    /// </summary>
    /// <param name="tableName">Table to index.</param>
    /// <param name="indexName">Index name, used to detect whether the index
    /// has already been created.</param>
    /// <param name="unique">True to create a unique index; false for a
    /// plain non-clustered index.</param>
    /// <param name="columns">One or more column names, in index key order.</param>
    private void AddNonClusteredIndex(string tableName, string indexName, bool unique, params string[] columns)
    {
        // An index that already has this name is left as it is, even if its columns or uniqueness
        // differ from this call.
        if (Schema.Table(tableName).Index(indexName).Exists())
            return;

        var indexBuilder = Create.Index(indexName)
            .OnTable(tableName);

        // Key columns follow argument order, each ascending. For example, ("AccountId", "Sku")
        // sorts by AccountId first, then by Sku within each account. Every caller passes at least
        // one column.
        foreach (var column in columns)
            indexBuilder.OnColumn(column).Ascending();

        // A unique index also gets the NonClustered option, so both flags are set on one builder.
        if (unique)
            indexBuilder.WithOptions().Unique().WithOptions().NonClustered();
        else
            indexBuilder.WithOptions().NonClustered();
    }

    #endregion

    #region Methods

    /// <summary>
    /// The main migration code. Creates the six plugin tables and their indices
    /// on first install, skipping tables and indices that already exist.
    /// </summary>
    public override void Up()
    {
        // The tables are created before any index because every index below is on one of them.
        if (!Schema.Table(AccountTableName).Exists())
            Create.TableFor<OttoAccount>();

        if (!Schema.Table(CategoryMapTableName).Exists())
            Create.TableFor<OttoCategoryMap>();

        if (!Schema.Table(ProductTableName).Exists())
            Create.TableFor<OttoProduct>();

        if (!Schema.Table(OrderTableName).Exists())
            Create.TableFor<OttoOrder>();

        if (!Schema.Table(OrderItemTableName).Exists())
            Create.TableFor<OttoOrderItem>();

        if (!Schema.Table(LogTableName).Exists())
            Create.TableFor<OttoLog>();

        // Indices
        AddNonClusteredIndex(CategoryMapTableName, IndexCategoryMapAccountCategory, unique: true, "AccountId", "CategoryId");

        // Sku is unique only per account, so two accounts may use the same Sku. EAN is not unique,
        // so products of one account may share an EAN.
        AddNonClusteredIndex(ProductTableName, IndexProductAccountSku, unique: true, "AccountId", "Sku");
        AddNonClusteredIndex(ProductTableName, IndexProductAccountEan, unique: false, "AccountId", "Ean");
        AddNonClusteredIndex(ProductTableName, IndexProductAccountStatus, unique: false, "AccountId", "StatusId");
        AddNonClusteredIndex(ProductTableName, IndexProductProduct, unique: false, "ProductId");
        AddNonClusteredIndex(ProductTableName, IndexProductProcess, unique: false, "ProcessId");
        AddNonClusteredIndex(ProductTableName, IndexProductPriceProcess, unique: false, "PriceProcessId");

        // SalesOrderId and, below, PositionItemId are unique across the whole table, not per
        // account.
        AddNonClusteredIndex(OrderTableName, IndexOrderSalesOrder, unique: true, "SalesOrderId");
        AddNonClusteredIndex(OrderTableName, IndexOrderOrder, unique: false, "OrderId");
        AddNonClusteredIndex(OrderTableName, IndexOrderAccountShipment, unique: false, "AccountId", "ShipmentStatusId");

        AddNonClusteredIndex(OrderItemTableName, IndexOrderItemPosition, unique: true, "PositionItemId");
        AddNonClusteredIndex(OrderItemTableName, IndexOrderItemOttoOrder, unique: false, "OttoOrderId");
        AddNonClusteredIndex(OrderItemTableName, IndexOrderItemOrder, unique: false, "OrderItemId");

        // Built inline because AddNonClusteredIndex only makes ascending keys. The descending key
        // orders log rows newest first.
        if (!Schema.Table(LogTableName).Index(IndexLogCreatedOnUtc).Exists())
        {
            Create.Index(IndexLogCreatedOnUtc)
                .OnTable(LogTableName)
                .OnColumn("CreatedOnUtc").Descending()
                .WithOptions().NonClustered();
        }

        AddNonClusteredIndex(LogTableName, IndexLogOrder, unique: false, "OrderId");
        AddNonClusteredIndex(LogTableName, IndexLogProduct, unique: false, "ProductId");
    }

    /// <summary>
    /// Drops the schema tables in dependency order on uninstall.
    /// </summary>
    public override void Down()
    {
        // The order runs from Log to Account, the reverse of the order in which Up creates the
        // tables.
        string[] tables = {
            LogTableName,
            OrderItemTableName,
            OrderTableName,
            ProductTableName,
            CategoryMapTableName,
            AccountTableName,
        };

        foreach (var table in tables)
        {
            // Each drop is guarded, so Down still completes when some tables were never created.
            // Indices are removed with their tables.
            if (Schema.Table(table).Exists())
                Delete.Table(table);
        }
    }

    #endregion
}
