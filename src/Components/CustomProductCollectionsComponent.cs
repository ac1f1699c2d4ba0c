/*
 * Builds the custom product-group tabs for a page area and renders them through the
 * "CustomProductCollections" view, or returns empty content when no group qualifies. The model is
 * cached under a key combining the zone, the store id and the working language id. Only on a cache
 * miss are the zone's published groups loaded, their active items of a known source type filtered
 * and ordered, and the group and item titles localized. Groups left with no items are skipped, so
 * an empty model means there is nothing to show.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Web.Framework.Components;
using System;
using ObneRia.Nop.Framework.Components;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using ObneRia.Nop.Plugins.SmartProductCollections.Extensions;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;
using ObneRia.Nop.Plugins.SmartProductCollections.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;

using Store = Nop.Core.Domain.Stores.Store;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Components
{
    [ViewComponent(Name = "CustomProductCollections")]
    public class CustomProductCollectionsComponent : Base7SpikesComponent
    {
        private readonly IStaticCacheManager _staticCacheManager;

        private readonly IStoreContext _storeContext;

        private readonly IWorkContext _workContext;

        private readonly IProductsGroupService _productsGroupService;

        private readonly IProductsGroupItemService _productsGroupItemService;

        private readonly SmartProductCollectionsCategorySettings _smartProductCollectionsCategorySettings;


        public CustomProductCollectionsComponent(IStaticCacheManager staticCacheManager, IStoreContext storeContext, IWorkContext workContext, IProductsGroupService productsGroupService, SmartProductCollectionsCategorySettings smartProductCollectionsCategorySettings, IProductsGroupItemService productsGroupItemService)
        {
            this._staticCacheManager = staticCacheManager;
            this._storeContext = storeContext;
            this._workContext = workContext;

            this._productsGroupService = productsGroupService;

            this._smartProductCollectionsCategorySettings = smartProductCollectionsCategorySettings;
            this._productsGroupItemService = productsGroupItemService;
        }


        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            var viewData = await this.PrepareProductCollectionsForWidgetZoneAsync(widgetZone);

            // An empty group list is the builder's signal that no published group in this zone has
            // a usable item.
            if (viewData.ProductGroups.Count == 0)
            {
                return this.Content(string.Empty);
            }

            return this.View("CustomProductCollections", viewData);
        }

        private async Task<CustomProductCollectionsModel> PrepareProductCollectionsForWidgetZoneAsync(string widgetZone)
        {
            // Store and language are read before the key is built because both change the output:
            // the groups are cached per store and the titles are localized to the working
            // language.
            var currentStore = await this._storeContext.GetCurrentStoreAsync();
            var workingLanguage = await this._workContext.GetWorkingLanguageAsync();
            // For example, zone "home_top", store 1 and language 2 give a different entry from the
            // same zone and store with language 3, so each language keeps its own translated
            // titles.
            var cacheKey = this.StaticCacheManager.PrepareKeyForDefaultCache(
                CacheKeys.SmartProductCollectionsProductCollectionsForWidgetsCacheKey, 
                widgetZone,
                currentStore.Id,
                workingLanguage.Id);

            // The factory runs only on a miss, so the titles and items reflect the data as it
            // stood when the entry was built, until the entry expires or is cleared.
            return await this._staticCacheManager.GetAsync(cacheKey, async () =>
            {
                var allProductGroupsForWidget = await this._productsGroupService.GetAllPublishedGroupsByWidgetZoneAsync(widgetZone);

                var cachedSmartProductCollections = new CustomProductCollectionsModel();

                foreach (var group in allProductGroupsForWidget)
                {
                    var allItemsForWidget = await this._productsGroupItemService.GetAllItemsForGroupAsync(group.Id);

                    // Items of the Unknown source type are dropped together with inactive ones, so
                    // they never reach the view.
                    var groupItems = allItemsForWidget.Where(x => x.Active && x.SourceType != ProductsSourceType.Unknown).ToList();

                    if (groupItems.Count == 0)
                    {
                        continue;
                    }

                    // OrderBy is stable, so items with equal DisplayOrder keep the order returned
                    // by the item service.
                    groupItems = groupItems.OrderBy(x => x.DisplayOrder).ToList();

                    var groupModel = group.ToPublicModel();
                    groupModel.Items = groupItems.Select(x => x.ToPublicModel()).ToList();

                    foreach (var groupItemModel in groupModel.Items)
                    {
                        // The public model is matched back to its domain item by Id because
                        // GetLocalizedAsync takes the entity, not the model; the search is linear
                        // for each item.
                        var groupItem = groupItems.FirstOrDefault(x => x.Id == groupItemModel.Id);

                        if (groupItem != null)
                        {
                            groupItemModel.Title = await this.LocalizationService
                                .GetLocalizedAsync(groupItem, x => x.Title);
                        }
                    }

                    // The group title is localized after its items, using the group entity rather
                    // than its public model.
                    groupModel.Title = await this.LocalizationService
                        .GetLocalizedAsync(group, x => x.Title);

                    cachedSmartProductCollections.ProductGroups.Add(groupModel);
                }

                return cachedSmartProductCollections;
            });
        }
    }
}
