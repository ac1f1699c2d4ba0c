/*
 * Plugin-wide switch and thumbnail sizes, kept as an ISettings class; a size of zero is not
 * checked here.
 */
using Nop.Core.Configuration;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Domain
{
    public class SmartProductCollectionsSettings : ISettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether smart product collections plugin is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the product thumb image size (longest side)
        /// </summary>
        public int ProductThumbImageSize { get; set; }

        /// <summary>
        /// Gets or sets the category thumb image size (longest side)
        /// </summary>
        public int CategoryThumbImageSize { get; set; }
    }
}
