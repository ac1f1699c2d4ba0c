/*
 * A custom product group with an Id and a title, whose Items are tabs, mapped from the stored
 * group entity.
 */
using System.Collections.Generic;

using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Models;

public record CustomProductsGroupModel : BaseNopEntityModel
{
    #region Constructors

    public CustomProductsGroupModel()
    {
        // Items begins empty, not null.
        this.Items = new List<CollectionTabModel>();
    }

    #endregion

    #region Properties

    public string Title { get; set; }

    public IList<CollectionTabModel> Items { get; set; }

    #endregion
}
