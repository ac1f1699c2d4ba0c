using Nop.Core;
using Nop.Core.Domain.Localization;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Domain
{
    /// <summary>
    /// Represents products group item.
    /// </summary>
    public class ProductsGroupItem : BaseEntity, ILocalizedEntity
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value indicating whether the item is active.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the title of the item.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the source type for fetching entities.
        /// </summary>
        public ProductsSourceType SourceType { get; set; }

        /// <summary>
        /// Gets or sets the identificator of the entity based on which the products are loaded.
        /// </summary>
        public int EntityId { get; set; }

        /// <summary>
        /// Gets or sets the sort method.
        /// </summary>
        public ProductsSortMethod SortMethod { get; set; }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the products group id.
        /// </summary>
        public int GroupId { get; set; }

        #endregion
    }
}
