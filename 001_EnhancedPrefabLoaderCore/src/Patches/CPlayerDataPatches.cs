/*
 * Sends CPlayerData card-collection, pricing and save-index queries to loader-managed data for
 * card expansions the loader knows, and leaves other expansions to the game. Most prefixes look
 * the expansion up in SaveDataManager or CardExpansionLibrary. On a hit they fill __result or the
 * loader's per-expansion lists and return false, so the original is skipped; on a miss they return
 * true. Many patches get their index from CPlayerData.GetCardSaveIndex, which is itself patched
 * here, so indexes into CardCountList, the price lists and CardMarketPriceList follow
 * GetCardSaveIndexPrefix's layout. Two more prefixes replace border-type and save-index lookups
 * for base-game expansions when their config switches are on. Two postfixes fold loader data into
 * the market history and the collected total.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Core.Models.SaveData;
using HarmonyLib;
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static CPlayerData;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CPlayerData))]
class CPlayerDataPatches
{
    /// <summary>
    /// Cached map from monster type to its position in one shown-monster list, so save-index
    /// lookups avoid scanning the list. SourceCount is the list length the map was built from. Its
    /// -1 start means a new entry always builds once, even for an empty list, since 0 differs from
    /// -1.
    /// </summary>
    private sealed class ShownMonsterIndexLookup
    {
        public Dictionary<EMonsterType, int> IndexByType = new();
        public int SourceCount = -1;
    }

    /// <summary>
    /// Keyed by list instance, not contents. The table does not keep the lists alive, so an entry
    /// goes away with the list it describes.
    /// </summary>
    private static readonly ConditionalWeakTable<List<EMonsterType>, ShownMonsterIndexLookup> shownMonsterIndexLookups = new();
    /// <summary>
    /// Border order that GetCardBorderTypeBaseGamePrefix indexes into. The Ghost expansion uses
    /// ghostBorderTypes instead, which holds FullArt only.
    /// </summary>
    private static readonly ECardBorderType[] standardBorderTypes =
    [
        ECardBorderType.Base,
        ECardBorderType.FirstEdition,
        ECardBorderType.Silver,
        ECardBorderType.Gold,
        ECardBorderType.EX,
        ECardBorderType.FullArt
    ];
    private static readonly ECardBorderType[] ghostBorderTypes = [ECardBorderType.FullArt];

    [HarmonyPatch(nameof(GetCardCollectedList))]
    [HarmonyPrefix]
    private static bool GetCardCollectedListPrefix(
        ECardExpansionType expansionType,
        bool isDimension,
        ref List<int> __result)
    {
        // Returning true on a miss lets the game handle expansions without loader save data.
        // Returning false after setting __result skips the original; the prefixes below follow
        // this pattern.
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        // The caller gets the save data's own list, not a copy, so any change the caller makes
        // lands in the loader's save data.
        __result = saveData.CardCountList;
        return false;
    }

    [HarmonyPatch(nameof(GetIsCardCollectedList))]
    [HarmonyPrefix]
    private static bool GetIsCardCollectedListPrefix(
        ECardExpansionType expansionType,
        bool isDimension,
        ref List<bool> __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        __result = saveData.IsCardCollectedList;
        return false;
    }

    [HarmonyPatch(nameof(GetCardMarketPrice), [typeof(int), typeof(ECardExpansionType), typeof(bool), typeof(int)])]
    [HarmonyPrefix]
    private static bool GetCardMarketPricePrefix(
        int index,
        ECardExpansionType expansionType,
        bool isDestiny,
        int cardGrade,
        ref float __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        // The price comes from the MarketPrice entry at the same index, with the index and grade
        // passed on to GetMarketPrice.
        __result = saveData.CardMarketPriceList[index].GetMarketPrice(index, cardGrade);
        return false;
    }

    [HarmonyPatch(nameof(GetCardMarketPrice), [typeof(CardData)])]
    [HarmonyPrefix]
    private static bool GetCardMarketPricePrefix(CardData cardData, ref float __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(cardData.expansionType, out CardExpansionSaveData saveData)) return true;

        // The index comes from the patched GetCardSaveIndex, so it follows the loader's layout for
        // this expansion.
        int index = CPlayerData.GetCardSaveIndex(cardData);
        __result = saveData.CardMarketPriceList[index].GetMarketPrice(index, cardData.cardGrade);
        return false;
    }

    [HarmonyPatch(nameof(GetCardAmountPerMonsterType))]
    [HarmonyPrefix]
    private static bool GetCardAmountPerMonsterTypePrefix(
        ECardExpansionType expansionType,
        bool includeFoilCount,
        ref int __result)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData cardExpansionData)) return true;

        // A loader expansion with random foils stores two save slots per monster, plain then foil.
        // So the count is 2 only when foils are asked for and enabled; otherwise it is 1.
        __result = cardExpansionData.HasRandomFoils && includeFoilCount ? 2 : 1;
        return false;
    }

    [HarmonyPatch(nameof(GetCardBorderType))]
    [HarmonyPrefix]
    private static bool GetCardBorderTypePrefix(
        int borderTypeIndex,
        ECardExpansionType expansionType,
        ref ECardBorderType __result)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(expansionType)) return true;

        // For loader expansions the index is cast straight to the enum, with no wrap by card
        // count.
        __result = (ECardBorderType)borderTypeIndex;
        return false;
    }

    [HarmonyPatch(nameof(GetCardBorderType))]
    [HarmonyPrefix]
    private static bool GetCardBorderTypeBaseGamePrefix(
        int borderTypeIndex,
        ECardExpansionType expansionType,
        ref ECardBorderType __result)
    {
        // Runs only for expansions outside the loader library and only with
        // OptimizeCardBorderTypeLookups on, so it never overlaps the prefix above. The index wraps
        // by the per-monster count, which must not exceed the chosen array's length. With a count
        // of 6, index 8 gives 8 % 6 = 2, Silver.
        if (!EplRuntimeData.Config.OptimizeCardBorderTypeLookups
            || EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(expansionType)) return true;

        ECardBorderType[] borderTypes = expansionType == ECardExpansionType.Ghost
            ? ghostBorderTypes
            : standardBorderTypes;
        __result = borderTypes[borderTypeIndex % GetCardAmountPerMonsterType(expansionType, false)];
        return false;
    }

    [HarmonyPatch(nameof(GetCardSaveIndex))]
    [HarmonyPrefix]
    private static bool GetCardSaveIndexPrefix(CardData cardData, ref int __result)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType, out ModCardExpansionData cardExpansionData)) return true;

        // A loader save index is the monster's position from MonsterTypeIndexLookup, doubled and
        // plus one for foil when random foils are on. Position 3 gives 3 without foils, or 6 plain
        // and 7 foil with them. A monster missing from the lookup gives -1, or -2 and -1 under
        // foils.
        __result = cardExpansionData.MonsterTypeIndexLookup.TryGetValue(cardData.monsterType, out int monsterIndex)
            ? monsterIndex
            : -1;

        if (cardExpansionData.HasRandomFoils) __result = __result * 2 + (cardData.isFoil ? 1 : 0);

        return false;
    }

    [HarmonyPatch(nameof(GetCardSaveIndex))]
    [HarmonyPrefix]
    private static bool GetCardSaveIndexBaseGamePrefix(CardData cardData, ref int __result)
    {
        // Runs only for expansions outside the loader library and only with
        // OptimizeCardSaveIndexLookups on. The index is the monster's position in the shown list,
        // times the per-monster count with foils, plus the border value, plus the no-foil count
        // for a foil card.
        if (!EplRuntimeData.Config.OptimizeCardSaveIndexLookups
            || EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType)) return true;

        List<EMonsterType> shownMonsterList = InventoryBase.GetShownMonsterList(cardData.expansionType);
        ShownMonsterIndexLookup lookup = shownMonsterIndexLookups.GetOrCreateValue(shownMonsterList);
        // The map is rebuilt only when the list length differs from the one it was built at.
        // TryAdd keeps the first position when a monster appears twice.
        if (lookup.SourceCount != shownMonsterList.Count)
        {
            lookup.IndexByType.Clear();
            for (int i = 0; i < shownMonsterList.Count; i++)
            {
                lookup.IndexByType.TryAdd(shownMonsterList[i], i);
            }
            lookup.SourceCount = shownMonsterList.Count;
        }

        // Worked example, if the counts are 12 with foils and 6 without: position 2, border value
        // 3, foil gives 2 * 12 + 3 + 6 = 33. A monster not in the list starts from 0 before the
        // foil offset.
        __result = lookup.IndexByType.TryGetValue(cardData.monsterType, out int monsterIndex)
            ? monsterIndex * GetCardAmountPerMonsterType(cardData.expansionType, true) + (int)cardData.borderType
            : 0;

        if (cardData.isFoil) __result += GetCardAmountPerMonsterType(cardData.expansionType, false);

        return false;
    }

    [HarmonyPatch(nameof(GetCardPrice))]
    [HarmonyPrefix]
    private static bool GetCardPricePrefix(CardData cardData, ref float __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(cardData.expansionType, out CardExpansionSaveData saveData)) return true;

        int index = CPlayerData.GetCardSaveIndex(cardData);
        // A grade above the stored graded-price count falls back to the original. Grade 0 or below
        // reads CardPriceList, and grade g reads GradedCardPriceList entry g - 1.
        if (cardData.cardGrade > saveData.GradedCardPriceList[index].Count) return true;

        double rawPrice = cardData.cardGrade > 0
            ? saveData.GradedCardPriceList[index][cardData.cardGrade - 1]
            : saveData.CardPriceList[index];
        // Rounds to 3 decimals when the currency conversion rate exceeds 1, else to 2, with halves
        // away from zero. For example, 0.125 becomes 0.13 at two decimals.
        rawPrice = GameInstance.GetCurrencyConversionRate() > 1f
            ? Math.Round(rawPrice, 3, MidpointRounding.AwayFromZero)
            : Math.Round(rawPrice, 2, MidpointRounding.AwayFromZero);
        __result = (float)rawPrice;
        return false;
    }

    [HarmonyPatch(nameof(GetCardPriceUsingIndex))]
    [HarmonyPrefix]
    private static bool GetCardPriceUsingIndexPrefix(
        int index,
        ECardExpansionType expansionType,
        bool isDestiny,
        int cardGrade,
        ref float __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        // Same grade rule and rounding as GetCardPricePrefix, but with an index the caller
        // supplies.
        if (cardGrade > saveData.GradedCardPriceList[index].Count) return true;

        double rawPrice = cardGrade > 0
            ? saveData.GradedCardPriceList[index][cardGrade - 1]
            : saveData.CardPriceList[index];
        rawPrice = GameInstance.GetCurrencyConversionRate() > 1f
            ? Math.Round(rawPrice, 3, MidpointRounding.AwayFromZero)
            : Math.Round(rawPrice, 2, MidpointRounding.AwayFromZero);
        __result = (float)rawPrice;
        return false;
    }

    [HarmonyPatch(nameof(SetCardPrice))]
    [HarmonyPrefix]
    private static bool SetCardPricePrefix(CardData cardData, float priceSet)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(cardData.expansionType, out CardExpansionSaveData saveData)) return true;

        int index = CPlayerData.GetCardSaveIndex(cardData);
        // Same grade bound as the getters, so an out-of-range grade is written by the original.
        // The price-changed event is queued only after the loader's list is updated.
        if (cardData.cardGrade > saveData.GradedCardPriceList[index].Count) return true;

        if (cardData.cardGrade > 0) saveData.GradedCardPriceList[index][cardData.cardGrade - 1] = priceSet;
        else saveData.CardPriceList[index] = priceSet;
        CEventManager.QueueEvent(new CEventPlayer_CardPriceChanged(cardData, priceSet));
        return false;
    }

    [HarmonyPatch(nameof(SetCardGeneratedMarketPrice))]
    [HarmonyPrefix]
    private static bool SetCardGeneratedMarketPricePrefix(
        int cardIndex,
        ECardExpansionType expansionType,
        bool isDestiny,
        float price)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        saveData.CardMarketPriceList[cardIndex].generatedMarketPrice = price;
        return false;
    }

    [HarmonyPatch(nameof(AddCardPricePercentChange))]
    [HarmonyPrefix]
    private static bool AddCardPricePercentChangePrefix(
        int cardIndex,
        ECardExpansionType expansionType,
        bool isDestiny,
        float percentChange)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        // The stored percent change is increased, then held within -80 to 200. For example, 190 +
        // 25 = 215 stores 200.
        float newPriceChange = saveData.CardMarketPriceList[cardIndex].pricePercentChangeList += percentChange;
        if (newPriceChange < -80f) saveData.CardMarketPriceList[cardIndex].pricePercentChangeList = -80;
        if (newPriceChange > 200f) saveData.CardMarketPriceList[cardIndex].pricePercentChangeList = 200;
        return false;
    }

    [HarmonyPatch(nameof(GetCardPricePercentChange))]
    [HarmonyPrefix]
    private static bool GetCardPricePercentChangePrefix(
        int cardIndex,
        ECardExpansionType expansionType,
        bool isDestiny,
        ref float __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        __result = saveData.CardMarketPriceList[cardIndex].pricePercentChangeList;
        return false;
    }

    [HarmonyPatch(nameof(UpdatePastCardPricePercentChange))]
    [HarmonyPostfix]
    private static void UpdatePastCardPricePercentChangePostfix()
    {
        // Runs after the game's own update. Each loader card's current percent change is appended
        // to its history, and only the newest 30 entries are kept by dropping the oldest from the
        // front.
        foreach (ECardExpansionType expansionType in EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.Keys)
        {
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData))
            {
                foreach (MarketPrice marketPrice in saveData.CardMarketPriceList)
                {
                    marketPrice.pastPricePercentChangeList ??= [];
                    marketPrice.pastPricePercentChangeList.Add(marketPrice.pricePercentChangeList);
                    if (marketPrice.pastPricePercentChangeList.Count > 30) marketPrice.pastPricePercentChangeList.RemoveRange(0, marketPrice.pastPricePercentChangeList.Count - 30);
                }
            }
        }
    }

    [HarmonyPatch(nameof(GetPastCardPricePercentChange))]
    [HarmonyPrefix]
    private static bool GetPastCardPricePercentChangePrefix(
        int cardIndex,
        ECardExpansionType expansionType,
        bool isDestiny,
        ref List<float> __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        MarketPrice marketPrice = saveData.CardMarketPriceList[cardIndex];
        // A missing history is created and an empty one is seeded with the current percent, so the
        // caller always gets at least one point. The stored list itself is returned and trimmed to
        // 30, so the trim changes saved history too.
        marketPrice.pastPricePercentChangeList ??= [];
        if (marketPrice.pastPricePercentChangeList.Count == 0) marketPrice.pastPricePercentChangeList.Add(marketPrice.pricePercentChangeList);
        __result = marketPrice.pastPricePercentChangeList;
        if (__result.Count > 30) __result.RemoveRange(0, __result.Count - 30);
        return false;
    }

    [HarmonyPatch(nameof(GetCardMarketPriceCustomPercent))]
    [HarmonyPrefix]
    private static bool GetCardMarketPriceCustomPercentPrefix(
        int index,
        ECardExpansionType expansionType,
        bool isDestiny,
        float percent,
        int cardGrade,
        ref float __result)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        // Delegates to the MarketPrice entry, passing the custom percent, index and grade.
        __result = saveData.CardMarketPriceList[index].GetMarketPriceCustomPercent(percent, index, cardGrade);
        return false;
    }

    [HarmonyPatch(nameof(AddCard))]
    [HarmonyPrefix]
    private static bool AddCardPrefix(CardData cardData, int addAmount)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(cardData.expansionType, out CardExpansionSaveData saveData)) return true;

        int index = CPlayerData.GetCardSaveIndex(cardData);
        // A graded card adds one entry per call to the game's graded inventory, and addAmount is
        // not used. The entry's amount holds the grade, and gradedCardIndex is the 1-based
        // position the entry takes. An ungraded card adds to its count and is marked collected.
        if (cardData.cardGrade > 0)
        {
            m_GradedCardInventoryList.Add(new CompactCardDataAmount
            {
                cardSaveIndex = index,
                amount = cardData.cardGrade,
                expansionType = cardData.expansionType,
                isDestiny = cardData.isDestiny,
                gradedCardIndex = m_GradedCardInventoryList.Count + 1
            });
            return false;
        }
        saveData.CardCountList[index] += addAmount;
        saveData.IsCardCollectedList[index] = true;
        return false;
    }

    [HarmonyPatch(nameof(ReduceCard))]
    [HarmonyPrefix]
    private static bool ReduceCardPrefix(CardData cardData, int reduceAmount)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(cardData.expansionType, out CardExpansionSaveData saveData)) return true;

        int index = CPlayerData.GetCardSaveIndex(cardData);
        // Only the count changes; the collected flag stays set.
        saveData.CardCountList[index] -= reduceAmount;
        return false;
    }

    [HarmonyPatch(nameof(ReduceCardUsingIndex))]
    [HarmonyPrefix]
    private static bool ReduceCardUsingIndexPrefix(
        int index,
        ECardExpansionType expansionType,
        bool isDestiny,
        int reduceAmount)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData)) return true;

        saveData.CardCountList[index] -= reduceAmount;
        return false;
    }

    [HarmonyPatch(nameof(SetCard))]
    [HarmonyPrefix]
    private static bool SetCardPrefix(CardData cardData, int amount)
    {
        if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData(cardData.expansionType, out CardExpansionSaveData saveData)) return true;

        int index = CPlayerData.GetCardSaveIndex(cardData);
        // Overwrites the count without touching the collected flag.
        saveData.CardCountList[index] = amount;
        return false;
    }

    [HarmonyPatch(nameof(GetCardData))]
    [HarmonyPrefix]
    private static bool GetCardDataPrefix(
        int cardIndex,
        ECardExpansionType expansionType,
        bool isDestiny,
        ref CardData __result)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData cardExpansionData)) return true;

        // Reverses the save-index layout. Under random foils the index is halved to get the
        // position in SortedMonsterTypes, and its low bit marks foil, so 7 gives position 3, foil.
        int monsterTypeIndex = cardIndex;
        if (cardExpansionData.HasRandomFoils) monsterTypeIndex >>= 1;

        EMonsterType monsterType = cardExpansionData.SortedMonsterTypes[monsterTypeIndex];
        ModCardData card = cardExpansionData.Cards[monsterType];
        __result = card.ToCardData();
        if (cardExpansionData.HasRandomFoils) __result.isFoil = (cardIndex & 1) == 1;
        return false;
    }

    [HarmonyPatch(nameof(GetGradedCardData))]
    [HarmonyPrefix]
    private static bool GetGradedCardDataPrefix(
        CompactCardDataAmount compactCardData,
        ref CardData __result)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(compactCardData.expansionType, out ModCardExpansionData cardExpansionData)) return true;

        // Rebuilds the card from the save index stored by AddCardPrefix. The grade is read back
        // from amount, where AddCardPrefix put it, and foil comes from the index's low bit.
        EMonsterType monsterType = GetMonsterTypeFromCardSaveIndex(
            compactCardData.cardSaveIndex, compactCardData.expansionType);
        CardData cardData = cardExpansionData.Cards[monsterType].ToCardData();
        cardData.gradedCardIndex = compactCardData.gradedCardIndex;
        cardData.cardGrade = compactCardData.amount;
        if (cardExpansionData.HasRandomFoils) cardData.isFoil = (compactCardData.cardSaveIndex & 1) == 1;
        __result = cardData;
        return false;
    }

    [HarmonyPatch(nameof(GetTotalCardCollectedAmount))]
    [HarmonyPostfix]
    private static int GetTotalCardCollectedAmountPostfix(int __result)
    {
        // Pass-through postfix: the returned int replaces the game's total, adding every count
        // from loader expansions that have save data.
        int total = 0;
        foreach (ECardExpansionType expansionType in EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.Keys)
        {
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData(expansionType, out CardExpansionSaveData saveData))
            {
                foreach (int cardAmount in saveData.CardCountList)
                {
                    total += cardAmount;
                }
            }
        }
        return __result + total;
    }

    [HarmonyPatch(nameof(GetFullCardTypeName))]
    [HarmonyPrefix]
    private static bool GetFullCardTypeNamePrefix(CardData cardData, bool ignoreRarity, ref string __result)
    {
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType, out ModCardExpansionData cardExpansionData)) return true;

        // Rarity text is the last underscore-separated part of the rarity enum name, run through
        // Prettierize, and foil text is the "Foil" translation. Trim drops the joining space when
        // either part is empty, and when both are empty the result is an empty string.
        string rarity = ignoreRarity == false && cardExpansionData.Cards.TryGetValue(cardData.monsterType, out ModCardData card)
            ? card.MonsterData.Rarity.ToString().Split("_").Last().Prettierize()
            : string.Empty;
        string foil = cardData.isFoil ? LocalizationManager.GetTranslation("Foil") : string.Empty;
        __result = (rarity + " " + foil).Trim();
        return false;
    }
}
