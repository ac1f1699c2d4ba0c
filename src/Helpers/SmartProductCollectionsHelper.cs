/*
 * Builds admin drop-down lists of categories, manufacturers and vendors, and maps a tab's source
 * type or sort method to a default title, a view path, an entity list or a catalog sort order. The
 * three list builders share one pattern: load all entities, turn each into a SelectListItem whose
 * value is the entity Id, then insert a localized "not selected" entry with value "0" at the
 * front. GetAvailableEntitiesForSourceTypeAsync sends only Category, Manufacturer and Vendor to
 * those builders and gives an empty list for every other source type. The other methods are plain
 * switches with a fallback for unmatched values: the generic title resource, an empty view name,
 * Position sorting or an empty tab title. No state is kept beyond the injected services.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Vendors;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Helpers
{
    public class SmartProductCollectionsHelper : ISmartProductCollectionsHelper
    {
        #region Fields

        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IVendorService _vendorService;
        private readonly ILocalizationService _localizationService;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the four services; every method reads them and none changes them.
        /// </summary>
        public SmartProductCollectionsHelper(ICategoryService categoryService,
            IManufacturerService manufacturerService,
            IVendorService vendorService,
            ILocalizationService localizationService)
        {
            this._categoryService = categoryService;
            this._manufacturerService = manufacturerService;
            this._vendorService = vendorService;
            this._localizationService = localizationService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Category labels are breadcrumbs built with the "&gt;&gt;" separator, so each category
        /// shows its parents' names before its own and same-named categories in different branches
        /// can be told apart.
        /// </summary>
        public async Task<IList<SelectListItem>> GetAvailableCategoriesAsync()
        {
            // SelectAwait awaits each breadcrumb in turn before ToListAsync collects the results,
            // so the work grows with the number of categories.
            var allAvailableCategoriesSelects = await (await _categoryService.GetAllCategoriesAsync()).SelectAwait(async category => new SelectListItem
            {
                Text = await _categoryService.GetFormattedBreadCrumbAsync(category, null, ">>"),
                Value = category.Id.ToString()
            }).ToListAsync();

            // The placeholder goes at index 0 with value "0", so the list always has at least one
            // entry, even when the store has no categories.
            allAvailableCategoriesSelects.Insert(0, new SelectListItem
            {
                Text = await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Admin.NotSelected"),
                Value = "0"
            });

            return allAvailableCategoriesSelects;
        }

        public async Task<IList<SelectListItem>> GetAvailableManufacturersAsync()
        {
            // returnDefaultValue: true makes a manufacturer with no translation in the current
            // language show its stored Name, not an empty label.
            var allAvailableManufacturerSelects = await (await _manufacturerService.GetAllManufacturersAsync()).SelectAwait(async manufacturer => new SelectListItem
            {
                Text = await _localizationService.GetLocalizedAsync(manufacturer, x => x.Name, returnDefaultValue: true),
                Value = manufacturer.Id.ToString()
            }).ToListAsync();

            // Same "not selected" placeholder as the category list, with value "0" meaning no
            // manufacturer is chosen.
            allAvailableManufacturerSelects.Insert(0, new SelectListItem
            {
                Text = await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Admin.NotSelected"),
                Value = "0"
            });

            return allAvailableManufacturerSelects;
        }

        public async Task<IList<SelectListItem>> GetAvailableVendorsAsync()
        {
            // Vendor labels use the same localized-name fallback as manufacturers.
            var allAvailableVendorSelects = await (await _vendorService.GetAllVendorsAsync()).SelectAwait(async vendor => new SelectListItem
            {
                Text = await _localizationService.GetLocalizedAsync(vendor, x => x.Name, returnDefaultValue: true),
                Value = vendor.Id.ToString()
            }).ToListAsync();

            // Placeholder first, so a vendor tab with no vendor picked keeps EntityId 0.
            allAvailableVendorSelects.Insert(0, new SelectListItem
            {
                Text = await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Admin.NotSelected"),
                Value = "0"
            });

            return allAvailableVendorSelects;
        }

        /// <summary>
        /// Category, Manufacturer and Vendor get no default title and return an empty string; any
        /// value not listed falls to the generic Default resource.
        /// </summary>
        public async Task<string> GetDefaultTitleForSourceTypeAsync(ProductsSourceType sourceType)
        {
            switch (sourceType)
            {
                case ProductsSourceType.FeaturedProducts:
                    return await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Public.DefaultGroupTitle.Featured");
                case ProductsSourceType.BestSellers:
                    return await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Public.DefaultGroupTitle.BestSellers");
                case ProductsSourceType.NewProducts:
                    return await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Public.DefaultGroupTitle.NewProducts");
                case ProductsSourceType.MarkedAsNew:
                    return await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Public.DefaultGroupTitle.MarkedAsNew");
                case ProductsSourceType.CustomList:
                    return await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Public.DefaultGroupTitle.CustomList");
                case ProductsSourceType.Category:
                case ProductsSourceType.Manufacturer:
                case ProductsSourceType.Vendor:
                    return String.Empty;
                default:
                    return await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Public.DefaultGroupTitle.Default");
            }
        }

        /// <summary>
        /// NewProducts and MarkedAsNew share one template; an unlisted source type returns an empty
        /// string, not a view path.
        /// </summary>
        public string GetCustomViewNameForSourceType(ProductsSourceType sourceType)
        {
            switch (sourceType)
            {
                case ProductsSourceType.FeaturedProducts:
                    return "Templates/_GroupItemFeaturedProductsTemplate";
                case ProductsSourceType.BestSellers:
                    return "Templates/_GroupItemBestsellersTemplate";
                case ProductsSourceType.NewProducts:
                    return "Templates/_GroupItemNewProductsTemplate";
                case ProductsSourceType.MarkedAsNew:
                    return "Templates/_GroupItemNewProductsTemplate";
                case ProductsSourceType.Category:
                    return "Templates/_GroupItemCategoryTemplate";
                case ProductsSourceType.Manufacturer:
                    return "Templates/_GroupItemManufacturerTemplate";
                case ProductsSourceType.Vendor:
                    return "Templates/_GroupItemVendorTemplate";
                case ProductsSourceType.CustomList:
                    return "Templates/_GroupItemCustomListTemplate";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Source types without a backing entity get a new empty list, never null, and without the
        /// "not selected" placeholder.
        /// </summary>
        public async Task<IList<SelectListItem>> GetAvailableEntitiesForSourceTypeAsync(ProductsSourceType sourceType)
        {
            switch (sourceType)
            {
                case ProductsSourceType.Category:
                    return await GetAvailableCategoriesAsync();
                case ProductsSourceType.Manufacturer:
                    return await GetAvailableManufacturersAsync();
                case ProductsSourceType.Vendor:
                    return await GetAvailableVendorsAsync();
                default:
                    return new List<SelectListItem>();
            }
        }

        /// <summary>
        /// Only five sort methods have a direct catalog order; Newest maps to CreatedOn, and every
        /// other value, such as DefaultOrder, Featured, Bestsellers, OnSale or CustomList, falls
        /// back to Position.
        /// </summary>
        public ProductSortingEnum GetSortMethod(ProductsSortMethod sortMethod)
        {
            switch (sortMethod)
            {
                case ProductsSortMethod.NameAscending:
                    return ProductSortingEnum.NameAsc;
                case ProductsSortMethod.NameDescending:
                    return ProductSortingEnum.NameDesc;
                case ProductsSortMethod.PriceAscending:
                    return ProductSortingEnum.PriceAsc;
                case ProductsSortMethod.PriceDescending:
                    return ProductSortingEnum.PriceDesc;
                case ProductsSortMethod.Newest:
                    return ProductSortingEnum.CreatedOn;
                default:
                    return ProductSortingEnum.Position;
            }
        }

        /// <summary>
        /// tabTitle starts empty, so a sort method not matched below returns an empty string;
        /// Newest reads the NewProducts key and CustomList reads the CategoryCustomList key.
        /// </summary>
        public async Task<string> GetTabTitleBySortMethodAsync(ProductsSortMethod sortMethod)
        {
            var tabTitle = string.Empty;

            switch (sortMethod)
            {
                case ProductsSortMethod.DefaultOrder:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.DefaultOrder");
                    break;
                case ProductsSortMethod.NameAscending:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.NameAscending");
                    break;
                case ProductsSortMethod.NameDescending:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.NameDescending");
                    break;
                case ProductsSortMethod.PriceAscending:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.PriceAscending");
                    break;
                case ProductsSortMethod.PriceDescending:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.PriceDescending");
                    break;
                case ProductsSortMethod.Newest:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.NewProducts");
                    break;
                case ProductsSortMethod.MarkedAsNew:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.MarkedAsNewProducts");
                    break;
                case ProductsSortMethod.Featured:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.FeaturedProducts");
                    break;
                case ProductsSortMethod.Bestsellers:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.Bestsellers");
                    break;
                case ProductsSortMethod.OnSale:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.OnSale");
                    break;
                case ProductsSortMethod.CustomList:
                    tabTitle = await _localizationService.GetResourceAsync("ObneRia.Nop.Plugins.SmartProductCollections.Categories.ProductsSourceTypeTitle.CategoryCustomList");
                    break;
            }

            return tabTitle;
        }
        #endregion
    }
}
