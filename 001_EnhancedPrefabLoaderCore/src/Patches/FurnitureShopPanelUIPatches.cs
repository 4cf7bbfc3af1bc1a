using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the furniture shop panel UI in the game.
/// </summary>
[HarmonyPatch(typeof(FurnitureShopPanelUI))]
internal class FurnitureShopPanelUIPatches
{
    /// <summary>
    /// Transpiler to set spawn item icon sprites from the loader instead.
    /// </summary>
    /// <param name="codeInstructions">The original IL instruction sequence.</param>
    /// <returns>The transpiled IL instruction sequence.</returns>
    [HarmonyPatch(nameof(FurnitureShopPanelUI.Init)), HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> InitTranspiler(IEnumerable<CodeInstruction> codeInstructions)
    {
        var mImageField = AccessTools.Field(typeof(FurnitureShopPanelUI), nameof(FurnitureShopPanelUI.m_Image));
        var iconField = AccessTools.Field(typeof(FurniturePurchaseData), nameof(FurniturePurchaseData.icon));

        var originalSetSpriteMethod = AccessTools.Method(typeof(Image), "set_sprite");
        // The overload is chosen by the parameter types Image and FurniturePurchaseData, which
        // matches the stack left after the rewrite.
        var newSetSpriteMethod = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(Image), typeof(FurniturePurchaseData)]);

        // Local 0 must be the FurniturePurchaseData whose icon is assigned to this.m_Image.
        CodeMatcher codeMatcher = new CodeMatcher(codeInstructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, mImageField),
                new CodeMatch(OpCodes.Ldloc_0),
                new CodeMatch(OpCodes.Ldfld, iconField),
                new CodeMatch(OpCodes.Callvirt, originalSetSpriteMethod)
            );

        if (codeMatcher.IsValid)
        {
            // The icon field load and set_sprite are removed, so the extension decides the sprite
            // from the whole purchase data. If there is no match, nothing changes and nothing is
            // logged.
            codeMatcher.Advance(2)
                .RemoveInstructions(2)
                .InsertAndAdvance(new CodeInstruction(OpCodes.Call, newSetSpriteMethod));
        }

        return codeMatcher.InstructionEnumeration();
    }
}
