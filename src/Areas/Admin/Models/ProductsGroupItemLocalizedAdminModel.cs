/*
 * Holds one language's title for a collection tab, keyed by language id, as one entry of the item
 * model's Locales list.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public class ProductsGroupItemLocalizedAdminModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroupItem.Title")]
        public string Title { get; set; }
    }
}
