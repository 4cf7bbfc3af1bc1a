/*
 * Harmony patches on the bulk donation box quick-fill screen send card data and rarity selection
 * through the mod's runtime services. A transpiler swaps the first InventoryBase.GetMonsterData
 * call in RunBundleCardBulkFunction for CardExpansionLibrary.GetMonsterData. Two postfixes run
 * after the original handlers: one opens the mod's rarity select service for the current
 * expansion, and the other re-runs the rarity-limit handler whenever the expansion changes.
 */
using System.Collections.Generic;
using HarmonyLib;
using System.Reflection;
using System.Reflection.Emit;
using EnhancedPrefabLoader.Core.Models;
using TMPro;
using EnhancedPrefabLoader.Core.Models.Runtime;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(BulkDonationBoxQuickFillScreen))]
    internal class BulkDonationBoxQuickFillScreenPatches
    {
        [HarmonyPatch(nameof(BulkDonationBoxQuickFillScreen.RunBundleCardBulkFunction))]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> RunBundleCardBulkFunctionTranspiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            MethodInfo getMonsterDataMethod = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
            MethodInfo eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
            MethodInfo cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(EnhancedPrefabLoader.Core.Assets.EplAssets), nameof(EnhancedPrefabLoader.Core.Assets.EplAssets.CardExpansionLibrary));
            MethodInfo myGetMonsterData = AccessTools.Method(typeof(EnhancedPrefabLoader.Core.Assets.CardExpansionLibrary), nameof(EnhancedPrefabLoader.Core.Assets.CardExpansionLibrary.GetMonsterData), new[] { typeof(ECardExpansionType), typeof(EMonsterType) });
            // A new local holds the monster type taken off the stack. The replacement is an
            // instance call, so the library instance has to be pushed beneath its arguments, and
            // the value already on the stack must be set aside first.
            LocalBuilder monsterType = il.DeclareLocal(typeof(EMonsterType));

            CodeMatcher matcher = new CodeMatcher(instructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Call, getMonsterDataMethod));
            // When no call matches, the instructions are returned unchanged.
            if (matcher.IsValid)
            {
                // These instructions go in before the matched call. They store the monster type,
                // push the library instance, pass local slot 1 of the original method as the
                // expansion type, then push the stored monster type. InsertAndAdvance leaves the
                // cursor on the original call, which RemoveInstruction then deletes, so only the
                // first match is replaced.
                matcher.InsertAndAdvance(
                        new CodeInstruction(OpCodes.Stloc_S, monsterType),
                        new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                        new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                        new CodeInstruction(OpCodes.Ldloc_1),
                        new CodeInstruction(OpCodes.Ldloc_S, monsterType),
                        new CodeInstruction(OpCodes.Callvirt, myGetMonsterData)
                        )
                    .RemoveInstruction();
            }

            return matcher.InstructionEnumeration();
        }

        [HarmonyPatch(nameof(BulkDonationBoxQuickFillScreen.OnPressChangeRarityButton))]
        [HarmonyPostfix]
        static void OnPressChangeRarityButtonPostfix(BulkDonationBoxQuickFillScreen __instance)
        {
            // Runs after the original handler and passes the screen's current expansion to the
            // service.
            EplRuntimeData.Services.CardRaritySelectService.OpenScreen(__instance.m_CurrentCardExpansionType);
        }

        [HarmonyPatch(nameof(BulkDonationBoxQuickFillScreen.OnCardExpansionUpdated))]
        [HarmonyPostfix]
        static void OnCardExpansionUpdatedPostfix(BulkDonationBoxQuickFillScreen __instance,
            CEventPlayer_OnCardExpansionSelectScreenUpdated evt)
        {
            // Re-runs the screen's rarity-limit handler with an event built from -1 after each
            // expansion change.
            __instance.OnRarityLimitUpdated(new CEventPlayer_OnCardRaritySelectScreenUpdated(-1));
        }
    }
}
