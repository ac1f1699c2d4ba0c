/*
 * Adds extension methods that convert between stored collection records, plugin settings and their
 * admin forms by handing each pair of types to MapTo. Each ToModel builds an admin model from a
 * record. The ToEntity overloads without a destination name only the two types, whereas the ones
 * that take a destination pass an existing record or settings object to MapTo.
 */
using AutoMapper;
using Nop.Core.Domain.Localization;
using ObneRia.Nop.Framework.AutoMapper;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Extensions
{
    public static class MappingExtensions
    {
        #region Admin models to entity domain

        public static ProductsGroupAdminModel ToModel(this ProductsGroup entity)
        {
            return entity.MapTo<ProductsGroup, ProductsGroupAdminModel>();
        }

        /// <summary>
        /// Passes the existing group as the destination, unlike the item conversion below, which
        /// has no such overload.
        /// </summary>
        public static ProductsGroup ToEntity(this ProductsGroupAdminModel adminModel, ProductsGroup destination)
        {
            return adminModel.MapTo(destination);
        }

        public static ProductsGroupItemAdminModel ToModel(this ProductsGroupItem entity)
        {
            return entity.MapTo<ProductsGroupItem, ProductsGroupItemAdminModel>();
        }

        /// <summary>
        /// Names only the two types, with no existing item to map onto.
        /// </summary>
        public static ProductsGroupItem ToEntity(this ProductsGroupItemAdminModel adminModel)
        {
            return adminModel.MapTo<ProductsGroupItemAdminModel, ProductsGroupItem>();
        }

        public static ProductSettingsAdminModel ToModel(this SmartProductCollectionsSettings entity)
        {
            return entity.MapTo<SmartProductCollectionsSettings, ProductSettingsAdminModel>();
        }

        public static SmartProductCollectionsSettings ToEntity(this ProductSettingsAdminModel adminModel)
        {
            return adminModel.MapTo<ProductSettingsAdminModel, SmartProductCollectionsSettings>();
        }

        /// <summary>
        /// Takes the settings object the caller already holds as the destination, instead of naming
        /// only the target type as the overload above does.
        /// </summary>
        public static SmartProductCollectionsSettings ToEntity(this ProductSettingsAdminModel adminModel, SmartProductCollectionsSettings destination)
        {
            return adminModel.MapTo(destination);
        }

        public static CategorySettingsAdminModel ToModel(this SmartProductCollectionsCategorySettings entity)
        {
            return entity.MapTo<SmartProductCollectionsCategorySettings, CategorySettingsAdminModel>();
        }

        public static SmartProductCollectionsCategorySettings ToEntity(this CategorySettingsAdminModel model)
        {
            return model.MapTo<CategorySettingsAdminModel, SmartProductCollectionsCategorySettings>();
        }

        #endregion
    }
}
