/*
 * Storefront model that holds every category group to render, the shared category settings and a
 * theme name.
 */
using System.Collections.Generic;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Models;

public class CategoryCollectionsModel
{
    #region Constructors

    public CategoryCollectionsModel()
    {
        // Both collections start non-null; Theme stays null until a caller sets it.
        this.CategoryGroups = new List<CategoryGroupModel>();
        this.Settings = new CategorySettingsModel();
    }

    #endregion

    #region Properties

    public IList<CategoryGroupModel> CategoryGroups { get; set; }

    public CategorySettingsModel Settings { get; set; }

    public string Theme { get; set; }

    #endregion
}
