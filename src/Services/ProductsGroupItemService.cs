/*
 * Supplies create, read, update and delete access to products group items and, for a given item,
 * resolves the product list it should show. GetProductsBasedOnSourceTypeAsync is the entry point.
 * It switches on the source type and hands off to one private preparer per source, passing down
 * the item id, the entity id, the count cap, the sort method, the store and the admin flag.
 * Several preparers fetch candidates and then, for non-admin callers, drop products that fail
 * store mapping, ACL or availability checks before cutting the list to the requested count. The
 * best-seller source, and category lists sorted by bestsellers, rank products with a sales report
 * built in this class from order, product and category tables.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Mappings.Services;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums;
using ObneRia.Nop.Plugins.SmartProductCollections.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;
using ObneRia.Nop.Services;
using ObneRia.Nop.Services.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Services
{
    /// <summary>
    /// Holds only injected services in readonly fields, so each call reads repositories or services
    /// afresh and no per-request data is kept between calls.
    /// </summary>
    public class ProductsGroupItemService : IProductsGroupItemService
    {
        #region Fields

        private readonly IEventPublisher _eventPublisher;
        private readonly IRepository<ProductsGroupItem> _productsGroupItemRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IProductService _productService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly IEntityMappingService _entityMappingService;
        private readonly IOrderReportService _orderReportService;
        private readonly ISmartProductCollectionsService _smartProductCollectionsService;
        private readonly ICategoryServicenorveRia _categoryServicenorveRia;
        private readonly ISmartProductCollectionsHelper _smartProductCollectionsHelper;
        private readonly ICategoryService _categoryService;
        private readonly CatalogSettings _catalogSettings;

        #endregion

        #region Ctor

        public ProductsGroupItemService(
            IEventPublisher eventPublisher,
            IRepository<ProductsGroupItem> productsGroupItemRepository,
            IEntityMappingService entityMappingService,
            IProductService productService,
            IAclService aclService,
            ISmartProductCollectionsHelper smartProductCollectionsHelper,
            IStoreMappingService storeMappingService,
            IRepository<OrderItem> orderItemRepository,
            IRepository<Order> orderRepository,
            IRepository<Product> productRepository,
            CatalogSettings catalogSettings,
            ICategoryServicenorveRia categoryServicenorveRia,
            IOrderReportService orderReportService,
            ISmartProductCollectionsService smartProductCollectionsService,
            ICategoryService categoryService,
            IRepository<ProductCategory> productCategoryRepository)
        {
            this._eventPublisher = eventPublisher;
            this._productsGroupItemRepository = productsGroupItemRepository;
            this._entityMappingService = entityMappingService;
            this._productService = productService;
            this._aclService = aclService;
            this._smartProductCollectionsHelper = smartProductCollectionsHelper;
            this._storeMappingService = storeMappingService;
            this._orderItemRepository = orderItemRepository;
            this._orderRepository = orderRepository;
            this._productRepository = productRepository;
            this._catalogSettings = catalogSettings;
            this._categoryServicenorveRia = categoryServicenorveRia;
            this._orderReportService = orderReportService;
            this._smartProductCollectionsService = smartProductCollectionsService;
            this._categoryService = categoryService;
            this._productCategoryRepository = productCategoryRepository;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns every item of the group sorted by DisplayOrder ascending. A group with no items
        /// yields an empty list, since ToListAsync materialises the empty query.
        /// </summary>
        public async Task<IList<ProductsGroupItem>> GetAllItemsForGroupAsync(int groupId)
        {
            var groupItems = _productsGroupItemRepository.Table
                .Where(s => s.GroupId == groupId)
                .OrderBy(s => s.DisplayOrder);

            return await groupItems.ToListAsync();
        }

        public async Task<ProductsGroupItem> GetGroupItemByIdAsync(int id)
        {
            return await this._productsGroupItemRepository.GetByIdAsync(id);
        }

        /// <summary>
        /// The insert happens before the inserted event is published, so subscribers only hear
        /// about rows that were written; if the insert throws, no event goes out.
        /// </summary>
        public async Task CreateGroupItemAsync(ProductsGroupItem groupItem)
        {
            if (groupItem == null)
            {
                throw new ArgumentNullException("groupItem");
            }

            await this._productsGroupItemRepository.InsertAsync(groupItem);

            await this._eventPublisher.EntityInsertedAsync(groupItem);
        }

        /// <summary>
        /// The change is persisted first and the updated event published second, so a failed update
        /// publishes nothing.
        /// </summary>
        public async Task UpdateGroupItemAsync(ProductsGroupItem groupItem)
        {
            if (groupItem == null)
            {
                throw new ArgumentNullException("groupItem");
            }

            await this._productsGroupItemRepository.UpdateAsync(groupItem);

            await this._eventPublisher.EntityUpdatedAsync(groupItem);
        }

        /// <summary>
        /// A null item is rejected before any database work. The delete then follows the same
        /// persist-then-publish order as the create and update methods.
        /// </summary>
        public async Task DeleteGroupItemAsync(ProductsGroupItem groupItem)
        {
            if (groupItem == null)
            {
                throw new ArgumentNullException("groupItem");
            }

            await this._productsGroupItemRepository.DeleteAsync(groupItem);

            await this._eventPublisher.EntityDeletedAsync(groupItem);
        }

        /// <summary>
        /// Product ids hand-picked for a custom-list item are stored as entity mappings, keyed by
        /// the plugin's entity type and the item id. The DisplayOrder sort here fixes the order in
        /// which the custom list is later shown.
        /// </summary>
        public async Task<IList<int>> GetMappedProductsAsync(int itemId)
        {
            var itemMappings = await _entityMappingService.GetAllEntityMappingsByEntityTypeAndEntityIdAsync(Constants.Plugin.EntityType, itemId);

            return itemMappings.OrderBy(x => x.DisplayOrder)
                .Select(x => x.MappedEntityId).ToList();
        }

        /// <summary>
        /// Dispatches to one preparer per source type. numberOfProducts caps the result, entityId
        /// names the category, manufacturer or vendor for those three sources, and isAdmin turns
        /// off the storefront store, ACL and availability filtering. Example: Category with
        /// entityId 0 returns an empty list without querying, and an unrecognised source type also
        /// yields an empty list.
        /// </summary>
        public async Task<IList<Product>> GetProductsBasedOnSourceTypeAsync(int groupItemId,
            ProductsSourceType sourceType,
            int numberOfProducts,
            int entityId = 0,
            ProductsSortMethod sortMethod = ProductsSortMethod.DefaultOrder,
            int storeId = 0,
            bool isAdmin = false,
            bool showProductsFromSubcategories = true)
        {
            switch (sourceType)
            {
                case ProductsSourceType.FeaturedProducts:
                    {
                        return await this.PrepareFeaturedProductsAsync(numberOfProducts, storeId, isAdmin);
                    }
                case ProductsSourceType.BestSellers:
                    {
                        return await this.PrepareBestsellerProductsAsync(numberOfProducts, storeId, isAdmin);
                    }
                case ProductsSourceType.NewProducts:
                    {
                        return await this.PrepareNewProductsAsync(numberOfProducts, storeId, isAdmin);
                    }
                case ProductsSourceType.MarkedAsNew:
                    {
                        return await this.PrepareMarkedAsNewProductsAsync(numberOfProducts, storeId, isAdmin);
                    }
                case ProductsSourceType.Category:
                    {
                        // showProductsFromSubcategories is forwarded only for categories. The
                        // manufacturer and vendor calls leave it null, which has no effect because
                        // subcategory expansion needs a category id.
                        return entityId == 0 ? new List<Product>() : 
                            await this.PrepareCategoryManufacturerVendorProductsAsync(
                            categoryId: entityId, 
                            numberOfProducts: numberOfProducts, 
                            sortMethod: sortMethod, 
                            storeId: storeId, 
                            isAdmin: isAdmin, showProductsFromSubcategories: showProductsFromSubcategories);
                    }
                case ProductsSourceType.Manufacturer:
                    {
                        return entityId == 0 ? new List<Product>() :
                            await this.PrepareCategoryManufacturerVendorProductsAsync(
                            manufacturerId: entityId,
                            numberOfProducts: numberOfProducts,
                            sortMethod: sortMethod,
                            storeId: storeId, isAdmin: isAdmin);
                    }
                case ProductsSourceType.Vendor:
                    {
                        return entityId == 0 ? new List<Product>() :
                            await this.PrepareCategoryManufacturerVendorProductsAsync(
                            vendorId: entityId,
                            numberOfProducts: numberOfProducts,
                            sortMethod: sortMethod,
                            storeId: storeId, isAdmin: isAdmin);
                    }
                // The group item id, not entityId, selects the custom list, because its product
                // ids come from the item's own mappings.
                case ProductsSourceType.CustomList:
                    {
                        return await this.PrepareCustomListProductsAsync(numberOfProducts, groupItemId, storeId, isAdmin);
                    }
                default:
                    {
                        return new List<Product>();
                    }
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Starts from the products flagged for the homepage. For storefront callers the list is
        /// narrowed to products mapped to storeId, permitted by ACL and reported available. The cap
        /// is applied last, so filtered-out products do not use up slots. Example: with 10 homepage
        /// products, 3 of them rejected and numberOfProducts 4, the result is the first 4 of the
        /// remaining 7.
        /// </summary>
        private async Task<IList<Product>> PrepareFeaturedProductsAsync(int numberOfProducts, 
            int storeId,
            bool isAdmin)
        {
            var products = await _productService.GetAllProductsDisplayedOnHomepageAsync();

            if (!isAdmin)
            {
                // && short-circuits inside the async lambda, so the ACL check runs only for
                // products the store mapping already allows.
                products = await products.WhereAwait(async p => 
                        await _storeMappingService.AuthorizeAsync(p, storeId) && 
                        await _aclService.AuthorizeAsync(p)
                    ).ToListAsync();

                products = products.Where(p => _productService.ProductIsAvailable(p)).ToList();
            }

            return products.Take(numberOfProducts).ToList();
        }

        /// <summary>
        /// Public so the category path can reuse it with categoryIds; with categoryIds null the
        /// report covers all categories. The sales report is already limited to numberOfProducts
        /// rows before filtering, so for storefront callers the result can be shorter than
        /// requested. Example: with numberOfProducts 5 and two of the five top sellers failing the
        /// store or ACL check, three products come back.
        /// </summary>
        public async Task<IList<Product>> PrepareBestsellerProductsAsync(int numberOfProducts,
            int storeId,
            bool isAdmin, IList<int> categoryIds = null)
        {
            var bestsellers = await BestSellersReportForCategoriesAsync(categoryIds: categoryIds, storeId: storeId, pageSize: numberOfProducts);
            var products = await _productService.GetProductsByIdsAsync(bestsellers.Select(x => x.ProductId).ToArray());

            if (!isAdmin)
            {
                products = await products.WhereAwait(async p =>
                        await _storeMappingService.AuthorizeAsync(p, storeId) &&
                        await _aclService.AuthorizeAsync(p)
                    ).ToListAsync();

                products = products.Where(p => _productService.ProductIsAvailable(p)).ToList();
            }
            
            return products.Take(numberOfProducts).ToList();
        }

        /// <summary>
        /// Relies on SearchProductsAsync for paging and store filtering. It returns one page of
        /// numberOfProducts individually visible products ordered by creation date. isAdmin is
        /// passed as showHidden, so admins also see hidden products, and no separate ACL or
        /// availability pass is made here.
        /// </summary>
        private async Task<IList<Product>> PrepareNewProductsAsync(int numberOfProducts,
            int storeId,
            bool isAdmin)
        {
            return await _productService.SearchProductsAsync(
                    pageSize: numberOfProducts, storeId: storeId, visibleIndividuallyOnly: true, orderBy: ProductSortingEnum.CreatedOn, showHidden: isAdmin);
        }

        /// <summary>
        /// Takes the store's marked-as-new list and keeps its leading numberOfProducts entries.
        /// </summary>
        private async Task<IList<Product>> PrepareMarkedAsNewProductsAsync(int numberOfProducts,
            int storeId,
            bool isAdmin)
        {
            var markedAsNewProducts = await _productService.GetProductsMarkedAsNewAsync(storeId);
            return markedAsNewProducts.Take(numberOfProducts).ToList();
        }

        /// <summary>
        /// Serves the category, manufacturer and vendor sources; each caller above sets exactly one
        /// of the three ids. The sort method chooses the strategy. Bestsellers and OnSale return
        /// from their own queries, Featured and MarkedAsNew use dedicated lookups, and every other
        /// value becomes a SearchProductsAsync ordering.
        /// </summary>
        private async Task<IList<Product>> PrepareCategoryManufacturerVendorProductsAsync(int categoryId = 0,
            int manufacturerId = 0,
            int vendorId = 0,
            int numberOfProducts = 1,
            ProductsSortMethod sortMethod = ProductsSortMethod.DefaultOrder,
            int storeId = 0,
            bool isAdmin = false,
            bool? showProductsFromSubcategories = null)
        {
            List<int> categoryIds = null;

            // A null flag falls back to the catalog setting; callers passing true or false
            // override it.
            var showSubcategoryProducts = showProductsFromSubcategories.HasValue
                ? showProductsFromSubcategories.Value
                : this._catalogSettings.ShowProductsFromSubcategories;

            // Category ids stay null when no category is given, which later sends the Bestsellers
            // sort to the manufacturer and vendor report. Example: categoryId 12 with
            // subcategories on gives 12 followed by the ids returned for 12 as parent.
            if (categoryId > 0)
            {
                categoryIds = new List<int> { categoryId };

                if (showSubcategoryProducts)
                {
                    var subCategories = await this._categoryServicenorveRia.GetCategoryIdsByParentCategoryAsync(categoryId, false);
                    categoryIds.AddRange(subCategories);
                }
            }

            List<int> manufacturerIds = null;

            if(manufacturerId > 0)
            {
                manufacturerIds = new List<int> { manufacturerId };
            }

            // Computed up front for the search at the end of the method.
            ProductSortingEnum sortingOption = this._smartProductCollectionsHelper.GetSortMethod(sortMethod);
            bool? isFeaturedProduct = null;
            bool markedAsNew = false;

            switch (sortMethod)
            {
                case ProductsSortMethod.Featured:
                    {
                        isFeaturedProduct = true;
                        break;
                    }
                case ProductsSortMethod.MarkedAsNew:
                    {
                        markedAsNew = true;
                        break;
                    }
                case ProductsSortMethod.Bestsellers:
                    {
                        // categoryIds is non-empty only when categoryId was given. Category
                        // sources therefore rank by the in-class report filtered to those
                        // categories, while manufacturer and vendor sources use the order report
                        // service.
                        if (categoryIds != null && categoryIds.Count > 0)
                        {
                            return await PrepareBestsellerProductsAsync(numberOfProducts, storeId, isAdmin, categoryIds);
                        }
                        else
                        {
                            return await PrepareBestsellersByManufacturerAndVendorAsync(manufacturerId, vendorId, numberOfProducts, storeId, isAdmin);
                        }
                    }
                case ProductsSortMethod.OnSale:
                    {
                        // The on-sale lookup gets the same category and manufacturer lists, either
                        // of which may be null, plus the vendor id and the cap.
                        return await this._smartProductCollectionsService.GetAllProductsOnSaleAsync(categoryIds, manufacturerIds, vendorId, numberOfProducts, isAdmin);
                    }
                default:
                    {
                        break;
                    }
            }

            // MarkedAsNew results are capped here as well, although numberOfProducts is also
            // passed to the lookup.
            if (markedAsNew)
            {
                var markedAsNewProducts = await
                    this._smartProductCollectionsService.GetAllProductsMarkedAsNewAsync(categoryIds, manufacturerIds, vendorId, numberOfProducts);

                return markedAsNewProducts.Take(numberOfProducts).ToList();
            }

            // The Featured sort reads the featured products of categoryId, or else of
            // manufacturerId, in the given store, then keeps the first numberOfProducts.
            if (isFeaturedProduct.HasValue && isFeaturedProduct.Value)
            {
                var featuredProducts = categoryId > 0
                    ? await _productService.GetCategoryFeaturedProductsAsync(categoryId, storeId)
                    : await _productService.GetManufacturerFeaturedProductsAsync(manufacturerId, storeId);

                return featuredProducts.Take(numberOfProducts).ToList();
            }
            else
            {
                // Fallback for every other sort: one page of numberOfProducts products filtered by
                // the collected category ids and by manufacturer, vendor and store, ordered by the
                // helper-mapped sort. Hidden products are included only for admins.
                return (await this._productService.SearchProductsAsync(
                    pageSize: numberOfProducts,
                    categoryIds: categoryIds,
                    manufacturerIds: new List<int> { manufacturerId },
                    storeId: storeId,
                    vendorId: vendorId, 
                    visibleIndividuallyOnly: true,
                    orderBy: sortingOption, showHidden: isAdmin));
            }
        }

        /// <summary>
        /// Ranks by the order report service for the given manufacturer or vendor, then fetches the
        /// products by id and filters them as the other preparers do for storefront callers. No
        /// page size is passed to the report, so filtering happens before the cap, and rejected
        /// products do not shorten the result unless too few remain.
        /// </summary>
        private async Task<IList<Product>> PrepareBestsellersByManufacturerAndVendorAsync(int manufacturerId,
            int vendorId,
            int numberOfProducts,
            int storeId,
            bool isAdmin)
        {
            var report = await _orderReportService.BestSellersReportAsync(manufacturerId: manufacturerId, vendorId: vendorId, storeId: storeId, showHidden: isAdmin);
            var products = await _productService.GetProductsByIdsAsync(report.Select(x => x.ProductId).ToArray());

            if (!isAdmin)
            {
                products = await products.WhereAwait(async p =>
                        await _storeMappingService.AuthorizeAsync(p, storeId) &&
                        await _aclService.AuthorizeAsync(p)
                    ).ToListAsync();

                products = products.Where(p => _productService.ProductIsAvailable(p)).ToList();
            }

            return products.Take(numberOfProducts).ToList();
        }

        /// <summary>
        /// Builds a hand-picked list from the item's mappings, keeping only non-deleted, published
        /// products. Example: mapped ids [7, 3, 9], where 3 is unpublished, give [7, 9] in mapping
        /// order.
        /// </summary>
        private async Task<IList<Product>> PrepareCustomListProductsAsync(int numberOfProducts,
            int itemId,
            int storeId,
            bool isAdmin)
        {
            var productIds = await this.GetMappedProductsAsync(itemId);

            var products = new List<Product>();

            var productsByIds = (await this._productService.GetProductsByIdsAsync(productIds.ToArray()))
                .Where(p => !p.Deleted && p.Published).ToList();

            // Walking the mapped ids rather than the fetched products restores the mapping order
            // and drops ids with no live product; an id mapped twice appears twice.
            foreach (var productId in productIds)
            {
                var product = productsByIds.FirstOrDefault(x => x.Id == productId);

                if (product != null)
                {
                    products.Add(product);
                }
            }

            if (!isAdmin)
            {
                products = await products.WhereAwait(async p =>
                        await _storeMappingService.AuthorizeAsync(p, storeId) &&
                        await _aclService.AuthorizeAsync(p)
                    ).ToListAsync();

                products = products.Where(p => _productService.ProductIsAvailable(p)).ToList();
            }
            else
            {
                // Admins get the whole mapped list, without the numberOfProducts cap.
                return products.ToList();
            }

            return products.Take(numberOfProducts).ToList();
        }
        #endregion

        /// <summary>
        /// Builds a best-seller report straight from the tables. Order items are joined to their
        /// orders and products. Rows are limited to the store (0 means any), non-deleted orders,
        /// published non-deleted products and, if any category ids are given, products in any of
        /// those categories. They are then grouped per product, summing price
        /// excluding tax and quantity.
        /// </summary>
        private async Task<IPagedList<BestsellersReportLine>> BestSellersReportForCategoriesAsync(
            IList<int> categoryIds = null,
            int storeId = 0,
            int pageSize = int.MaxValue)
        {
            // An empty list disables the category condition below, so null means all categories.
            if (categoryIds == null)
            {
                categoryIds = new List<int>();
            }

            var query =
                from orderItem in _orderItemRepository.Table
                join o in _orderRepository.Table on orderItem.OrderId equals o.Id
                join p in _productRepository.Table on orderItem.ProductId equals p.Id
                where (
                    (storeId == 0 || storeId == o.StoreId)
                    && !o.Deleted
                    && !p.Deleted
                    && p.Published
                    && (
                        categoryIds.Count == 0 || _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId))
                        )
                )
                group orderItem by orderItem.ProductId into g
                select new BestsellersReportLine
                {
                    ProductId = g.Key,
                    TotalAmount = g.Sum(x => x.PriceExclTax),
                    TotalQuantity = g.Sum(x => x.Quantity),
                };

            // Ranking is by quantity sold, not by amount, and equal quantities have no secondary
            // order.
            query = query.OrderByDescending(x => x.TotalQuantity);

            // Page index 0 with pageSize rows takes the top sellers; the default int.MaxValue
            // returns them all.
            return await query.ToPagedListAsync(0, pageSize);
        }
    }
}
