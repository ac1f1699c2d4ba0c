/*
 * Holds the Title of one collection in one language, identified by LanguageId as
 * ILocalizedLocaleModel requires, and shares the main Title's label key.
 */
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public class ProductsGroupLocalizedAdminModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        [NopResourceDisplayName("ObneRia.SmartProductCollections.Admin.ProductsGroup.Title")]
        public string Title { get; set; }
    }
}
