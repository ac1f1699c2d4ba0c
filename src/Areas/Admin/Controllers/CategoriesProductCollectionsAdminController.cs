/*
 * Runs the store admin pages for per-category product collections. The stored category list is a
 * comma-separated string that a helper turns into a map from category id (key) to products-group
 * id (value). The settings GET and POST, the group-item updates and the category list all read
 * that same map. The settings GET loads the values for the active store scope and flags which ones
 * the store overrides. The settings POST saves each value by its override flag, copies the product
 * count into every linked group and clears the caches. The other actions are separate form or
 * script endpoints: they create a group, search categories, render a group's tabs, overwrite the
 * category list string and switch a tab between category and hand-picked sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Framework.Mvc;
using ObneRia.Nop.Core.Helpers;
using ObneRia.Nop.Framework;
using ObneRia.Nop.Framework.Areas.Admin.ControllerAttributes;
using ObneRia.Nop.Framework.Areas.Admin.Controllers;
using ObneRia.Nop.Framework.Areas.Admin.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Extensions;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using ObneRia.Nop.Plugins.SmartProductCollections.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Controllers
{
	[ManagePluginsAdminAuthorize(Constants.Plugin.SystemName, false)]
	public class CategoriesProductCollectionsAdminController : BasenorveRiaAdminController
	{
		#region Fields

		private readonly ILocalizationService _localizationService;
		private readonly ISettingService _settingService;
		private readonly ICategoryService _categoryService;
		private readonly ILanguageService _languageService;
		private readonly IStaticCacheManager _cacheManager;
		private readonly IInstallHelper _installHelper;
		private readonly IConvertToDictionaryHelper _convertToDictionaryHelper;
		private readonly ISmartProductCollectionsHelper _smartProductCollectionsHelper; 
		private readonly IProductsGroupService _productsGroupService;
        private readonly IProductsGroupItemService _productsGroupItemService;
        /// <summary>
        /// This is the injected settings instance, not one loaded for the active scope. It supplies
        /// the fallback product count when saving and the initial count for new groups.
        /// </summary>
        private readonly SmartProductCollectionsCategorySettings _smartProductCollectionsCategorySettings;

		#endregion

		#region Constructors

		public CategoriesProductCollectionsAdminController(
			ILocalizationService localizationService,
			ISettingService settingService,
            ICategoryService categoryService,
            IStaticCacheManager cacheManager,
			IInstallHelper installHelper,
			IConvertToDictionaryHelper convertToDictionaryHelper, 
			IProductsGroupService productsGroupService,
            ILanguageService languageService,
			ISmartProductCollectionsHelper smartProductCollectionsHelper,
			IProductsGroupItemService productsGroupItemService,
            SmartProductCollectionsCategorySettings smartProductCollectionsCategorySettings)
		{
			this._settingService = settingService;
			this._localizationService = localizationService;
			this._productsGroupService = productsGroupService;
			this._languageService = languageService;
			this._smartProductCollectionsHelper = smartProductCollectionsHelper;
			this._installHelper = installHelper;
			this._convertToDictionaryHelper = convertToDictionaryHelper;
			this._categoryService = categoryService;
            this._cacheManager = cacheManager;
            this._smartProductCollectionsCategorySettings = smartProductCollectionsCategorySettings;
            this._productsGroupItemService = productsGroupItemService;
        }

		#endregion

		#region Methods

		public async Task<ActionResult> Settings()
		{
			// In nopCommerce a scope of 0 means all stores.
			var storeScope = await StoreContext.GetActiveStoreScopeConfigurationAsync();

			var smartProductCollectionsCategorySettings = await _settingService.LoadSettingAsync<SmartProductCollectionsCategorySettings>(storeScope);
            var model = smartProductCollectionsCategorySettings.ToModel();

			// Needed for the multi-store mode
			model.ActiveStoreScopeConfiguration = storeScope;

			// Override flags only matter for a specific store. At scope 0 they keep their model
			// defaults, so no per-store checkbox appears as set.
			if (storeScope > 0)
			{
				var storeScopeSetting = new StoreScopeSettingsHelper<SmartProductCollectionsCategorySettings>(smartProductCollectionsCategorySettings, storeScope, _settingService);

				model.Enabled_OverrideForStore = await storeScopeSetting.SettingExistsAsync(x => x.Enabled);
				model.WidgetZone_OverrideForStore = await storeScopeSetting.SettingExistsAsync(x => x.WidgetZone);
				model.ShowProductsFromSubcategories_OverrideForStore = await storeScopeSetting.SettingExistsAsync(s => s.ShowProductsFromSubcategories);
				model.NumberOfProducts_OverrideForStore = await storeScopeSetting.SettingExistsAsync(s => s.NumberOfProducts);
				model.NumberOfSubcategoriesToShow_OverrideForStore = await storeScopeSetting.SettingExistsAsync(s => s.NumberOfSubcategoriesToShow);
				model.CategoryImagesOrientation_OverrideForStore = await storeScopeSetting.SettingExistsAsync(s => s.CategoryImagesOrientation);
				model.CategoryGroupIds_OverrideForStore = await storeScopeSetting.SettingExistsAsync(s => s.CategoryGroupIds);
			}
            // Builds the category rows from the category-to-group map. Categories that are missing
            // or deleted are dropped from the list, but their entries stay in the stored string.
            model.Categories = await PrepareSelectedCategoriesAsync(smartProductCollectionsCategorySettings.CategoryGroupIds);
            model.SupportedWidgetZones = await GetSupportedWidgetZonesAsync();
			model.SupportedCategoryImagesOrientations = GetSupportedCategoryImagesOrientations();

			model.IsTrialVersion = false;
			
			return View("CategorySettings", model);
        }

		/// <summary>
		/// Rebuilds the whole settings object from the posted form rather than from stored values.
		/// Each value is then saved through the store-scope helper with its override flag.
		/// </summary>
		[HttpPost]
		public async Task<ActionResult> Settings(CategorySettingsAdminModel model)
		{
			// An invalid post redirects back to the GET page. Nothing is saved, and the posted
			// values are lost rather than shown again.
			if (!ModelState.IsValid)
			{
                return RedirectToAction("Settings");
			}

			var storeScope = await StoreContext.GetActiveStoreScopeConfigurationAsync();
			
			var smartProductCollectionsCategorySettings = model.ToEntity();

			var storeScopeSetting = new StoreScopeSettingsHelper<SmartProductCollectionsCategorySettings>(smartProductCollectionsCategorySettings, storeScope, _settingService);

			await storeScopeSetting.SaveStoreSettingAsync(model.Enabled_OverrideForStore, x => x.Enabled);
			await storeScopeSetting.SaveStoreSettingAsync(model.WidgetZone_OverrideForStore, x => x.WidgetZone);
			await storeScopeSetting.SaveStoreSettingAsync(model.ShowProductsFromSubcategories_OverrideForStore, s => s.ShowProductsFromSubcategories);
			await storeScopeSetting.SaveStoreSettingAsync(model.NumberOfProducts_OverrideForStore, s => s.NumberOfProducts);
			await storeScopeSetting.SaveStoreSettingAsync(model.NumberOfSubcategoriesToShow_OverrideForStore, s => s.NumberOfSubcategoriesToShow);
			await storeScopeSetting.SaveStoreSettingAsync(model.CategoryImagesOrientation_OverrideForStore, s => s.CategoryImagesOrientation);
			await storeScopeSetting.SaveStoreSettingAsync(model.CategoryGroupIds_OverrideForStore, s => s.CategoryGroupIds);

			var numberOfProducts = model.NumberOfProducts;

			// Without a store override, the count pushed to the groups comes from the stored value
			// for store 0, not from the form. The shared value is loaded if there is no
			// store-specific one, and the injected setting is the default. For example, if the
			// form posts 8 without the override and the shared value is 6, the groups get 6.
			if (!model.NumberOfProducts_OverrideForStore)
			{
				numberOfProducts = await _settingService.GetSettingByKeyAsync(
                    "smartproductcollectionscategorysettings.numberofproducts", _smartProductCollectionsCategorySettings.NumberOfProducts, 0, true);
			}

			// Each group linked in the map gets this product count, so a group's own count is
			// overwritten on every settings save.
			await UpdateCategoryGroupNumberOfProductsSettingAsync(model.CategoryGroupIds, numberOfProducts);
            
            // Both caches are cleared after the writes so that the next read sees the new settings
            // and group counts. The second call clears only entries under this plugin's prefix.
            await _settingService.ClearCacheAsync();
            await _cacheManager.RemoveByPrefixAsync(Constants.CacheKeys.SmartProductCollectionsBaseCacheKey);

            SuccessNotification(await _localizationService.GetResourceAsync("Admin.Configuration.Updated"));

            return RedirectToAction("Settings");
		}

        /// <summary>
        /// Creates a published group for the given store with no widget zone, using the injected
        /// product count. The id is read after CreateGroupAsync, so the plain-text response carries
        /// the id the create call set.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> CreateProductsGroup(int categoryId, int storeId)
        {
            var group = new ProductsGroup
            {
                Published = true,
                NumberOfProductsPerItem = _smartProductCollectionsCategorySettings.NumberOfProducts,
                WidgetZone = null,
                Store = storeId
            };
            await _productsGroupService.CreateGroupAsync(group);
            return Content(group.Id.ToString());
        }

        /// <summary>
        /// Lists categories for a search box, including hidden ones. Each name is replaced by its
        /// breadcrumb path so that categories with the same name can be told apart.
        /// </summary>
        public async Task<JsonResult> GetAllCategories(string categoryName = "")
        {
            var categories = await (await _categoryService.GetAllCategoriesAsync(categoryName: categoryName, showHidden: true))
                .SelectAwait(async x => new
                {
                    id = x.Id,
                    name = await _categoryService.GetFormattedBreadCrumbAsync(x)
                }).ToListAsync();

            return Json(categories);
        }

        [HttpPost]
        public async Task<ActionResult> GetProductsGroupTabs(int groupId)
        {
            const string CategoryViewName = "Templates/_GroupItemCategoryTemplate";
            const string CategoryCustomListViewName = "Templates/_GroupItemCustomCategoryListTemplate";

            var group = await _productsGroupService.GetGroupByIdAsync(groupId);
            // An unknown id throws instead of rendering an empty tab list.
            if (group == null)
            {
                throw new ArgumentException("No group found with the specified id");
            }

            var model = group.ToModel();

            var items = await _productsGroupItemService.GetAllItemsForGroupAsync(group.Id);
            // Tabs are mapped to models and then ordered by DisplayOrder, so the rendered order
            // follows that field and not the storage order.
            model.Items = items.Select(x => x.ToModel())
                           .OrderBy(x => x.DisplayOrder)
                           .ToList();

            foreach (var item in model.Items)
            {
                // Finds the stored entity for this model item, so its titles are localized from
                // the record itself.
                var itemEntity = (await _productsGroupItemService.GetAllItemsForGroupAsync(group.Id)).FirstOrDefault(x => x.Id == item.Id);
                item.CustomViewName = CategoryViewName;
                // Every tab is offered category entities, whatever its current source type.
                item.AvailableEntities = await _smartProductCollectionsHelper.GetAvailableEntitiesForSourceTypeAsync(ProductsSourceType.Category);
                // Only a tab whose source type and sort method are both the custom list gets the
                // hand-picked template. This is the same pair of values that
                // EnableCategoryCustomCollection writes when switched on.
                if (item.SourceType == ProductsSourceType.CustomList && item.SortMethod == ProductsSortMethod.CustomList)
                {
                    item.CustomViewName = CategoryCustomListViewName;
                    item.EnableCategoryCustomCollection = true;
                }
                        
                await AddLocalesAsync(_languageService, item.Locales, async (locale, languageId) =>
                {
                    // Passing false for both flags gives only stored translations. A language with
                    // no translation gets an empty title instead of the default one.
                    locale.Title = await LocalizationService.GetLocalizedAsync(itemEntity, x => x.Title, languageId, false, false);
                });
            }
            await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
            {
                locale.Title = await LocalizationService.GetLocalizedAsync(group, x => x.Title, languageId, false, false);
            });

            return View("Shared/_ProductGroupItems", model);
        }

        /// <summary>
        /// Overwrites the whole category-to-group string for the given store with the value the
        /// caller sends, without checking it.
        /// </summary>
        [HttpPost]
        public async Task SaveCategoryGroupIdsSetting(string categoryGroupIds, int storeId)
		{
            await _settingService.SetSettingAsync("smartproductcollectionscategorysettings.categorygroupids", categoryGroupIds, storeId);
		}

		private async Task<IList<SelectListItem>> GetSupportedWidgetZonesAsync()
		{
			// The widget zone named by this setting is preselected. If the setting is absent, the
			// fallback name is used, and no option is selected when that zone is not supported.
			var defaultWidgetZone = await _settingService.GetSettingByKeyAsync("SmartProductCollectionsCategorySettings.DefaultSelectedWidgetZone", "home_page_before_news");

			return (await _installHelper.GetSupportedWidgetZonesAsync(Constants.Plugin.SystemName)).Select(x => new SelectListItem
			{
				Text = x.ToString(),
				Value = x.ToString(),
				Selected = x.ToString().Equals(defaultWidgetZone)
			}).ToList();
		}

		/// <summary>
		/// Switches a tab between a hand-picked list and its category source, then saves it and
		/// returns the matching editor template.
		/// </summary>
		[HttpPost]
		public async Task<ActionResult> EnableCategoryCustomCollection(ProductsGroupItemAdminModel model)
		{
			var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(model.Id);
			if (groupItem == null)
			{
				throw new ArgumentException("No group item found with the specified id");
			}

            // Switching on sets both the sort method and the source type to the custom list.
            // Switching off restores the category source with default order.
            if (model.EnableCategoryCustomCollection)
		    {
			    groupItem.SortMethod = ProductsSortMethod.CustomList;
                groupItem.SourceType = ProductsSourceType.CustomList;
			}
            else
		    {
				groupItem.SortMethod = ProductsSortMethod.DefaultOrder;
                groupItem.SourceType = ProductsSourceType.Category;
			}

			await _productsGroupItemService.UpdateGroupItemAsync(groupItem);

			var groupItemModel = groupItem.ToModel();
			// The template is chosen by the new source type. If the helper returns no view name,
			// an empty result is sent and nothing is rendered.
			var viewName = _smartProductCollectionsHelper.GetCustomViewNameForSourceType(groupItem.SourceType);
			groupItemModel.AvailableEntities = await _smartProductCollectionsHelper.GetAvailableEntitiesForSourceTypeAsync(groupItem.SourceType);
			groupItemModel.EnableCategoryCustomCollection = model.EnableCategoryCustomCollection;

			if (string.IsNullOrEmpty(viewName))
			{
				return new EmptyResult();
			}

            // This holds exactly when the switch was turned on. The template is then replaced by
            // the custom-list one, the same one GetProductsGroupTabs uses for such tabs.
            if (groupItem.SourceType == ProductsSourceType.CustomList && groupItem.SortMethod == ProductsSortMethod.CustomList)
            {
                viewName = "Templates/_GroupItemCustomCategoryListTemplate";
            }

			return View(viewName, groupItemModel);
		}

        /// <summary>
        /// The lowercase values are what gets stored; the capitalised texts are only shown in the
        /// list.
        /// </summary>
        private IList<SelectListItem> GetSupportedCategoryImagesOrientations()
		{
			return new List<SelectListItem>
			{
				new SelectListItem
				{
					Text = "Portrait",
					Value = "portrait"
				},
				new SelectListItem
				{
					Text = "Landscape",
					Value = "landscape"
				}
			};
		}

        /// <summary>
        /// Does nothing for a null or empty string. Otherwise each comma-separated entry, with
        /// blanks removed, goes to the pair helper, and the value of each resulting pair is used as
        /// a group id.
        /// </summary>
        private async Task UpdateCategoryGroupNumberOfProductsSettingAsync(string categoryGroupIds, int numberOfProducts)
		{
			if (string.IsNullOrEmpty(categoryGroupIds))
			{
				return;
			}

            var categoryGroups = categoryGroupIds.Split(
				new char[] { ',' },
				StringSplitOptions.RemoveEmptyEntries
			);

			var groupsDictionary = _convertToDictionaryHelper.CreateDictionaryFromSemicolonSeparatedPairs<int, int>(categoryGroups);
			// For example, entries mapping category 5 to group 12 and category 7 to group 13
			// update groups 12 and 13. Two categories that share one group update that group twice
			// with the same count.
			foreach (var group in groupsDictionary)
			{
				// Group ids that no longer exist are skipped silently.
				var productsGroup = await _productsGroupService.GetGroupByIdAsync(group.Value);
				if (productsGroup != null)
				{
					productsGroup.NumberOfProductsPerItem = numberOfProducts;
					await _productsGroupService.UpdateGroupAsync(productsGroup);
				}
			}
		}

        private async Task<IList<CategorySourceAdminModel>> PrepareSelectedCategoriesAsync(string categoryGroupIds)
        {
            var categories = new List<CategorySourceAdminModel>();

            var categoryValues = categoryGroupIds.Split(',');
			var categoriesDictionary = _convertToDictionaryHelper.CreateDictionaryFromSemicolonSeparatedPairs<int, int>(categoryValues);
			foreach (var category in categoriesDictionary)
			{
				var categoryEntity = await _categoryService.GetCategoryByIdAsync(category.Key);
                // The pattern skips both a null result and a deleted category.
                if (categoryEntity is not { Deleted: false })
                    continue;
                
                // The name is localized for the current admin language. ProductGroupId carries the
                // map value, so the page can open that category's group.
                categories.Add(new CategorySourceAdminModel
                {
                    Id = categoryEntity.Id,
                    Name = await LocalizationService.GetLocalizedAsync(categoryEntity, x => x.Name),
                    ProductGroupId = category.Value
                });
			}

            return categories;
        }

        #endregion
    }
}
