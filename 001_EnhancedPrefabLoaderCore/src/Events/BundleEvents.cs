/*
 * Raises OnBundleUninstalled with the bundle id through FireBundleUninstalled, and does nothing
 * when no handler is attached.
 */
using EnhancedPrefabLoader.API.Events;
using System;

namespace EnhancedPrefabLoader.Core.Events;

internal class BundleEvents : IBundleEvents
{
    public event Action<string> OnBundleUninstalled;

    internal void FireBundleUninstalled(string bundleId) => OnBundleUninstalled?.Invoke(bundleId);
}
