/*
 * Entry point of the plugin: it gives the base admin widget class its menu, names and store link,
 * and handles install and uninstall. Install adds the entity mappings and activates the widget.
 * Uninstall removes the mappings and deletes the stored category group setting. The same view
 * component renders the widget in every zone.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;

using ObneRia.Nop.Framework.Plugin;
using ObneRia.Nop.Mappings.Services;
using ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure;

public class SmartProductCollectionsPlugin : BaseAdminWidgetPluginnorveRia
{
    #region Fields

    private readonly WidgetSettings _widgetSettings;
    private readonly ISettingService _settingService;
    private readonly IMappingInstallerService _mappingInstallerService;

    #endregion

    #region Constructors

    public SmartProductCollectionsPlugin(
        WidgetSettings widgetSettings,
        ISettingService settingService,
        IMappingInstallerService mappingInstallerService)
        : base(MenuItems,
              Plugin.ResourceName,
              Plugin.SystemName,
              IsTrialVersion,
              Plugin.UrlInStore)
    {
        this._widgetSettings = widgetSettings;
        this._settingService = settingService;
        this._mappingInstallerService = mappingInstallerService;
    }

    #endregion

    #region Static fields, properties

    /// <summary>
    /// Always false; the base receives it as the trial flag.
    /// </summary>
    private static bool IsTrialVersion
    {
        get
        {
            return false;
        }
    }

    #endregion

    #region Constants

    /// <summary>
    /// Each entry pairs a localized resource key for the submenu label with an admin
    /// controller/action path: one for settings, one for category groups and one for custom groups.
    /// </summary>
    private static readonly List<MenuItemnorveRia> MenuItems = new()
    {
        new MenuItemnorveRia
        {
            SubMenuName = "ObneRia.SmartProductCollections.Admin.Submenus.Settings",
            SubMenuRelativePath = "SmartProductCollectionsAdmin/Settings"
        },
        new MenuItemnorveRia
        {
            SubMenuName = "ObneRia.SmartProductCollections.Admin.Submenus.ManageCategories",
            SubMenuRelativePath = "CategoriesProductCollectionsAdmin/Settings"
        },
        new MenuItemnorveRia
        {
            SubMenuName = "ObneRia.SmartProductCollections.Admin.Submenus.ManageGroups",
            SubMenuRelativePath = "CustomProductCollectionsAdmin/ManageGroups"
        }
    };

    #endregion

    #region Overridden Methods

    public override string GetConfigurationPageUrl()
    {
        return $"{this.StoreLocation}Admin/SmartProductCollectionsAdmin/Settings";
    }

    /// <summary>
    /// The zone is ignored, so every zone gets the same component.
    /// </summary>
    public override string GetWidgetViewComponentName(string widgetZone)
    {
        return "SmartProductCollections";
    }

    protected override async Task InstallAdditionalSettingsAsync()
    {
        await this._mappingInstallerService.InstallMappingsForEntityAsync(Plugin.EntityType);

        // The check keeps a reinstall from adding the name twice, and the settings are saved only
        // when the list changed.
        if (!this._widgetSettings.ActiveWidgetSystemNames.Contains(Plugin.SystemName))
        {
            this._widgetSettings.ActiveWidgetSystemNames.Add(Plugin.SystemName);
            await this._settingService.SaveSettingAsync(this._widgetSettings);
        }
    }

    protected override async Task UninstallAdditionalSettingsAsync()
    {
        await this._mappingInstallerService.UnInstallMappingsForEntityAsync(Plugin.EntityType);

        await this.DeleteCategoryGroupPairsSettingAsync();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Removes the saved category group ids for store 0, the shared value, by the lowercase
    /// type.property key form that nopCommerce uses. Nothing happens if no such setting exists.
    /// </summary>
    private async Task DeleteCategoryGroupPairsSettingAsync()
    {
        var currentStoreId = 0;
        var settingService = EngineContext.Current.Resolve<ISettingService>();

        var setting = await settingService.GetSettingAsync("smartproductcollectionscategorysettings.categorygroupids", currentStoreId, true);

        if (setting != null)
        {
            await settingService.DeleteSettingAsync(setting);
        }
    }

    #endregion
}
