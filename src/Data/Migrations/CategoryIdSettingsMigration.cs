/*
 * Turns the older per-category setting values into stored collection groups. Up reads the
 * category-id and source-id settings and maps the source keys to sort methods once. It then
 * creates, for each category that still exists, one group holding one tab per sort method. The
 * category-to-group pairs are saved in a new setting, then the old settings are deleted and the
 * setting cache is cleared, in that order. Async service calls are blocked on with Result and Wait
 * because Up is synchronous.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using ObneRia.Nop.Core.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Data.Migrations
{
    /// <summary>
    /// The version stamp sorts after the schema migration's, so the group tables are created before
    /// this migration inserts into them.
    /// </summary>
    [NopMigration("2020/04/22 09:00:00:0000015", "Smart Product Collections Category Id Settings Migration", MigrationProcessType.NoMatter)]
    public class CategoryIdSettingsMigration : AutoReversingMigration
    {
        #region private fields
        private IMigrationManager _migrationManager;

        private readonly ISettingService _settingService;
        private readonly IConvertToDictionaryHelper _convertToDictionaryHelper;
        private readonly ICategoryService _categoryService;
        private readonly IProductsGroupService _productsGroupService;
        private readonly IProductsGroupItemService _productsGroupItemService;
        #endregion

        #region constructor
        public CategoryIdSettingsMigration(IMigrationManager migrationManager,
            ISettingService settingService,
            IConvertToDictionaryHelper convertToDictionaryHelper,
            ICategoryService categoryService,
            IProductsGroupService productsGroupService,
            IProductsGroupItemService productsGroupItemService)
        {
            this._settingService = settingService;
            this._migrationManager = migrationManager;
            this._convertToDictionaryHelper = convertToDictionaryHelper;
            this._categoryService = categoryService;
            this._productsGroupService = productsGroupService;
            this._productsGroupItemService = productsGroupItemService;
        }
        #endregion 

        public override void Up()
        {
            const int storeId = 0;
            var settingCategoryIds = _settingService.GetSettingAsync("smartproductcollectionscategorysettings.categoryids", storeId, true).Result;
            // Without this setting, or with an empty value, Up returns before creating groups,
            // writing the new setting or deleting the old ones.
            if (settingCategoryIds == null)
            {
                return;
            }

            var categoryIds = settingCategoryIds.Value;
            if (string.IsNullOrEmpty(categoryIds))
            {
                return;
            }

            // The source-id setting is optional; when it is absent, sourceIds stays empty and only
            // the category setting is deleted later.
            var settingSourceIds = _settingService.GetSettingAsync("smartproductcollectionscategorysettings.sourceids", storeId, true).Result;
            var sourceIds = string.Empty;
            if (settingSourceIds != null)
            {
                sourceIds = settingSourceIds.Value;
            }
            // Each group shows this many products per tab, and 4 is used when the setting is
            // missing.
            var numberOfProducts = this._settingService.GetSettingByKeyAsync("SmartProductCollectionsCategorySettings.NumberOfProducts", 4, storeId, true).Result;
            var migratedCategoryGroupIds = new List<string>();

            // Both values are comma-separated lists that are split and handed to the helper; only
            // the keys of the resulting dictionaries are read below, and the order they enumerate
            // in decides the display order of groups and tabs.
            var categoryIdsDictionary = _convertToDictionaryHelper.CreateDictionaryFromSemicolonSeparatedPairsSortedByValue<int, int>(categoryIds.Split(','));
            var sourceIdsDictionarySortedByValue = _convertToDictionaryHelper.CreateDictionaryFromSemicolonSeparatedPairsSortedByValue<int, int>(sourceIds.Split(','));
            // Sort methods are parsed once, so every migrated group gets the same tabs in the same
            // order.
            var parsedSortMethods = this.GetSortMethods(sourceIdsDictionarySortedByValue);

            // groupDisplayOrder only advances for categories that exist, so display orders stay
            // consecutive: keys 5, 9 and 12 with 9 missing give groups ordered 1 and 2.
            var groupDisplayOrder = 1;
            foreach (var categoryIdPair in categoryIdsDictionary)
            {
                // Tab order restarts at 1 in each group.
                var tabDisplayOrder = 1;
                var category = this._categoryService.GetCategoryByIdAsync(categoryIdPair.Key).Result;
                if (category == null)
                {
                    continue;
                }

                var group = new ProductsGroup
                {
                    Published = true,
                    Title = string.Empty,
                    DisplayOrder = groupDisplayOrder,
                    NumberOfProductsPerItem = numberOfProducts,
                    WidgetZone = null
                };
                // group.Id is read below for the tabs and for the saved pair, so the create call
                // must have set the new record's id by then.
                _productsGroupService.CreateGroupAsync(group).Wait();

                foreach (var sortMethod in parsedSortMethods)
                {
                    var groupItem = new ProductsGroupItem
                    {
                        Active = true,
                        Title = this.GetTabTitleBySortMethod(sortMethod),
                        SortMethod = sortMethod,
                        SourceType = ProductsSourceType.Category,
                        DisplayOrder = tabDisplayOrder,
                        EntityId = category.Id,
                        GroupId = group.Id
                    };
                    _productsGroupItemService.CreateGroupItemAsync(groupItem).Wait();
                    tabDisplayOrder++;
                }
                // Pairs are stored as categoryId:groupId, so category 5 in group 1 and category 12
                // in group 2 give "5:1,12:2" once joined.
                migratedCategoryGroupIds.Add($"{category.Id}:{group.Id}");

                groupDisplayOrder++;
            }

            // Save the category-to-group pairs of the migrated groups as the new setting
            _settingService.SetSettingAsync("smartproductcollectionscategorysettings.categorygroupids", string.Join(",", migratedCategoryGroupIds)).Wait();

            // Old settings are deleted only after the new one is saved; if every category was
            // missing, an empty category-group setting is still written and the old settings are
            // still removed.
            _settingService.DeleteSettingAsync(settingCategoryIds).Wait();
            if (settingSourceIds != null)
            {
                _settingService.DeleteSettingAsync(settingSourceIds).Wait();
            }

            // Clear the settings manager, so new data is taken
            _settingService.ClearCacheAsync().Wait();
        }

        /// <summary>
        /// Each key yields exactly one entry, so the list holds as many tabs as there are source
        /// keys; any key not listed below becomes DefaultOrder, so keys 15 and 35 would give two
        /// Default tabs.
        /// </summary>
        private IList<ProductsSortMethod> GetSortMethods(IDictionary<int, int> sortMethodsDictionary)
        {
            var sortMethods = new List<ProductsSortMethod>();
            foreach (var sortMethodPair in sortMethodsDictionary)
            {
                switch (sortMethodPair.Key)
                {
                    case 10:
                        sortMethods.Add(ProductsSortMethod.PriceAscending);
                        break;
                    case 20:
                        sortMethods.Add(ProductsSortMethod.Newest);
                        break;
                    // These are the old MarkedAsNew and Featured sortoptions
                    case 25:
                        sortMethods.Add(ProductsSortMethod.MarkedAsNew);
                        break;
                    case 30:
                        sortMethods.Add(ProductsSortMethod.Featured);
                        break;
                    case 40:
                        sortMethods.Add(ProductsSortMethod.Bestsellers);
                        break;
                    // This is an old OnSale option
                    case 50:
                        sortMethods.Add(ProductsSortMethod.OnSale);
                        break;
                    default:
                        sortMethods.Add(ProductsSortMethod.DefaultOrder);
                        break;
                }
            }

            return sortMethods;
        }
        /// <summary>
        /// Gives the fixed tab title for a sort method; any value outside the listed cases keeps
        /// the initial "Default", and MarkedAsNew is titled "Trending".
        /// </summary>
        private string GetTabTitleBySortMethod(ProductsSortMethod sortMethod)
        {
            var tabTitle = "Default";
            switch (sortMethod)
            {
                case ProductsSortMethod.DefaultOrder:
                    tabTitle = "Default";
                    break;
                case ProductsSortMethod.NameAscending:
                    tabTitle = "Name Asc";
                    break;
                case ProductsSortMethod.NameDescending:
                    tabTitle = "Name Desc";
                    break;
                case ProductsSortMethod.PriceAscending:
                    tabTitle = "Price Asc";
                    break;
                case ProductsSortMethod.PriceDescending:
                    tabTitle = "Price Desc";
                    break;
                case ProductsSortMethod.Newest:
                    tabTitle = "Newest";
                    break;
                case ProductsSortMethod.MarkedAsNew:
                    tabTitle = "Trending";
                    break;
                case ProductsSortMethod.Featured:
                    tabTitle = "Featured";
                    break;
                case ProductsSortMethod.Bestsellers:
                    tabTitle = "Bestsellers";
                    break;
                case ProductsSortMethod.OnSale:
                    tabTitle = "OnSale";
                    break;
                default:
                    break;
            }

            return tabTitle;
        }
    }
}
