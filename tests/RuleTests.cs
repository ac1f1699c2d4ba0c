// The rules and error paths the features rest on.
using System.Net;

namespace Tests;

/// <summary>
/// Checks the failure paths: unknown group, item or category ids end in a 500, a customer without
/// the manage-plugins permission gets 403 on admin endpoints, and a store-scoped setting is written
/// for the store only while its override box is ticked.
/// </summary>
public class RuleTests
{
    [Fact]
    public async Task UnknownIdsFailTheRequest()
    {
        using var host = new StoreHost();

        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Send("/GetProductsForItemSPC/", "id=99")).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Client.GetAsync("/Admin/CustomProductCollectionsAdmin/UpdateProductsGroup/99")).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Send("/Admin/CategoriesProductCollectionsAdmin/GetProductsGroupTabs", "groupId=99")).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Send("/Admin/CustomProductCollectionsAdmin/ReorderItems", "groupId=1", "ids=99")).StatusCode);
    }

    [Fact]
    public async Task AdminPagesNeedTheManagePluginsPermission()
    {
        // customerId=2 is expected to lack the manage-plugins permission, so the authorization
        // filter answers 403 before any action runs.
        using var host = new StoreHost("customerId=2");

        Assert.Equal(HttpStatusCode.Forbidden, (await host.Client.GetAsync("/Admin/SmartProductCollectionsAdmin/Settings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Send("/Admin/CustomProductCollectionsAdmin/ListProductsGroups")).StatusCode);
    }

    [Fact]
    public async Task StoreOverrideIsSavedForTheScopeAndDroppedWhenCleared()
    {
        using var host = new StoreHost("storeScope=1");
        const string Settings = "/Admin/SmartProductCollectionsAdmin/Settings";
        // Matches a checked attribute followed, within the same tag, by the thumbnail override
        // checkbox id.
        const string Overridden = "checked=\"checked\"[^>]*id=\"ProductThumbImageSize_OverrideForStore\"";

        await host.Post(Settings, "Enabled=true", "ProductThumbImageSize=90", "ProductThumbImageSize_OverrideForStore=true", "CategoryThumbImageSize=300");
        var page = await host.Get(Settings);
        Assert.Contains("value=\"90\"", page);
        Assert.Matches(Overridden, page);

        // Leaving out the override flag saves 150 for all stores and deletes the store-1 copy, so
        // the checkbox is no longer checked.
        await host.Post(Settings, "Enabled=true", "ProductThumbImageSize=150", "CategoryThumbImageSize=300");
        page = await host.Get(Settings);
        Assert.Contains("value=\"150\"", page);
        Assert.DoesNotMatch(Overridden, page);
    }
}
