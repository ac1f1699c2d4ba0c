using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    /// <summary>
    /// Represents a products group list model
    /// </summary>
    public record ProductsGroupAdminListModel : BasePagedListModel<ProductsGroupAdminModel>
    {
    }
}
