/*
 * Tells the nopCommerce data layer which table names to use for the two entity types, matching the
 * names the schema migration creates; no column names are remapped.
 */
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;


namespace ObneRia.Nop.Plugins.SmartProductCollections.Data.Mapping
{
    public class NameCompatibility : INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>()
        {
            { typeof(Domain.ProductsGroup), Constants.Plugin.ProductsGroupTableName },
            { typeof(Domain.ProductsGroupItem), Constants.Plugin.ProductsGroupItemTableName },
        };

        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>()
        {
        };

    }
}
