/*
 * Backs the collections list page: ProductGroups starts as an empty list so the view can loop over
 * it, with IsTrialVersion alongside.
 */
using System.Collections.Generic;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    public class ProductCollectionsAdminModel
    {
        public ProductCollectionsAdminModel()
        {
            this.ProductGroups = new List<ProductsGroupAdminModel>();
        }

        public IList<ProductsGroupAdminModel> ProductGroups { get; set; }

        public bool IsTrialVersion { get; set; }
    }
}
