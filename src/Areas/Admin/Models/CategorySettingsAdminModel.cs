/*
 * Carries the category-based collection settings between the back-office form and its controller.
 * Each setting has a display label resolved from a resource key and a matching _OverrideForStore
 * flag. ActiveStoreScopeConfiguration records which store scope the form is edited under. The
 * SelectListItem lists supply dropdown options for widget zone, image orientation and categories,
 * while Categories holds CategorySourceAdminModel entries.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public class CategorySettingsAdminModel
    {
        /// <summary>
        /// Starts all four lists empty rather than null, so a view can enumerate them before the
        /// controller fills them.
        /// </summary>
        public CategorySettingsAdminModel()
        {
            this.Categories = new List<CategorySourceAdminModel>();
            this.SupportedWidgetZones = new List<SelectListItem>();
            this.AvailableCategories = new List<SelectListItem>();
            this.SupportedCategoryImagesOrientations = new List<SelectListItem>();
        }

        public bool IsTrialVersion { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Each _OverrideForStore flag pairs with the setting of the same name just above it and
        /// marks whether that value is overridden for the store in ActiveStoreScopeConfiguration.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.WidgetZone")]
        public string WidgetZone { get; set; }

        public bool WidgetZone_OverrideForStore { get; set; }

        public IList<SelectListItem> SupportedWidgetZones { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.ShowProductsFromSubcategories")]
        public bool ShowProductsFromSubcategories { get; set; }

        public bool ShowProductsFromSubcategories_OverrideForStore { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.NumberOfSubcategoriesToShow")]
        public int NumberOfSubcategoriesToShow { get; set; }

        public bool NumberOfSubcategoriesToShow_OverrideForStore { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.CategoryImagesOrientation")]
        public string CategoryImagesOrientation { get; set; }

        public bool CategoryImagesOrientation_OverrideForStore { get; set; }

        public IList<SelectListItem> SupportedCategoryImagesOrientations { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.NumberOfProducts")]
        public int NumberOfProducts { get; set; }

        public bool NumberOfProducts_OverrideForStore { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.CategorySettings.CategoryIds")]
        public string CategoryGroupIds { get; set; }

        public bool CategoryGroupIds_OverrideForStore { get; set; }

        public IList<CategorySourceAdminModel> Categories { get; set; }

        public IList<SelectListItem> AvailableCategories { get; set; }

        public int ActiveStoreScopeConfiguration { get; set; }
    }
}
