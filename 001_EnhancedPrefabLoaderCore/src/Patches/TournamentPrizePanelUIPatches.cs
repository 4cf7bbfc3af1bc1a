/*
 * Transpiles the tournament prize panel in two places. Prize item icons are routed through
 * ImageExtensions.SetSprite with the item data and item type. Card monster data comes from the
 * card expansion library instead of InventoryBase.GetMonsterData. Each rewrite matches a short IL
 * pattern and leaves its method unchanged when the pattern is missing.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(TournamentPrizePanelUI))]
    class TournamentPrizePanelUIPatches
    {
        [HarmonyPatch(nameof(TournamentPrizePanelUI.InitItem))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InitItemTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            var imageFieldInfo = AccessTools.Field(typeof(TournamentPrizePanelUI), "m_ItemImage");
            var setSpriteMethodInfo = AccessTools.Method(typeof(UnityEngine.UI.Image), "set_" + nameof(UnityEngine.UI.Image.sprite));
            var itemSetSpriteMethodInfo = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(UnityEngine.UI.Image), typeof(ItemData), typeof(EItemType)]);

            // Pattern: load m_ItemImage, local 0, any field of it, then the sprite setter; the
            // field operand is left unconstrained.
            var matcher = new CodeMatcher(codeInstructions)
              .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, imageFieldInfo),
                new CodeMatch(OpCodes.Ldloc_0),
                new CodeMatch(OpCodes.Ldfld),
                new CodeMatch(OpCodes.Callvirt, setSpriteMethodInfo)
              );
            if (matcher.IsValid)
            {
                // Advance(2) reaches the unconstrained field load. Removing it and the setter
                // leaves the image and local 0 on the stack, so local 0 must hold the ItemData
                // that the overload takes.
                matcher.Advance(2)
                  .RemoveInstructions(2)
                  .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldarg_1), // Load the item type argument
                    new CodeInstruction(OpCodes.Call, itemSetSpriteMethodInfo));
            }

            return matcher.InstructionEnumeration();
        }

        [HarmonyPatch(nameof(TournamentPrizePanelUI.InitCard))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InitCardTranspiler(IEnumerable<CodeInstruction> codeInstructions, ILGenerator il)
        {
            var getMonsterDataInfo = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
            var monsterTypeFieldInfo = AccessTools.Field(typeof(CardData), "monsterType");
            var getAssetsInfo = AccessTools.PropertyGetter(typeof(EplRuntimeData), "Assets");
            var getCardExpansionLibraryInfo = AccessTools.PropertyGetter(typeof(EplAssets), "CardExpansionLibrary");
            var cardGetMonsterDataInfo = AccessTools.Method(typeof(CardExpansionLibrary), nameof(CardExpansionLibrary.GetMonsterData), [typeof(CardData)]);
            // This fresh local parks the card while the library instance is pushed ahead of it.
            var tempCardDataLocalInfo = il.DeclareLocal(typeof(CardData));

            // Pattern: first parameter (the card), its monsterType field, then the static
            // GetMonsterData call.
            var matcher = new CodeMatcher(codeInstructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Ldarg_1),
                    new CodeMatch(OpCodes.Ldfld, monsterTypeFieldInfo),
                    new CodeMatch(OpCodes.Call, getMonsterDataInfo)
                );

            if (matcher.IsValid)
            {
                // Advance(1) keeps Ldarg_1, so the card is on the stack, and drops the field load
                // and static call. The card is stored, the library is fetched via
                // EplRuntimeData.Assets.CardExpansionLibrary, the card is reloaded, and the
                // instance method is called, so its result sits where the original return value
                // did.
                matcher.Advance(1)
                    .RemoveInstructions(2)
                    .InsertAndAdvance(
                        new CodeInstruction(OpCodes.Stloc_S, tempCardDataLocalInfo),
                        new CodeInstruction(OpCodes.Call, getAssetsInfo),
                        new CodeInstruction(OpCodes.Callvirt, getCardExpansionLibraryInfo),
                        new CodeInstruction(OpCodes.Ldloc_S, tempCardDataLocalInfo),
                        new CodeInstruction(OpCodes.Callvirt, cardGetMonsterDataInfo));
            }

            return matcher.InstructionEnumeration();
        }
    }
}
