/*
 * Raises OnShopsReady through FireShopsReady; nothing happens when there are no handlers.
 */
using EnhancedPrefabLoader.API.Events;
using System;

namespace EnhancedPrefabLoader.Core.Events;

internal class ShopEvents : IShopEvents
{
    public event Action OnShopsReady;

    internal void FireShopsReady() => OnShopsReady?.Invoke();
}
