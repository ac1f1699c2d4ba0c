// Stand-in for the platform (Nop.Core): entities, contexts, caching, events and paging that the
// plug-in calls, with only the members it and the other stand-ins read.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Unlike the platform's IPagedList, this one has no TotalPages, HasPreviousPage or
    /// HasNextPage.
    /// </summary>
    public interface IPagedList<T> : IList<T>
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
        {
            this.PageIndex = Math.Max(pageIndex, 0);
            this.PageSize = Math.Max(pageSize, 1);
            this.TotalCount = totalCount ?? source.Count;
            this.AddRange(totalCount.HasValue ? source : source.Skip(this.PageIndex * this.PageSize).Take(this.PageSize));
        }

        public int PageIndex { get; }
        public int PageSize { get; }
        public int TotalCount { get; }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Language> GetWorkingLanguageAsync();
        Task<Customer> GetCurrentCustomerAsync();
    }

    public interface IWebHelper
    {
        bool IsCurrentConnectionSecured();
        string GetStoreLocation();
    }

    /// <summary>
    /// Reads the request: the current store matches the request host (else the first store), the
    /// store scope and the language and customer come from the cookies the host sets.
    /// </summary>
    public class WebContext : IStoreContext, IWorkContext, IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Store> _storeRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IRepository<Customer> _customerRepository;

        public WebContext(IHttpContextAccessor httpContextAccessor, IRepository<Store> storeRepository,
            IRepository<Language> languageRepository, IRepository<Customer> customerRepository)
        {
            this._httpContextAccessor = httpContextAccessor;
            this._storeRepository = storeRepository;
            this._languageRepository = languageRepository;
            this._customerRepository = customerRepository;
        }

        private int Cookie(string name) =>
            int.TryParse(this._httpContextAccessor.HttpContext?.Request.Cookies[name], out var value) ? value : 0;

        public async Task<Store> GetCurrentStoreAsync()
        {
            var stores = this._storeRepository.Table.OrderBy(s => s.Id).ToList();
            var host = this._httpContextAccessor.HttpContext?.Request.Host.Host ?? string.Empty;
            // When no store exists, this stub returns a blank Store. The platform matches the host
            // against each store's list of hosts rather than its Url, and throws when no store can
            // be loaded.
            return stores.FirstOrDefault(s => !string.IsNullOrEmpty(s.Url) && s.Url.Contains(host, StringComparison.OrdinalIgnoreCase))
                ?? stores.FirstOrDefault() ?? new Store();
        }

        /// <summary>
        /// The platform reads the scope from the current customer's stored attribute and returns 0
        /// whenever there are fewer than two stores; here the storeScope cookie alone decides.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(this.Cookie("storeScope"));

        public async Task<Language> GetWorkingLanguageAsync()
        {
            var languages = this._languageRepository.Table.Where(l => l.Published).OrderBy(l => l.DisplayOrder).ToList();
            return languages.FirstOrDefault(l => l.Id == this.Cookie("languageId")) ?? languages.FirstOrDefault() ?? new Language();
        }

        public async Task<Customer> GetCurrentCustomerAsync()
        {
            var customers = this._customerRepository.Table.OrderBy(c => c.Id).ToList();
            // Without a matching cookie this falls back to the lowest-Id customer, where the
            // platform would register a new guest customer instead.
            return customers.FirstOrDefault(c => c.Id == this.Cookie("customerId")) ?? customers.FirstOrDefault() ?? new Customer();
        }

        public bool IsCurrentConnectionSecured() => this._httpContextAccessor.HttpContext?.Request.IsHttps ?? false;

        public string GetStoreLocation()
        {
            var request = this._httpContextAccessor.HttpContext?.Request;
            return request == null ? "/" : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public class EngineContext
    {
        public static EngineContext Current { get; } = new EngineContext();

        /// <summary>Set by the host once its services are built.</summary>
        public IServiceProvider ServiceProvider { get; set; }

        public T Resolve<T>()
        {
            var requestServices = this.ServiceProvider?.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices;
            return (requestServices ?? this.ServiceProvider).GetRequiredService<T>();
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            this.Key = key;
            this.Prefixes = prefixes ?? Array.Empty<string>();
        }

        public string Key { get; }
        public string[] Prefixes { get; }
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix);
        Task ClearAsync();
    }

    /// <summary>
    /// An in-memory cache: each key's factory runs once until the key is removed.
    /// </summary>
    public class MemoryStaticCacheManager : IStaticCacheManager
    {
        /// <summary>
        /// Entries here never expire; the platform's cache keeps each one only for a set time.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _items = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            // A BaseEntity parameter is formatted as it stands here, where the platform puts in
            // its Id; lists are joined with commas here, where the platform hashes their ids.
            var parameters = cacheKeyParameters.Select(p => p is IEnumerable list && p is not string
                ? string.Join(",", list.Cast<object>())
                : p).ToArray();
            return new CacheKey(string.Format(cacheKey.Key, parameters), cacheKey.Prefixes);
        }

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (this._items.TryGetValue(key.Key, out var cached))
            {
                return (T)cached;
            }

            var value = await acquire();
            this._items[key.Key] = value;
            return value;
        }

        public Task RemoveByPrefixAsync(string prefix)
        {
            foreach (var key in this._items.Keys.Where(k => k.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)))
            {
                this._items.TryRemove(key, out _);
            }

            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            this._items.Clear();
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> { public EntityInsertedEvent(T entity) => this.Entity = entity; public T Entity { get; } }
    public class EntityUpdatedEvent<T> { public EntityUpdatedEvent(T entity) => this.Entity = entity; public T Entity { get; } }
    public class EntityDeletedEvent<T> { public EntityDeletedEvent(T entity) => this.Entity = entity; public T Entity { get; } }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    public static class EventPublisherExtensions
    {
        public static Task EntityInsertedAsync<T>(this IEventPublisher publisher, T entity) where T : BaseEntity =>
            publisher.PublishAsync(new EntityInsertedEvent<T>(entity));

        public static Task EntityUpdatedAsync<T>(this IEventPublisher publisher, T entity) where T : BaseEntity =>
            publisher.PublishAsync(new EntityUpdatedEvent<T>(entity));

        public static Task EntityDeletedAsync<T>(this IEventPublisher publisher, T entity) where T : BaseEntity =>
            publisher.PublishAsync(new EntityDeletedEvent<T>(entity));
    }
}
