/*
 * Picks a price generator for an expansion's strategy and feeds it that expansion's tuning values.
 * Both generators multiply a rarity-based value by a border factor raised exponentially, an
 * optional foil multiplier and a random factor, so each call can price the same card differently.
 */
#nullable enable

using System;
using System.Collections.Generic;
using EnhancedPrefabLoader.API.Behaviors;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Cards.PriceGenerators;

internal static class CardPriceGeneratorFactory
{
    /// <summary>
    /// Unmatched strategy values get the default generator with the default tuning.
    /// </summary>
    internal static ICardPriceGenerator For(CardPriceGenerationStrategy strategy,Shared.Models.CardExpansionInfo expansion) => strategy switch
    {
        CardPriceGenerationStrategy.Default => new DefaultCardPriceGenerator(expansion.DefaultBorderMultiplierBase,expansion.DefaultFoilMultiplier),
        CardPriceGenerationStrategy.RarityDriven => new RarityDrivenCardPriceGenerator(expansion.RarityDrivenFloor,expansion.RarityDrivenStepSize,expansion.RarityDrivenBorderMultiplierBase,expansion.RarityDrivenFoilMultiplier),
        _ => new DefaultCardPriceGenerator(expansion.DefaultBorderMultiplierBase,expansion.DefaultFoilMultiplier)
    };
}

internal class DefaultCardPriceGenerator(float borderMultiplierBase, float foilMultiplier) : ICardPriceGenerator
{
    public float GenerateCardMarketPrice(ECardExpansionType expansionType, EMonsterType monsterType, ECardBorderType borderType, ERarity rarity, List<ERarity> expansionRarities, bool isFoil)
    {
        // rarityIndex runs from 0 for the first listed rarity to 1 for the last. With five
        // rarities, the third gives 2 / 4 = 0.5. A single-rarity list uses 0.5.
        int rarityCount = expansionRarities.Count;

        // Rarity influence
        float rarityIndex = rarityCount > 1
            ? (float)expansionRarities.IndexOf(rarity) / (rarityCount - 1)
            : 0.5f;

        // Border influence
        float borderInfluence = Mathf.Pow(borderMultiplierBase, (float)borderType);

        // Value scaling
        float rarityWeight = 1 + Mathf.Pow(rarityIndex, 1.6f) * 4f;
        // At rarityIndex 0.5, weight is 1 + 0.5^1.6 * 4 ≈ 2.32 and spread is 1.5, so rarity alone
        // multiplies the price by about 3.5.
        float raritySpread = 1f + rarityIndex * 1f;

        // Foil multiplier
        float foilBonus = isFoil ? foilMultiplier : 1f;

        // Randomness
        float randomFactor = UnityEngine.Random.Range(
            Mathf.Lerp(0.2f, 0.85f, (float)borderType / 5f),
            1.15f
        );
        // The random lower bound rises from 0.2 at border 0 to 0.85 at border 5 and above, because
        // Lerp clamps, so higher borders vary less.
        return raritySpread * borderInfluence * rarityWeight * foilBonus * randomFactor;
    }
}

internal class RarityDrivenCardPriceGenerator(float floor, float stepSize, float borderMultiplierBase, float foilMultiplier) : ICardPriceGenerator
{
    public float GenerateCardMarketPrice(ECardExpansionType expansionType, EMonsterType monsterType, ECardBorderType borderType, ERarity rarity, List<ERarity> expansionRarities, bool isFoil)
    {
        // Base price climbs linearly with list position: floor 1 and step 0.5 give 3 for the fifth
        // rarity. The random lower bound rises from 0.05 toward 0.7 by index 20.
        int rarityIndex = expansionRarities.IndexOf(rarity);
        // Linear base price
        float basePrice = floor + rarityIndex * stepSize;

        // Border influence
        float borderInfluence = Mathf.Pow(borderMultiplierBase, (float)borderType);

        // Foil multiplier
        float foilBonus = isFoil ? foilMultiplier : 1f;

        // Random factor for variation
        float randomFactor = UnityEngine.Random.Range(
            Mathf.Lerp(0.05f, 0.7f, rarityIndex/20f),
            1.3f
        );
        return basePrice * borderInfluence * foilBonus * randomFactor;
    }
}
