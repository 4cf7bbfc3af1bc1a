/*
 * Rewrites the IL of ShopDecoPanelUI.InitDecoObject so the panel icon is assigned through
 * ImageExtensions.SetSprite, using the purchase data and the deco object type. The original sets
 * the sprite straight from the data's icon field. The matched pattern loads m_Image, this,
 * m_DecoPurchaseData and its icon, then calls the sprite setter. If that pattern is not found, the
 * method is returned unchanged.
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
    [HarmonyPatch(typeof(ShopDecoPanelUI))]
    class ShopDecoPanelUIPatches
    {
        [HarmonyPatch(nameof(ShopDecoPanelUI.InitDecoObject))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InitDecoObjectTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            var imageFieldInfo = AccessTools.Field(typeof(ShopDecoPanelUI), "m_Image");
            var decoPurchaseDataFieldInfo = AccessTools.Field(typeof(ShopDecoPanelUI), "m_DecoPurchaseData");
            var iconFieldInfo = AccessTools.Field(typeof(DecoPurchaseData), nameof(DecoPurchaseData.icon));
            var setSpriteMethodInfo = AccessTools.Method(typeof(UnityEngine.UI.Image), "set_" + nameof(UnityEngine.UI.Image.sprite));
            // The overload is chosen by its exact parameter list, so the inserted call must leave
            // image, purchase data and deco type on the stack in that order.
            var decoSetSpriteMethodInfo = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(UnityEngine.UI.Image), typeof(DecoPurchaseData), typeof(EDecoObject)]);

            var matcher = new CodeMatcher(codeInstructions)
              .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, imageFieldInfo),
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, decoPurchaseDataFieldInfo),
                new CodeMatch(OpCodes.Ldfld, iconFieldInfo),
                new CodeMatch(OpCodes.Callvirt, setSpriteMethodInfo)
              );

            if (matcher.IsValid)
            {
                // Advance(3) lands on the icon load. Removing it and the setter call leaves the
                // image and purchase data on the stack. Ldarg_2 then pushes the method's second
                // declared parameter, which has to be the EDecoObject the extension expects,
                // before the static call.
                matcher.Advance(3)
                  .RemoveInstructions(2)
                  .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldarg_2),
                    new CodeInstruction(OpCodes.Call, decoSetSpriteMethodInfo));
            }

            return matcher.InstructionEnumeration();
        }
    }
}
