/*
 * Draws up to seven cards, each by choosing a rarity from NormalGenerationWeights by weight and
 * then a uniform card within it, keeping only weights above zero whose rarity has a pool. Without
 * duplicates, drawn cards are removed from copied pools, and FillRemainingSlots completes a pack
 * the weights could not.
 */
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

internal class WeightedAllRandomPackGenerator(CardGenerationData generationData) : IPackGenerator
{
    public List<MonsterData> GeneratePack(ECardExpansionType cardExpansion, List<MonsterData> cardPool, bool hasRandomFoils)
    {
        var validCardPool = cardExpansion.GetRarityPools(cardPool, requiresMutablePools: !generationData.CanHaveDuplicates);

        var validGenerationWeights = generationData.NormalGenerationWeights
            .Where(kvp => kvp.Value > 0 && validCardPool.ContainsKey(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        var selectedCards = new List<MonsterData>();

        while (selectedCards.Count < 7)
        {
            if (validGenerationWeights.Count == 0)
                break;

            ERarity selectedRarity = validGenerationWeights.GetWeightedRandom();
            List<MonsterData> rarityPool = validCardPool[selectedRarity];

            int randomIndex = Random.Range(0, rarityPool.Count);
            selectedCards.Add(rarityPool[randomIndex]);

            if (!generationData.CanHaveDuplicates)
            {
                rarityPool.SwapAndRemove(randomIndex);

                if (rarityPool.Count == 0)
                {
                    // Removing the weight stops that rarity being chosen; e.g. rarity A weight 80
                    // and B weight 20 with two B cards: once both are drawn only A can come up.
                    // With every weight gone the loop breaks.
                    validGenerationWeights.Remove(selectedRarity);
                }
            }
        }

        selectedCards.FillRemainingSlots(cardPool, cardExpansion, packSize: 7);
        return selectedCards;
    }
}
