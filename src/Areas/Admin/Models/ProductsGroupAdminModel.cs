/*
 * Describes one product collection for its edit form: title, publish state, widget zone, store,
 * display order and products per item. It also carries its Items, a nested
 * ProductSettingsAdminModel and the localized titles in Locales. Id comes from BaseNopEntityModel.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public record ProductsGroupAdminModel : BaseNopEntityModel, ILocalizedModel<ProductsGroupLocalizedAdminModel>
    {
        /// <summary>
        /// Sets NumberOfProductsPerItem to 6 and creates empty Items, Locales and Settings;
        /// SupportedWidgetZones and AvailableStores are not set here, so they stay null until
        /// assigned.
        /// </summary>
        public ProductsGroupAdminModel()
        {
            this.NumberOfProductsPerItem = 6;
            this.Items = new List<ProductsGroupItemAdminModel>();
            this.Settings = new ProductSettingsAdminModel();
            this.Locales = new List<ProductsGroupLocalizedAdminModel>();
        }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.Title")]
        public string Title { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.Published")]
        public bool Published { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.WidgetZone")]
        public string WidgetZone { get; set; }

        public IList<SelectListItem> SupportedWidgetZones { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.Store")]
        public string Store { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.NumberOfProductsPerItem")]
        public int NumberOfProductsPerItem { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.DisplayOrder")]
        public int DisplayOrder { get; set; }

        public IList<ProductsGroupItemAdminModel> Items { get; set; }

        public ProductSettingsAdminModel Settings { get; set; }

        /// <summary>
        /// Through ILocalizedModel, Locales is the list the localized editor binds to, each entry
        /// carrying one language's Title.
        /// </summary>
        public IList<ProductsGroupLocalizedAdminModel> Locales { get; set; }
    }
}
