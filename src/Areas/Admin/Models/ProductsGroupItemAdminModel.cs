/*
 * Holds the admin form for one collection tab: its active flag, title, where its products come
 * from and which entity, sort order, display order, custom view name and per-language titles. The
 * constructor gets the localization service from the engine's container and uses it at once to
 * fill the source-type and sort-method pick lists. It waits on the async helpers below to do so,
 * so every new instance carries translated choices. The entity list starts empty and is left for
 * other code to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public record ProductsGroupItemAdminModel : BaseNopEntityModel,
        ILocalizedModel<ProductsGroupItemLocalizedAdminModel>
    {
        /// <summary>
        /// Taken from the engine container in the constructor rather than injected, and needed
        /// before either pick list can be built.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        #region Properties

        /// <summary>
        /// Order matters here: the service must be assigned before the two helper calls, because
        /// both read it.
        /// </summary>
        public ProductsGroupItemAdminModel()
        {
            // New forms start active; a later mapping or binding can overwrite this value.
            this.Active = true;

            this._localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // Result blocks the calling thread until every source-type translation has been
            // fetched.
            this.AvailableSourceTypes = this.GetLocalizedProductsSourceTypeAsync().Result;

            this.AvailableSortMethods = this.GetLocalizedProductsSortMethodAsync().Result;
            // Starts empty, and nothing in this type fills it.
            this.AvailableEntities = new List<SelectListItem>();

            this.Locales = new List<ProductsGroupItemLocalizedAdminModel>();
        }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.Active")]
        public bool Active { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.EnableCategoryCustomCollection")]
        public bool EnableCategoryCustomCollection { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.Title")]
        public string Title { get; set; }

        public string DefaultTitle { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.SourceType")]
        public ProductsSourceType SourceType { get; set; }
        public IList<SelectListItem> AvailableSourceTypes { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.EntityId")]
        public int EntityId { get; set; }
        public IList<SelectListItem> AvailableEntities { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.SortMethod")]
        public ProductsSortMethod SortMethod { get; set; }

        public IList<SelectListItem> AvailableSortMethods { get; set; }
        public int DisplayOrder { get; set; }

        public string CustomViewName { get; set; }

        public IList<ProductsGroupItemLocalizedAdminModel> Locales { get; set; }

        #endregion

        #region Utilities

        /// <summary>
        /// Lists every ProductsSourceType value in order of underlying value and awaits a
        /// translated name for each one in turn. It pairs that name with the value's integer as
        /// text, so a member whose value is 2 gets Value "2", which binds back to SourceType.
        /// </summary>
        private async System.Threading.Tasks.Task<IList<SelectListItem>> GetLocalizedProductsSourceTypeAsync()
        {
            return await ((ProductsSourceType[]) Enum.GetValues(typeof(ProductsSourceType)))
                .ToList()
                .SelectAwait(async sourceType =>
                {
                    var sourceTypeName = await this._localizationService
                        .GetLocalizedEnumAsync<ProductsSourceType>(sourceType);

                    return new SelectListItem
                    {
                        Text = sourceTypeName,
                        Value = ((int) sourceType).ToString(),
                    };
                })
                .ToListAsync();
        }

        private async System.Threading.Tasks.Task<IList<SelectListItem>> GetLocalizedProductsSortMethodAsync()
        {
            // Drops CustomList so it cannot be chosen from the list; the remaining methods are
            // translated and valued the same way as source types.
            return await ((ProductsSortMethod[]) Enum.GetValues(typeof(ProductsSortMethod)))
                .Where(x => x != ProductsSortMethod.CustomList).ToList()
                .SelectAwait(async sortMethod =>
                {
                    var sortMethodName = await this._localizationService
                        .GetLocalizedEnumAsync<ProductsSortMethod>(sortMethod);

                    return new SelectListItem
                    {
                        Text = sortMethodName,
                        Value = ((int) sortMethod).ToString(),
                    };
                })
                .ToListAsync();
        }

        #endregion
    }
}
