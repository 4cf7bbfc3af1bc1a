/*
 * Changes how restock item panels draw item sprites and gates their purchase button. The Init
 * transpiler rewrites the first assignment of a loaded item's sprite to m_ItemImage. It also
 * rewrites each later sequence that sets an image's sprite from another image's sprite. Both
 * become calls to ImageExtensions.SetSprite with the same item data and the panel's m_ItemType. A
 * purchase is skipped when the bundle maintenance service reports that it blocked it.
 */
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(RestockItemPanelUI))]
    internal class RestockItemPanelUIPatches
    {
        #region Methods

        [HarmonyPatch(nameof(RestockItemPanelUI.Init))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InitTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            CodeInstruction itemDataLoad;

            var itemImageField = AccessTools.Field(typeof(RestockItemPanelUI), nameof(RestockItemPanelUI.m_ItemImage));
            var getSprite = AccessTools.Method(typeof(Image), "get_sprite");
            var setSprite = AccessTools.Method(typeof(Image), "set_sprite");

            var itemTypeField = AccessTools.Field(typeof(RestockItemPanelUI), nameof(RestockItemPanelUI.m_ItemType));
            var replacementSetSpriteMethod = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(Image), typeof(ItemData), typeof(EItemType)]);

            var matcher = new CodeMatcher(codeInstructions)
                .MatchForward(
                    false,
                    new CodeMatch(OpCodes.Ldfld, itemImageField),
                    new CodeMatch(c => c.IsLdloc()),
                    new CodeMatch(OpCodes.Ldfld),
                    new CodeMatch(OpCodes.Callvirt, setSprite)
                );

            if (matcher.IsValid)
            {
                // The ldloc that loads the item data is kept, so the same local can be pushed
                // again at every rewritten site.
                itemDataLoad = matcher.InstructionAt(1).Clone();

                // The Image reference stays on the stack. The local load, its field read and
                // set_sprite are replaced, so SetSprite receives the image, the item data and the
                // item type.
                matcher.Advance(1).RemoveInstructions(3).InsertAndAdvance(
                    itemDataLoad,
                    new CodeInstruction(OpCodes.Ldarg_0),
                    new CodeInstruction(OpCodes.Ldfld, itemTypeField),
                    new CodeInstruction(OpCodes.Call, replacementSetSpriteMethod)
                );

                // Repeat rewrites each further match, keeping the target image load and dropping
                // the source image load and both sprite calls. A fresh clone of the item data load
                // is inserted each time, so no CodeInstruction object appears twice in the list.
                matcher.MatchForward(
                    false,
                    new CodeMatch(OpCodes.Ldfld),
                    new CodeMatch(OpCodes.Ldarg_0),
                    new CodeMatch(OpCodes.Ldfld),
                    new CodeMatch(OpCodes.Callvirt, getSprite),
                    new CodeMatch(OpCodes.Callvirt, setSprite)
                ).Repeat(
                    m => m.Advance(1)
                        .RemoveInstructions(4)
                        .InsertAndAdvance(
                            itemDataLoad.Clone(),
                            new CodeInstruction(OpCodes.Ldarg_0),
                            new CodeInstruction(OpCodes.Ldfld, itemTypeField),
                            new CodeInstruction(OpCodes.Call, replacementSetSpriteMethod)
                        )
                );
            }

            return matcher.InstructionEnumeration();
        }

        [HarmonyPatch(nameof(RestockItemPanelUI.OnPressPurchaseButton))]
        [HarmonyPrefix]
        private static bool OnPressPurchaseButtonPrefix(RestockItemPanelUI __instance)
        {
            // Returning false skips the original purchase, so a true result from TryBlockPurchase
            // stops it.
            return !EplRuntimeData.Services.BundleMaintenanceService.TryBlockPurchase(__instance.m_ItemType);
        }

        #endregion Methods
    }
}
