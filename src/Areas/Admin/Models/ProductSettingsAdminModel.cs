/*
 * Holds general display settings for collections: an enabled switch and product and category
 * thumbnail sizes. Each setting has an _OverrideForStore flag and a label from a resource key, and
 * the model also records the store scope being edited.
 */
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public class ProductSettingsAdminModel
    {
        public bool IsTrialVersion { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.Settings.Enabled")]
        public bool Enabled { get; set; }

        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.Settings.ProductThumbImageSize")]
        public int ProductThumbImageSize { get; set; }

        public bool ProductThumbImageSize_OverrideForStore { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.Settings.CategoryThumbImageSize")]
        public int CategoryThumbImageSize { get; set; }

        public bool CategoryThumbImageSize_OverrideForStore { get; set; }

        /// <summary>
        /// Store scope the form was loaded under; the _OverrideForStore flags refer to this scope.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }
    }
}
