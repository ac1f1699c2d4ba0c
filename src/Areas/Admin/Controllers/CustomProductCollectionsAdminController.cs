/*
 * Serves the back-office pages and AJAX calls for product collection groups and their items. A new
 * group is saved at once with defaults from settings, then edited on a page that lists its items
 * with their per-language titles. Single actions change one item at a time: its source type,
 * entity, sort method, title, active flag or position. Hand-picked product lists are stored as
 * entity mappings keyed by the item id, with the product id as the mapped id. The controller keeps
 * no state of its own beyond injected services, and each action reloads the entities it changes by
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Vendors;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using ObneRia.Nop.Framework;
using ObneRia.Nop.Framework.Areas.Admin.Controllers;
using ObneRia.Nop.Framework.Areas.Admin.ControllerAttributes;
using ObneRia.Nop.Mappings.Services;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Extensions;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using ObneRia.Nop.Plugins.SmartProductCollections.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Controllers
{
    /// <summary>
    /// This class-level attribute applies to every action below, including the AJAX endpoints.
    /// </summary>
    [ManagePluginsAdminAuthorize(Constants.Plugin.SystemName, false)]
    public class CustomProductCollectionsAdminController : BasenorveRiaAdminController
    {
        #region Private Fields

        /// <summary>
        /// These fields are set once in the constructor. LocalizationService and StoreService, used
        /// further down, are not among them.
        /// </summary>
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly IInstallHelper _installHelper;
        private readonly ILanguageService _languageService;
        private readonly ILocalizedEntityService _localizedEntityService;
        private readonly IProductsGroupService _productsGroupService;
        private readonly IProductsGroupItemService _productsGroupItemService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly IVendorService _vendorService;
        private readonly IEntityMappingService _entityMappingService;
        private readonly ISmartProductCollectionsHelper _smartProductCollectionsHelper;

        #endregion

        #region Ctor       
        public CustomProductCollectionsAdminController
            (
                ILocalizedEntityService localizedEntityService,
                IProductsGroupItemService productsGroupItemService,
                ILanguageService languageService,
                IProductsGroupService productsGroupService,
                ICategoryService categoryService,
                IManufacturerService manufacturerService,
                IVendorService vendorService,
                ISmartProductCollectionsHelper smartProductCollectionsHelper,
                IEntityMappingService entityMappingService,
                IStoreContext storeContext,
                IInstallHelper installHelper,
                ILocalizationService localizationService,
                ISettingService settingService)
        {
            _localizedEntityService = localizedEntityService;
            _productsGroupItemService = productsGroupItemService;
            _languageService = languageService;
            _productsGroupService = productsGroupService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _vendorService = vendorService;
            _smartProductCollectionsHelper = smartProductCollectionsHelper;
            _entityMappingService = entityMappingService;
            _storeContext = storeContext;
            _installHelper = installHelper;
            _localizationService = localizationService;
            _settingService = settingService;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds one empty row model for each group that has a widget zone. The grid's actual row
        /// data is fetched separately through ListProductsGroups. IsTrialVersion is fixed to false
        /// here.
        /// </summary>
        public async Task<ActionResult> ManageGroups()
        {
            var model = new ProductCollectionsAdminModel
            {
                ProductGroups = (await GetAllGroupsWithWidgetZoneAsync())
                    .Select(x => new ProductsGroupAdminModel())
                    .ToList(),
                IsTrialVersion = false
            };

            return View("ManageGroups", model);
        }

        /// <summary>
        /// Returns the paged grid data as JSON. The same list is built by PrepareListModelAsync for
        /// the grid and after a delete.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ListProductsGroups(ProductsGroupAdminSearchModel searchModel)
        {
            var groupModels = await PrepareListModelAsync(searchModel);

            return Json(groupModels);
        }

        /// <summary>
        /// The group is stored before the user edits anything, so the editor always works on an
        /// existing id. If the settings are absent, NumberOfProductsPerItem falls back to 6 and
        /// WidgetZone to home_page_before_products. The store is the current store.
        /// </summary>
        public async Task<ActionResult> CreateProductsGroup()
        {
            var group = new ProductsGroup
            {
                Published = true,
                Title = string.Empty,
                NumberOfProductsPerItem = await _settingService.GetSettingByKeyAsync("SmartProductCollectionsSettings.DefaultNumberOfProductsPerItem", 6),
                WidgetZone = await _settingService.GetSettingByKeyAsync("SmartProductCollectionsSettings.DefaultSelectedWidgetZone", "home_page_before_products"),
                DisplayOrder = 1,

                Store = (await _storeContext.GetCurrentStoreAsync()).Id
            };

            await _productsGroupService.CreateGroupAsync(group);

            // group.Id is read after CreateGroupAsync so that the redirect targets the newly
            // stored row.
            return RedirectToAction("UpdateProductsGroup", new { id = group.Id });
        }

        /// <summary>
        /// Loads the edit page for an existing group and throws ArgumentException for an unknown
        /// id. Items are shown in DisplayOrder. Each item gets the entity list and view name for
        /// its source type, plus its per-language titles.
        /// </summary>
        public async Task<ActionResult> UpdateProductsGroup(int id)
        {
            var group = await _productsGroupService.GetGroupByIdAsync(id);
            if (group == null)
            {
                throw new ArgumentException("No group found with the specified id");
            }

            var model = group.ToModel();
            model.Items = (await _productsGroupItemService.GetAllItemsForGroupAsync(group.Id))
                .Select(x => x.ToModel()).OrderBy(x => x.DisplayOrder).ToList();

            foreach (var item in model.Items)
            {
                // Item entities are needed here because the localized title is read from the
                // entity, not from the mapped model.
                var items = await _productsGroupItemService.GetAllItemsForGroupAsync(group.Id);
                var itemEntity = items.FirstOrDefault(x => x.Id == item.Id);
                item.AvailableEntities = await _smartProductCollectionsHelper.GetAvailableEntitiesForSourceTypeAsync(item.SourceType);
                item.CustomViewName = _smartProductCollectionsHelper.GetCustomViewNameForSourceType(item.SourceType);

                await AddLocalesAsync(_languageService, item.Locales, async (locale, languageId) =>
                {
                    // With returnDefaultValue and ensureTwoPublishedLanguages both false, only a
                    // stored translation is returned. A language with no translation therefore
                    // shows an empty box instead of the item's main Title.
                    locale.Title = await LocalizationService.GetLocalizedAsync(itemEntity, x => x.Title, languageId, false, false);
                });
            }

            // These are drop-down sources for the page. The selected widget zone comes from the
            // default setting, not from this group.
            model.SupportedWidgetZones = await GetSupportedWidgetZonesAsync();
            model.AvailableStores = await GetAvailableStoresAsync();

            await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
            {
                locale.Title = await LocalizationService.GetLocalizedAsync(group, x => x.Title, languageId, false, false);
            });

            return View("Create", model);
        }

        /// <summary>
        /// continueEditing is true when the form was posted with the save-continue button. In that
        /// case the action redirects back to this editor instead of the list.
        /// </summary>
        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public async Task<ActionResult> UpdateProductsGroup(ProductsGroupAdminModel model, bool continueEditing)
        {
            var productsGroup = await _productsGroupService.GetGroupByIdAsync(model.Id);
            if (productsGroup == null)
            {
                throw new ArgumentException("No group found with the specified id");
            }

            // Values below one are raised to one before saving, so -3 or 0 is stored as 1.
            if (model.NumberOfProductsPerItem <= 0)
            {
                model.NumberOfProductsPerItem = 1;
            }

            // If validation fails, nothing is saved and no notification is shown. The action still
            // redirects, so the posted values are lost.
            if (ModelState.IsValid)
            {
                // ToEntity writes the posted values onto the loaded entity. The translations are
                // saved after the entity update.
                productsGroup = model.ToEntity(productsGroup);
                await _productsGroupService.UpdateGroupAsync(productsGroup);

                await UpdateLocalesAsync(productsGroup, model);

                SuccessNotification(await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Admin.ProductsGroup.Updated"));
            }

            return continueEditing
                ? RedirectToAction("UpdateProductsGroup", new { id = productsGroup.Id })
                : RedirectToAction("ManageGroups");
        }

        /// <summary>
        /// Deletes the group and answers with the refreshed grid JSON for the same search model.
        /// The caller can redraw the current page in one round trip.
        /// </summary>
        public async Task<ActionResult> DeleteProductsGroup(int id, ProductsGroupAdminSearchModel searchModel)
        {
            var group = await _productsGroupService.GetGroupByIdAsync(id);
            if (group == null)
            {
                throw new ArgumentException("No products group found with the specified id.");
            }

            await _productsGroupService.DeleteGroupAsync(group);

            return await ListProductsGroups(searchModel);
        }

        /// <summary>
        /// Runs when an item's source type is switched. The item's title is replaced by the new
        /// type's default title only if it is empty, or if it equals the old type's default and no
        /// translation has text. A title the user typed is therefore kept.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> GetGroupItemTemplate(int itemId, ProductsSourceType sourceType)
        {
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(itemId);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id");
            }

            var model = groupItem.ToModel();

            await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
            {
                locale.Title = await LocalizationService.GetLocalizedAsync(groupItem, x => x.Title, languageId, false, false);
            });

            // The old default is looked up before SourceType is overwritten below. For example, a
            // Category item still titled with the Category default and with no translations takes
            // the Manufacturer default when switched to Manufacturer.
            var defaultTitle = await _smartProductCollectionsHelper.GetDefaultTitleForSourceTypeAsync(groupItem.SourceType);
            if (string.IsNullOrEmpty(groupItem.Title) || (string.Compare(groupItem.Title, defaultTitle, StringComparison.InvariantCulture) == 0 && !model.Locales.Any(x => !string.IsNullOrEmpty(x.Title))))
            {
                var newDefaultTitle = await _smartProductCollectionsHelper.GetDefaultTitleForSourceTypeAsync(sourceType);
                groupItem.Title = newDefaultTitle;
                model.Title = newDefaultTitle;
            }

            // An EntityId chosen under the previous source type points at another kind of entity,
            // so it is reset to 0 on a change.
            if (groupItem.SourceType != sourceType)
            {
                groupItem.EntityId = 0;
                model.EntityId = 0;
            }

            groupItem.SourceType = sourceType;
            // The change is saved before the view check, so it persists even when the new type has
            // no template and an EmptyResult is returned.
            await _productsGroupItemService.UpdateGroupItemAsync(groupItem);

            var viewName = _smartProductCollectionsHelper.GetCustomViewNameForSourceType(sourceType);

            model.AvailableEntities = await _smartProductCollectionsHelper.GetAvailableEntitiesForSourceTypeAsync(sourceType);

            if (string.IsNullOrEmpty(viewName))
            {                
                return new EmptyResult();
            }

            // A hand-picked list sorted by its own order gets a dedicated template instead of the
            // one the helper returns.
            if (groupItem.SourceType == ProductsSourceType.CustomList && groupItem.SortMethod == ProductsSortMethod.CustomList)
            {
                viewName = "Templates/_GroupItemCustomCategoryListTemplate";
            }

            return View(viewName, model);
        }

       
        /// <summary>
        /// Appends a new item to the group. DisplayOrder is the current item count plus one, so a
        /// group with 3 items gives the new one 4. A categoryId above zero presets the item to that
        /// category.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> CreateGroupItem(int groupId, int categoryId = 0)
        {
            var group = await _productsGroupService.GetGroupByIdAsync(groupId);
            if (group == null)
            {
                throw new ArgumentException("No group found with the specified id");
            }

            var model = new ProductsGroupItemAdminModel();
            var groupItem = model.ToEntity();
            groupItem.GroupId = groupId;
            groupItem.DisplayOrder = (await _productsGroupItemService.GetAllItemsForGroupAsync(group.Id)).Count + 1;

            if (categoryId > 0)
            {
                groupItem.SourceType = ProductsSourceType.Category;
                groupItem.EntityId = categoryId;
            }

            await _productsGroupItemService.CreateGroupItemAsync(groupItem);
            // Translations are saved from the freshly created model right after the item is
            // stored.
            await UpdateLocalesAsync(groupItem, model);

            model = groupItem.ToModel();
            // The default title sent back is always the one for NotSelected, even when the item
            // starts as a Category.
            model.DefaultTitle = await _smartProductCollectionsHelper.GetDefaultTitleForSourceTypeAsync(ProductsSourceType.NotSelected);

            // The entity list, view name and translated titles are filled only for an item preset
            // to a category. Other new items return the header template with just the mapped
            // fields.
            if (categoryId > 0)
            {
                model.CustomViewName = _smartProductCollectionsHelper.GetCustomViewNameForSourceType(ProductsSourceType.Category);
                model.AvailableEntities = await _smartProductCollectionsHelper.GetAvailableEntitiesForSourceTypeAsync(ProductsSourceType.Category);

                await AddLocalesAsync(_languageService, model.Locales, async (locale, languageId) =>
                {
                    locale.Title = await LocalizationService.GetLocalizedAsync(groupItem, x => x.Title, languageId, false, false);
                });
            }

            return View("Templates/_GroupItemHeaderTemplate", model);
        }

        /// <summary>
        /// Removes one item. The remaining items keep their DisplayOrder values, so deleting the
        /// middle of 1, 2, 3 leaves 1 and 3. Sorting by DisplayOrder still works with that gap.
        /// </summary>
        [HttpPost]
        public async Task DeleteGroupItem(int id)
        {
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(id);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id.");
            }

            await _productsGroupItemService.DeleteGroupItemAsync(groupItem);
        }

        /// <summary>
        /// Renders the ProductsForItem view component for the given item id and returns the
        /// resulting markup as a JSON string.
        /// </summary>
        public async Task<ActionResult> GetProductsForItem(int id)
        {
            var rendered = await RenderViewComponentToStringAsync("ProductsForItem", id);

            return Json(rendered);
        }

        /// <summary>
        /// Numbers the items in the order the ids arrive, starting at 1. For example, ids [7, 3, 9]
        /// give 7 the value 1, 3 the value 2 and 9 the value 3.
        /// </summary>
        [HttpPost]
        public async Task ReorderItems(int groupId, int[] ids)
        {
            var allGroupItems = await _productsGroupItemService.GetAllItemsForGroupAsync(groupId);

            var displayOrder = 1;
            foreach (var itemId in ids)
            {
                var item = allGroupItems.FirstOrDefault(x => x.Id == itemId);
                // Each item is saved on its own. An unknown id throws after the earlier items were
                // already updated, and items missing from ids keep their old order.
                if (item == null)
                {
                    throw new ArgumentException("No group item found with the specified id");
                }

                item.DisplayOrder = displayOrder++;
                await _productsGroupItemService.UpdateGroupItemAsync(item);
            }
        }

        /// <summary>
        /// Saves an item's title and translations and returns the stored title. An empty title
        /// falls back first to the localized category name for a Category item, then to the default
        /// title for the item's source type.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ChangeTitle(ProductsGroupItemAdminModel model)
        {
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(model.Id);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id.");
            }

            if (string.IsNullOrEmpty(model.Title))
            {
                if (groupItem.SourceType == ProductsSourceType.Category)
                {
                    model.Title = await GetEntityNameBySourceTypeAndEntityIdAsync(ProductsSourceType.Category, groupItem.EntityId);
                }

                // This second check also covers a Category item whose category no longer exists,
                // because that lookup returns an empty string.
                if (string.IsNullOrEmpty(model.Title))
                {
                    model.Title = await _smartProductCollectionsHelper.GetDefaultTitleForSourceTypeAsync(groupItem.SourceType);
                }
            }

            groupItem.Title = model.Title;
            await _productsGroupItemService.UpdateGroupItemAsync(groupItem);
            await UpdateLocalesAsync(groupItem, model);

            return Json(new { Title = model.Title });
        }

        /// <summary>
        /// Sets only the Active flag. The title, translations and other fields are left as stored.
        /// </summary>
        [HttpPost]
        public async Task ChangeActive(ProductsGroupItemAdminModel model)
        {
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(model.Id);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id.");
            }

            groupItem.Active = model.Active;
            await _productsGroupItemService.UpdateGroupItemAsync(groupItem);
        }

        /// <summary>
        /// Applies a newly chosen entity and sort method and returns the resulting title.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ChangeEntityOrSortMethod(ProductsGroupItemAdminModel model)
        {
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(model.Id);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id.");
            }

            var group = await _productsGroupService.GetGroupByIdAsync(groupItem.GroupId);
            // When the group has a widget zone, the title is replaced by the new entity's name,
            // looked up with the stored source type. A missing entity or a NotSelected source
            // yields an empty title.
            if (!string.IsNullOrEmpty(group.WidgetZone))
            {
                groupItem.Title = await GetEntityNameBySourceTypeAndEntityIdAsync(groupItem.SourceType, model.EntityId);
            }

            groupItem.EntityId = model.EntityId;
            groupItem.SortMethod = model.SortMethod;

            await _productsGroupItemService.UpdateGroupItemAsync(groupItem);

            return Json(new { Title = groupItem.Title });
        }

        /// <summary>
        /// Mappings link this item, under the plugin's entity type, to products through
        /// MappedEntityId. The products listed get positions 1..n in the order sent.
        /// </summary>
        [HttpPost]
        public async Task ReorderProductsInCustomList(int itemId, int[] productIds)
        {
            var allItemMappings = await _entityMappingService.GetAllEntityMappingsByEntityTypeAndEntityIdAsync(Constants.Plugin.EntityType, itemId);

            var displayOrder = 1;
            foreach (var productId in productIds)
            {
                var item = allItemMappings.FirstOrDefault(x => x.MappedEntityId == productId);
                // An unknown product id throws after the earlier mappings were already saved.
                if (item == null)
                {
                    throw new ArgumentException("No mapping found with the specified id");
                }

                item.DisplayOrder = displayOrder++;
                await _entityMappingService.UpdateEntityMappingAsync(item);
            }
        }

        /// <summary>
        /// Removes one product from an item's hand-picked list. The item must exist, but a missing
        /// mapping is ignored, so repeating the call changes nothing.
        /// </summary>
        [HttpPost]
        public async Task DeleteProductFromCustomList(int id, int productId)
        {
            var groupItem = await _productsGroupItemService.GetGroupItemByIdAsync(id);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id.");
            }

            var mapping = await _entityMappingService.GetMappingByEntityTypeEntityIdMappedEntityIdAndMappingTypeAsync(Constants.Plugin.EntityType, groupItem.Id, productId, Nop.Mappings.Domain.Enums.MappingType.NormalMapping);
            if (mapping != null)
            {
                await _entityMappingService.DeleteEntityMappingAsync(mapping);
            }
        }

        /// <summary>
        /// Exposed as the Delete POST action. Unlike DeleteProductsGroup, it shows a notification
        /// and redirects to the group list instead of returning grid JSON.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        public async Task<ActionResult> DeleteConfirmed(int id)
        {
            var group = await _productsGroupService.GetGroupByIdAsync(id);
            if (group == null)
            {
                throw new ArgumentException("No products group found with the specified id.");
            }

            await _productsGroupService.DeleteGroupAsync(group);

            SuccessNotification(await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Admin.ProductsGroup.Deleted"));

            return RedirectToAction("ManageGroups");
        }

        /// <summary>
        /// Returns the localized Name of the category, manufacturer or vendor with entityId. It
        /// returns an empty string when the entity does not exist or the source type is none of
        /// these three.
        /// </summary>
        private async Task<string> GetEntityNameBySourceTypeAndEntityIdAsync(ProductsSourceType sourceType, int entityId)
        {
            switch (sourceType)
            {
                case ProductsSourceType.Category:
                    var category = await _categoryService.GetCategoryByIdAsync(entityId);
                    return category != null ? await LocalizationService.GetLocalizedAsync(category, x => x.Name) : string.Empty;
                case ProductsSourceType.Manufacturer:
                    var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(entityId);
                    return manufacturer != null ? await LocalizationService.GetLocalizedAsync(manufacturer, x => x.Name) : string.Empty;
                case ProductsSourceType.Vendor:
                    var vendor = await _vendorService.GetVendorByIdAsync(entityId);
                    return vendor != null ? await LocalizationService.GetLocalizedAsync(vendor, x => x.Name) : string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Writes one localized Title per submitted locale entry. The item's main Title field is
        /// not touched here.
        /// </summary>
        private async Task UpdateLocalesAsync(ProductsGroupItem groupItem, ProductsGroupItemAdminModel model)
        {
            foreach (var localized in model.Locales)
            {
                await _localizedEntityService.SaveLocalizedValueAsync(groupItem, x => x.Title, localized.Title, localized.LanguageId);
            }
        }

        /// <summary>
        /// Builds the grid data for all groups that have a widget zone. A group with no title in
        /// the current language shows a "no title" resource text instead.
        /// </summary>
        private async Task<ProductsGroupAdminListModel> PrepareListModelAsync(ProductsGroupAdminSearchModel searchModel)
        {
            var groups = await GetAllGroupsWithWidgetZoneAsync();

            var groupModels = new List<ProductsGroupAdminModel>();
            foreach (var item in groups)
            {
                var groupModel = item.ToModel();

                groupModel.Title = await LocalizationService.GetLocalizedAsync(item, x => x.Title);
                if (string.IsNullOrEmpty(groupModel.Title))
                {
                    groupModel.Title = await _localizationService.GetResourceAsync("ObneRia.SmartProductCollections.Admin.ProductGroup.NoTitle");
                }

                groupModels.Add(groupModel);
            }

            // All groups are loaded and paged in memory. searchModel.Page is 1-based while
            // PagedList takes a 0-based index, so page 2 with size 10 becomes index 1 and shows
            // rows 11–20.
            var pagedList = new PagedList<ProductsGroupAdminModel>(groupModels, searchModel.Page - 1, searchModel.PageSize);

            // The delegate only hands back the page already built above. No new query runs here.
            return new ProductsGroupAdminListModel().PrepareToGrid(searchModel, pagedList, () =>
            {
                return pagedList;
            });
        }

        /// <summary>
        /// Lists the widget zones the installer reports for this plugin. The one equal to the
        /// default-zone setting is marked selected, using an exact, case-sensitive string match.
        /// </summary>
        private async Task<IList<SelectListItem>> GetSupportedWidgetZonesAsync()
        {
            var defaultWidgetZone = await _settingService.GetSettingByKeyAsync("SmartProductCollectionsSettings.DefaultSelectedWidgetZone", "home_page_before_products");

            return (await _installHelper.GetSupportedWidgetZonesAsync(Constants.Plugin.SystemName))
                .ToList()
                .Select(x => new SelectListItem
                {
                    Text = x.ToString(),
                    Value = x.ToString(),
                    Selected = x.ToString().Equals(defaultWidgetZone)
                }).ToList();
        }

        /// <summary>
        /// Each store appears by name, with its numeric id as the option value in string form.
        /// </summary>
        private async Task<IList<SelectListItem>> GetAvailableStoresAsync()
        {
            return (await StoreService.GetAllStoresAsync())
                .Select(x => new SelectListItem
                {
                    Text = x.Name,
                    Value = x.Id.ToString()
                }).ToList();
        }

        /// <summary>
        /// This overload is for groups. It saves one localized Title per locale entry and leaves
        /// the group's main Title as saved by ToEntity.
        /// </summary>
        private async Task UpdateLocalesAsync(ProductsGroup group, ProductsGroupAdminModel model)
        {
            foreach (var localized in model.Locales)
            {
                await _localizedEntityService.SaveLocalizedValueAsync(group, x => x.Title, localized.Title, localized.LanguageId);
            }
        }

        /// <summary>
        /// Groups with a null or empty WidgetZone are filtered out after loading. They appear
        /// neither in the list page nor in the grid.
        /// </summary>
        private async Task<IList<ProductsGroup>> GetAllGroupsWithWidgetZoneAsync()
        {
            return (await _productsGroupService.GetAllGroupsAsync())
                .Where(x => !string.IsNullOrEmpty(x.WidgetZone))
                .ToList();
        }
        #endregion
    }
}
