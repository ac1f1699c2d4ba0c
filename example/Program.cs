// The example host: does the platform's part for the plug-in and no more. It wires the stand-in
// services of stubs/, loads the plug-in as an MVC application part, runs its DependancyRegistrar and
// RouteProvider, installs it on first start (migrations, then InstallAsync) and serves /Admin (the
// plug-in's menu), /zone/{widgetZone} (the widget's component for that zone) and install/uninstall.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Factories;
using ObneRia.Nop.Framework;
using ObneRia.Nop.Framework.DependancyRegistrar;
using ObneRia.Nop.Framework.Plugin;
using ObneRia.Nop.Framework.Routing;
using ObneRia.Nop.Mappings.Services;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;
using ObneRia.Nop.Services.Catalog;

// The options set below let the root provider hand out scoped services. EngineContext.Current and
// the reflection-built settings factories can then reach per-request services without a scope, and
// registrations that could not be built are not checked when the app is built.
var builder = WebApplication.CreateBuilder(args);
builder.Host.UseDefaultServiceProvider(o => { o.ValidateScopes = false; o.ValidateOnBuild = false; });

var pluginAssembly = typeof(SmartProductCollectionsPlugin).Assembly;
// With no "database" setting, each start gets a new file name in the temp folder, so the database
// is always fresh and the plug-in is installed again; pass a path to keep data between runs.
var databasePath = builder.Configuration["database"] ?? Path.Combine(Path.GetTempPath(), $"spc-{Guid.NewGuid():N}.db");
// SQLite enforces foreign keys only when this flag is on, so the constraints that the migrations
// create take effect.
var connectionString = $"Data Source={databasePath};Foreign Keys=True";
var services = builder.Services;

services.AddControllersWithViews()
    .ConfigureApplicationPartManager(m =>
    {
        // The plug-in assembly may already be discovered as a part; adding it a second time would
        // register its controllers twice.
        if (m.ApplicationParts.All(p => p.Name != pluginAssembly.GetName().Name))
            m.ApplicationParts.Add(new Microsoft.AspNetCore.Mvc.ApplicationParts.AssemblyPart(pluginAssembly));
    });
services.Configure<RazorViewEngineOptions>(o =>
{
    // The plug-in names shared admin views by folder ("Templates/...", "Shared/...").
    o.AreaViewLocationFormats.Add("/Areas/{2}/Views/{0}.cshtml");
    // Non-area views resolve the same way, for example "Shared/Foo" becomes
    // "/Views/Shared/Foo.cshtml".
    o.ViewLocationFormats.Add("/Views/{0}.cshtml");
});
services.AddHttpContextAccessor();
// One connection per scope, shared by every repository resolved in that request or scope.
services.AddScoped(_ => new NopDataConnection(connectionString));
services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
services.AddScoped<IEventPublisher, EventPublisher>();
services.AddSingleton<IStaticCacheManager, MemoryStaticCacheManager>();
services.AddScoped<WebContext>();
// WebContext is registered once per scope, and each interface mapped to it returns that same
// instance, so store, customer and helper state agree within a request; the same pattern recurs
// below for LocalizationService, PermissionService, StoreService, CategoryService and
// EntityMappingService.
services.AddScoped<IStoreContext>(sp => sp.GetRequiredService<WebContext>());
services.AddScoped<IWorkContext>(sp => sp.GetRequiredService<WebContext>());
services.AddScoped<IWebHelper>(sp => sp.GetRequiredService<WebContext>());
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<LocalizationService>();
services.AddScoped<ILocalizationService>(sp => sp.GetRequiredService<LocalizationService>());
services.AddScoped<ILocalizedEntityService>(sp => sp.GetRequiredService<LocalizationService>());
services.AddScoped<ILanguageService>(sp => sp.GetRequiredService<LocalizationService>());
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<PermissionService>();
services.AddScoped<IPermissionService>(sp => sp.GetRequiredService<PermissionService>());
services.AddScoped<IAclService>(sp => sp.GetRequiredService<PermissionService>());
services.AddScoped<StoreService>();
services.AddScoped<IStoreService>(sp => sp.GetRequiredService<StoreService>());
services.AddScoped<IStoreMappingService>(sp => sp.GetRequiredService<StoreService>());
services.AddScoped<CategoryService>();
services.AddScoped<ICategoryService>(sp => sp.GetRequiredService<CategoryService>());
services.AddScoped<IManufacturerService>(sp => sp.GetRequiredService<CategoryService>());
services.AddScoped<IProductService, ProductService>();
services.AddScoped<IVendorService, VendorService>();
services.AddScoped<IOrderReportService, OrderReportService>();
services.AddScoped<IUrlRecordService, UrlRecordService>();
services.AddScoped<IPictureService, PictureService>();
services.AddScoped<IProductModelFactory, ProductModelFactory>();
services.AddScoped<ICategoryServicenorveRia, CategoryServicenorveRia>();
services.AddScoped<EntityMappingService>();
services.AddScoped<IEntityMappingService>(sp => sp.GetRequiredService<EntityMappingService>());
services.AddScoped<IMappingInstallerService>(sp => sp.GetRequiredService<EntityMappingService>());
services.AddScoped<IInstallHelper, InstallHelper>();
services.AddScoped<IMigrationManager, MigrationManager>();

// Non-abstract types of the plug-in are scanned once and reused for settings, event consumers,
// registrars, the plug-in class and route providers.
var pluginTypes = pluginAssembly.GetTypes().Where(t => !t.IsAbstract).ToList();
// GetMethod by name throws if LoadSettingAsync gains an overload.
var loadSetting = typeof(ISettingService).GetMethod(nameof(ISettingService.LoadSettingAsync));
foreach (var settingsType in pluginTypes.Concat(typeof(SettingService).Assembly.GetTypes()).Where(t => typeof(ISettings).IsAssignableFrom(t) && !t.IsInterface))
{
    // Each settings class is built per scope for the current store by calling the generic
    // LoadSettingAsync<T> through reflection. Invoke passes only the store id, so this holds only
    // while that method has exactly one parameter. The result is read through reflection because T
    // is known only at run time.
    services.AddScoped(settingsType, sp =>
    {
        // Blocks on the store lookup because the DI factory must be synchronous.
        var storeId = sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id;
        var task = (Task)loadSetting.MakeGenericMethod(settingsType).Invoke(sp.GetRequiredService<ISettingService>(), new object[] { storeId });
        return task.GetType().GetProperty("Result").GetValue(task);
    });
}

// A type that handles several event types gets one scoped registration per closed IConsumer<T> it
// implements.
foreach (var consumerType in pluginTypes)
    foreach (var consumer in consumerType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, consumerType);

// Each registrar needs a public parameterless constructor. It runs after the host's own
// registrations, so where both register a service, a single resolution returns the registrar's.
foreach (var registrarType in pluginTypes.Where(t => typeof(BaseDependancyRegistrarnorveRia).IsAssignableFrom(t)))
    ((BaseDependancyRegistrarnorveRia)Activator.CreateInstance(registrarType)).Register(services);

// First throws if the assembly has no plug-in class; with several, only the first is used.
var pluginType = pluginTypes.First(t => typeof(BaseAdminWidgetPluginnorveRia).IsAssignableFrom(t));
// Registered under the base type, which is what the endpoints and Host resolve.
services.AddScoped(typeof(BaseAdminWidgetPluginnorveRia), pluginType);
// Migrations run against the same SQLite file and are taken only from the plug-in assembly.
services.AddFluentMigratorCore().ConfigureRunner(r => r.AddSQLite().WithGlobalConnectionString(connectionString).ScanIn(pluginAssembly).For.Migrations());

var app = builder.Build();
// Set before any request or install code reads EngineContext.Current.
EngineContext.Current.ServiceProvider = app.Services;

// Checked before the connection opens and tables are created, since either would create the file
// and make this always false.
var freshDatabase = !File.Exists(databasePath);
using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<NopDataConnection>();
    // Tables for every non-abstract entity type are created on each start; CreateIfNotExists makes
    // this a no-op for a database that already exists.
    var createTable = typeof(Host).GetMethod(nameof(Host.CreateTable), BindingFlags.Static | BindingFlags.Public);
    foreach (var entityType in typeof(SettingService).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity)) && !t.IsAbstract))
        createTable.MakeGenericMethod(entityType).Invoke(null, new object[] { db });

    var catalog = builder.Configuration["catalog"];
    // The catalog is loaded only into a new database; reloading it into an existing one would
    // insert rows whose kept ids already exist.
    if (freshDatabase && !string.IsNullOrEmpty(catalog))
        Host.LoadCatalog(db, File.ReadAllText(catalog));

    // Install runs after the catalog load, so the plug-in's install sees the catalog rows;
    // restarting on an existing file skips it.
    if (freshDatabase)
        await Host.InstallAsync(scope.ServiceProvider);
}

app.UseStaticFiles();
app.UseRouting();
// The true argument lets Activator use a non-public constructor. Plug-in routes are added before
// the default route.
foreach (var routeProviderType in pluginTypes.Where(t => typeof(BaseRouteProvider).IsAssignableFrom(t)))
    await ((BaseRouteProvider)Activator.CreateInstance(routeProviderType, true)).RegisterRoutesAsync(app);
app.MapControllerRoute("default", "{controller}/{action}/{id?}");

// The menu page lists the plug-in's menu items with localized names, a configuration link, install
// and uninstall forms and a link for each public widget zone.
app.MapGet("/Admin", (BaseAdminWidgetPluginnorveRia plugin, ILocalizationService localization) =>
    Results.Content("<html><body><h1>Admin</h1><ul>" + string.Concat(plugin.MenuItems.Select(m =>
        $"<li><a href=\"/Admin/{m.SubMenuRelativePath}\">{localization.GetResourceAsync(m.SubMenuName).Result}</a></li>")) +
        $"</ul><p><a href=\"{plugin.GetConfigurationPageUrl()}\">Configure</a></p>" +
        "<form method=\"post\" action=\"/Admin/Install\"><button>Install</button></form>" +
        "<form method=\"post\" action=\"/Admin/Uninstall\"><button>Uninstall</button></form>" +
        "<h2>Zones</h2><ul>" + string.Concat(InstallHelper.PublicWidgetZones.Select(z => $"<li><a href=\"/zone/{z}\">{z}</a></li>")) +
        "</ul></body></html>", "text/html"));
// Install and uninstall use the request's scope and then redirect back to /Admin.
app.MapPost("/Admin/Install", async (HttpContext context) => { await Host.InstallAsync(context.RequestServices); return Results.Redirect("/Admin"); });
app.MapPost("/Admin/Uninstall", async (HttpContext context) => { await Host.UninstallAsync(context.RequestServices); return Results.Redirect("/Admin"); });
// Renders the view component that the plug-in names for the zone, passing the zone as its
// argument. A minimal endpoint has no MVC action, so an ActionContext is built from the route data
// and an empty descriptor.
app.MapGet("/zone/{widgetZone}", (HttpContext context, string widgetZone, BaseAdminWidgetPluginnorveRia plugin) =>
    new ViewComponentResult { ViewComponentName = plugin.GetWidgetViewComponentName(widgetZone), Arguments = new { widgetZone } }
        .ExecuteResultAsync(new ActionContext(context, context.GetRouteData(), new Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor())));

app.Run();

/// <summary>The host's install, uninstall and data loading.</summary>
public static class Host
{
    public static void CreateTable<T>(DataConnection db) where T : BaseEntity =>
        db.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);

    /// <summary>Loads a JSON object whose members name entity types and hold their rows.</summary>
    public static void LoadCatalog(DataConnection db, string json)
    {
        // Entity types are keyed by their simple name, so two entity types with the same name make
        // ToDictionary throw. A JSON member naming no entity type throws KeyNotFoundException.
        var entityTypes = typeof(SettingService).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity))).ToDictionary(t => t.Name);
        var insert = typeof(Host).GetMethod(nameof(InsertRows), BindingFlags.Static | BindingFlags.NonPublic);
        foreach (var member in JsonDocument.Parse(json).RootElement.EnumerateObject())
            insert.MakeGenericMethod(entityTypes[member.Name]).Invoke(null, new object[] { db, member.Value.GetRawText() });
    }

    private static void InsertRows<T>(DataConnection db, string json) where T : BaseEntity
    {
        // Property names in the JSON match case-insensitively.
        var rows = JsonSerializer.Deserialize<List<T>>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        // KeepIdentity keeps the ids given in the JSON, so rows that refer to one another by id
        // stay linked.
        db.BulkCopy(new BulkCopyOptions { KeepIdentity = true }, rows);
    }

    public static async Task InstallAsync(IServiceProvider services)
    {
        // Migrations run first so the plug-in's tables exist before its InstallAsync writes to
        // them; the cache is cleared last so no entry from before the install survives.
        services.GetRequiredService<IMigrationRunner>().MigrateUp();
        await services.GetRequiredService<BaseAdminWidgetPluginnorveRia>().InstallAsync();
        await services.GetRequiredService<IStaticCacheManager>().ClearAsync();
    }

    public static async Task UninstallAsync(IServiceProvider services)
    {
        // Reverse order of install: the plug-in uninstalls while its tables still exist, then
        // MigrateDown(0) rolls back every migration.
        await services.GetRequiredService<BaseAdminWidgetPluginnorveRia>().UninstallAsync();
        services.GetRequiredService<IMigrationRunner>().MigrateDown(0);
        await services.GetRequiredService<IStaticCacheManager>().ClearAsync();
    }
}

public partial class Program
{
}
