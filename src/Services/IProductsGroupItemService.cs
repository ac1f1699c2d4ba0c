/*
 * Declares storage for group items (tabs): all items of a group, one by id, and create, update and
 * delete. It also resolves a tab's products from its source type, entity, sort method and store,
 * capped at a product count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Services
{
    public interface IProductsGroupItemService
    {
        Task<IList<ProductsGroupItem>> GetAllItemsForGroupAsync(int groupId);

        Task<ProductsGroupItem> GetGroupItemByIdAsync(int id);

        Task CreateGroupItemAsync(ProductsGroupItem groupItem);

        Task UpdateGroupItemAsync(ProductsGroupItem groupItem);

        Task DeleteGroupItemAsync(ProductsGroupItem groupItem);

        /// <summary>
        /// Only storeId and the flags shape the query beyond the source; the admin component passes
        /// isAdmin true, the group's store and the group's product count.
        /// </summary>
        Task<IList<Product>> GetProductsBasedOnSourceTypeAsync(int groupItemId,
            ProductsSourceType sourceType,
            int numberOfProducts,
            int entityId = 0,
            ProductsSortMethod sortMethod = ProductsSortMethod.DefaultOrder,
            int storeId = 0,
            bool isAdmin = false,
            bool showProductsFromSubcategories = true);
    }
}
