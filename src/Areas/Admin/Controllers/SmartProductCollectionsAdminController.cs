/*
 * Runs the store admin page for the plugin's general settings: the Enabled switch and the product
 * and category thumbnail sizes. The GET loads the values for the active store scope and flags which
 * ones the store overrides. The POST saves each value by its override flag and clears the caches.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Caching;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using ObneRia.Nop.Framework.Areas.Admin.ControllerAttributes;
using ObneRia.Nop.Framework.Areas.Admin.Controllers;
using ObneRia.Nop.Framework.Areas.Admin.Helpers;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Extensions;
using ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Models;
using ObneRia.Nop.Plugins.SmartProductCollections.Domain;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Areas.Admin.Controllers
{
    [ManagePluginsAdminAuthorize(Constants.Plugin.SystemName, false)]
    public class SmartProductCollectionsAdminController : BasenorveRiaAdminController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly IStaticCacheManager _cacheManager;

        #endregion

        #region Constructors

        public SmartProductCollectionsAdminController(
            ILocalizationService localizationService,
            ISettingService settingService,
            IStaticCacheManager cacheManager)
        {
            this._localizationService = localizationService;
            this._settingService = settingService;
            this._cacheManager = cacheManager;
        }

        #endregion

        #region Methods

        public async Task<ActionResult> Settings()
        {
            // A scope of 0 stands for all stores; a positive value is one store.
            var storeScope = await StoreContext.GetActiveStoreScopeConfigurationAsync();

            var smartProductCollectionsSettings = await _settingService.LoadSettingAsync<SmartProductCollectionsSettings>(storeScope);
            var model = smartProductCollectionsSettings.ToModel();

            model.ActiveStoreScopeConfiguration = storeScope;

            // Override flags are read only when one store is chosen; for all stores they keep
            // their defaults.
            if (storeScope > 0)
            {
                var storeScopeSetting = new StoreScopeSettingsHelper<SmartProductCollectionsSettings>(smartProductCollectionsSettings, storeScope, _settingService);

                model.Enabled_OverrideForStore = await storeScopeSetting.SettingExistsAsync(x => x.Enabled);
                model.ProductThumbImageSize_OverrideForStore = await storeScopeSetting.SettingExistsAsync(x => x.ProductThumbImageSize);
                model.CategoryThumbImageSize_OverrideForStore = await storeScopeSetting.SettingExistsAsync(x => x.CategoryThumbImageSize);
            }

            // Always false here.
            model.IsTrialVersion = false;

            return View("Settings", model);
        }

        [HttpPost]
        public async Task<ActionResult> Settings(ProductSettingsAdminModel model)
        {
            // An invalid post redirects to the GET, so the entered values and validation messages
            // are not shown again.
            if (!ModelState.IsValid)
            {
                return RedirectToAction("Settings");
            }

            var storeScope = await StoreContext.GetActiveStoreScopeConfigurationAsync();

            // The settings object is built only from the posted model, not from the stored
            // settings.
            var smartProductCollectionsSettings = model.ToEntity();

            var storeScopeSetting = new StoreScopeSettingsHelper<SmartProductCollectionsSettings>(smartProductCollectionsSettings, storeScope, _settingService);

            await storeScopeSetting.SaveStoreSettingAsync(model.Enabled_OverrideForStore, x => x.Enabled);
            await storeScopeSetting.SaveStoreSettingAsync(model.ProductThumbImageSize_OverrideForStore, x => x.ProductThumbImageSize);
            await storeScopeSetting.SaveStoreSettingAsync(model.CategoryThumbImageSize_OverrideForStore, x => x.CategoryThumbImageSize);

            // The setting cache is cleared first, then the plug-in's cache entries by prefix, so
            // cached results built from old settings are dropped.
            await _settingService.ClearCacheAsync();
            await _cacheManager.RemoveByPrefixAsync(Constants.CacheKeys.SmartProductCollectionsBaseCacheKey);

            SuccessNotification(await _localizationService.GetResourceAsync("Admin.Configuration.Updated"));

            // Redirect after post, so a browser refresh does not submit the form again.
            return RedirectToAction("Settings");
        }

        #endregion
    }
}
