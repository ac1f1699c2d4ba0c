/*
 * Renders the category-based tabs for one page area. It runs only when the category settings are
 * enabled and the requested zone matches the configured one. It parses the configured
 * category-to-group pairs and loads each category. A category is kept only if it passes
 * IsCategoryAvailableAsync and its group has at least one active item. The kept category ids, the
 * public settings and the plugin theme go to the "CategoryProductCollections" view, and every
 * early exit returns empty content instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Security;
using Nop.Services.Stores;
using ObneRia.Nop.Core.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Extensions;
using ObneRia.Nop.Plugins.SmartProductCollections.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;
using ObneRia.Nop.Framework.Theme;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Components
{
    [ViewComponent(Name = "CategoryProductCollections")]
    public class CategoryProductCollectionsComponent : ViewComponent
    {
        private readonly ICategoryService _categoryService;

        private readonly IPermissionService _permissionService;

        private readonly IAclService _aclService;

        private readonly IStoreMappingService _storeMappingService;

        private readonly IProductsGroupItemService _productsGroupItemService;

        private readonly IConvertToDictionaryHelper _convertToDictionaryHelper;

        /// <summary>
        /// Supplies the Enabled switch, the target zone and the comma-separated pair list, all read
        /// on each invocation.
        /// </summary>
        private readonly SmartProductCollectionsCategorySettings _smartProductCollectionsCategorySettings;


        public CategoryProductCollectionsComponent(
            IPermissionService permissionService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            ICategoryService categoryService,
            IProductsGroupItemService productsGroupItemService,
            IConvertToDictionaryHelper convertToDictionaryHelper,
            SmartProductCollectionsCategorySettings smartProductCollectionsCategorySettings)
        {
            this._productsGroupItemService = productsGroupItemService;
            this._convertToDictionaryHelper = convertToDictionaryHelper;
            this._aclService = aclService;
            this._storeMappingService = storeMappingService;
            this._permissionService = permissionService;
            this._categoryService = categoryService;
            this._smartProductCollectionsCategorySettings = smartProductCollectionsCategorySettings;
        }


        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            // A disabled feature renders nothing, so no category or group lookups happen.
            if (!this._smartProductCollectionsCategorySettings.Enabled)
            {
                return this.Content(string.Empty);
            }

            // Zone names are compared case-insensitively with the invariant culture, so "Home_Top"
            // matches "home_top"; a null widgetZone only passes when the setting is null too.
            if (string.Compare(widgetZone, this._smartProductCollectionsCategorySettings.WidgetZone, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return this.Content(string.Empty);
            }

            var categoryGroups = new List<CategoryGroupModel>();
            // Each comma-separated entry is handed to the helper, which must yield category ids as
            // keys and group ids as values, since the loop passes Key to the category lookup and
            // Value to the group-item query.
            var categoryGroupsIdsPairs = this._smartProductCollectionsCategorySettings.CategoryGroupIds.Split(',');
            var categoriesAndCategoryGroupsIdsDictionary =
                this._convertToDictionaryHelper.CreateDictionaryFromSemicolonSeparatedPairs<int, int>(
                    categoryGroupsIdsPairs);

            // Nothing here is cached, so each entry costs a category lookup, up to three
            // authorization calls and possibly a group-item query on every render.
            foreach (var categoryGroup in categoriesAndCategoryGroupsIdsDictionary)
            {
                var category = await this._categoryService.GetCategoryByIdAsync(categoryGroup.Key);
                // A missing category comes back as null and is rejected inside the availability
                // check, so no separate null test is needed here.
                var isCategoryAvailable = await this.IsCategoryAvailableAsync(category);

                if (!isCategoryAvailable)
                {
                    continue;
                }

                var allItemsForWidget = await this._productsGroupItemService.GetAllItemsForGroupAsync(categoryGroup.Value);
                // Only items flagged Active count, so a group whose items are all inactive is
                // treated like an empty group.
                var activeItemsForWidget = allItemsForWidget.Where(x => x.Active).ToList();

                if (activeItemsForWidget.Count == 0)
                {
                    continue;
                }

                // Only the category id goes into the model; the group id and its items are not
                // carried along.
                categoryGroups.Add(new CategoryGroupModel
                {
                    Id = category.Id,
                });
            }

            var model = new CategoryCollectionsModel
            {
                CategoryGroups = categoryGroups,
                Settings = this._smartProductCollectionsCategorySettings.ToPublicModel(),
                Theme = await ThemeHelper.GetPluginThemeAsync(Constants.Plugin.FolderName)
            };

            return this.View("CategoryProductCollections", model);
            
        }

        /// <summary>
        /// Returns true only when all four checks pass, in order, so the null and Deleted test runs
        /// before any service call.
        /// </summary>
        private async Task<bool> IsCategoryAvailableAsync(global::Nop.Core.Domain.Catalog.Category category)
        {
            if (category == null || category.Deleted)
            {
                return false;
            }

            // Unpublished categories stay visible to customers holding ManageCategories, and
            // because && short-circuits, the permission call is made only for unpublished
            // categories.
            if (!category.Published && !(await this._permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCategories)))
            {
                return false;
            }

            // Check whether the current customer has access to the category (ACL)
            if (!(await this._aclService.AuthorizeAsync(category)))
            {
                return false;
            }

            // Check whether the category is available in the current store
            if (!(await this._storeMappingService.AuthorizeAsync(category)))
            {
                return false;
            }

            return true;
        }
    }
}
