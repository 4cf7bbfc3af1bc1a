/*
 * Acts as the central event hub: it exposes the shop, item and bundle event groups and raises
 * three lifecycle events. Each lifecycle event is cleared after it fires, so its current handlers
 * run once.
 */
using EnhancedPrefabLoader.API.Events;
using System;

namespace EnhancedPrefabLoader.Core.Events;

internal class EplEvents : IEplEvents
{
    private event Action onInventoryBaseAwake;
    private event Action onRestockManagerAwake;
    private event Action onBundleLoadingComplete;

    internal event Action OnInventoryBaseAwake
    {
        add => onInventoryBaseAwake += value;
        remove => onInventoryBaseAwake -= value;
    }

    internal event Action OnRestockManagerAwake
    {
        add => onRestockManagerAwake += value;
        remove => onRestockManagerAwake -= value;
    }

    /// <summary>
    /// Handlers are dropped after the call, so a handler added later waits for the next fire.
    /// </summary>
    internal void FireOnInventoryBaseAwake()
    {
        onInventoryBaseAwake?.Invoke();
        onInventoryBaseAwake = null;
    }

    internal void FireOnRestockManagerAwake()
    {
        onRestockManagerAwake?.Invoke();
        onRestockManagerAwake = null;
    }

    internal readonly ShopEvents   ShopEvents   = new ShopEvents();
    internal readonly ItemEvents   ItemEvents   = new ItemEvents();
    internal readonly BundleEvents BundleEvents = new BundleEvents();

    public IShopEvents   Shops   => ShopEvents;
    public IItemEvents   Items   => ItemEvents;
    public IBundleEvents Bundles => BundleEvents;

    /// <summary>
    /// Subscribing after bundle loading has completed runs the handler at once instead of storing
    /// it.
    /// </summary>
    public event Action OnBundleLoadingComplete
    {
        add
        {
            if (EplRuntimeData.IsBundleLoadingComplete)
                value?.Invoke();
            else
                onBundleLoadingComplete += value;
        }
        remove => onBundleLoadingComplete -= value;
    }

    internal void FireOnBundleLoadingComplete()
    {
        // The flag is set before invoking, so a handler that subscribes during the callback runs
        // immediately instead of joining a list that is about to be cleared.
        EplRuntimeData.IsBundleLoadingComplete = true;
        onBundleLoadingComplete?.Invoke();
        onBundleLoadingComplete = null;
    }
}
