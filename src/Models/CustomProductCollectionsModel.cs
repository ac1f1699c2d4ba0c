/*
 * Storefront model that lists the custom product groups to show, starting from an empty list.
 */
using System.Collections.Generic;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Models;

public class CustomProductCollectionsModel
{
    #region Constructors

    public CustomProductCollectionsModel()
    {
        this.ProductGroups = new List<CustomProductsGroupModel>();
    }

    #endregion

    #region Properties

    public IList<CustomProductsGroupModel> ProductGroups { get; set; }

    #endregion
}
