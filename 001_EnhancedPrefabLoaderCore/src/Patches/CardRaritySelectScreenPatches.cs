/*
 * Removes a block of CardRaritySelectScreen.OpenScreen by matching its IL, and leaves the method
 * unchanged when either anchor is missing.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// CardRaritySelectScreen patches
    /// </summary>
    [HarmonyPatch(typeof(CardRaritySelectScreen))]
    class CardRaritySelectScreenPatches
    {
        /// <summary>
        /// Removes the block in OpenScreen from the loop initialisation up to and including
        /// the 'SetActive(true)' call on the list entry at m_CurrentIndex
        /// </summary>
        [HarmonyPatch("OpenScreen")]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> OpenScreenTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            System.Reflection.MethodInfo listItemGetter = AccessTools.Method(typeof(List<GameObject>), "get_Item");
            System.Reflection.MethodInfo setActive = AccessTools.Method(typeof(GameObject), nameof(GameObject.SetActive));
            System.Reflection.FieldInfo currentIndexField = AccessTools.Field(typeof(CardRaritySelectScreen), nameof(CardRaritySelectScreen.m_CurrentIndex));

            // The start anchor is the usual IL shape of a for loop header: store 0 into local 0,
            // then an unconditional branch to the loop test. The first such shape found is used.
            CodeMatcher matcher = new CodeMatcher(instructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Ldc_I4_0),
                    new CodeMatch(OpCodes.Stloc_0),
                    new CodeMatch(instruction => instruction.opcode == OpCodes.Br || instruction.opcode == OpCodes.Br_S));

            if (matcher.IsValid)
            {
                int blockStart = matcher.Pos;

                // The search continues from the loop start. useEnd true leaves the matcher on the
                // SetActive call, hence the +1 so the call itself is removed too.
                matcher.MatchForward(true,
                    new CodeMatch(OpCodes.Ldfld, currentIndexField),
                    new CodeMatch(OpCodes.Callvirt, listItemGetter),
                    new CodeMatch(OpCodes.Ldc_I4_1),
                    new CodeMatch(OpCodes.Callvirt, setActive));

                if (matcher.IsValid)
                {
                    int blockEnd = matcher.Pos + 1;

                    // For example, a loop start at 20 and a SetActive call at 45 remove 26
                    // instructions, 20 through 45.
                    matcher.Start()
                           .Advance(blockStart)
                           .RemoveInstructions(blockEnd - blockStart);
                }
            }

            // If only the first anchor matched, the instructions come back unchanged.
            return matcher.InstructionEnumeration();
        }
    }
}
