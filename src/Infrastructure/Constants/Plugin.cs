/*
 * Fixed names, table names, setting-key templates and the entity type that the plugin class and
 * route provider read.
 */
using ObneRia.Nop.Framework.Domain.Enums;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;

public static class Plugin
{
    #region Fields

    /// <summary>
    /// SystemName is the value install adds to the active widget list and the route provider
    /// reports. If it changes, an installed widget's stored name no longer matches.
    /// </summary>
    public const string
        Name = "Nop Smart Product Collections",
        ResourceName = "ObneRia.Plugins.SmartProductCollections.Admin.Menu.MenuName",
        SystemName = "ObneRia.Nop.Plugins.SmartProductCollections",
        FolderName = "ObneRia.Nop.Plugins.SmartProductCollections",
        ControllerName = "ObneRia.Nop.Plugins.SmartProductCollections.Controllers",
        ProductsGroupTableName = "SS_SPC_ProductsGroup",
        ProductsGroupItemTableName = "SS_SPC_ProductsGroupItem";

    /// <summary>
    /// Keys that end in -{0} are format templates. For example,
    /// string.Format(ThemeSlickProductSettingsKey, "x") gives
    /// SmartProductCollectionsSettings.SlickProductSettings-x, a per-value variant of the plain key
    /// above it.
    /// </summary>
    public const string
        ShowItemsInCarouselKey = "SmartProductCollectionsSettings.ShowItemsInCarousel-{0}",

        SlickCategorySettingsKey = "SmartProductCollectionsSettings.SlickCategorySettings",
        SlickProductSettingsKey = "SmartProductCollectionsSettings.SlickProductSettings",
        SlickCategoryResponsiveBreakpointsKey = "SmartProductCollectionsSettings.SlickCategoryResponsiveBreakpoints",
        SlickProductResponsiveBreakpointsKey = "SmartProductCollectionsSettings.SlickProductResponsiveBreakpoints",

        ThemeSlickCategorySettingsKey = "SmartProductCollectionsSettings.SlickCategorySettings-{0}",
        ThemeSlickProductSettingsKey = "SmartProductCollectionsSettings.SlickProductSettings-{0}",
        ThemeSlickCategoryResponsiveBreakpointsKey = "SmartProductCollectionsSettings.SlickCategoryResponsiveBreakpoints-{0}",
        ThemeSlickProductResponsiveBreakpointsKey = "SmartProductCollectionsSettings.SlickProductResponsiveBreakpoints-{0}";

    public const string UrlInStore =
        "http://www.store.example/smart-product-collections-plugin-for-nopcommerce";

    /// <summary>
    /// Install and uninstall both pass this to the mapping installer, so both act on the same
    /// entity type.
    /// </summary>
    public static EntityType EntityType = EntityType.SmartProductCollection;

    #endregion
}
