using System.Collections.Generic;
using System.Reflection;
using EnhancedPrefabLoader.Core;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Events;
using EnhancedPrefabLoader.Core.Registry;
using EnhancedPrefabLoader.Core.Services;

/// <summary>
/// The plugin's runtime root. The plugin class fills it once at start; everything else reads it on
/// each access, so callers always see the current state.
/// </summary>
internal static class EplRuntimeData
{
    internal static EplConfig Config { get; set; }

    /// <summary>
    /// The one tracker shared with the BundleRegistry and the SaveDataService, so ownership
    /// recorded at load is what maintenance and uninstall read later.
    /// </summary>
    internal static BundleAssetTracker BundleAssetTracker { get; set; }

    internal static EplAssets Assets { get; set; }

    internal static EplServices Services { get; set; }

    internal static EplEvents Events { get; set; }

    internal static EplCaches Caches { get; set; }

    /// <summary>
    /// Helper assemblies loaded beside the bundles. They stay loaded for the whole session.
    /// </summary>
    internal static List<Assembly> Assemblies { get; } = new();

    /// <summary>
    /// Set by EplEvents.FireOnBundleLoadingComplete once every bundle has been loaded.
    /// </summary>
    internal static bool IsBundleLoadingComplete { get; set; }
}
