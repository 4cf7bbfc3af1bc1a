using EnhancedPrefabLoader.API.Models;
using System;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Registry;

/// <summary>
/// Records which bundle owns each asset, and keeps one BundleInfo per bundle id.
/// </summary>
public interface IBundleRegistry
{
    /// <summary>
    /// Every registered bundle's load report, by bundle id, including bundles that were skipped as
    /// invalid. A live view.
    /// </summary>
    IReadOnlyDictionary<string, BundleInfo> BundleInfo { get; }

    /// <summary>
    /// The id of the bundle that registered the value, or null when no bundle did.
    /// </summary>
    string GetBundleIdFor<TEnum>(TEnum enumValue) where TEnum : Enum;

    /// <summary>
    /// The id of the bundle that registered the named asset in the category, or null when no
    /// bundle did.
    /// </summary>
    string GetBundleIdFor(DecoFlags category, string assetName);

    /// <summary>
    /// True when a bundle registered the value.
    /// </summary>
    bool IsEplAsset<TEnum>(TEnum enumValue) where TEnum : Enum;

    /// <summary>
    /// True when a bundle registered the named asset under the category name.
    /// </summary>
    bool IsEplAsset(string category, string assetName);

    /// <summary>
    /// True when the item has at least one restock entry from a bundle.
    /// </summary>
    bool HasRegisteredRestockData(EItemType itemType);

    /// <summary>
    /// Every value of the enum that the bundle registered.
    /// </summary>
    IReadOnlyCollection<TEnum> GetEnumValuesForBundle<TEnum>(string bundleId) where TEnum : Enum;

    /// <summary>
    /// Every named asset of the category that the bundle registered.
    /// </summary>
    IReadOnlyCollection<string> GetNamedAssetsForBundle(string bundleId, DecoFlags category);
}
