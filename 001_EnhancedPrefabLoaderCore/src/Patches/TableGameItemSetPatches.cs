/*
 * After a table game item set finishes either randomised or specific setup, applies the play table
 * service's table card materials, decoration materials and card flipping to it, in that order.
 * Both postfixes share one helper, so the two setup paths receive identical theming.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Core.Services.Internal;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(TableGameItemSet))]
    class TableGameItemSetPatches
    {
        [HarmonyPatch(nameof(TableGameItemSet.RandomizeSetup))]
        [HarmonyPostfix]
        private static void RandomizeSetupPostfix(TableGameItemSet __instance)
        {
            // As a postfix this runs after the game's setup completes, so the theming works on the
            // set's final configuration and is not overwritten by it.
            ApplyEplTheming(__instance);
        }

        [HarmonyPatch(nameof(TableGameItemSet.SpecificSetup))]
        [HarmonyPostfix]
        private static void SpecificSetupPostfix(TableGameItemSet __instance)
        {
            ApplyEplTheming(__instance);
        }

        /// <summary>
        /// Applies EPL visual theming to a fully configured TableGameItemSet.
        /// </summary>
        private static void ApplyEplTheming(TableGameItemSet itemSet)
        {
            // The three service calls run in this fixed order on the same set.
            PlayTableService playTableService = EplRuntimeData.Services.PlayTableService;
            playTableService.ApplyTableCardMaterials(itemSet);
            playTableService.ApplyDecorationMaterials(itemSet);
            playTableService.ApplyCardFlipping(itemSet);
        }
    }
}
