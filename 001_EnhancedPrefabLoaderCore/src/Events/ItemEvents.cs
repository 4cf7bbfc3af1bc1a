/*
 * Holds the pack-generation events for API subscribers and raises them through the internal Fire
 * methods, one before a pack is generated and one after it; each does nothing when no handler is
 * attached.
 */
using EnhancedPrefabLoader.API.Events;
using EnhancedPrefabLoader.API.Models;
using System;

namespace EnhancedPrefabLoader.Core.Events;

internal class ItemEvents : IItemEvents
{
    public event Action<PackGenerationEventArgs> OnBeforePackGenerated;
    public event Action<PackGeneratedEventArgs>  OnAfterPackGenerated;

    internal void FireBeforePackGenerated(PackGenerationEventArgs args) => OnBeforePackGenerated?.Invoke(args);
    internal void FireAfterPackGenerated(PackGeneratedEventArgs args)   => OnAfterPackGenerated?.Invoke(args);
}
