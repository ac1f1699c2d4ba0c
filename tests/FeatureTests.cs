// One test per feature of the plug-in, driven over HTTP against the example host.
using System.Net;

namespace Tests;

/// <summary>
/// Drives the plug-in end to end over HTTP. Each test starts its own StoreHost, changes state
/// through the admin endpoints, then reads storefront widget zones or admin pages back and checks
/// the returned HTML or JSON text. The hard-coded ids the tests post assume the host's starting
/// data and the order of creation within one test: group 3, items 5 and up, categories 1 to 3, and
/// products 1 and 3.
/// </summary>
public class FeatureTests
{
    /// <summary>
    /// Admin page for the plug-in-wide settings; its form fields are read back by matching value
    /// attributes in the returned HTML.
    /// </summary>
    private const string Settings = "/Admin/SmartProductCollectionsAdmin/Settings";
    private const string Category = "/Admin/CategoriesProductCollectionsAdmin/";
    private const string Custom = "/Admin/CustomProductCollectionsAdmin/";

    /// <summary>Makes group 3 in the zone with one tab per source type given (items 5, 6, ...).</summary>
    private static async Task MakeGroupAsync(StoreHost host, params string[] sourceTypes)
    {
        // Creating the group first is what makes id 3 exist; the update below then fills it in,
        // and the tests use that id rather than reading it from a response.
        await host.Client.GetAsync(Custom + "CreateProductsGroup");
        // Publishes the group to home_page_top for store 1 with five products per tab, and gives
        // language 2 its own title, which the localization test later shows through a language
        // cookie.
        await host.Post(Custom + "UpdateProductsGroup", "Id=3", "Title=Deals", "Published=true", "WidgetZone=home_page_top", "Store=1", "NumberOfProductsPerItem=5", "DisplayOrder=1", "Locales[0].LanguageId=2", "Locales[0].Title=Angebote");
        for (var i = 0; i < sourceTypes.Length; i++)
        {
            await host.Post(Custom + "CreateGroupItem", "groupId=3");
            // Sets the source type of the tab just made: with source types 25 and 30, item 5 gets
            // 25 and item 6 gets 30.
            await host.Post(Custom + "GetGroupItemTemplate", $"itemId={5 + i}", $"sourceType={sourceTypes[i]}");
        }
    }

    [Fact]
    public async Task GeneralSettingsAreSavedAndGateTheWidget()
    {
        using var host = new StoreHost();
        await MakeGroupAsync(host, "5");
        // Before the change, the published group shows in its zone and the product thumbnail size
        // field holds 200.
        Assert.Contains("Deals", await host.Get("/zone/home_page_top"));
        Assert.Contains("value=\"200\"", await host.Get(Settings));

        // Enabled=false must both persist and hide the custom group, so the same zone that showed
        // Deals is checked again afterwards.
        await host.Post(Settings, "Enabled=false", "ProductThumbImageSize=120", "CategoryThumbImageSize=300");

        Assert.Contains("value=\"120\"", await host.Get(Settings));
        Assert.DoesNotContain("Deals", await host.Get("/zone/home_page_top"));
    }

    [Fact]
    public async Task CategorySettingsChangeTheZoneAtOnceAndPushTheProductCount()
    {
        using var host = new StoreHost();
        // Category group 1 starts in home_page_before_news; the post below moves the category
        // groups to home_page_top.
        Assert.Contains("data-spc-category-group=\"1\"", await host.Get("/zone/home_page_before_news"));

        // CategoryGroupIds pairs a category id with a group id, as in 1:1,3:2; NumberOfProducts=1
        // is expected to reach the group's per-tab product count.
        await host.Post(Category + "Settings", "Enabled=true", "WidgetZone=home_page_top", "NumberOfProducts=1", "NumberOfSubcategoriesToShow=3", "CategoryImagesOrientation=portrait", "CategoryGroupIds=1:1,3:2");

        // The old zone now renders nothing at all, not even an empty wrapper.
        Assert.Equal(string.Empty, await host.Get("/zone/home_page_before_news"));
        Assert.Contains("data-spc-category-group=\"1\"", await host.Get("/zone/home_page_top"));
        Assert.Contains("value=\"home_page_top\"", await host.Get(Category + "Settings"));
        // Bestsellers tab of Computers with one product per tab: the count reached the group.
        var grid = await host.Post("/GetProductsForItemSPC/", "id=2");
        Assert.Single(grid.Split("product-title").Skip(1));
    }

    [Fact]
    public async Task CategoryGroupIsMadeFoundAndSwitchedToAHandPickedList()
    {
        using var host = new StoreHost();
        Assert.Contains("Computers \\u003E\\u003E Notebooks", await host.Get(Category + "GetAllCategories?categoryName=Note"));
        // The response body is the new group's id, which is then appended to the mapping as
        // 2:{groupId} so that category 2 gets its own block.
        var groupId = await host.Post(Category + "CreateProductsGroup", "categoryId=2", "storeId=0");
        await host.Post(Category + "SaveCategoryGroupIdsSetting", $"categoryGroupIds=1:1,3:2,2:{groupId}", "storeId=0");
        Assert.Contains("Notebooks", await host.Get(Category + "Settings"));

        // A tab made with a categoryId renders an entity selector; the tab lookup below expects
        // category 2 to be preselected.
        var tab = await host.Post(Custom + "CreateGroupItem", $"groupId={groupId}", "categoryId=2");
        Assert.Contains("name=\"EntityId\"", tab);
        var tabs = await host.Post(Category + "GetProductsGroupTabs", $"groupId={groupId}", "categoryId=2");
        Assert.Contains("value=\"2\" selected=\"selected\"", tabs);

        // Id 5 is expected to be the tab created above; switching it to a hand-picked list
        // re-renders its checkbox as checked.
        var switched = await host.Post(Category + "EnableCategoryCustomCollection", "Id=5", "EnableCategoryCustomCollection=true");
        Assert.Contains("checked=\"checked\"", switched);
        // Once the tab is switched, the group's tabs include the hand-picked product list
        // container for item 5.
        Assert.Contains("spc-products-5", await host.Post(Category + "GetProductsGroupTabs", $"groupId={groupId}"));
    }

    [Fact]
    public async Task CustomGroupIsListedLocalizedAndDeleted()
    {
        using var host = new StoreHost();
        await MakeGroupAsync(host, "5");

        // The group grid answers with JSON rows, so the title is matched as a JSON property.
        var grid = await host.Post(Custom + "ListProductsGroups", "Page=1", "PageSize=10");
        Assert.Contains("\"title\":\"Deals\"", grid);
        Assert.Contains("value=\"Angebote\"", await host.Get(Custom + "UpdateProductsGroup/3"));
        // From here on every request carries languageId=2, which selects the localized title in
        // the storefront zone.
        host.Client.DefaultRequestHeaders.Add("Cookie", "languageId=2");
        Assert.Contains("Angebote", await host.Get("/zone/home_page_top"));

        // Deleting answers with the refreshed grid; zero records means group 3 was the only custom
        // group, and the zone then renders empty.
        Assert.Contains("\"recordsTotal\":0", await host.Post(Custom + "DeleteProductsGroup", "id=3", "Page=1", "PageSize=10"));
        Assert.Equal(string.Empty, await host.Get("/zone/home_page_top"));
    }

    [Fact]
    public async Task GroupItemsAreRetitledSwitchedReorderedAndDeleted()
    {
        using var host = new StoreHost();
        await MakeGroupAsync(host, "25", "30");

        // Each call answers with the item's new title, taken from the chosen entity: entity 1 is
        // Computers for source 25 and Acme for source 30.
        Assert.Contains("\"title\":\"Computers\"", await host.Post(Custom + "ChangeEntityOrSortMethod", "Id=5", "EntityId=1", "SortMethod=15"));
        Assert.Contains("\"title\":\"Acme\"", await host.Post(Custom + "ChangeEntityOrSortMethod", "Id=6", "EntityId=1", "SortMethod=0"));
        // A title set by hand replaces the entity name.
        Assert.Contains("\"title\":\"PCs\"", await host.Post(Custom + "ChangeTitle", "Id=5", "Title=PCs"));
        // The ids are posted in the wanted order, 6 before 5, so Acme must now render ahead of
        // PCs.
        await host.Post(Custom + "ReorderItems", "groupId=3", "ids=6", "ids=5");
        var zone = await host.Get("/zone/home_page_top");
        Assert.True(zone.IndexOf("Acme") < zone.IndexOf("PCs"));

        // With item 6 inactive and item 5 deleted, the group has no tab left to show, and the test
        // expects the whole group, title included, to be left out.
        await host.Post(Custom + "ChangeActive", "Id=6", "Active=false");
        await host.Post(Custom + "DeleteGroupItem", "id=5");
        Assert.DoesNotContain("Deals", await host.Get("/zone/home_page_top"));
    }

    [Fact]
    public async Task AdminListsAReordersAndPrunesAHandPickedList()
    {
        using var host = new StoreHost();
        await MakeGroupAsync(host, "40");
        // Source 40 with entity 0 and sort 50 is the hand-picked list, whose products start as
        // Cookbook, then Desktop PC.
        await host.Post(Custom + "ChangeEntityOrSortMethod", "Id=5", "EntityId=0", "SortMethod=50");

        var list = await host.Post(Custom + "GetProductsForItem", "id=5");
        Assert.True(list.IndexOf("Cookbook") < list.IndexOf("Desktop PC"));
        // productIds lists the new order; product 1 is Desktop PC, as the deletion below confirms,
        // so it moves ahead of Cookbook.
        await host.Post(Custom + "ReorderProductsInCustomList", "itemId=5", "productIds=1", "productIds=3");
        list = await host.Post(Custom + "GetProductsForItem", "id=5");
        Assert.True(list.IndexOf("Desktop PC") < list.IndexOf("Cookbook"));

        await host.Post(Custom + "DeleteProductFromCustomList", "id=5", "productId=1");
        Assert.DoesNotContain("Desktop PC", await host.Post(Custom + "GetProductsForItem", "id=5"));
    }

    [Fact]
    public async Task WidgetRendersOnlyConfiguredZones()
    {
        using var host = new StoreHost();
        // Item 5 gets source 5 and item 6 gets source 0; only item 5 is expected in the zone, and
        // a zone without a group stays empty.
        await MakeGroupAsync(host, "5", "0");

        var zone = await host.Get("/zone/home_page_top");
        Assert.Contains("data-spc-item=\"5\"", zone);
        Assert.DoesNotContain("data-spc-item=\"6\"", zone);
        Assert.Equal(string.Empty, await host.Get("/zone/home_page_bottom"));
    }

    [Theory]
    [InlineData("5", 0, "Desktop PC")]
    [InlineData("10", 0, "Cookbook,Laptop,Desktop PC")]
    [InlineData("15", 0, "Laptop,Cookbook,Desktop PC")]
    [InlineData("20", 0, "Laptop")]
    [InlineData("25", 15, "Desktop PC,Laptop")]
    [InlineData("30", 10, "Laptop,Desktop PC")]
    [InlineData("30", 35, "Desktop PC")]
    [InlineData("35", 5, "Cookbook,Desktop PC")]
    [InlineData("40", 50, "Cookbook,Desktop PC")]
    public async Task TabGridShowsTheProductsOfEachSourceType(string sourceType, int sortMethod, string expected)
    {
        using var host = new StoreHost();
        await MakeGroupAsync(host, sourceType);
        // Source 40 is the hand-picked list, which takes no entity, so it gets EntityId=0; every
        // other source type uses entity 1.
        await host.Post(Custom + "ChangeEntityOrSortMethod", "Id=5", sourceType == "40" ? "EntityId=0" : "EntityId=1", $"SortMethod={sortMethod}");

        var grid = await host.Post("/GetProductsForItemSPC/", "id=5");

        // Takes the text between the first '>' and the next '<' after each title heading: a piece
        // starting <a href="/p">Laptop</a> splits to Laptop</a and then to Laptop.
        var names = grid.Split("<h3 class=\"product-title\">").Skip(1).Select(x => x.Split('>')[1].Split('<')[0]);
        Assert.Equal(expected, string.Join(",", names));
    }

    [Fact]
    public async Task CategoryBlockShowsPictureSubcategoriesAndFirstTab()
    {
        using var host = new StoreHost();

        // The block for category 1 is expected to carry the category picture, subcategory names, a
        // sort option and the first tab's products.
        var block = await host.Post("/PrepareCategoryGroupSPC/", "categoryId=1");

        Assert.Contains("/images/0000010_300.jpeg", block);
        Assert.Contains("Notebooks", block);
        Assert.Contains("Price Asc", block);
        Assert.Contains("Desktop PC", block);
        // The block's first tab leaves out subcategories; the tab alone, as its group says, does not.
        Assert.Contains("Laptop", await host.Post("/GetProductsForItemSPC/", "id=1"));
        // An unknown category gives an empty body instead of the 500 that unknown ids give at
        // other endpoints.
        Assert.Equal(string.Empty, await host.Post("/PrepareCategoryGroupSPC/", "categoryId=99"));
    }

    [Fact]
    public async Task InstallMigratesOldSettingsAndUninstallRemovesEverything()
    {
        using var host = new StoreHost();
        // Before anything is changed, the old category settings are already in place: the mapping
        // 1:1,3:2 is shown and category 3 renders its Bestsellers tab.
        Assert.Contains("value=\"1:1,3:2\"", await host.Get(Category + "Settings"));
        Assert.Contains("Bestsellers", await host.Post("/PrepareCategoryGroupSPC/", "categoryId=3"));

        // After uninstall, listing groups fails with a server error.
        await host.Post("/Admin/Uninstall");
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Send(Custom + "ListProductsGroups")).StatusCode);

        // Reinstalling starts from nothing: no groups and an empty category mapping.
        await host.Post("/Admin/Install");
        Assert.Contains("\"recordsTotal\":0", await host.Post(Custom + "ListProductsGroups"));
        Assert.Contains("value=\"\"", await host.Get(Category + "Settings"));
    }

    [Fact]
    public async Task CachedZoneIsDroppedWhenAGroupChanges()
    {
        using var host = new StoreHost();
        await MakeGroupAsync(host, "5");
        Assert.Contains("Deals", await host.Get("/zone/home_page_top"));

        // Renaming without a locale must change the zone that was already rendered, so its cached
        // output has to be dropped when the group is saved.
        await host.Post(Custom + "UpdateProductsGroup", "Id=3", "Title=Offers", "Published=true", "WidgetZone=home_page_top", "Store=1", "NumberOfProductsPerItem=5", "DisplayOrder=1");

        Assert.Contains("Offers", await host.Get("/zone/home_page_top"));
    }
}
