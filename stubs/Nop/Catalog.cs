// Stand-in for the platform (Nop.Services.Catalog): category, manufacturer and product queries
// over the store's data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Services.Catalog
{
    public interface ICategoryService
    {
        Task<Category> GetCategoryByIdAsync(int categoryId);
        Task<IList<Category>> GetAllCategoriesAsync(string categoryName = "", int storeId = 0, bool showHidden = false);
        Task<IList<Category>> GetAllCategoriesByParentCategoryIdAsync(int parentCategoryId, bool showHidden = false);
        Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0);
    }

    public interface IManufacturerService
    {
        Task<IList<Manufacturer>> GetAllManufacturersAsync();
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    }

    public interface IProductService
    {
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
        Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync();
        Task<IList<Product>> GetProductsMarkedAsNewAsync(int storeId = 0);
        Task<IList<Product>> GetCategoryFeaturedProductsAsync(int categoryId, int storeId = 0);
        Task<IList<Product>> GetManufacturerFeaturedProductsAsync(int manufacturerId, int storeId = 0);
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue,
            IList<int> categoryIds = null, IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0,
            bool visibleIndividuallyOnly = false, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false);
        bool ProductIsAvailable(Product product, DateTime? dateTime = null);
    }

    public class CategoryService : ICategoryService, IManufacturerService
    {
        private readonly IRepository<Category> _categoryRepository;
        private readonly IRepository<Manufacturer> _manufacturerRepository;

        public CategoryService(IRepository<Category> categoryRepository, IRepository<Manufacturer> manufacturerRepository)
        {
            this._categoryRepository = categoryRepository;
            this._manufacturerRepository = manufacturerRepository;
        }

        public Task<Category> GetCategoryByIdAsync(int categoryId) => this._categoryRepository.GetByIdAsync(categoryId);

        /// <summary>
        /// storeId is ignored in this stub, unlike the platform, whose method keeps only categories
        /// mapped to that store.
        /// </summary>
        public async Task<IList<Category>> GetAllCategoriesAsync(string categoryName = "", int storeId = 0, bool showHidden = false) =>
            this._categoryRepository.Table
                .Where(c => !c.Deleted && (showHidden || c.Published))
                .Where(c => string.IsNullOrEmpty(categoryName) || c.Name.Contains(categoryName))
                .OrderBy(c => c.ParentCategoryId).ThenBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();

        public async Task<IList<Category>> GetAllCategoriesByParentCategoryIdAsync(int parentCategoryId, bool showHidden = false) =>
            this._categoryRepository.Table
                .Where(c => c.ParentCategoryId == parentCategoryId && !c.Deleted && (showHidden || c.Published))
                .OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();

        /// <summary>
        /// This stub ignores allCategories and languageId and uses plain names, unlike the
        /// platform, which uses names localized for the language.
        /// </summary>
        public async Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0)
        {
            var names = new List<string>();
            var visited = new HashSet<int>();
            while (category != null && visited.Add(category.Id))
            {
                names.Insert(0, category.Name);
                category = await this.GetCategoryByIdAsync(category.ParentCategoryId);
            }

            return string.Join($" {separator} ", names);
        }

        /// <summary>
        /// Unpublished manufacturers are included in this stub, unlike the platform, which leaves
        /// them out unless showHidden is set.
        /// </summary>
        public async Task<IList<Manufacturer>> GetAllManufacturersAsync() =>
            this._manufacturerRepository.Table.Where(m => !m.Deleted).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList();

        public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => this._manufacturerRepository.GetByIdAsync(manufacturerId);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
        private readonly IStoreMappingService _storeMappingService;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository, IStoreMappingService storeMappingService)
        {
            this._productRepository = productRepository;
            this._productCategoryRepository = productCategoryRepository;
            this._productManufacturerRepository = productManufacturerRepository;
            this._storeMappingService = storeMappingService;
        }

        /// <summary>The products in the order of the ids given; unknown ids are skipped.</summary>
        public async Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
        {
            var products = this._productRepository.Table.Where(p => productIds.Contains(p.Id)).ToList();
            return productIds.Select(id => products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToList();
        }

        public async Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync() =>
            this._productRepository.Table.Where(p => p.Published && !p.Deleted && p.ShowOnHomepage)
                .OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList();

        public async Task<IList<Product>> GetProductsMarkedAsNewAsync(int storeId = 0)
        {
            var now = DateTime.UtcNow;
            var products = this._productRepository.Table
                .Where(p => p.Published && !p.Deleted && p.VisibleIndividually && p.MarkAsNew
                    && (!p.MarkAsNewStartDateTimeUtc.HasValue || p.MarkAsNewStartDateTimeUtc.Value <= now)
                    && (!p.MarkAsNewEndDateTimeUtc.HasValue || p.MarkAsNewEndDateTimeUtc.Value >= now))
                .OrderByDescending(p => p.CreatedOnUtc).ToList();
            return await this.InStoreAsync(products, storeId);
        }

        public async Task<IList<Product>> GetCategoryFeaturedProductsAsync(int categoryId, int storeId = 0)
        {
            var products = (from pc in this._productCategoryRepository.Table
                            join p in this._productRepository.Table on pc.ProductId equals p.Id
                            where pc.CategoryId == categoryId && pc.IsFeaturedProduct && p.Published && !p.Deleted
                            orderby pc.DisplayOrder, p.Id
                            select p).ToList();
            return await this.InStoreAsync(products, storeId);
        }

        public async Task<IList<Product>> GetManufacturerFeaturedProductsAsync(int manufacturerId, int storeId = 0)
        {
            var products = (from pm in this._productManufacturerRepository.Table
                            join p in this._productRepository.Table on pm.ProductId equals p.Id
                            where pm.ManufacturerId == manufacturerId && pm.IsFeaturedProduct && p.Published && !p.Deleted
                            orderby pm.DisplayOrder, p.Id
                            select p).ToList();
            return await this.InStoreAsync(products, storeId);
        }

        /// <summary>
        /// An id of 0 in the category or manufacturer list filters nothing. Position follows the
        /// products' display order.
        /// </summary>
        public async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue,
            IList<int> categoryIds = null, IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0,
            bool visibleIndividuallyOnly = false, ProductSortingEnum orderBy = ProductSortingEnum.Position, bool showHidden = false)
        {
            var categories = (categoryIds ?? new List<int>()).Where(id => id > 0).ToList();
            var manufacturers = (manufacturerIds ?? new List<int>()).Where(id => id > 0).ToList();
            var now = DateTime.UtcNow;
            var query = this._productRepository.Table.Where(p => !p.Deleted
                && (showHidden || (p.Published
                    && (!p.AvailableStartDateTimeUtc.HasValue || p.AvailableStartDateTimeUtc.Value <= now)
                    && (!p.AvailableEndDateTimeUtc.HasValue || p.AvailableEndDateTimeUtc.Value >= now)))
                && (!visibleIndividuallyOnly || p.VisibleIndividually)
                && (vendorId == 0 || p.VendorId == vendorId)
                && (categories.Count == 0 || this._productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categories.Contains(pc.CategoryId)))
                && (manufacturers.Count == 0 || this._productManufacturerRepository.Table.Any(pm => pm.ProductId == p.Id && manufacturers.Contains(pm.ManufacturerId))));

            query = orderBy switch
            {
                ProductSortingEnum.NameAsc => query.OrderBy(p => p.Name),
                ProductSortingEnum.NameDesc => query.OrderByDescending(p => p.Name),
                ProductSortingEnum.PriceAsc => query.OrderBy(p => p.Price),
                ProductSortingEnum.PriceDesc => query.OrderByDescending(p => p.Price),
                ProductSortingEnum.CreatedOn => query.OrderByDescending(p => p.CreatedOnUtc),
                _ => query.OrderBy(p => p.DisplayOrder)
            };

            var products = await this.InStoreAsync(query.ToList(), showHidden ? 0 : storeId);
            return new PagedList<Product>(products, pageIndex, pageSize);
        }

        public bool ProductIsAvailable(Product product, DateTime? dateTime = null)
        {
            var now = dateTime ?? DateTime.UtcNow;
            return (!product.AvailableStartDateTimeUtc.HasValue || product.AvailableStartDateTimeUtc.Value <= now)
                && (!product.AvailableEndDateTimeUtc.HasValue || product.AvailableEndDateTimeUtc.Value >= now);
        }

        private async Task<IList<Product>> InStoreAsync(IList<Product> products, int storeId) =>
            await products.WhereAwait(async p => await this._storeMappingService.AuthorizeAsync(p, storeId)).ToListAsync();
    }
}
