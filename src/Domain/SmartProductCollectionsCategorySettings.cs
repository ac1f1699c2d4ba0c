/*
 * Category-page options for the plugin, kept as an ISettings class in the platform's settings
 * store.
 */
using Nop.Core.Configuration;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Domain
{
    public class SmartProductCollectionsCategorySettings : ISettings
    {
        /// <summary>
        /// CategoryGroupIds starts as an empty string, not null, so a new instance already holds a
        /// usable value.
        /// </summary>
        public SmartProductCollectionsCategorySettings()
        {
            CategoryGroupIds = string.Empty;
        }

        public bool Enabled { get; set; }

        public string WidgetZone { get; set; }

        public bool ShowProductsFromSubcategories { get; set; }

        public int NumberOfProducts { get; set; }

        public int NumberOfSubcategoriesToShow { get; set; }

        public string CategoryImagesOrientation { get; set; }

        public string CategoryGroupIds { get; set; }
    }
}
