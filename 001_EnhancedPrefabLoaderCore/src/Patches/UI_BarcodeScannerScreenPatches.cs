/*
 * Rewrites the sprite assignment on m_ItemImage in UpdateScannerUI into a call to
 * ImageExtensions.SetSprite with the image, the item and its item type, so the helper chooses the
 * sprite instead of a field read from local 0.
 */
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(UI_BarcodeScannerScreen))]
internal class UI_BarcodeScannerScreenPatches
{
    [HarmonyPatch(nameof(UI_BarcodeScannerScreen.UpdateScannerUI))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> UpdateScannerUITranspiler(IEnumerable<CodeInstruction> codeInstructions)
    {
        var m_ItemImageField = AccessTools.Field(typeof(UI_BarcodeScannerScreen), nameof(UI_BarcodeScannerScreen.m_ItemImage));
        var set_SpriteMethod = AccessTools.Method(typeof(Image), "set_sprite");
        var itemSetSpriteMethod = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(Image), typeof(ItemData), typeof(EItemType)]);


        var codeMatcher = new CodeMatcher(codeInstructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, m_ItemImageField),
                new CodeMatch(OpCodes.Ldloc_0),
                new CodeMatch(OpCodes.Ldfld),
                new CodeMatch(OpCodes.Callvirt, set_SpriteMethod)
            );


        if (codeMatcher.IsValid)
        {
            // From the match start, Advance(2) lands on the unspecified ldfld; removing it and
            // set_sprite leaves the image and local 0 on the stack, then argument 1 is pushed.
            // Those must be the ItemData and EItemType SetSprite takes. Without a match the IL is
            // returned unchanged.
            codeMatcher
                .Advance(2)
                .RemoveInstructions(2)
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldarg_1),
                    new CodeInstruction(OpCodes.Call, itemSetSpriteMethod)
                );
        }

        return codeMatcher.InstructionEnumeration();
    }
}
