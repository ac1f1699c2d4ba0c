/*
 * Adds column rules for the item table: GroupId is an integer foreign key to the group table with
 * cascading delete, so deleting a group removes its tabs, and the two enum properties are stored
 * as integers.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using System.Data;


namespace ObneRia.Nop.Plugins.SmartProductCollections.Data.Mapping.Builders
{
    public class ProductsGroupItemBuilder : NopEntityBuilder<ProductsGroupItem>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
                .WithColumn(nameof(ProductsGroupItem.GroupId))
                    .AsInt32()
                    .ForeignKey<ProductsGroup>(onDelete: Rule.Cascade)

                .WithColumn(nameof(ProductsGroupItem.SourceType)).AsInt32()
                .WithColumn(nameof(ProductsGroupItem.SortMethod)).AsInt32();
        }
    }
}
