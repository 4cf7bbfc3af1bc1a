/*
 * Holds the two helpers the weighted generators share: GetRarityPools supplies the per-rarity
 * lists they draw from, and FillRemainingSlots tops up a pack their weights could not complete.
 */
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

internal static class PackGeneratorExtensions
{
    /// <summary>
    /// An expansion missing from the library falls back to grouping cardPool by Rarity into new
    /// lists. Otherwise cardPool is ignored and the library's CardsByRarity is returned as is, or
    /// as a new dictionary of copied lists when requiresMutablePools is set, which callers need
    /// before removing cards.
    /// </summary>
    internal static Dictionary<ERarity, List<MonsterData>> GetRarityPools(
        this ECardExpansionType cardExpansion,
        List<MonsterData> cardPool,
        bool requiresMutablePools)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardExpansion, out var cardExpansionData))
        {
            return cardPool.GroupBy(c => c.Rarity)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        var cardsByRarity = cardExpansionData.CardsByRarity;

        return requiresMutablePools ? cardsByRarity.ToDictionary(kvp => kvp.Key, kvp => new List<MonsterData>(kvp.Value)) : cardsByRarity;
    }

    internal static void FillRemainingSlots(
        this List<MonsterData> selectedCards,
        List<MonsterData> cardPool,
        ECardExpansionType cardExpansion,
        int packSize)
    {
        // Adds uniform picks from cardPool until packSize is reached; for example 3 of 5 slots
        // filled gets 2 draws. An empty pool logs an error and leaves the pack short.
        if (selectedCards.Count >= packSize) return;

        if (cardPool.Count == 0)
        {
            ModLogger.Error($"Pack for {cardExpansion} generated only {selectedCards.Count}/{packSize} cards because the expansion has no cards available");
            return;
        }

        ModLogger.Warning($"Pack weights for {cardExpansion} could not fill all {packSize} slots, drawing the remaining {packSize - selectedCards.Count} cards randomly with duplicates allowed");

        while (selectedCards.Count < packSize)
        {
            selectedCards.Add(cardPool[UnityEngine.Random.Range(0, cardPool.Count)]);
        }
    }
}
