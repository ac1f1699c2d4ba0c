/*
 * Defines the plugin's two tables. Up creates or updates the group table first and then the item
 * table, whose GroupId column is linked to the group table's Id, and it passes two older
 * foreign-key names along to the inherited helper.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using ObneRia.Nop.Framework.Migrations;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using System.Collections.Generic;


namespace ObneRia.Nop.Plugins.SmartProductCollections.Data.Migrations
{
    /// <summary>
    /// Create base schema for smart product collections plugin
    /// </summary>
    [NopMigration("2020/04/22 09:00:00:0000012", "Smart Product Collections base schema")]
    public class SchemaMigration : BasenorveRiaSchemaMigration
    {
        public SchemaMigration(IMigrationManager migrationManager) : base(migrationManager)
        { }
        public override void Up()
        {
            // The group table is made first so the item table's foreign key has a target.
            this.CreateOrUpdateTableIfExist<ProductsGroup>(Constants.Plugin.ProductsGroupTableName);

            this.CreateOrUpdateTableIfExist<ProductsGroupItem>(Constants.Plugin.ProductsGroupItemTableName,
                new ForeignKeyInfo
                {
                    FromTable = Constants.Plugin.ProductsGroupItemTableName,
                    ForeignColumn = "GroupId",
                    ToTable = Constants.Plugin.ProductsGroupTableName,
                    PrimaryColumn = "Id",
                    OldForeignKeyNames = new List<string> { "ProductsGroupItem_Group", "FK_SS_SPC_ProductsGroupItem_SS_SPC_ProductsGroup_GroupId" }
                });
        }

        public override void Down()
        {
            // Items are deleted before groups because the item table holds the foreign key to the
            // group table.
            DeleteTablesIfExist(new string[] { Constants.Plugin.ProductsGroupItemTableName, Constants.Plugin.ProductsGroupTableName });
        }
    }
}
