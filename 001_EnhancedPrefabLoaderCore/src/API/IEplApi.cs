using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.API.Events;
using EnhancedPrefabLoader.API.Registry;
using EnhancedPrefabLoader.API.Services;

namespace EnhancedPrefabLoader.API;

/// <summary>
/// Everything the loader offers to other mods: its content, its services and its events.
/// </summary>
public interface IEplApi
{
    /// <summary>
    /// True once every bundle has been loaded. Services throw for content that is not registered
    /// yet, so configure it after Events.OnBundleLoadingComplete.
    /// </summary>
    bool IsBundleLoadingComplete { get; }

    /// <summary>
    /// Which bundle owns which asset, and each bundle's load report.
    /// </summary>
    IBundleRegistry BundleRegistry { get; }

    /// <summary>
    /// The registered content, one library per kind.
    /// </summary>
    IEplAssets Assets { get; }

    /// <summary>
    /// The services that change how registered content behaves.
    /// </summary>
    IEplServices Services { get; }

    /// <summary>
    /// Loading, shop, item and bundle events.
    /// </summary>
    IEplEvents Events { get; }
}
