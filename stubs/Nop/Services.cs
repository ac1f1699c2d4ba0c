// Stand-in for the platform (Nop.Services): settings, localization, rights, catalog queries,
// reports, URLs, pictures, events and plug-in bases, each computed from the store's data.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Data;
using Nop.Services.Customers;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
        Task<Setting> GetSettingAsync(string key, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task DeleteSettingAsync(Setting setting);
        Task DeleteSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>
    /// Settings are rows "typename.propertyname" (lower case) per store; a store's row overrides
    /// the row of store 0. Lists are stored comma-separated.
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => this._settingRepository = settingRepository;

        public static string GetSettingKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            $"{typeof(T).Name}.{((MemberExpression)keySelector.Body).Member.Name}".ToLowerInvariant();

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                var setting = await this.GetSettingAsync($"{typeof(T).Name}.{property.Name}", storeId, true);
                // The platform skips a property whose converter cannot read a string or finds the
                // stored text invalid; here FromString throws on such text.
                if (setting != null)
                    property.SetValue(settings, FromString(setting.Value, property.PropertyType));
            }

            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                await this.SetSettingAsync($"{typeof(T).Name}.{property.Name}", property.GetValue(settings), storeId);
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            this.SetSettingAsync(GetSettingKey(keySelector), keySelector.Compile()(settings), storeId);

        public async Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            key = key.Trim().ToLowerInvariant();
            var text = ToString(value);
            var setting = this._settingRepository.Table.FirstOrDefault(s => s.Name == key && s.StoreId == storeId);
            if (setting == null)
            {
                await this._settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId });
                return;
            }

            setting.Value = text;
            await this._settingRepository.UpdateAsync(setting);
        }

        public async Task<Setting> GetSettingAsync(string key, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            key = key.Trim().ToLowerInvariant();
            var settings = this._settingRepository.Table.Where(s => s.Name == key).ToList();
            return settings.FirstOrDefault(s => s.StoreId == storeId)
                ?? (loadSharedValueIfNotFound && storeId > 0 ? settings.FirstOrDefault(s => s.StoreId == 0) : null);
        }

        public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var setting = await this.GetSettingAsync(key, storeId, loadSharedValueIfNotFound);
            return setting == null ? defaultValue : (T)FromString(setting.Value, typeof(T));
        }

        public Task DeleteSettingAsync(Setting setting) => this._settingRepository.DeleteAsync(setting);

        public async Task DeleteSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new()
        {
            var setting = await this.GetSettingAsync(GetSettingKey(keySelector), storeId);
            if (setting != null)
                await this.DeleteSettingAsync(setting);
        }

        public async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            await this.GetSettingAsync(GetSettingKey(keySelector), storeId) != null;

        /// <summary>Settings are read from the database on every call, so no cache is kept to clear.</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;

        private static string ToString(object value) => value switch
        {
            null => null,
            string text => text,
            System.Collections.IEnumerable list => string.Join(",", list.Cast<object>()),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        private static object FromString(string value, Type type)
        {
            if (type == typeof(List<string>))
                return (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            return type == typeof(string) ? value : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where TEntity : BaseEntity, ILocalizedEntity;
    }

    public interface ILocalizedEntityService
    {
        Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId)
            where T : BaseEntity, ILocalizedEntity;
    }

    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public class LocalizationService : ILocalizationService, ILocalizedEntityService, ILanguageService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IWorkContext _workContext;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository,
            IRepository<LocalizedProperty> localizedPropertyRepository,
            IRepository<Language> languageRepository, IWorkContext workContext)
        {
            this._resourceRepository = resourceRepository;
            this._localizedPropertyRepository = localizedPropertyRepository;
            this._languageRepository = languageRepository;
            this._workContext = workContext;
        }

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var languageId = (await this._workContext.GetWorkingLanguageAsync()).Id;
            var key = resourceKey.Trim().ToLowerInvariant();
            var resource = this._resourceRepository.Table
                .FirstOrDefault(r => r.LanguageId == languageId && r.ResourceName.ToLower() == key);
            return resource?.ResourceValue ?? resourceKey;
        }

        public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct
        {
            var key = $"Enums.{typeof(TEnum)}.{enumValue}";
            var text = await this.GetResourceAsync(key);
            // When no resource exists, the platform splits the enum name into words (NameAsc
            // becomes "Name Asc"). This stub returns the name unchanged.
            return text == key ? enumValue.ToString() : text;
        }

        /// <summary>
        /// The value stored for the language; when there is none and returnDefaultValue is set, the
        /// entity's own value.
        /// </summary>
        public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
            int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where TEntity : BaseEntity, ILocalizedEntity
        {
            // The ensureTwoPublishedLanguages argument is ignored here. The platform returns the
            // entity's own value at once when fewer than two languages are published.
            var language = languageId ?? (await this._workContext.GetWorkingLanguageAsync()).Id;
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var group = typeof(TEntity).Name;
            var value = this._localizedPropertyRepository.Table
                .Where(p => p.EntityId == entity.Id && p.LanguageId == language && p.LocaleKeyGroup == group && p.LocaleKey == key)
                .Select(p => p.LocaleValue).FirstOrDefault();
            if (!string.IsNullOrEmpty(value))
                return (TPropType)Convert.ChangeType(value, typeof(TPropType), CultureInfo.InvariantCulture);

            return returnDefaultValue ? keySelector.Compile()(entity) : default;
        }

        public async Task SaveLocalizedValueAsync<T>(T entity, Expression<Func<T, string>> keySelector, string localeValue, int languageId)
            where T : BaseEntity, ILocalizedEntity
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var group = typeof(T).Name;
            var property = this._localizedPropertyRepository.Table.FirstOrDefault(p =>
                p.EntityId == entity.Id && p.LanguageId == languageId && p.LocaleKeyGroup == group && p.LocaleKey == key);
            if (property == null)
            {
                if (!string.IsNullOrEmpty(localeValue))
                    await this._localizedPropertyRepository.InsertAsync(new LocalizedProperty
                    {
                        EntityId = entity.Id, LanguageId = languageId, LocaleKeyGroup = group, LocaleKey = key, LocaleValue = localeValue
                    });
            }
            else if (string.IsNullOrEmpty(localeValue))
            {
                await this._localizedPropertyRepository.DeleteAsync(property);
            }
            else
            {
                property.LocaleValue = localeValue;
                await this._localizedPropertyRepository.UpdateAsync(property);
            }
        }

        /// <summary>
        /// The storeId argument is ignored here, while the platform keeps only the languages mapped
        /// to that store when storeId is above 0.
        /// </summary>
        public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            this._languageRepository.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList();
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
    }

    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// The showHidden argument is ignored here; the platform returns only active roles unless
        /// it is set.
        /// </summary>
        public Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false) =>
            Task.FromResult((customer.CustomerRoleIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(int.Parse).OrderBy(id => id).ToArray());
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord ManageCategories = new("ManageCategories");
        public static readonly PermissionRecord ManagePlugins = new("ManagePlugins");
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
    }

    public interface IAclService
    {
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported;
    }

    /// <summary>Rights come from the current customer's roles.</summary>
    public class PermissionService : IPermissionService, IAclService
    {
        private readonly IWorkContext _workContext;
        private readonly ICustomerService _customerService;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<AclRecord> _aclRepository;

        public PermissionService(IWorkContext workContext, ICustomerService customerService,
            IRepository<CustomerRole> roleRepository, IRepository<AclRecord> aclRepository)
        {
            this._workContext = workContext;
            this._customerService = customerService;
            this._roleRepository = roleRepository;
            this._aclRepository = aclRepository;
        }

        private async Task<int[]> GetRoleIdsAsync() =>
            await this._customerService.GetCustomerRoleIdsAsync(await this._workContext.GetCurrentCustomerAsync());

        public async Task<bool> AuthorizeAsync(PermissionRecord permission)
        {
            var roleIds = await this.GetRoleIdsAsync();
            return this._roleRepository.Table.Where(r => roleIds.Contains(r.Id)).ToList()
                .Any(r => (r.PermissionSystemNames ?? string.Empty).Split(',').Contains(permission.SystemName));
        }

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IAclSupported
        {
            // The platform grants access at once when its catalog setting to ignore ACL rules is
            // on; this stub has no such setting.
            if (entity == null || !entity.SubjectToAcl)
                return entity != null;
            var roleIds = await this.GetRoleIdsAsync();
            var name = typeof(TEntity).Name;
            return this._aclRepository.Table.Any(a => a.EntityId == entity.Id && a.EntityName == name && roleIds.Contains(a.CustomerRoleId));
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public interface IStoreMappingService
    {
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
    }

    public class StoreService : IStoreService, IStoreMappingService
    {
        private readonly IRepository<Store> _storeRepository;
        private readonly IRepository<StoreMapping> _storeMappingRepository;
        private readonly IStoreContext _storeContext;

        public StoreService(IRepository<Store> storeRepository, IRepository<StoreMapping> storeMappingRepository, IStoreContext storeContext)
        {
            this._storeRepository = storeRepository;
            this._storeMappingRepository = storeMappingRepository;
            this._storeContext = storeContext;
        }

        public async Task<IList<Store>> GetAllStoresAsync() => this._storeRepository.Table.OrderBy(s => s.Id).ToList();

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported =>
            await this.AuthorizeAsync(entity, (await this._storeContext.GetCurrentStoreAsync()).Id);

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity, int storeId) where TEntity : BaseEntity, IStoreMappingSupported
        {
            // The platform's check likewise passes every entity when its catalog setting to ignore
            // store limitations is on; this stub has no such switch.
            if (entity == null || storeId == 0 || !entity.LimitedToStores)
                return entity != null;
            var name = typeof(TEntity).Name;
            return this._storeMappingRepository.Table.Any(m => m.EntityId == entity.Id && m.EntityName == name && m.StoreId == storeId);
        }
    }
}

namespace Nop.Services.Vendors
{
    public interface IVendorService
    {
        Task<IList<Vendor>> GetAllVendorsAsync();
        Task<Vendor> GetVendorByIdAsync(int vendorId);
    }

    public class VendorService : IVendorService
    {
        private readonly IRepository<Vendor> _vendorRepository;

        public VendorService(IRepository<Vendor> vendorRepository) => this._vendorRepository = vendorRepository;

        public async Task<IList<Vendor>> GetAllVendorsAsync() =>
            this._vendorRepository.Table.Where(v => !v.Deleted && v.Active).OrderBy(v => v.Name).ToList();

        public Task<Vendor> GetVendorByIdAsync(int vendorId) => this._vendorRepository.GetByIdAsync(vendorId);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderReportService
    {
        Task<IPagedList<BestsellersReportLine>> BestSellersReportAsync(int categoryId = 0, int manufacturerId = 0,
            int storeId = 0, int vendorId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);
    }

    /// <summary>Quantity sold per product from non-deleted orders, largest first.</summary>
    public class OrderReportService : IOrderReportService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;

        public OrderReportService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository,
            IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository)
        {
            this._orderRepository = orderRepository;
            this._orderItemRepository = orderItemRepository;
            this._productRepository = productRepository;
            this._productCategoryRepository = productCategoryRepository;
            this._productManufacturerRepository = productManufacturerRepository;
        }

        public async Task<IPagedList<BestsellersReportLine>> BestSellersReportAsync(int categoryId = 0, int manufacturerId = 0,
            int storeId = 0, int vendorId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false)
        {
            var query = from orderItem in this._orderItemRepository.Table
                        join o in this._orderRepository.Table on orderItem.OrderId equals o.Id
                        join p in this._productRepository.Table on orderItem.ProductId equals p.Id
                        where !o.Deleted && !p.Deleted && (showHidden || p.Published)
                            && (storeId == 0 || o.StoreId == storeId)
                            && (vendorId == 0 || p.VendorId == vendorId)
                            && (categoryId == 0 || this._productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && pc.CategoryId == categoryId))
                            && (manufacturerId == 0 || this._productManufacturerRepository.Table.Any(pm => pm.ProductId == p.Id && pm.ManufacturerId == manufacturerId))
                        group orderItem by orderItem.ProductId into g
                        select new BestsellersReportLine
                        {
                            ProductId = g.Key,
                            TotalAmount = g.Sum(x => x.PriceExclTax),
                            TotalQuantity = g.Sum(x => x.Quantity)
                        };

            return await query.OrderByDescending(x => x.TotalQuantity).ToPagedListAsync(pageIndex, pageSize);
        }
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity;
    }

    public class UrlRecordService : IUrlRecordService
    {
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlRecordService(IRepository<UrlRecord> urlRecordRepository) => this._urlRecordRepository = urlRecordRepository;

        public async Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity
        {
            var name = typeof(T).Name;
            // The platform picks the active slug for the working language and falls back to the
            // language-neutral one. UrlRecord here has neither a language nor an active flag, so
            // the first match wins.
            return this._urlRecordRepository.Table.Where(u => u.EntityId == entity.Id && u.EntityName == name)
                .Select(u => u.Slug).FirstOrDefault() ?? string.Empty;
        }
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0);
    }

    /// <summary>Pictures are served by the host under /images/{id}_{size}.</summary>
    public class PictureService : IPictureService
    {
        /// <summary>
        /// For id 0 the platform returns its default placeholder picture URL unless told not to;
        /// this stub returns an empty string.
        /// </summary>
        public Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0) =>
            Task.FromResult(pictureId == 0 ? string.Empty : $"/images/{pictureId:0000000}_{targetSize}.jpeg");
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    /// <summary>Hands each event to every registered consumer of it.</summary>
    public class EventPublisher : Core.Events.IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider) => this._serviceProvider = serviceProvider;

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // A consumer that throws ends the loop here, so later consumers miss the event. The
            // platform catches and logs each consumer's error and carries on.
            foreach (var consumer in this._serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Plugins
{
    public abstract class BasePlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin
    {
        string GetWidgetViewComponentName(string widgetZone);
    }
}
