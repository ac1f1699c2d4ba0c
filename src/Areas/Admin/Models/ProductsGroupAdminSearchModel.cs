using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models
{
    /// <summary>
    /// Represents a search model for the products group list
    /// </summary>
    public record ProductsGroupAdminSearchModel : BaseSearchModel
    {
    }
}
