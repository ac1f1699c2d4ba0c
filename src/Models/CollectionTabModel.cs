/*
 * One tab of products; as a nopCommerce entity model it carries an Id, and the registrar maps
 * custom group items into it.
 */
using System.Collections.Generic;

using Nop.Web.Framework.Models;
using Nop.Web.Models.Catalog;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Models;

public record CollectionTabModel : BaseNopEntityModel
{
    #region Constructors

    public CollectionTabModel()
    {
        // Empty by default, so a tab with no products renders as an empty list.
        this.Products = new List<ProductOverviewModel>();
    }

    #endregion

    #region Properties

    public string Title { get; set; }

    public IList<ProductOverviewModel> Products { get; set; }

    #endregion
}
