/*
 * Storefront model of a category group: the stock category model plus its tabs.
 */
using System.Collections.Generic;

using Nop.Web.Models.Catalog;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Models;

public record CategoryGroupModel : CategoryModel
{
    #region Constructors

    public CategoryGroupModel()
    {
        // An empty list lets views loop over Tabs without a null check.
        this.Tabs = new List<CollectionTabModel>();
    }

    #endregion

    #region Properties

    public IList<CollectionTabModel> Tabs { get; set; }

    public bool DisplayViewAllSubcategoriesLink { get; set; }

    #endregion
}
