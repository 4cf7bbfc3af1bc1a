using System.Collections.Generic;
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Packs.PackGenerators;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// How the cards of one mod pack are drawn: its expansion, rarity weights per pack and per slot,
/// and the generators for normal and god packs. PackGenerator stays null for a pack whose strategy
/// is left to the API.
/// </summary>
internal class CardGenerationData
{
    internal ECardExpansionType Expansion { get; set; }
    internal ECollectionPackType PackType { get; set; }
    internal bool CanHaveDuplicates { get; set; }
    internal bool CanHaveGodPack { get; set; }
    internal float GodPackPercentage { get; set; }
    internal Dictionary<ERarity, float> NormalGenerationWeights { get; set; } = [];
    internal Dictionary<ERarity, float> GodGenerationWeights { get; set; } = [];
    internal SortedDictionary<PackSlot, Dictionary<ERarity, float>> PackSlotWeights { get; set; } = [];
    internal PackGenerationStrategy Strategy { get; set; }
    internal IPackGenerator PackGenerator { get; set; }
    internal IPackGenerator GodPackGenerator { get; set; }
}
