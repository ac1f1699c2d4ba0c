/*
 * Decides whether a page area gets any collections and, if so, renders the
 * "SmartProductCollections" view. The view receives a dictionary whose keys are the names of the
 * category and custom collection components, each mapped to the requested zone. The set of zones
 * that have something configured is cached per store. It is built from the zones of all custom
 * groups plus the category zone setting. Any other zone, or a disabled feature, yields empty
 * content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Web.Framework.Components;
using ObneRia.Nop.Framework.Components;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;
using ObneRia.Nop.Plugins.SmartProductCollections.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Components
{
    [ViewComponent(Name = "SmartProductCollections")]
    public class SmartProductCollectionsComponent : Base7SpikesComponent
    {
        private readonly IStoreContext _storeContext;

        private readonly IProductsGroupService _productsGroupService;

        private readonly IStaticCacheManager _staticCacheManager;

        private readonly SmartProductCollectionsSettings _smartProductCollectionsSettings;

        private readonly SmartProductCollectionsCategorySettings _smartProductCollectionsCategorySettings;

        public SmartProductCollectionsComponent(IStoreContext storeContext, IProductsGroupService productsGroupService, IStaticCacheManager staticCacheManager, SmartProductCollectionsSettings smartProductCollectionsSettings, SmartProductCollectionsCategorySettings smartProductCollectionsCategorySettings)
        {
            this._storeContext = storeContext;
            this._productsGroupService = productsGroupService;
            this._staticCacheManager = staticCacheManager;
            this._smartProductCollectionsSettings = smartProductCollectionsSettings;
            this._smartProductCollectionsCategorySettings = smartProductCollectionsCategorySettings;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            // Only this settings object's Enabled switch is checked here; the category switch is
            // checked separately by the category component.
            if (!this._smartProductCollectionsSettings.Enabled)
            {
                return this.Content(string.Empty);
            }

            var currentStore = await this._storeContext.GetCurrentStoreAsync();

            // The key varies only by store id, so one cached dictionary answers the lookup for
            // every zone in that store.
            var cacheKey = this.StaticCacheManager.PrepareKeyForDefaultCache(CacheKeys.SmartProductCollectionsWidgetsPerStoreCacheKey, currentStore.Id);

            var widgetZones = await this._staticCacheManager.GetAsync<IDictionary<string, bool>>(cacheKey, async () =>
            {
                var groups = await this._productsGroupService.GetAllCustomGroupsAsync();

                // Grouping by WidgetZone collapses repeats, so ToDictionary does not throw when
                // several groups share a zone; every value is true, so the dictionary works as a
                // set.
                IDictionary<string, bool> widgetZoneDictionary = groups.GroupBy(x => x.WidgetZone)
                    .ToDictionary(x => x.Key, y => true);

                var categoryWidgetZone = this._smartProductCollectionsCategorySettings.WidgetZone;

                // The ContainsKey guard keeps Add from throwing when a custom group already uses
                // the category zone, and an empty category zone adds nothing.
                if (!string.IsNullOrEmpty(categoryWidgetZone) && !widgetZoneDictionary.ContainsKey(categoryWidgetZone))
                {
                    widgetZoneDictionary.Add(categoryWidgetZone, true);
                }

                return widgetZoneDictionary;
            });

            // The default key comparison is case-sensitive. For example, groups in "home_top" plus
            // a category zone of "category_tabs" enable exactly those two zones, and any other
            // zone returns empty content.
            var isWidgetEnabled = widgetZones.ContainsKey(widgetZone);

            if (!isWidgetEnabled)
            {
                return this.Content(string.Empty);
            }

            // Both entries carry the same zone string under the names of the two collection
            // components.
            var model = new Dictionary<string, object>();

            model.Add("CategoryProductCollections", widgetZone);
            model.Add("CustomProductCollections", widgetZone);

            return this.View("SmartProductCollections", model);
        }
    }
}
