using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches the reward item image slots to use sprites from the loader.
/// </summary>
[HarmonyPatch(typeof(HostTournamentScreen))]
internal class HostTournamentScreenPatches
{
    /// <summary>
    /// Transpiler that replaces the reward image sprite assignments with the loader's image extension.
    /// </summary>
    /// <param name="codeInstructions">The original IL instruction sequence.</param>
    /// <returns>The transpiled IL instruction sequence.</returns>
    [HarmonyPatch("EvaluateSideRewardImage"), HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> EvaluateSideRewardImageTranspiler(IEnumerable<CodeInstruction> codeInstructions)
    {
        var imageListField = AccessTools.Field(typeof(HostTournamentScreen), nameof(HostTournamentScreen.m_RewardSideItemImageList));
        var listGetItemMethod = AccessTools.Method(typeof(List<Image>), "get_Item");
        var setSpriteMethod = AccessTools.Method(typeof(Image), "set_sprite");

        MethodInfo listGetItemTypeMethod = AccessTools.Method(typeof(List<EItemType>), "get_Item");
        MethodInfo replacementSetSpriteMethod = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite),
            [typeof(Image), typeof(ItemData), typeof(EItemType)]);

        // This matches every sprite assignment into the reward image list. The index must be a
        // local or the constant 1 or 2; other index forms are not matched.
        return new CodeMatcher(codeInstructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, imageListField),        // this.m_RewardSideItemImageList
                new CodeMatch(i => i.opcode == OpCodes.Ldloc_S ||    // loop index
                                   i.opcode == OpCodes.Ldc_I4_2 ||   // ... or a literal index
                                   i.opcode == OpCodes.Ldc_I4_1),
                new CodeMatch(OpCodes.Callvirt, listGetItemMethod),
                new CodeMatch(OpCodes.Ldloc_S),                      // local holding the ItemData
                new CodeMatch(OpCodes.Ldfld),                        // its sprite field
                new CodeMatch(OpCodes.Callvirt, setSpriteMethod)
            ).Repeat(matcher =>
            {
                // Track the nearest preceding item type list access to pass the actual item type to our extension
                // (reward lists are index aligned, and only some of the slots hold mod items).
                int typeLoadOffset = -1;

                // This walks backwards from the match start to the nearest call of the EItemType
                // list indexer. It stops at the start of the method body.
                while (matcher.Pos + typeLoadOffset >= 0 && !matcher.InstructionAt(typeLoadOffset).Calls(listGetItemTypeMethod))
                    typeLoadOffset--;

                // No type lookup was found. Skipping the six matched instructions lets Repeat
                // continue after this site.
                if (matcher.Pos + typeLoadOffset < 0)
                {
                    ModLogger.Error("EvaluateSideRewardImage transpiler could not locate the item index feeding a reward image, leaving this site unpatched");
                    matcher.Advance(6);
                    return;
                }

                // Reuse the instruction that loads the index into the item type list.
                var typeIndexLoad = matcher.InstructionAt(typeLoadOffset - 1);

                // Local 1 is assumed to be the item type list. The copied index load assumes the
                // index is a single instruction just before that indexer call. The new call takes
                // the image, the ItemData and the item type from the stack.
                matcher.Advance(4) // Move over the image list, index, getter and ItemData load
                .RemoveInstructions(2) // Remove the sprite field load and the sprite setter
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldloc_1), // local holding the item type list
                    new CodeInstruction(typeIndexLoad.opcode, typeIndexLoad.operand),
                    new CodeInstruction(OpCodes.Callvirt, listGetItemTypeMethod),
                    new CodeInstruction(OpCodes.Call, replacementSetSpriteMethod)
                );
            })
            .InstructionEnumeration();
    }
}
