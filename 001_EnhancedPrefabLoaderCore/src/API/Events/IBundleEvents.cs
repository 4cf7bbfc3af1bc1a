using System;

namespace EnhancedPrefabLoader.API.Events;

/// <summary>
/// Bundle events.
/// </summary>
public interface IBundleEvents
{
    /// <summary>
    /// Fired with the bundle id after a bundle has been uninstalled from the save.
    /// </summary>
    event Action<string> OnBundleUninstalled;
}
