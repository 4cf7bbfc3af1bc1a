using EnhancedPrefabLoader.Core.Services.Internal;
using HarmonyLib;
using System.IO;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CSaveLoad))]
class CSaveLoadPatches
{
    private static bool hasLoadedSlot;

    [HarmonyPatch(nameof(CSaveLoad.Save))]
    [HarmonyPrefix]
    private static void SavePrefix(int saveSlotIndex, bool skipJSONSave)
    {
        // The folder is created first so the per-slot write has somewhere to go.
        if (!Directory.Exists($"{UnityEngine.Application.persistentDataPath}/PrefabLoader")) Directory.CreateDirectory($"{UnityEngine.Application.persistentDataPath}/PrefabLoader");
        EplRuntimeData.Services.SaveDataManager.SaveToFile(
            $"{UnityEngine.Application.persistentDataPath}/PrefabLoader/EnhancedPrefabLoader_{saveSlotIndex}");
    }

    [HarmonyPatch(nameof(CSaveLoad.Load))]
    [HarmonyPrefix]
    private static void LoadPrefix(int slotIndex)
    {
        SaveDataService saveDataService = EplRuntimeData.Services.SaveDataManager;
        string path = $"{UnityEngine.Application.persistentDataPath}/PrefabLoader/EnhancedPrefabLoader_{slotIndex}";
        // With no file for this slot, the slot holds no loader progress: the data of a slot loaded
        // before in this run is reset, while the first load keeps the data the start made.
        if (File.Exists(path))
        {
            saveDataService.LoadFromFile(path);
        }
        else if (hasLoadedSlot)
        {
            saveDataService.ResetAllSaveData();
        }
        hasLoadedSlot = true;
    }
}
