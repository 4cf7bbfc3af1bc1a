using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// A pack about to be generated. The weight tables are the pack's live tables: a change to them
/// holds for this pack and every later one.
/// </summary>
public class PackGenerationEventArgs
{
    /// <summary>
    /// The pack item being opened.
    /// </summary>
    public EItemType Pack { get; set; }

    /// <summary>
    /// Whether this pack rolled as a god pack.
    /// </summary>
    public bool IsGodPack { get; set; }

    /// <summary>
    /// The normal rarity weights, or null when the pack has none.
    /// </summary>
    public IDictionary<ERarity, float> NormalWeights { get; set; }

    /// <summary>
    /// The god-pack rarity weights, or null when the pack has none.
    /// </summary>
    public IDictionary<ERarity, float> GodWeights { get; set; }

    /// <summary>
    /// The rarity weights of each slot, or null when the pack has none.
    /// </summary>
    public IDictionary<PackSlot, Dictionary<ERarity, float>> SlotWeights { get; set; }
}
