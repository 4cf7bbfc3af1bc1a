/*
 * Rewrites OpenScreen on the set item price screen so the item image is set through
 * ImageExtensions.SetSprite rather than by a direct sprite assignment. Only the first matching
 * sequence is changed. If none is found, the IL is returned as it was.
 */
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(SetItemPriceScreen))]
    internal class SetItemPriceScreenPatches
    {
        #region Methods

        [HarmonyPatch(nameof(SetItemPriceScreen.OpenScreen))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> OpenScreenTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            var itemImageField = AccessTools.Field(typeof(SetItemPriceScreen), nameof(SetItemPriceScreen.m_ItemImage));
            var setSprite = AccessTools.Method(typeof(Image), "set_sprite");

            var replacementSetSpriteMethod = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(Image), typeof(ItemData), typeof(EItemType)]);

            var matcher = new CodeMatcher(codeInstructions)
                .MatchForward(
                    false, 
                    new CodeMatch(OpCodes.Ldfld, itemImageField),
                    new CodeMatch(OpCodes.Ldarg_1),
                    new CodeMatch(OpCodes.Call),
                    new CodeMatch(OpCodes.Ldfld),
                    new CodeMatch(OpCodes.Callvirt, setSprite)
                );

            if (matcher.IsValid)
            {
                // Advancing three places lands on the field read after the call on argument 1.
                // Removing that read and set_sprite leaves the image and the call's result on the
                // stack. Argument 1 is then pushed again as the EItemType for SetSprite(Image,
                // ItemData, EItemType).
                matcher.Advance(3)
                    .RemoveInstructions(2)
                    .InsertAndAdvance(
                        new CodeInstruction(OpCodes.Ldarg_1),
                        new CodeInstruction(OpCodes.Call, replacementSetSpriteMethod)
                    );
            }

            return matcher.InstructionEnumeration();
        }

        #endregion Methods
    }
}
