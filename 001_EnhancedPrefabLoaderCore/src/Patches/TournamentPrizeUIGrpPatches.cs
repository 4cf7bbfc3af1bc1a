/*
 * Transpiles TournamentPrizeUIGrp.UpdatePrizeData so each prize image's sprite is assigned through
 * ImageExtensions.SetSprite. The call receives the item data and the item type read from the prize
 * data list, instead of the sprite being set directly. If the IL pattern is not found, the method
 * is returned unchanged.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(TournamentPrizeUIGrp))]
    class TournamentPrizeUIGrpPatches
    {
        [HarmonyPatch(nameof(TournamentPrizeUIGrp.UpdatePrizeData))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> UpdatePrizeDataTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            var itemImageListFieldInfo = AccessTools.Field(typeof(TournamentPrizeUIGrp), "m_ItemImageList");
            // The indexer getters are looked up as get_Item, the method name C# gives a list's
            // this[int] accessor.
            var listGetMethodInfo = AccessTools.Method(typeof(List<UnityEngine.UI.Image>), "get_Item");
            var setSpriteMethodInfo = AccessTools.Method(typeof(UnityEngine.UI.Image), "set_" + nameof(UnityEngine.UI.Image.sprite));
            var itemTypeFieldInfo = AccessTools.Field(typeof(TournamentPrizeData), "m_ItemType");
            var prizeDataListGetMethodInfo = AccessTools.Method(typeof(List<TournamentPrizeData>), "get_Item");
            var dataListFieldInfo = AccessTools.Field(typeof(TournamentPrizeDataList), "m_PrizeDataList");
            var itemSetSpriteMethodInfo = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), [typeof(UnityEngine.UI.Image), typeof(ItemData), typeof(EItemType)]);

            // Pattern: m_ItemImageList indexed by local 2, then local 3, any field of it, and the
            // sprite setter; local 2 serves as the prize index.
            var matcher = new CodeMatcher(codeInstructions)
              .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, itemImageListFieldInfo),
                new CodeMatch(OpCodes.Ldloc_2),
                new CodeMatch(OpCodes.Callvirt, listGetMethodInfo),
                new CodeMatch(OpCodes.Ldloc_3),
                new CodeMatch(OpCodes.Ldfld),
                new CodeMatch(OpCodes.Callvirt, setSpriteMethodInfo)
              );
            if (matcher.IsValid)
            {
                // Advance(4) lands on the unconstrained field load. Removing it and the setter
                // leaves the image and local 3, which must be ItemData, on the stack. The inserted
                // code pushes m_PrizeDataList[local 2].m_ItemType from the first parameter, using
                // the image's own index, then calls the static SetSprite.
                matcher.Advance(4)
                  .RemoveInstructions(2)
                  .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldarg_1), // Load the TournamentPrizeDataList argument
                    new CodeInstruction(OpCodes.Ldfld, dataListFieldInfo), // Get dataList from the TournamentPrizeDataList
                    new CodeInstruction(OpCodes.Ldloc_2),
                    new CodeInstruction(OpCodes.Callvirt, prizeDataListGetMethodInfo), // Get item in dataList at specific index
                    new CodeInstruction(OpCodes.Ldfld, itemTypeFieldInfo), // Get itemType from item in dataList
                    new CodeInstruction(OpCodes.Call, itemSetSpriteMethodInfo));
            }

            return matcher.InstructionEnumeration();
        }
    }
}
