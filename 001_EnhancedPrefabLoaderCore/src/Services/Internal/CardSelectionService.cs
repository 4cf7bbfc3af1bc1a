using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Services.Internal;

/// <summary>
///     Internal service implementation for card selection algorithms in trading.
///     This class contains the actual logic for weighted card selection from various expansions.
/// </summary>
internal class CardSelectionService
{
    // Pack bonus configurations - unlocking pack item, foil chance bonus, graded chance bonus
    private static readonly (EItemType item, int foilBonus, int gradedBonus)[] PackBonuses =
    {
        (EItemType.RareCardPack, 0, 2),
        (EItemType.EpicCardPack, 0, 2),
        (EItemType.LegendaryCardPack, 1, 2),
        (EItemType.DestinyBasicCardPack, 1, 2),
        (EItemType.DestinyRareCardPack, 1, 2),
        (EItemType.DestinyEpicCardPack, 1, 2),
        (EItemType.DestinyLegendaryCardPack, 1, 3)
    };

    /// <summary>
    ///     Selects a random card for stock deliveries using expansion weighting
    /// </summary>
    /// <returns>Randomly selected card data</returns>
    public CardData SelectRandomCard()
    {
        // Select expansion using weighted random
        ECardExpansionType expansion = CalculateExpansionWeights()
           .GetWeightedRandom();

        // Calculate cumulative bonuses from pack items
        var (foilBonus, gradedBonus) = PackBonuses.Where(b => CPlayerData.m_ShopLevel >= InventoryBase.GetUnlockItemLevelRequired(b.item))
           .Aggregate((foilBonus: 0, gradedBonus: 0), (acc, b) => (acc.foilBonus + b.foilBonus, acc.gradedBonus + b.gradedBonus));

        // Select random card from valid indices
        int validCards = InventoryBase.GetShownMonsterList(expansion)
                                     .Count *
                         CPlayerData.GetCardAmountPerMonsterType(expansion, true);
        // Random.Range with ints excludes the maximum, so the index runs from 0 to validCards - 1.
        // validCards is the shown monster count times the cards per monster type.
        int cardIndex = Random.Range(0, validCards);

        // Destiny variant only applies to Ghost expansion
        bool isDestiny = expansion == ECardExpansionType.Ghost && Random.Range(0, 100) < 50;

        // Determine if we generate a graded card
        CardData cardData = Random.Range(0, 100) < gradedBonus
            ? CPlayerData.GetGradedCardData(new CompactCardDataAmount
            {
                cardSaveIndex = cardIndex,
                expansionType = expansion,
                isDestiny = isDestiny,
                amount = Random.Range(1, 11) // Graded card icon ranges from 1-10
            })
            : CPlayerData.GetCardData(cardIndex, expansion, isDestiny);

        // Apply foil to Ghost expansion
        if (expansion == ECardExpansionType.Ghost)
        {
            // Only Ghost cards get isFoil overwritten here. The chance is foilBonus percent, the
            // summed second field of every PackBonuses entry whose unlock level the shop has
            // reached. With all seven reached, foilBonus is 5, and gradedBonus, which drives the
            // graded roll above, is 15.
            cardData.isFoil = Random.Range(0, 100) < foilBonus;
        }

        return cardData;
    }

    /// <summary>
    ///     Selects a quality-matched player card for trading.
    ///     Uses market price (performance-based) instead of acquisition price for fair comparison.
    /// </summary>
    /// <param name="targetCard">The card being traded for (NPC offering)</param>
    /// <param name="customerTradeData">Trading transaction context (currently unused)</param>
    /// <returns>Player card or null if none found</returns>
    public CardData SelectPlayerCard(CardData targetCard, CustomerTradeData customerTradeData)
    {
        // Each failed attempt removes its expansion, so at most four distinct expansions are
        // searched. The loop also stops early once none are left.
        const int maxExpansionsToTry = 4; // Primary + 3 fallbacks max

        // Use market price for quality-based comparison (not acquisition price)
        float targetPrice = CPlayerData.GetCardMarketPrice(targetCard);

        // Calculate weights and boost target expansion 3x
        Dictionary<ECardExpansionType, float> expansionWeights = CalculateExpansionWeights();
        if (expansionWeights.ContainsKey(targetCard.expansionType))
        {
            expansionWeights[targetCard.expansionType] *= 3.0f; // Primary boost preference
            // Ghost ends up at 3 × 4 = 12 times its base weight.
            if (targetCard.expansionType == ECardExpansionType.Ghost)
            {
                expansionWeights[targetCard.expansionType] *= 4.0f; // Extra boost for Ghost
            }
        }

        // Try multiple expansions with weighted random selection
        for (int attempt = 0; attempt < maxExpansionsToTry && expansionWeights.Count > 0; attempt++)
        {
            // Select expansion using weighted random
            ECardExpansionType selectedExpansion = expansionWeights.GetWeightedRandom();

            // Try to find suitable card in this expansion
            CardData suitableCard = TryFindInExpansion(selectedExpansion, targetCard, targetPrice);
            if (suitableCard != null)
            {
                return suitableCard; // Found a match!
            }

            // Remove this expansion and try again
            expansionWeights.Remove(selectedExpansion);
        }

        return null; // No suitable player cards found in any expansion
    }

    /// <summary>
    ///     Attempts to find a suitable card in a specific expansion
    /// </summary>
    private CardData TryFindInExpansion(ECardExpansionType expansion, CardData targetCard, float targetPrice)
    {
        var suitableCards = new List<CardData>();
        List<int> normalCards = CPlayerData.GetCardCollectedList(expansion);

        // Check normal (non-foil) cards using market price (performance-based)
        for (var i = 0; i < normalCards.Count; i++)
        {
            // Index i is used as the card index below. A count of zero or less means the card is
            // not owned.
            if (normalCards[i] <= 0)
            {
                continue;
            }

            float cardMarketPrice = CPlayerData.GetCardMarketPrice(i, expansion, false);

            // Accepts prices from 0.75 up to but not including 1.5 of the target. For example,
            // target 10 accepts 7.5 up to under 15. Because the comparisons are negated, a NaN
            // price is skipped as well.
            if (!(cardMarketPrice >= targetPrice * 0.75f) ||
                !(cardMarketPrice < targetPrice * 1.5f))
            {
                continue; // Ignore card if the value is not in the boundaries
            }

            CardData cardData = CPlayerData.GetCardData(i, expansion);
            // A card equal to the target is never offered back.
            if (!cardData.IsEqual(targetCard))
            {
                suitableCards.Add(cardData);
            }
        }

        // Check foil cards for Ghost expansion (foils are special case)
        if (expansion == ECardExpansionType.Ghost)
        {
            // Only Ghost is checked for foils. Other expansions contribute only non-foil and
            // graded cards.
            List<int> foilCards = CPlayerData.GetCardCollectedList(expansion, true);
            for (var i = 0; i < foilCards.Count; i++)
            {
                if (foilCards[i] <= 0)
                {
                    continue;
                }

                float foilMarketPrice = CPlayerData.GetCardMarketPrice(i, expansion, true);

                if (!(foilMarketPrice >= targetPrice * 0.75f) ||
                    !(foilMarketPrice < targetPrice * 1.5f))
                {
                    continue; // Ignore card if the value is not in the boundaries
                }

                CardData cardData = CPlayerData.GetCardData(i, expansion, true);
                if (!cardData.IsEqual(targetCard))
                {
                    suitableCards.Add(cardData);
                }
            }
        }

        // Check graded cards from this expansion using market price
        for (var i = 0; i < CPlayerData.m_GradedCardInventoryList.Count; i++)
        {
            CompactCardDataAmount compactCardData = CPlayerData.m_GradedCardInventoryList[i];
            // The graded inventory spans every expansion, so entries from other expansions are
            // skipped.
            if (compactCardData.expansionType != expansion)
            {
                continue;
            }

            // Calculate fair market value for this graded card
            float gradedMarketPrice = CPlayerData.GetCardMarketPrice(compactCardData.cardSaveIndex, compactCardData.expansionType, compactCardData.isDestiny, compactCardData.amount);

            if (!(gradedMarketPrice >= targetPrice * 0.75f) ||
                !(gradedMarketPrice < targetPrice * 1.5f))
            {
                continue; // Ignore card if the value is not in the boundaries
            }

            CardData gradedCard = CPlayerData.GetGradedCardData(compactCardData);
            if (!gradedCard.IsEqual(targetCard))
            {
                suitableCards.Add(gradedCard);
            }
        }

        // Return random selection from found quality matches
        return suitableCards.Count > 0
            ? suitableCards[Random.Range(0, suitableCards.Count)]
            : null;
    }

    /// <summary>
    ///     Calculates the weighting percentage for expansions based on progression.
    ///     Weights are combined with base game card trading progression.
    /// </summary>
    private Dictionary<ECardExpansionType, float> CalculateExpansionWeights()
    {
        // With the base game included, Tetramon always gets weight 48, so the fallback result is
        // never empty.
        Dictionary<ECardExpansionType, float> result = CalculateExpansionWeights(EplRuntimeData.Config.ExcludeBaseGameCardsFromTrade);

        // Fallback: if no expansions are available (exclusion enabled and no modded cards are collected),
        // enable base game card trading as a fallback option
        if (result.Count == 0)
        {
            ModLogger.Debug("No unlocked EPL expansions available for trading, falling back to base game expansions");
            result = CalculateExpansionWeights(excludeBaseGame: false);
        }

        return result;
    }

    private Dictionary<ECardExpansionType, float> CalculateExpansionWeights(bool excludeBaseGame)
    {
        var weights = new Dictionary<ECardExpansionType, float>();

        // Handle base game expansions (not registered as mods typically)
        if (!excludeBaseGame)
        {
            weights[ECardExpansionType.Tetramon] = 48f; // Always unlocked
            // Destiny unlocks at the level required for DestinyBasicCardPack.
            weights[ECardExpansionType.Destiny] = CalculateExpansionWeight(ECardExpansionType.Destiny, InventoryBase.GetUnlockItemLevelRequired(EItemType.DestinyBasicCardPack));
            weights[ECardExpansionType.FloorExpansion] = CalculateExpansionWeight(ECardExpansionType.FloorExpansion, InventoryBase.GetUnlockItemLevelRequired(EItemType.FloorExpansion));
        }

        // Handle modded expansions using ModCardExpansionData
        foreach (KeyValuePair<ECardExpansionType, ModCardExpansionData> kvp in EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData)
        {
            ECardExpansionType expansionType = kvp.Key;
            ModCardExpansionData modData = kvp.Value;

            // Modded expansions scale from 15 to 48 starting at their TradeUnlockLevel.
            weights[expansionType] = CalculateExpansionWeight(expansionType, modData.TradeUnlockLevel);
        }

        // Ghost expansion is weighted relative to the existing weights
        if (!excludeBaseGame)
        {
            // Ghost is computed last because its ceiling is a share of every weight set above,
            // modded ones included. For example, three base expansions at 48 and no mods sum to
            // 144. Then 144 × 0.04 / 0.96 = 6, so Ghost at full progress is 6 of 150, which is 4%.
            // At its unlock level it starts at weight 1.
            weights[ECardExpansionType.Ghost] = CalculateDynamicExpansionWeight(ECardExpansionType.Ghost, InventoryBase.GetUnlockItemLevelRequired(EItemType.RareCardPack), 0.04f, weights);
        }

        // Remove expansions with zero or negative weights (not unlocked)
        foreach (ECardExpansionType expansion in weights.Where(kvp => kvp.Value <= 0)
                                                        .Select(kvp => kvp.Key)
                                                        .ToList())
        {
            // ToList snapshots the keys first, because removing from a Dictionary while
            // enumerating it throws. Locked expansions return 0 and are dropped here.
            weights.Remove(expansion);
        }

        return weights;
    }

    /// <summary>
    ///     Calculates weighting percentage for an expansion based on player progression
    /// </summary>
    /// <param name="expansionType">The expansion type to calculate for</param>
    /// <param name="unlockLevel">The level required to unlock this expansion</param>
    /// <param name="minWeight">Minimum weight percentage when unlocked</param>
    /// <param name="maxWeight">Maximum weight percentage at max level</param>
    /// <returns>Weighting percentage (0 if locked, minWeight to maxWeight if unlocked)</returns>
    private float CalculateExpansionWeight(ECardExpansionType expansionType, int unlockLevel, int minWeight = 15, int maxWeight = 48)
    {
        // Check if locked
        if (CPlayerData.m_ShopLevel < unlockLevel)
        {
            return 0f;
        }

        // After shop level 50, give max weight for all unlocked expansions
        if (CPlayerData.m_ShopLevel >= 50)
        {
            // This runs before the division, so any level reaching it has unlockLevel <= shop
            // level < 50, and levelRange is at least 1.
            return maxWeight;
        }

        // Calculate progressive weight: lerp from minWeight at unlock level to maxWeight at level 50
        // Level range for progressive weighting: unlockLevel to 50
        int levelRange = 50 - unlockLevel;
        int currentLevelProgress = CPlayerData.m_ShopLevel - unlockLevel;

        // ReSharper disable once PossibleLossOfFraction
        var progressRatio = (float)currentLevelProgress / levelRange;
        int weightRange = maxWeight - minWeight;
        // For example, unlock level 10 and shop level 30 give a ratio of 20 / 40 = 0.5, so the
        // weight is 15 + 33 × 0.5 = 31.5.
        return minWeight + weightRange * progressRatio;
    }

    /// <summary>
    ///     Calculates weighting percentage for expansions that require percentage-based weighting
    ///     based on final collection size (Ghost expansion style)
    /// </summary>
    /// <param name="expansionType">The expansion type to calculate for</param>
    /// <param name="unlockLevel">The level required to unlock this expansion</param>
    /// <param name="targetPercentage">Target percentage when fully progressed (0.04 = 4%)</param>
    /// <param name="allWeights">Current weights dictionary to calculate relative to</param>
    /// <returns>Weighting percentage calculated to yield the target percentage at end progression</returns>
    private float CalculateDynamicExpansionWeight(ECardExpansionType expansionType, int unlockLevel, float targetPercentage, Dictionary<ECardExpansionType, float> allWeights)
    {
        // Check if locked
        if (CPlayerData.m_ShopLevel < unlockLevel)
        {
            return 0f;
        }

        // Calculate what the final total would be when this expansion is at full weight
        int maxWeight = Mathf.RoundToInt(allWeights.Values.Sum() * targetPercentage / (1.0f - targetPercentage));

        // Calculate progressive weight toward the maximum possible based on the target percentage
        return CalculateExpansionWeight(expansionType, unlockLevel, 1, maxWeight);
    }
}
