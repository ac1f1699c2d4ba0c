/*
 * Declares a helper that builds select lists of categories, manufacturers and vendors, gives the
 * default title, view name and selectable entities for a source type, and turns the plug-in's sort
 * method into the platform's product sorting and a tab title.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Helpers
{
    public interface ISmartProductCollectionsHelper
    {
        Task<IList<SelectListItem>> GetAvailableCategoriesAsync();

        Task<IList<SelectListItem>> GetAvailableManufacturersAsync();

        Task<IList<SelectListItem>> GetAvailableVendorsAsync();

        Task<string> GetDefaultTitleForSourceTypeAsync(ProductsSourceType sourceType);

        string GetCustomViewNameForSourceType(ProductsSourceType sourceType);

        Task<IList<SelectListItem>> GetAvailableEntitiesForSourceTypeAsync(ProductsSourceType sourceType);

        ProductSortingEnum GetSortMethod(ProductsSortMethod sortMethod);

        Task<string> GetTabTitleBySortMethodAsync(ProductsSortMethod sortMethod);
    }
}
