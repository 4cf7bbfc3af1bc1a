/*
 * Builds a seven-card pack by choosing a rarity from GodGenerationWeights by weight for each slot,
 * then a uniform card from that rarity's pool. Cards are never removed, so repeats can occur
 * whatever CanHaveDuplicates says. The pools are requested read-only because they can be the
 * expansion library's own lists.
 */
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

internal class GodPackGenerator(CardGenerationData generationData) : IPackGenerator
{
    public List<MonsterData> GeneratePack(
        ECardExpansionType cardExpansion, 
        List<MonsterData> cardPool, 
        bool hasRandomFoils)
    {
        var validCardPool = cardExpansion.GetRarityPools(cardPool, requiresMutablePools: false);

        var validGenerationWeights = generationData.GodGenerationWeights
            .Where(kvp => kvp.Value > 0 && validCardPool.ContainsKey(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        var selectedCards = new List<MonsterData>();

        // When no weighted rarity has cards, the loop is skipped and FillRemainingSlots draws all
        // seven at random from cardPool; otherwise the loop fills all seven and that call does
        // nothing.
        if (validGenerationWeights.Count > 0)
        {
            for (int i = 0; i < 7; i++)
            {
                ERarity selectedRarity = validGenerationWeights.GetWeightedRandom();
                List<MonsterData> rarityPool = validCardPool[selectedRarity];

                int randomIndex = Random.Range(0, rarityPool.Count);
                selectedCards.Add(rarityPool[randomIndex]);
            }
        }

        selectedCards.FillRemainingSlots(cardPool, cardExpansion, packSize: 7);

        return selectedCards;
    }
}
