/*
 * Clears the plugin's cached presentation models whenever a product, a product-category link, a
 * products group, a products group item or an entity mapping is inserted, updated or deleted. Each
 * handler calls RemoveByPrefixAsync with the same prefix string, so one change drops every cached
 * entry whose key starts with it, not only entries tied to the changed entity. Entity mapping
 * events are the only ones that check a condition: they clear the cache only when the mapping's
 * EntityType equals Plugin.EntityType. The handlers share nothing but the injected cache manager,
 * so the order in which events arrive does not matter. Removal reaches only keys that begin with
 * this exact string, so a key built with any other prefix survives all of these events.
 */
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Events;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;
using System.Threading.Tasks;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Cache
{
    /// <summary>
    /// Model cache event consumer (used for caching of presentation layer models)
    /// </summary>
    public class SmartProductCollectionsModelCacheEventConsumer :
        //products
        IConsumer<EntityInsertedEvent<Product>>,
        IConsumer<EntityUpdatedEvent<Product>>,
        IConsumer<EntityDeletedEvent<Product>>,
        //products groups
        IConsumer<EntityInsertedEvent<ProductsGroup>>,
        IConsumer<EntityDeletedEvent<ProductsGroup>>,
        IConsumer<EntityUpdatedEvent<ProductsGroup>>,
        //products group items
        IConsumer<EntityInsertedEvent<ProductsGroupItem>>,
        IConsumer<EntityDeletedEvent<ProductsGroupItem>>,
        IConsumer<EntityUpdatedEvent<ProductsGroupItem>>,
        //entity mappings
        IConsumer<EntityInsertedEvent<EntityMapping>>,
        IConsumer<EntityDeletedEvent<EntityMapping>>,
        IConsumer<EntityUpdatedEvent<EntityMapping>>,
        //product categories
        IConsumer<EntityInsertedEvent<ProductCategory>>,
        IConsumer<EntityDeletedEvent<ProductCategory>>,
        IConsumer<EntityUpdatedEvent<ProductCategory>>

    {
        #region Fields

        /// <summary>
        /// Single dependency, set once in the constructor and used by every handler; no other state
        /// is kept between events.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager;

        #endregion

        #region Ctor

        /// <summary>
        /// Receives the cache manager through dependency injection; the handlers use it without
        /// checking it for null.
        /// </summary>
        public SmartProductCollectionsModelCacheEventConsumer(IStaticCacheManager staticCacheManager)
        {
            _staticCacheManager = staticCacheManager;
        }

        #endregion

        #region Methods

        #region Products

        /// <summary>
        /// Handle product inserted event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityInsertedEvent<Product> eventMessage)
        {
            // The event's product is never read, because any product change can alter any cached
            // tab, so the whole plugin prefix is removed.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle product deleted event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityDeletedEvent<Product> eventMessage)
        {
            // A deleted product may still appear in cached tab lists, so they are dropped before
            // they can show it.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle product updated event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
        {
            // Updates to name, price or publish state can change how a tab sorts or filters, so
            // the whole prefix is cleared again.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }
        #endregion

        #region Products Groups

        /// <summary>
        /// Handle products group inserted event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityInsertedEvent<ProductsGroup> eventMessage)
        {
            // A new group can add a tab block to a page, so cached models built without it are
            // removed.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle products group deleted event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityDeletedEvent<ProductsGroup> eventMessage)
        {
            // Removes cached models that would still render the deleted group.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle products group updated event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityUpdatedEvent<ProductsGroup> eventMessage)
        {
            // Any edit to a group, such as title, zone or product count, invalidates every cached
            // model under the prefix.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }
        #endregion

        #region Products Group Items

        /// <summary>
        /// Handle products group item inserted event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityInsertedEvent<ProductsGroupItem> eventMessage)
        {
            // Adding an item to a group changes that group's tab list, and the prefix removal
            // covers it with everything else.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle products group item deleted event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityDeletedEvent<ProductsGroupItem> eventMessage)
        {
            // Cached tab lists would still include the deleted item, so they are dropped.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle products group item updated event (remove model cache)
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityUpdatedEvent<ProductsGroupItem> eventMessage)
        {
            // A changed source type, entity id or sort method means different products, so cached
            // results cannot be reused.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }
        #endregion

        #region Entity mappings

        /// <summary>
        /// Handle <see cref="EntityMapping"/> inserted event.
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityInsertedEvent<EntityMapping> eventMessage)
        {
            // Mappings with any other EntityType leave the cache as it is, so changes outside this
            // plugin do not force a rebuild.
            if (eventMessage.Entity.EntityType == Plugin.EntityType)
            {
                await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
            }
        }

        /// <summary>
        /// Handle <see cref="EntityMapping"/> deleted event.
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityDeletedEvent<EntityMapping> eventMessage)
        {
            // The deleted entity still carries its EntityType, so the same filter decides whether
            // to clear the cache.
            if (eventMessage.Entity.EntityType == Plugin.EntityType)
            {
                await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
            }
        }

        /// <summary>
        /// Handle <see cref="EntityMapping"/> updated event.
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityUpdatedEvent<EntityMapping> eventMessage)
        {
            // The check reads the mapping's EntityType as the event carries it, and the cache is
            // cleared only on a match.
            if (eventMessage.Entity.EntityType == Plugin.EntityType)
            {
                await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
            }
        }
        #endregion

        #region Product categories

        /// <summary>
        /// Handle <see cref="ProductCategory"/> inserted event.
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityInsertedEvent<ProductCategory> eventMessage)
        {
            // Category and manufacturer tabs draw on category links, so a new link clears every
            // cached model under the prefix.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle <see cref="ProductCategory"/> deleted event.
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityDeletedEvent<ProductCategory> eventMessage)
        {
            // Removing a product from a category can shrink a category tab, so cached results are
            // dropped.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }

        /// <summary>
        /// Handle <see cref="ProductCategory"/> updated event.
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityUpdatedEvent<ProductCategory> eventMessage)
        {
            // A changed link, for example its display order, can change tab contents or order, so
            // the prefix is cleared.
            await _staticCacheManager.RemoveByPrefixAsync(CacheKeys.SmartProductCollectionsBaseCacheKey);
        }
        #endregion

        #endregion
    }
}
