using System;

namespace EnhancedPrefabLoader.API.Events;

/// <summary>
/// Custom phone shop events.
/// </summary>
public interface IShopEvents
{
    /// <summary>
    /// Fired after every custom shop has been registered as a phone app.
    /// </summary>
    event Action OnShopsReady;
}
