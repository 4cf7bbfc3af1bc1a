/*
 * Draws one card for each entry in PackSlotWeights, so the pack size is the slot count rather than
 * a fixed seven. Each slot keeps only weights above zero whose rarity still has cards, then picks
 * a rarity by weight and a uniform card within it. Without duplicates the pools are copies, so
 * drawn cards can be removed without touching the expansion library's lists.
 */
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

internal class GuaranteedSlotPackGenerator(CardGenerationData generationData) : IPackGenerator
{
    public List<MonsterData> GeneratePack(
        ECardExpansionType cardExpansion, 
        List<MonsterData> cardPool, 
        bool hasRandomFoils)
    {
        var selectedCards = new List<MonsterData>();
        var cardsByRarity = cardExpansion.GetRarityPools(cardPool, requiresMutablePools: !generationData.CanHaveDuplicates);

        // Draws one card per slot. A slot whose weighted rarities are all missing or used up is
        // skipped and later filled randomly from the whole pool.
        foreach (var (slot, weights) in generationData.PackSlotWeights)
        {
            var validWeights = weights
                .Where(kvp => kvp.Value > 0 && cardsByRarity.ContainsKey(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            if (validWeights.Count == 0)
                continue;

            var selectedRarity = validWeights.GetWeightedRandom();
            var rarityPool = cardsByRarity[selectedRarity];

            int randomIndex = Random.Range(0, rarityPool.Count);
            selectedCards.Add(rarityPool[randomIndex]);

            if (!generationData.CanHaveDuplicates)
            {
                rarityPool.SwapAndRemove(randomIndex);

                // Dropping an emptied rarity makes the ContainsKey filter of later slots exclude
                // it, so no later slot can choose a rarity with nothing left to draw.
                if (rarityPool.Count == 0)
                {
                    cardsByRarity.Remove(selectedRarity);
                }
            }
        }

        selectedCards.FillRemainingSlots(cardPool, cardExpansion, packSize: generationData.PackSlotWeights.Count);
        return selectedCards;
    }
}
