/*
 * Serves two storefront fragments for product collections: a product grid for one collection item,
 * and a category block with its picture, its leading subcategories and its tabs. Both paths turn a
 * collection item into a list of product ids through GetProductsBasedOnSourceTypeAsync. Only those
 * ids are cached, under a key built from the customer's role ids, the item id and the store id.
 * Products and overview models are then loaded fresh on each request. The category block first
 * checks that the category may be shown, then finds its collection group in the plugin settings,
 * and fills products into its first active tab only.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Security;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Factories;
using Nop.Web.Infrastructure.Cache;
using Nop.Web.Models.Catalog;
using ObneRia.Nop.Core.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using ObneRia.Nop.Plugins.SmartProductCollections.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;
using ObneRia.Nop.Plugins.SmartProductCollections.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;
using ObneRia.Nop.Framework.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Web.Models.Media;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Controllers
{
    public class SmartProductCollectionsController : BasenorveRiaPublicController
    {
        #region Fields

        /// <summary>
        /// Holds the cached product id lists and category picture models; the parts of each key are
        /// what keep results apart per role set, store, language and connection.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager;

        private readonly IWorkContext _workContext;

        private readonly IWebHelper _webHelper;

        private readonly IStoreContext _storeContext;

        private readonly IProductModelFactory _productModelFactory;

        private readonly ICategoryService _categoryService;

        private readonly IProductService _productService;

        private readonly IPictureService _pictureService;

        private readonly IPermissionService _permissionService;

        private readonly IAclService _aclService;

        private readonly IStoreMappingService _storeMappingService;

        private readonly ILocalizationService _localizationService;

        private readonly IProductsGroupItemService _productsGroupItemService;

        /// <summary>
        /// Category block settings: how many products to show, whether subcategory products count,
        /// how many subcategories to list, and the string that maps categories to groups.
        /// </summary>
        private readonly SmartProductCollectionsCategorySettings _smartProductCollectionsCategorySettings;

        private readonly MediaSettings _mediaSettings;

        private readonly IConvertToDictionaryHelper _convertToDictionaryHelper;

        private readonly ISmartProductCollectionsHelper _smartProductCollectionsHelper;

        private readonly IProductsGroupService _productsGroupService;

        /// <summary>
        /// Supplies the thumbnail sizes used for the category picture and for product pictures in
        /// the first tab.
        /// </summary>
        private readonly SmartProductCollectionsSettings _smartProductCollectionsSettings;

        #endregion

        #region Ctor

        public SmartProductCollectionsController(IStaticCacheManager staticCacheManager,
            IWorkContext workContext,
            IProductService productService,
            IStoreContext storeContext,
            IProductModelFactory productModelFactory,
            IPermissionService permissionService,
            IPictureService pictureService,
            ILocalizationService localizationService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            IWebHelper webHelper,
            ICategoryService categoryService,
            IProductsGroupItemService productsGroupItemService,
            IConvertToDictionaryHelper convertToDictionaryHelper,
            ISmartProductCollectionsHelper smartProductCollectionsHelper,
            MediaSettings mediaSettings,
            SmartProductCollectionsCategorySettings smartProductCollectionsCategorySettings,
            IProductsGroupService productsGroupService,
            SmartProductCollectionsSettings smartProductCollectionsSettings)
        {
            _staticCacheManager = staticCacheManager;
            _productsGroupItemService = productsGroupItemService;
            _smartProductCollectionsCategorySettings = smartProductCollectionsCategorySettings;
            _productsGroupService = productsGroupService;
            _convertToDictionaryHelper = convertToDictionaryHelper;
            _smartProductCollectionsHelper = smartProductCollectionsHelper;
            _productService = productService;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _permissionService = permissionService;
            _categoryService = categoryService;
            _pictureService = pictureService;
            _localizationService = localizationService;
            _mediaSettings = mediaSettings;
            _workContext = workContext;
            _webHelper = webHelper;
            _storeContext = storeContext;
            _productModelFactory = productModelFactory;
            _smartProductCollectionsSettings = smartProductCollectionsSettings;
        }

        #endregion

        #region GetProductsForItem        

        /// <summary>
        /// A request that reaches this overload gets an empty response, so nothing renders.
        /// </summary>
        [HttpGet]
        public ActionResult GetProductsForItem()
        {
            return new EmptyResult();
        }

        /// <summary>
        /// Builds the grid for one collection item; categoryId only chooses which limits apply and
        /// is not used to filter products.
        /// </summary>
        public async Task<ActionResult> GetProductsForItem(int id, int categoryId = default)
        {            
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(id);

            if (groupItem == null)
            {
                // An unknown item id fails the request with an exception rather than returning an
                // empty grid.
                throw new ArgumentException("No group item found with the specified id");
            }

            var groupItemGroup = await _productsGroupService.GetGroupByIdAsync(groupItem.GroupId);

            var showProductsFromSubcategories = true;

            // A positive categoryId marks a request from the category block, so the product count
            // and the subcategory choice come from the category settings instead of the group. For
            // example, with a group set to 12 per item and a category setting of 8, a call with
            // categoryId 3 asks for 8 products. The count is written onto the loaded group object
            // before the cache lookup reads it.
            if (categoryId > 0)
            {
                groupItemGroup.NumberOfProductsPerItem = _smartProductCollectionsCategorySettings.NumberOfProducts;

                showProductsFromSubcategories = _smartProductCollectionsCategorySettings.ShowProductsFromSubcategories;
            }

            var currentStoreId = (await _storeContext.GetCurrentStoreAsync()).Id;

            var customer = await _workContext.GetCurrentCustomerAsync();



            // Uses the same cache key constant and key parts as the first tab in
            // PrepareCategoryTabsAsync. This action and that tab therefore share one cached id
            // list per role set, item, store, product count and subcategory choice.
            var productIds = await _staticCacheManager.GetAsync(
                StaticCacheManager.PrepareKeyForDefaultCache(CacheKeys.SmartProductCollectionsGroupItemsCacheKey, (await CustomerService.GetCustomerRoleIdsAsync(customer)), groupItem.Id, currentStoreId, groupItemGroup.NumberOfProductsPerItem, showProductsFromSubcategories),
                async () => (await GetProductsBasedOnSourceTypeAsync(groupItem.Id, groupItem.SourceType, groupItemGroup.NumberOfProductsPerItem, groupItem.EntityId, groupItem.SortMethod, showProductsFromSubcategories))
                    .Select(product => product.Id)
                    .ToArray());

            // Only ids come from the cache; products and their overview models are rebuilt from
            // current data on every request.
            var products = await _productService.GetProductsByIdsAsync(productIds);

            var productsModels = (await _productModelFactory.PrepareProductOverviewModelsAsync(products)).ToList();
            return View("_Grid", productsModels);
        }

        #endregion

        #region PrepareCategoryGroup

        public ActionResult PrepareCategoryGroup()
        {
            return new EmptyResult();
        }

        [HttpPost]
        public async Task<ActionResult> PrepareCategoryGroup(int categoryId)
        {
            var category = await _categoryService.GetCategoryByIdAsync(categoryId);

            if (!await IsCategoryAvailableAsync(category))
            {
                return new EmptyResult();
            }

            // The false argument leaves hidden subcategories out of the list.
            var subCategories = await _categoryService.GetAllCategoriesByParentCategoryIdAsync(category.Id, false);

            // Each comma-separated piece of the setting is handed to the helper that builds the
            // category-to-group map, and the entry whose key is this category supplies groupId.
            // When no entry matches, FirstOrDefault returns the default pair, so groupId becomes
            // 0.
            var categoryGroupIds = _smartProductCollectionsCategorySettings.CategoryGroupIds.Split(',');

            var groupId = _convertToDictionaryHelper
                .CreateDictionaryFromSemicolonSeparatedPairs<int, int>(categoryGroupIds)
                .FirstOrDefault(x => x.Key == category.Id).Value;

            // DisplayViewAllSubcategoriesLink is true only when some subcategories go unlisted.
            // With 7 subcategories and a limit of 5, the link shows alongside 5 names; with
            // exactly 5, no link shows.
            var model = new CategoryGroupModel
            {
                Id = category.Id,
                Name = await LocalizationService.GetLocalizedAsync(category, x => x.Name),
                SeName = await UrlRecordService.GetSeNameAsync(category),
                PictureModel = await PrepareCategoryPictureAsync(category),
                DisplayViewAllSubcategoriesLink = (subCategories.Count > _smartProductCollectionsCategorySettings.NumberOfSubcategoriesToShow)
            };

            // Keeps the first NumberOfSubcategoriesToShow subcategories in the order returned, and
            // awaits the localized name and search-engine slug for each one in turn.
            model.SubCategories = await subCategories
                .Take(_smartProductCollectionsCategorySettings.NumberOfSubcategoriesToShow)
                .SelectAwait(async x => new CategoryModel.SubCategoryModel
                {
                    Id = x.Id,
                    Name = await LocalizationService.GetLocalizedAsync(x, y => y.Name),
                    SeName = await UrlRecordService.GetSeNameAsync(x)
                }).ToListAsync();

            model.Tabs = await PrepareCategoryTabsAsync(groupId);

            return View("_CategoryGroup", model);
        }

        /// <summary>
        /// Runs the storefront visibility checks in order: missing or deleted, then unpublished
        /// (unless the user may manage categories), then ACL, then store mapping. The first failure
        /// returns false.
        /// </summary>
        private async Task<bool> IsCategoryAvailableAsync(Category category)
        {
            if (category == null || category.Deleted)
                return false;

            if (!category.Published && !await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCategories))
                return false;

            if (!await _aclService.AuthorizeAsync(category))
                return false;

            if (!await _storeMappingService.AuthorizeAsync(category))
                return false;

            return true;
        }

        private async Task<PictureModel> PrepareCategoryPictureAsync(Category category)
        {
            var pictureSize = _smartProductCollectionsSettings.CategoryThumbImageSize;
            var languageId = (await _workContext.GetWorkingLanguageAsync()).Id;

            var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
            // The key combines the category id, thumbnail size, language, whether the connection
            // is secure, and the store id. This keeps the URLs for each language and for http and
            // https in separate entries.
            var cacheKey = StaticCacheManager.PrepareKeyForDefaultCache(NopModelCacheDefaults.CategoryPictureModelKey,
                category.Id, pictureSize, true, languageId, _webHelper.IsCurrentConnectionSecured(), storeId);

            return await _staticCacheManager.GetAsync(cacheKey, async () =>
            {
                var categoryName = await _localizationService.GetLocalizedAsync(category, x => x.Name);

                return new PictureModel
                {
                    FullSizeImageUrl = await _pictureService.GetPictureUrlAsync(category.PictureId, 0),
                    ImageUrl = await _pictureService.GetPictureUrlAsync(category.PictureId, pictureSize),
                    Title = string.Format(await _localizationService.GetResourceAsync("Media.Category.ImageLinkTitleFormat"), categoryName),
                    AlternateText = string.Format(await _localizationService.GetResourceAsync("Media.Category.ImageAlternateTextFormat"), categoryName),
                };
            });
        }

        /// <summary>
        /// Returns one tab per active item in the group, in the order the service lists them. Only
        /// the first tab gets products; the others carry just their id and title, and
        /// GetProductsForItem can return a grid for any of them by item id.
        /// </summary>
        private async Task<IList<CollectionTabModel>> PrepareCategoryTabsAsync(int groupId)
        {
            var groupItems = (await _productsGroupItemService.GetAllItemsForGroupAsync(groupId)).Where(x => x.Active).ToList();

            var tabModels = new List<CollectionTabModel>();

            var isFirstTab = true;

            var numberOfProducts = _smartProductCollectionsCategorySettings.NumberOfProducts;

            foreach (var tab in groupItems)
            {
                var tabModel = new CollectionTabModel
                {
                    Id = tab.Id,
                    Title = await LocalizationService.GetLocalizedAsync(tab, x => x.Title),
                };

                // An item with no localized or stored title is named by the helper after its sort
                // method.
                if (string.IsNullOrEmpty(tabModel.Title))
                {
                    tabModel.Title = await _smartProductCollectionsHelper.GetTabTitleBySortMethodAsync(tab.SortMethod);
                }

                // The flag is cleared once the first active item has been loaded, so at most one
                // tab's products are fetched per call.
                if (isFirstTab)
                {
                    var currentStoreId = (await _storeContext.GetCurrentStoreAsync()).Id;

                    // Uses the category settings for product count and subcategory inclusion,
                    // which are the same limits GetProductsForItem applies when given a
                    // categoryId.
                    var productIds = await _staticCacheManager.GetAsync(
                                        StaticCacheManager.PrepareKeyForDefaultCache(CacheKeys.SmartProductCollectionsGroupItemsCacheKey, (await CustomerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync())), tab.Id, currentStoreId, numberOfProducts, _smartProductCollectionsCategorySettings.ShowProductsFromSubcategories),
                                        async () => (await GetProductsBasedOnSourceTypeAsync(tab.Id, tab.SourceType, numberOfProducts, tab.EntityId, tab.SortMethod, _smartProductCollectionsCategorySettings.ShowProductsFromSubcategories))
                                            .Select(product => product.Id)
                                            .ToArray());

                    var productImageSize = _smartProductCollectionsSettings.ProductThumbImageSize;

                    var products = await _productService.GetProductsByIdsAsync(productIds);

                    // Specification attributes are skipped and thumbnails use the plugin's product
                    // size; these models are built outside the cache on every call.
                    var productModels = await _productModelFactory.PrepareProductOverviewModelsAsync(products, prepareSpecificationAttributes: false, productThumbPictureSize: productImageSize);

                    tabModel.Products = productModels.ToList();

                    isFirstTab = false;
                }

                tabModels.Add(tabModel);
            }

            return tabModels;
        }

        /// <summary>
        /// Adds the current store id to the item's source, sort and count settings, passes them to
        /// the group item service, and returns its product list unchanged.
        /// </summary>
        private async Task<IList<Product>> GetProductsBasedOnSourceTypeAsync(int groupItemId,
            ProductsSourceType sourceType,
            int numberOfProducts,
            int entityId = default,
            ProductsSortMethod sortMethod = ProductsSortMethod.DefaultOrder,
            bool showProductsFromSubcategories = true)
        {
            return await _productsGroupItemService.GetProductsBasedOnSourceTypeAsync(groupItemId, sourceType, numberOfProducts,
                entityId, sortMethod, (await _storeContext.GetCurrentStoreAsync()).Id, showProductsFromSubcategories: showProductsFromSubcategories);
        }

        #endregion
    }
}
