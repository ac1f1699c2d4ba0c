/*
 * Display settings for category groups, filled by mapping from the stored category settings type.
 */
namespace ObneRia.Nop.Plugins.SmartProductCollections.Models;

public class CategorySettingsModel
{
    #region Properties

    public string CategoryImagesOrientation { get; set; }

    public int NumberOfProducts { get; set; }

    #endregion
}
