/*
 * Declares the on-sale and marked-as-new product queries filtered by categories, manufacturers and
 * vendor; only the on-sale query takes isAdmin.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Services
{
    public interface ISmartProductCollectionsService
    {
        Task<IList<Product>> GetAllProductsOnSaleAsync(IList<int> categoryIds, IList<int> manufacturerIds, int vendorId, int numberOfProducts, bool isAdmin);

        Task<IList<Product>> GetAllProductsMarkedAsNewAsync(IList<int> categoryIds, IList<int> manufacturerIds, int vendorId, int numberOfProducts);
    }
}
