/*
 * Declares storage for product groups: all groups, one by id, create, update and delete, plus the
 * published groups of one widget zone and the custom groups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Services
{
    public interface IProductsGroupService
    {
        Task<IList<ProductsGroup>> GetAllGroupsAsync();

        Task<ProductsGroup> GetGroupByIdAsync(int id);

        Task CreateGroupAsync(ProductsGroup group);

        Task UpdateGroupAsync(ProductsGroup group);

        Task DeleteGroupAsync(ProductsGroup group);

        Task<IList<ProductsGroup>> GetAllPublishedGroupsByWidgetZoneAsync(string widgetZone);

        Task<IList<ProductsGroup>> GetAllCustomGroupsAsync();
    }
}
