/*
 * After the pack opener type screen evaluates a page, passes the screen and page index to
 * WorkerPackOpenerScreenService to apply the pack icons.
 */
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(WorkerSetPackOpenerTypeOptionScreen))]
internal class WorkerSetPackOpenerTypeOptionScreenPatches
{
    [HarmonyPatch(nameof(WorkerSetPackOpenerTypeOptionScreen.EvaluatePanelUIPage))]
    [HarmonyPostfix]
    static void EvaluatePanelUIPagePostfix(WorkerSetPackOpenerTypeOptionScreen __instance, int pageIndex)
    {
        EplRuntimeData.Services.WorkerPackOpenerScreenService.ApplyEplPackIcons(__instance, pageIndex);
    }
}
