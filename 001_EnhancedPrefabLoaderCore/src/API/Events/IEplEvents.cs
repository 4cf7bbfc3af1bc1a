using System;

namespace EnhancedPrefabLoader.API.Events;

/// <summary>
/// The loader's events, grouped by what they concern.
/// </summary>
public interface IEplEvents
{
    /// <summary>
    /// Custom phone shop events.
    /// </summary>
    IShopEvents Shops { get; }

    /// <summary>
    /// Card pack events.
    /// </summary>
    IItemEvents Items { get; }

    /// <summary>
    /// Bundle uninstall events.
    /// </summary>
    IBundleEvents Bundles { get; }

    /// <summary>
    /// Fired once, when every bundle has been loaded. A handler added after that runs at once.
    /// </summary>
    event Action OnBundleLoadingComplete;
}
