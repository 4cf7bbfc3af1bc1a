/*
 * Takes over card market price movement for expansions held in the loader's card expansion
 * library. A transpiler appends a call to UpdateCustomExpansions at the end of
 * EvaluatePriceChange, which sends one increase and one decrease through UpdateCardMarketPrice for
 * each library expansion. The prefix on that method then moves the prices of library expansions
 * itself and leaves game expansions to the original. After the game's own run, price crash
 * evaluation is also extended to every library expansion.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(PriceChangeManager))]
    internal class PriceChangeManagerPatches
    {
        #region Methods

        [HarmonyPatch(nameof(PriceChangeManager.UpdateCardMarketPrice))]
        [HarmonyPrefix]
        private static bool UpdateCardMarketPricePrefix(PriceChangeManager __instance, ECardExpansionType expansionType, EPriceChangeType priceChangeType, bool isIncrease)
        {
            if(!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out var expansionData))
            {
                return true;
            }

            // With random foils a card has two save slots, even for normal and odd for foil, and
            // each moves on its own.
            var cardSlots = expansionData.Cards.Values.Select(card => (card, saveIndex: CPlayerData.GetCardSaveIndex(card.ToCardData())));
            if (expansionData.HasRandomFoils)
                cardSlots = cardSlots.SelectMany(slot => new[] { (slot.card, slot.saveIndex & ~1), (slot.card, slot.saveIndex | 1) });

            foreach(var (card, saveIndex) in cardSlots)
            {
                float percentChange;

                // With random foils, the slot parity decides the foil and normal change types
                // rather than the card's IsFoil flag. Any change type not listed matches nothing.
                var condition = priceChangeType switch
                {
                    EPriceChangeType.PUNCHOUT => expansionData.HasRandomFoils ? (saveIndex & 1) == 1 : card.IsFoil,
                    EPriceChangeType.NORMAL => expansionData.HasRandomFoils ? (saveIndex & 1) == 0 : !card.IsFoil,
                    EPriceChangeType.RUBY => card.BorderType == ECardBorderType.RUBY,
                    EPriceChangeType.PORTAL => card.BorderType == ECardBorderType.PORTAL,
                    EPriceChangeType.BRILLIANT => card.BorderType == ECardBorderType.BRILLIANT,
                    EPriceChangeType.MYTHIC => card.BorderType == ECardBorderType.MYTHIC,
                    EPriceChangeType.ADVENTURE => card.BorderType == ECardBorderType.ADVENTURE,
                    EPriceChangeType.PYRO => card.MonsterData.ElementIndex == EElementIndex.PYRO,
                    EPriceChangeType.HYDRO => card.MonsterData.ElementIndex == EElementIndex.HYDRO,
                    EPriceChangeType.NATURAL => card.MonsterData.ElementIndex == EElementIndex.NATURAL,
                    EPriceChangeType.ELECTRIC => card.MonsterData.ElementIndex == EElementIndex.ELECTRIC,
                    _ => false,
                };

                // The random amount is drawn for every slot, even when the condition fails,
                // because the secondary drift below reuses it.
                percentChange = UnityEngine.Random.Range(__instance.m_PriceChangeMin, __instance.m_PriceChangeMax);

                if (condition)
                {
                    percentChange = isIncrease ? percentChange : -percentChange;
                    CPlayerData.AddCardPricePercentChange(saveIndex, expansionType, false, percentChange);
                }

                // Integer Random.Range excludes its upper bound, so chance runs from 0 to 99 and
                // the drift happens on 40 of the 100 values. Even values flip the sign. The drift
                // builds on percentChange after any negation above: a 5 percent decrease already
                // applied as -5, followed by a chance of 12, adds +2.
                var chance = UnityEngine.Random.Range(0, 100);

                if (chance < 40)
                {
                    if ((chance & 1) == 0)
                    {
                        percentChange = -percentChange;
                    }

                    CPlayerData.AddCardPricePercentChange(saveIndex, expansionType, false, percentChange / 2.5f);
                }
            }

            // Library expansions never reach the game's own update.
            return false;
        }

        [HarmonyPatch(nameof(PriceChangeManager.EvaluatePriceCrash))]
        [HarmonyPostfix]
        private static void EvaluatePriceCrashPostfix(PriceChangeManager __instance)
        {
            foreach(var expansionType in EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.Keys)
            {
                __instance.EvaluateCardPriceCrash(expansionType);
            }
        }

        [HarmonyPatch(nameof(PriceChangeManager.EvaluatePriceChange))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> EvaluatePriceChangeTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            var updateMethod = AccessTools.Method(typeof(PriceChangeManagerPatches), nameof(UpdateCustomExpansions));
            var matcher = new CodeMatcher(instructions);

            // The new call is inserted before the last Ret, so it runs after the rest of the
            // method. An earlier Ret on another path would return without reaching it.
            matcher.End().MatchBack(false, new CodeMatch(OpCodes.Ret));

            if (matcher.IsValid)
            {
                // Pushes this and locals 1 and 2 as the priceChangeManager, positive and negative
                // arguments of UpdateCustomExpansions.
                matcher.Insert(
                    new CodeInstruction(OpCodes.Ldarg_0),
                    new CodeInstruction(OpCodes.Ldloc_1),
                    new CodeInstruction(OpCodes.Ldloc_2),
                    new CodeInstruction(OpCodes.Call, updateMethod)
                );
            }
            else
            {
                ModLogger.Error(
                    "[PriceChangeManagerPatches.EvaluatePriceChangeTranspiler]: Failed to find final Ret anchor, EPL expansions will not receive price changes"
                );
            }

            return matcher.InstructionEnumeration();
        }

        private static void UpdateCustomExpansions(PriceChangeManager priceChangeManager, EPriceChangeType positive, EPriceChangeType negative)
        {
            foreach(var expansionType in EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.Keys)
            {
                // These calls go through the patched UpdateCardMarketPrice, so the prefix above
                // does the work for each library expansion.
                priceChangeManager.UpdateCardMarketPrice(expansionType, positive, true);
                priceChangeManager.UpdateCardMarketPrice(expansionType, negative, false);
            }
        }

        #endregion Methods
    }
}
