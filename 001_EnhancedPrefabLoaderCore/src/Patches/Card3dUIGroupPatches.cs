/*
 * A postfix on card grade evaluation rewrites the grade label for cards whose expansion the mod's
 * library knows.
 */
using HarmonyLib;
using EnhancedPrefabLoader.Core.Models;
using EnhancedPrefabLoader.Core.Models.Runtime;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(Card3dUIGroup))]
    internal class Card3dUIGroupPatches
    {
        [HarmonyPatch(nameof(Card3dUIGroup.EvaluateCardGrade))]
        [HarmonyPostfix]
        private static void EvaluateCardGradePostfix(Card3dUIGroup __instance, CardData cardData)
        {
            // Only expansions found in CardExpansionData are relabelled, as the mod's expansion
            // name, a space, and the full card type name. Other expansions keep the text the
            // original method set.
            if (EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType,
                    out var modData))
            {
                __instance.m_GradeExpansionRarityText.text =
                    modData.Name + " " + CPlayerData.GetFullCardTypeName(cardData, false);
            }
        }
    }
}
