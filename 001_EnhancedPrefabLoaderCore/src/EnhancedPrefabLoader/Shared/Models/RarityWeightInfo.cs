/*
 * One rarity's normal and god-pack weights in the older list-based format that
 * ItemInfo.GenerationWeights still reads.
 */
using System;

namespace EnhancedPrefabLoader.Shared.Models;

public class RarityWeightInfo
{
    public string Rarity { get; set; } = string.Empty;
    public float NormalWeight { get; set; }
    public float GodPackWeight { get; set; }

    [Obsolete("Use SlotWeights instead. This field exists for backwards compatibility with older descriptors.")]
    public string GuaranteedSlots { get; set; } = string.Empty;
}
