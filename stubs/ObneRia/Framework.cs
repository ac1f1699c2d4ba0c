// Stand-in for the maker's shared framework (ObneRia.Nop.Framework): controller and component
// bases, admin helpers, mapping, plug-in start-up, routes and schema migrations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using AutoMapper;
using FluentMigrator;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models;

namespace ObneRia.Nop.Framework.Domain.Enums
{
    /// <summary>
    /// Supplies the plug-in's host-side bases: controllers and view components fetch platform
    /// services from the current request's service provider each time a property is read. Admin
    /// pages are gated by a filter that answers 403 when the customer lacks the manage-plugins
    /// permission. A helper saves a setting for the scope store or, when it is not overridden
    /// there, for all stores, and then deletes the store copy. Model maps collect in one static
    /// configuration that is built into a mapper on the first MapTo, so every Register call has to
    /// run before any mapping. Migrations create a missing table or add, as columns, the writable
    /// entity properties it lacks.
    /// </summary>
    public enum EntityType
    {
        SmartProductCollection = 60
    }
}

namespace ObneRia.Nop.Framework
{
    public interface IInstallHelper
    {
        Task<IList<string>> GetSupportedWidgetZonesAsync(string pluginSystemName);
    }

    /// <summary>The storefront widget zones the host offers.</summary>
    public class InstallHelper : IInstallHelper
    {
        public static readonly IList<string> PublicWidgetZones = new List<string>
        {
            "home_page_top", "home_page_before_categories", "home_page_before_products",
            "home_page_before_best_sellers", "home_page_before_news", "home_page_bottom"
        };

        public Task<IList<string>> GetSupportedWidgetZonesAsync(string pluginSystemName) => Task.FromResult(PublicWidgetZones);
    }
}

namespace ObneRia.Nop.Framework.Controllers
{
    /// <summary>A storefront controller with the platform's common services.</summary>
    public abstract class BasenorveRiaPublicController : BasePluginController
    {
        protected ILocalizationService LocalizationService => this.HttpContext.RequestServices.GetRequiredService<ILocalizationService>();
        protected IStoreService StoreService => this.HttpContext.RequestServices.GetRequiredService<IStoreService>();
        protected IStoreContext StoreContext => this.HttpContext.RequestServices.GetRequiredService<IStoreContext>();
        protected ICustomerService CustomerService => this.HttpContext.RequestServices.GetRequiredService<ICustomerService>();
        protected IUrlRecordService UrlRecordService => this.HttpContext.RequestServices.GetRequiredService<IUrlRecordService>();
        protected IStaticCacheManager StaticCacheManager => this.HttpContext.RequestServices.GetRequiredService<IStaticCacheManager>();
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.Controllers
{
    [Area("Admin")]
    public abstract class BasenorveRiaAdminController : ObneRia.Nop.Framework.Controllers.BasenorveRiaPublicController
    {
        /// <summary>One locale model per language, filled by the caller.</summary>
        protected async Task AddLocalesAsync<TLocalizedModelLocal>(ILanguageService languageService,
            IList<TLocalizedModelLocal> locales, Func<TLocalizedModelLocal, int, Task> configure)
            where TLocalizedModelLocal : ILocalizedLocaleModel, new()
        {
            foreach (var language in await languageService.GetAllLanguagesAsync(true))
            {
                var locale = new TLocalizedModelLocal { LanguageId = language.Id };
                if (configure != null)
                    await configure(locale, locale.LanguageId);
                locales.Add(locale);
            }
        }

        protected void SuccessNotification(string message) => this.TempData["SuccessNotification"] = message;

        /// <summary>Renders a named view component with its arguments to a string.</summary>
        protected async Task<string> RenderViewComponentToStringAsync(string componentName, object arguments = null)
        {
            var helper = this.HttpContext.RequestServices.GetRequiredService<IViewComponentHelper>();
            await using var writer = new StringWriter();
            var viewContext = new ViewContext(this.ControllerContext, new EmptyView(), this.ViewData, this.TempData, writer, new HtmlHelperOptions());
            ((IViewContextAware)helper).Contextualize(viewContext);
            var content = await helper.InvokeAsync(componentName, arguments);
            content.WriteTo(writer, HtmlEncoder.Default);
            return writer.ToString();
        }

        private sealed class EmptyView : Microsoft.AspNetCore.Mvc.ViewEngines.IView
        {
            public string Path => string.Empty;
            public Task RenderAsync(ViewContext context) => Task.CompletedTask;
        }
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.ControllerAttributes
{
    /// <summary>Lets a customer through only with the platform's manage-plugins permission.</summary>
    public class ManagePluginsAdminAuthorizeAttribute : TypeFilterAttribute
    {
        public ManagePluginsAdminAuthorizeAttribute(string pluginSystemName, bool ignore = false)
            : base(typeof(ManagePluginsAdminAuthorizeFilter))
        {
        }

        private sealed class ManagePluginsAdminAuthorizeFilter : IAsyncAuthorizationFilter
        {
            private readonly IPermissionService _permissionService;

            public ManagePluginsAdminAuthorizeFilter(IPermissionService permissionService) => this._permissionService = permissionService;

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                if (!await this._permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins))
                    context.Result = new StatusCodeResult(403);
            }
        }
    }
}

namespace ObneRia.Nop.Framework.Areas.Admin.Helpers
{
    public class StoreScopeSettingsHelper<T> where T : ISettings, new()
    {
        private readonly T _settings;
        private readonly int _storeScope;
        private readonly ISettingService _settingService;

        public StoreScopeSettingsHelper(T settings, int storeScope, ISettingService settingService)
        {
            this._settings = settings;
            this._storeScope = storeScope;
            this._settingService = settingService;
        }

        public Task<bool> SettingExistsAsync<TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            this._settingService.SettingExistsAsync(this._settings, keySelector, this._storeScope);

        /// <summary>
        /// Saves the value for the scope store when overridden there, else for all stores, and then
        /// drops the scope store's override.
        /// </summary>
        public async Task SaveStoreSettingAsync<TPropType>(bool overrideForStore, Expression<Func<T, TPropType>> keySelector)
        {
            if (overrideForStore || this._storeScope == 0)
            {
                await this._settingService.SaveSettingAsync(this._settings, keySelector, this._storeScope, false);
                return;
            }

            await this._settingService.SaveSettingAsync(this._settings, keySelector, 0, false);
            await this._settingService.DeleteSettingAsync(this._settings, keySelector, this._storeScope);
        }
    }
}

namespace ObneRia.Nop.Framework.Components
{
    public abstract class Base7SpikesComponent : NopViewComponent
    {
        protected ILocalizationService LocalizationService => this.HttpContext.RequestServices.GetRequiredService<ILocalizationService>();
        protected IStaticCacheManager StaticCacheManager => this.HttpContext.RequestServices.GetRequiredService<IStaticCacheManager>();
    }
}

namespace ObneRia.Nop.Framework.Theme
{
    public static class ThemeHelper
    {
        /// <summary>The store's theme name.</summary>
        public static Task<string> GetPluginThemeAsync(string pluginFolderName) =>
            EngineContext.Current.Resolve<ISettingService>().GetSettingByKeyAsync("storeinformationsettings.defaultstoretheme", "DefaultClean");
    }
}

namespace ObneRia.Nop.Framework.AutoMapper
{
    public static class AutoMapperConfigurationnorveRia
    {
        private static readonly Lazy<IMapper> LazyMapper = new(() => new MapperConfiguration(MapperConfigurationExpression).CreateMapper());

        public static MapperConfigurationExpression MapperConfigurationExpression { get; } = new();

        public static IMapper Mapper => LazyMapper.Value;
    }

    public static class MappingExtensions
    {
        public static TDestination MapTo<TSource, TDestination>(this TSource source) =>
            AutoMapperConfigurationnorveRia.Mapper.Map<TSource, TDestination>(source);

        public static TDestination MapTo<TSource, TDestination>(this TSource source, TDestination destination) =>
            AutoMapperConfigurationnorveRia.Mapper.Map(source, destination);
    }
}

namespace ObneRia.Nop.Framework.DependancyRegistrar
{
    public abstract class BaseDependancyRegistrarnorveRia
    {
        /// <summary>Called by the host at start-up: makes the plug-in's maps and registers its services.</summary>
        public void Register(IServiceCollection services)
        {
            this.CreateModelMappings();
            this.RegisterPluginServices(services);
        }

        protected abstract void CreateModelMappings();

        protected abstract void RegisterPluginServices(IServiceCollection services);

        /// <summary>Maps a model and an entity both ways.</summary>
        protected void CreateMvcModelMap<TModel, TEntity>()
        {
            AutoMapper.AutoMapperConfigurationnorveRia.MapperConfigurationExpression.CreateMap<TModel, TEntity>();
            AutoMapper.AutoMapperConfigurationnorveRia.MapperConfigurationExpression.CreateMap<TEntity, TModel>();
        }
    }
}

namespace ObneRia.Nop.Framework.Routing
{
    public abstract class BaseRouteProvider
    {
        private readonly bool _registerAdminRoute;

        /// <param name="registerAdminRoute">Whether the plug-in's admin area route is mapped too.</param>
        protected BaseRouteProvider(bool registerAdminRoute) => this._registerAdminRoute = registerAdminRoute;

        protected abstract string PluginSystemName { get; }

        /// <summary>Called by the host when it maps its endpoints.</summary>
        public Task RegisterRoutesAsync(IEndpointRouteBuilder routes) => this.RegisterRoutesAccessibleByNameAsync(routes);

        protected virtual Task RegisterRoutesAccessibleByNameAsync(IEndpointRouteBuilder routes)
        {
            if (this._registerAdminRoute)
                routes.MapAreaControllerRoute($"{this.PluginSystemName}.Admin", "Admin", "Admin/{controller}/{action}/{id?}");
            return Task.CompletedTask;
        }

        /// <summary>The host serves no language segment in its URLs, so the pattern is empty.</summary>
        protected Task<string> GetRouteLanguagePatternAsync(IEndpointRouteBuilder routes) => Task.FromResult(string.Empty);
    }
}

namespace ObneRia.Nop.Framework.Plugin
{
    public class MenuItemnorveRia
    {
        public string SubMenuName { get; set; }
        public string SubMenuRelativePath { get; set; }
    }

    public abstract class BaseAdminWidgetPluginnorveRia : BasePlugin, IWidgetPlugin
    {
        protected BaseAdminWidgetPluginnorveRia(IList<MenuItemnorveRia> menuItems, string resourceName, string systemName, bool isTrialVersion, string urlInStore)
        {
            this.MenuItems = menuItems;
            this.ResourceName = resourceName;
            this.SystemName = systemName;
            this.IsTrialVersion = isTrialVersion;
            this.UrlInStore = urlInStore;
        }

        public IList<MenuItemnorveRia> MenuItems { get; }
        public string ResourceName { get; }
        public string SystemName { get; }
        public bool IsTrialVersion { get; }
        public string UrlInStore { get; }

        protected string StoreLocation => EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation();

        public abstract string GetWidgetViewComponentName(string widgetZone);

        public override async Task InstallAsync()
        {
            await this.InstallAdditionalSettingsAsync();
            await base.InstallAsync();
        }

        public override async Task UninstallAsync()
        {
            await this.UninstallAdditionalSettingsAsync();
            await base.UninstallAsync();
        }

        protected virtual Task InstallAdditionalSettingsAsync() => Task.CompletedTask;

        protected virtual Task UninstallAdditionalSettingsAsync() => Task.CompletedTask;
    }
}

namespace ObneRia.Nop.Framework.Migrations
{
    public class ForeignKeyInfo
    {
        public string FromTable { get; set; }
        public string ForeignColumn { get; set; }
        public string ToTable { get; set; }
        public string PrimaryColumn { get; set; }

        /// <summary>Names the key had before; SQLite keeps keys inside the table, so none is dropped there.</summary>
        public List<string> OldForeignKeyNames { get; set; }
    }

    public abstract class BasenorveRiaSchemaMigration : Migration
    {
        private readonly IMigrationManager _migrationManager;

        protected BasenorveRiaSchemaMigration(IMigrationManager migrationManager) => this._migrationManager = migrationManager;

        /// <summary>
        /// Creates the table with its foreign keys, or, when it exists, adds the columns it lacks
        /// (a missing foreign key column with its key).
        /// </summary>
        protected void CreateOrUpdateTableIfExist<T>(string tableName, params ForeignKeyInfo[] foreignKeys) where T : BaseEntity
        {
            if (!this.Schema.Table(tableName).Exists())
            {
                this._migrationManager.BuildTable<T>(this.Create, tableName);
                return;
            }

            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && !this.Schema.Table(tableName).Column(p.Name).Exists()))
            {
                var foreignKey = foreignKeys.FirstOrDefault(k => k.ForeignColumn == property.Name);
                var column = (FluentMigrator.Builders.Alter.Table.AlterTableExpressionBuilder)this.Alter.Table(tableName);
                MigrationManager.SetColumnType(column.AddColumn(property.Name), column, property);
                if (foreignKey != null)
                    column.ForeignKey(foreignKey.ToTable, foreignKey.PrimaryColumn).OnDelete(System.Data.Rule.Cascade);
            }
        }

        protected void DeleteTablesIfExist(string[] tableNames)
        {
            foreach (var tableName in tableNames.Where(t => this.Schema.Table(t).Exists()))
                this.Delete.Table(tableName);
        }
    }
}
