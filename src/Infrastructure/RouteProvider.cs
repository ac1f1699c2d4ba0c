/*
 * Adds two named storefront routes that send tab-loading requests to the SmartProductCollections
 * controller, each with the language pattern in front. The base routes are registered first, then
 * these two.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

using ObneRia.Nop.Framework.Routing;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;

internal class RouteProvider : BaseRouteProvider
{
    #region Overridden Properties

    protected override string PluginSystemName => Plugin.SystemName;

    #endregion

    #region Overridden Methods

    protected override async Task RegisterRoutesAccessibleByNameAsync(IEndpointRouteBuilder routes)
    {
        await base.RegisterRoutesAccessibleByNameAsync(routes);

        // The pattern is put in front of each literal path, so GetProductsForItemSPC/ is reached
        // under whatever language segment the base supplies.
        var lang = await this.GetRouteLanguagePatternAsync(routes);

        // Route names must be unique across the application. The actions named here must exist on
        // that controller.
        routes.MapControllerRoute("GetProductsForItemSPC", lang + "GetProductsForItemSPC/", new
        {
            controller = "SmartProductCollections",
            action = "GetProductsForItem"
        });

        routes.MapControllerRoute("PrepareCategoryGroupSPC", lang + "PrepareCategoryGroupSPC/", new
        {
            controller = "SmartProductCollections",
            action = "PrepareCategoryGroup"
        });
    }

    #endregion

    #region Constructors

    public RouteProvider()
        : base(true)
    {
    }

    #endregion
}
