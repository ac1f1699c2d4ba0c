/*
 * Defines the plugin's cache key templates. They all share one base string as their prefix, so
 * they can be cleared together.
 */
using Nop.Core.Caching;

namespace ObneRia.Nop.Plugins.SmartProductCollections.Infrastructure.Constants;

/// <summary>
/// Represents plugin constants
/// </summary>
public static class CacheKeys
{
    #region Fields

    public const string SmartProductCollectionsBaseCacheKey = "nop.pres.norveria.smartproductcollections";

    #endregion

    #region Properties

    /// <summary>
    /// The base is joined with no separator, so formatting with 1 gives
    /// nop.pres.norveria.smartproductcollections1. Each read builds a new CacheKey.
    /// </summary>
    public static CacheKey SmartProductCollectionsWidgetsPerStoreCacheKey =>
        new($"{SmartProductCollectionsBaseCacheKey}{{0}}", SmartProductCollectionsBaseCacheKey);

    public static CacheKey SmartProductCollectionsGroupItemsCacheKey =>
        new($"{SmartProductCollectionsBaseCacheKey}group-item-{{0}}-{{1}}-{{2}}-{{3}}-{{4}}", SmartProductCollectionsBaseCacheKey);

    public static CacheKey SmartProductCollectionsProductCollectionsForWidgetsCacheKey =>
        new($"{SmartProductCollectionsBaseCacheKey}product-collection-{{0}}-{{1}}-{{2}}", SmartProductCollectionsBaseCacheKey);

    #endregion
}
