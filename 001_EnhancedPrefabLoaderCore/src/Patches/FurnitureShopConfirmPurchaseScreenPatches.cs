using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the furniture shop confirm purchase screen in the game.
/// </summary>
[HarmonyPatch(typeof(FurnitureShopConfirmPurchaseScreen))]
internal class FurnitureShopConfirmPurchaseScreenPatches
{
    /// <summary>
    /// Transpiler to set spawn item icon sprites from the loader instead.
    /// </summary>
    /// <param name="codeInstructions">The original IL instruction sequence.</param>
    /// <returns>The transpiled IL instruction sequence.</returns>
    [HarmonyPatch(nameof(FurnitureShopConfirmPurchaseScreen.UpdateData)), HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> UpdateDataTranspiler(IEnumerable<CodeInstruction> codeInstructions)
    {
        var mImageField = AccessTools.Field(typeof(FurnitureShopConfirmPurchaseScreen), nameof(FurnitureShopConfirmPurchaseScreen.m_Image));
        var iconField = AccessTools.Field(typeof(FurniturePurchaseData), nameof(FurniturePurchaseData.icon));

        var originalSetSpriteMethod = AccessTools.Method(typeof(Image), "set_sprite");
        // The overload is picked by its parameters. The Image and FurniturePurchaseData must
        // already be on the stack in that order.
        var newSetSpriteMethod = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(Image), typeof(FurniturePurchaseData)]);

        // This matches this.m_Image followed by local 0 and its icon field. Local 0 must hold the
        // FurniturePurchaseData for the replacement to get the right argument.
        CodeMatcher codeMatcher = new CodeMatcher(codeInstructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, mImageField),
                new CodeMatch(OpCodes.Ldloc_0),
                new CodeMatch(OpCodes.Ldfld, iconField),
                new CodeMatch(OpCodes.Callvirt, originalSetSpriteMethod)
            );

        if (codeMatcher.IsValid)
        {
            // From the icon load, the icon load and the setter are removed. The extension call
            // then receives the image and the purchase data. If nothing matches, the IL is
            // returned unchanged without a log.
            codeMatcher.Advance(2)
                .RemoveInstructions(2)
                .InsertAndAdvance(new CodeInstruction(OpCodes.Call, newSetSpriteMethod));
        }

        return codeMatcher.InstructionEnumeration();
    }
}
