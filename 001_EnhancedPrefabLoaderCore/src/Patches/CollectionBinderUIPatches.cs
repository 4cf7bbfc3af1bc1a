/*
 * Harmony patches on CollectionBinderUI.OpenSortAlbumScreen: a prefix passes the UI to the
 * collection binder service before the original runs, a transpiler removes one block from the
 * original, and a postfix forces a canvas layout update.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CollectionBinderUI))]
internal class CollectionBinderUIPatches {
    [HarmonyPatch(nameof(CollectionBinderUI.OpenSortAlbumScreen))]
    [HarmonyPrefix]
    private static void OpenSortAlbumScreenPrefix(CollectionBinderUI __instance, int sortingMethodIndex, int currentExpansionIndex, bool isGradedCardAlbum) {
        EplRuntimeData.Services.CollectionBinderService.OpenScreen(__instance);
    }

    [HarmonyPatch(nameof(CollectionBinderUI.OpenSortAlbumScreen))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> OpenSortAlbumScreenTranspiler(IEnumerable<CodeInstruction> instructions) {
        var matcher = new CodeMatcher(instructions);
        // For this instance method, ldarg.3 loads isGradedCardAlbum, so the removed block starts
        // at the branch on that flag.
        matcher.MatchForward(false,
            new CodeMatch(i => i.opcode == OpCodes.Ldarg_3),
            new CodeMatch(i => i.opcode == OpCodes.Brfalse || i.opcode == OpCodes.Brfalse_S));

        if (matcher.IsValid) {
            var startIndex = matcher.Pos;

            // With useEnd set to true, the position lands on the last of three consecutive
            // callvirt instructions, so adding 1 makes the removed range include that call.
            matcher.MatchForward(true,
                new CodeMatch(i => i.opcode == OpCodes.Callvirt),
                new CodeMatch(i => i.opcode == OpCodes.Callvirt),
                new CodeMatch(i => i.opcode == OpCodes.Callvirt));

            if (matcher.IsValid) {
                var endIndex = matcher.Pos + 1;
                var instructionsToRemove = endIndex - startIndex;
                // Returns to the branch start and removes everything through the third callvirt.
                // If either match fails, the IL is left unchanged.
                matcher.Start().Advance(startIndex).RemoveInstructions(instructionsToRemove);
            }
        }

        return matcher.InstructionEnumeration();
    }

    [HarmonyPatch(nameof(CollectionBinderUI.OpenSortAlbumScreen))]
    [HarmonyPostfix]
    private static void OpenSortAlbumScreenPostfix(int sortingMethodIndex, int currentExpansionIndex, bool isGradedCardAlbum) {
        // Rebuilds the layout of all canvases right away, so sizes and positions reflect what was
        // set during the call.
        Canvas.ForceUpdateCanvases();
    }
}
