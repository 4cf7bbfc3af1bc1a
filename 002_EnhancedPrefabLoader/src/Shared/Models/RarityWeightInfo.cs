/*
 * One rarity's normal and god pack weights; this is the element type of ItemInfo's obsolete
 * GenerationWeights list.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public class RarityWeightInfo
    {
        public string Rarity { get; set; } = string.Empty;
        public float NormalWeight { get; set; } = 0;
        public float GodPackWeight { get; set; } = 0;
        [System.Obsolete("Use SlotWeights instead. This field exists for backwards compatibility with older descriptors.")]
        public string GuaranteedSlots { get; set; } = string.Empty;
    }
}
