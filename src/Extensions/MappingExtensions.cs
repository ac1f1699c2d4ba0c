/*
 * One-line extension methods turn a group, a group item or the category settings into their public
 * view models through MapTo, so the field rules live in the AutoMapper configuration.
 */
using AutoMapper;
using ObneRia.Nop.Framework.AutoMapper;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Models;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Extensions
{
    public static class MappingExtensions
    {
        public static CustomProductsGroupModel ToPublicModel(this ProductsGroup entity)
        {
            return entity.MapTo<ProductsGroup, CustomProductsGroupModel>();
        }

        /// <summary>
        /// Each group item becomes one collection tab model.
        /// </summary>
        public static CollectionTabModel ToPublicModel(this ProductsGroupItem entity)
        {
            return entity.MapTo<ProductsGroupItem, CollectionTabModel>();
        }

        public static CategorySettingsModel ToPublicModel(this SmartProductCollectionsCategorySettings entity)
        {
            return entity.MapTo<SmartProductCollectionsCategorySettings, CategorySettingsModel>();
        }
    }
}
