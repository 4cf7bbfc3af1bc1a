/*
 * After a worker's save data loads, resizes its enabled list to the count of
 * m_CardPackItemTypeList: missing flags are added as true and extras removed from the end, e.g. 5
 * types and 3 flags adds two. A null list or no types is left alone.
 */
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(Worker))]
internal class WorkerPatches
{
    [HarmonyPatch(nameof(Worker.LoadWorkerSaveData))]
    [HarmonyPostfix]
    static void LoadWorkerSaveDataPostfix(Worker __instance)
    {
        SyncEnabledList(__instance);
    }

    private static void SyncEnabledList(Worker worker)
    {
        var enabledList = worker.GetCardPackItemTypeEnabledList();
        if (enabledList == null) return;

        var itemCount = worker.m_CardPackItemTypeList.Count;
        if (itemCount == 0) return;

        while (enabledList.Count < itemCount)
            enabledList.Add(true);
        while (enabledList.Count > itemCount)
            enabledList.RemoveAt(enabledList.Count - 1);
    }
}
