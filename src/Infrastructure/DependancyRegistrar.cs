/*
 * Registers the plugin's object-to-object maps and its services with the container. The maps join
 * three layers: admin forms map onto stored settings and entities, and stored settings and
 * entities map onto storefront models. Data entered in admin reaches the widget through these
 * pairs. Services are added to the collection that the base registrar passes in.
 */
using Microsoft.Extensions.DependencyInjection;

using ObneRia.Nop.Core.Helpers;
using ObneRia.Nop.Framework.AutoMapper;
using ObneRia.Nop.Framework.DependancyRegistrar;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;

public class DependancyRegistrar : BaseDependancyRegistrarnorveRia
{
    #region Overridden Methods

    /// <summary>
    /// Each map runs one way only. ProductsGroup and ProductsGroupAdminModel are the only pair
    /// listed in both directions, so the other reverse conversions have no map.
    /// </summary>
    protected override void CreateModelMappings()
    {
        this.CreateMvcModelMap<ProductSettingsAdminModel, SmartProductCollectionsSettings>();
        this.CreateMvcModelMap<CategorySettingsAdminModel, SmartProductCollectionsCategorySettings>();
        this.CreateMvcModelMap<SmartProductCollectionsCategorySettings, CategorySettingsModel>();
        AutoMapperConfigurationnorveRia.MapperConfigurationExpression.CreateMap<ProductsGroup, CustomProductsGroupModel>();
        AutoMapperConfigurationnorveRia.MapperConfigurationExpression.CreateMap<ProductsGroup, ProductsGroupAdminModel>();
        AutoMapperConfigurationnorveRia.MapperConfigurationExpression.CreateMap<ProductsGroupAdminModel, ProductsGroup>();
        AutoMapperConfigurationnorveRia.MapperConfigurationExpression.CreateMap<ProductsGroupItem, CollectionTabModel>();
        this.CreateMvcModelMap<ProductsGroupItemAdminModel, ProductsGroupItem>();
    }

    protected override void RegisterPluginServices(IServiceCollection services)
    {
        // All services are transient, so each resolution builds a new instance and none keeps
        // state between uses.
        services.AddTransient<IConvertToDictionaryHelper, ConvertToDictionaryHelper>();
        services.AddTransient<ISmartProductCollectionsHelper, SmartProductCollectionsHelper>();
        services.AddTransient<IProductsGroupService, ProductsGroupService>();
        services.AddTransient<IProductsGroupItemService, ProductsGroupItemService>();
        services.AddTransient<ISmartProductCollectionsService, SmartProductCollectionsService>();
    }

    #endregion
}
