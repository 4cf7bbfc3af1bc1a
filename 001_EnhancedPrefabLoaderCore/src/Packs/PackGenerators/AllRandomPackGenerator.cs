using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Packs.PackGenerators;

internal class AllRandomPackGenerator(CardGenerationData generationData) : IPackGenerator
{
    public List<MonsterData> GeneratePack(ECardExpansionType cardExpansion, List<MonsterData> cardPool, bool hasRandomFoils)
    {
        // Without duplicates, shuffles and takes up to 7, so a pool under 7 cards yields a shorter
        // pack.
        if (!generationData.CanHaveDuplicates)
        {
            return cardPool.Shuffle().Take(7).ToList();
        }

        // With duplicates, makes seven independent uniform picks; Random.Range excludes its int
        // upper bound. An empty pool yields an empty pack.
        var selected = new List<MonsterData>();

        for (int i = 0; i < 7 && cardPool.Count > 0; i++)
        {
            var randomIndex = Random.Range(0, cardPool.Count);
            selected.Add(cardPool[randomIndex]);
        }

        return selected;
    }
}
