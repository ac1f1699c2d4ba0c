/*
 * Queries the catalog for the two product lists that the category, manufacturer and vendor tabs
 * cannot get from the platform: products on sale (price below the old price) and products marked as
 * new whose start and end dates, where set, enclose the present moment. Both narrow the catalog to
 * the given categories, manufacturers and vendor, where given, and return at most the asked count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Services
{
    public class SmartProductCollectionsService : ISmartProductCollectionsService
    {
        #region Fields

        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;

        #endregion

        #region Ctor

        public SmartProductCollectionsService(IRepository<Product> productRepository,
            IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository)
        {
            this._productRepository = productRepository;
            this._productCategoryRepository = productCategoryRepository;
            this._productManufacturerRepository = productManufacturerRepository;
        }

        #endregion

        #region Methods

        /// <summary>
        /// isAdmin lets unpublished products through, as showHidden does for the other sources.
        /// </summary>
        public async Task<IList<Product>> GetAllProductsOnSaleAsync(IList<int> categoryIds, IList<int> manufacturerIds, int vendorId, int numberOfProducts, bool isAdmin)
        {
            var query = this.GetProducts(categoryIds, manufacturerIds, vendorId, isAdmin)
                .Where(p => p.Price < p.OldPrice);

            return await query.Take(numberOfProducts).ToListAsync();
        }

        public async Task<IList<Product>> GetAllProductsMarkedAsNewAsync(IList<int> categoryIds, IList<int> manufacturerIds, int vendorId, int numberOfProducts)
        {
            var now = DateTime.UtcNow;
            var query = this.GetProducts(categoryIds, manufacturerIds, vendorId, false)
                .Where(p => p.MarkAsNew
                    && (!p.MarkAsNewStartDateTimeUtc.HasValue || p.MarkAsNewStartDateTimeUtc.Value <= now)
                    && (!p.MarkAsNewEndDateTimeUtc.HasValue || p.MarkAsNewEndDateTimeUtc.Value >= now));

            return await query.Take(numberOfProducts).ToListAsync();
        }

        #endregion

        #region Utilities

        private IQueryable<Product> GetProducts(IList<int> categoryIds, IList<int> manufacturerIds, int vendorId, bool showHidden)
        {
            var query = this._productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published));

            if (categoryIds != null && categoryIds.Count > 0)
            {
                query = query.Where(p => this._productCategoryRepository.Table
                    .Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId)));
            }

            if (manufacturerIds != null && manufacturerIds.Count > 0)
            {
                query = query.Where(p => this._productManufacturerRepository.Table
                    .Any(pm => pm.ProductId == p.Id && manufacturerIds.Contains(pm.ManufacturerId)));
            }

            if (vendorId > 0)
            {
                query = query.Where(p => p.VendorId == vendorId);
            }

            return query.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id);
        }

        #endregion
    }
}
