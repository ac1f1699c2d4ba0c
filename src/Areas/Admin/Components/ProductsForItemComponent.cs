/*
 * Lists, for the admin, the products that one collection tab resolves to. It loads the tab and its
 * group and asks the group item service for the tab's products as an admin caller, capped at the
 * group's product count, and renders them with the tab so that a hand-picked list can be
 * reordered and pruned by product id.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using ObneRia.Nop.Plugins.SmartProductCollections.Services;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Components
{
    [ViewComponent(Name = "ProductsForItem")]
    public class ProductsForItemComponent : NopViewComponent
    {
        private readonly IProductsGroupService _productsGroupService;

        private readonly IProductsGroupItemService _productsGroupItemService;

        public ProductsForItemComponent(IProductsGroupService productsGroupService, IProductsGroupItemService productsGroupItemService)
        {
            this._productsGroupService = productsGroupService;
            this._productsGroupItemService = productsGroupItemService;
        }

        public async Task<IViewComponentResult> InvokeAsync(int id)
        {
            var groupItem = await this._productsGroupItemService.GetGroupItemByIdAsync(id);
            if (groupItem == null)
            {
                throw new ArgumentException("No group item found with the specified id");
            }

            var group = await this._productsGroupService.GetGroupByIdAsync(groupItem.GroupId);

            var products = await this._productsGroupItemService.GetProductsBasedOnSourceTypeAsync(groupItem.Id, groupItem.SourceType,
                group.NumberOfProductsPerItem, groupItem.EntityId, groupItem.SortMethod, group.Store, isAdmin: true);

            this.ViewData["GroupItem"] = groupItem;

            return this.View("ProductsForItem", products);
        }
    }
}
