using EnhancedPrefabLoader.API.Models;
using System;

namespace EnhancedPrefabLoader.API.Events;

/// <summary>
/// Card pack events.
/// </summary>
public interface IItemEvents
{
    /// <summary>
    /// Fired before a pack's cards are drawn, with the pack's live weight tables, so a handler can
    /// change the odds.
    /// </summary>
    event Action<PackGenerationEventArgs> OnBeforePackGenerated;

    /// <summary>
    /// Fired after a pack's cards are drawn, with the list that is handed out, so a handler can
    /// change the result.
    /// </summary>
    event Action<PackGeneratedEventArgs> OnAfterPackGenerated;
}
