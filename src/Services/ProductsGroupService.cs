/*
 * Saves, reads and removes product groups through a repository, and publishes an inserted, updated
 * or deleted event after each write so that other handlers can react. The two storefront queries
 * keep only published groups and then narrow them to the current store, which is read from the
 * store context on every call. GetAllGroupsAsync and GetGroupByIdAsync apply no store or published
 * filter. Each write method rejects a null group before touching the repository, so a null
 * argument stores nothing and raises no event.
 */
using Nop.Core;
using Nop.Core.Events;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Services
{
    /// <summary>
    /// Products group service
    /// </summary>
    public class ProductsGroupService : IProductsGroupService
    {
        #region Fields

        private readonly IEventPublisher _eventPublisher;
        private readonly IRepository<ProductsGroup> _productsGroupRepository;
        /// <summary>
        /// The current store is asked for per query rather than stored here, so each call reflects
        /// the store of the request being served.
        /// </summary>
        private readonly IStoreContext _storeContext;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="eventPublisher">Event publisher</param>
        /// <param name="productsGroupRepository">Products group repository</param>
        /// <param name="storeContext">Store context</param>
        public ProductsGroupService(IEventPublisher eventPublisher,
            IRepository<ProductsGroup> productsGroupRepository,
            IStoreContext storeContext)
        {
            this._eventPublisher = eventPublisher;
            this._productsGroupRepository = productsGroupRepository;
            this._storeContext = storeContext;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets all products groups
        /// </summary>
        /// <returns>Products groups</returns>
        public async Task<IList<ProductsGroup>> GetAllGroupsAsync()
        {
            // Returns groups of every store, published or not, in ascending DisplayOrder; an empty
            // table yields an empty list.
            return await this._productsGroupRepository.Table.OrderBy(s => s.DisplayOrder).ToListAsync();
        }

        /// <summary>
        /// Gets a products group
        /// </summary>
        /// <param name="id">products group identifier</param>
        /// <returns>Products group</returns>
        public async Task<ProductsGroup> GetGroupByIdAsync(int id)
        {
            return await this._productsGroupRepository.GetByIdAsync(id);
        }

        /// <summary>
        /// Inserts a products group
        /// </summary>
        /// <param name="group">Products group</param>
        public async Task CreateGroupAsync(ProductsGroup group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));

            // The event is awaited only after the insert finishes, so an insert that throws raises
            // no event.
            await this._productsGroupRepository.InsertAsync(group, true);

            //event notification
            await this._eventPublisher.EntityInsertedAsync(group);
        }

        /// <summary>
        /// Updates the products group
        /// </summary>
        /// <param name="group">Products group</param>
        public async Task UpdateGroupAsync(ProductsGroup group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));

            // As with inserting, the update event follows the stored change and is skipped if the
            // update throws.
            await this._productsGroupRepository.UpdateAsync(group, true);

            //event notification
            await this._eventPublisher.EntityUpdatedAsync(group);
        }

        /// <summary>
        /// Deletes a products group
        /// </summary>
        /// <param name="group">Products group</param>
        public async Task DeleteGroupAsync(ProductsGroup group)
        {
            if (group == null)
                throw new ArgumentNullException(nameof(group));

            // The entity is removed before the deletion event is raised, so handlers see a group
            // that is already gone from the table.
            await this._productsGroupRepository.DeleteAsync(group, true);

            //event notification
            await this._eventPublisher.EntityDeletedAsync(group);
        }

        /// <summary>
        /// Gets all published products groups by widget zone
        /// </summary>
        /// <param name="widgetZone">Widget zone</param>
        /// <returns>Products groups</returns>
        public async Task<IList<ProductsGroup>> GetAllPublishedGroupsByWidgetZoneAsync(string widgetZone)
        {
            // Published state and an exact zone match are filtered in the database, but the store
            // filter runs in memory afterwards. Example: published groups in zone "home" for
            // stores 1, 1 and 2 with current store 1 leave two groups, still in DisplayOrder
            // order.
            var result = await this._productsGroupRepository.Table
                .Where(s => s.Published && s.WidgetZone.Equals(widgetZone))
                .OrderBy(s => s.DisplayOrder)
                .ToListAsync();

            var currentStore = await this._storeContext.GetCurrentStoreAsync();

            result = result.Where(x => x.Store == currentStore.Id).ToList();

            return result;
        }

        /// <summary>
        /// Keeps published groups with any non-null widget zone for the current store; unlike the
        /// zone query, the store filter runs in the database, no ordering is applied and the query
        /// runs synchronously through ToList.
        /// </summary>
        public async Task<IList<ProductsGroup>> GetAllCustomGroupsAsync()
        {
            // The store Id is captured by the query lambda and sent as a parameter when ToList
            // runs.
            var currentStore = await this._storeContext.GetCurrentStoreAsync();
            return _productsGroupRepository.Table
                .Where(g => g.Published && g.WidgetZone != null)
                .Where(g => g.Store == currentStore.Id)
                .ToList();
        }
        #endregion
    }
}
