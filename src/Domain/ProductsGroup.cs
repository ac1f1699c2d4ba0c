using Nop.Core;
using Nop.Core.Domain.Localization;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Domain
{
    /// <summary>
    /// Represents a products group.
    /// </summary>
    public class ProductsGroup : BaseEntity, ILocalizedEntity
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value that indicated whether the group is published or not.
        /// </summary>
        public bool Published { get; set; }

        /// <summary>
        /// Gets or sets the group title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the widget zone.
        /// </summary>
        public string WidgetZone { get; set; }

        /// <summary>
        /// Gets or sets the store used to show the group.
        /// </summary>
        public int Store { get; set; }

        /// <summary>
        /// Gets or sets the number of products per item.
        /// </summary>
        public int NumberOfProductsPerItem { get; set; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int DisplayOrder { get; set; }

        #endregion
    }
}
