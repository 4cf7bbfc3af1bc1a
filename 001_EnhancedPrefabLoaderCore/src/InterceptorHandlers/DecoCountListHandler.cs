/*
 * Backs the decoration inventory count list for mod deco objects with per-object save data. Count
 * adds the number of mod deco objects to the game's list. Indices from the base deco object count
 * up are resolved to an EDecoObject, whose DecoSaveData holds the count for both reads and writes.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class DecoCountListHandler : BaseListHandler<int>
{
    public DecoCountListHandler()
    {
        AcceptedFieldNames.Add("CPlayerData.m_DecorationInventoryList");
    }

    public override int Count(List<int> list, string fieldName)
    {
        return list.Count + EplRuntimeData.Assets.DecoLibrary.DecoObjectData.Count;
    }

    public override int GetItem(List<int> list, int index, string fieldName)
    {
        if (index >= DecoObjectResolver.BaseDecoObjectCount)
        {
            var decoObject = DecoObjectResolver.Resolve(index);
            // Objects without registered save data read as 0 rather than throwing.
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EDecoObject,
                    Models.SaveData.DecoSaveData>(decoObject,
                    out var data))
                return data.ItemCount;

            return 0;
        }

        return list[index];
    }

    public override void SetItem(List<int> list, int index, int value, string fieldName)
    {
        if (index >= DecoObjectResolver.BaseDecoObjectCount)
        {
            var decoObject = DecoObjectResolver.Resolve(index);
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EDecoObject,
                    Models.SaveData.DecoSaveData>(
                    decoObject,
                    out var data))
            {
                // The write goes into the save data object itself, not into the game's list.
                data.ItemCount = value;
                return;
            }

            // A write with no save data entry is logged as an error and discarded. The game's list
            // is never touched for these indices.
            ModLogger.Error(
                $"Dropped save-data write to {fieldName} for '{decoObject}' — no registered save data entry, so this value cannot persist. Check earlier log entries for the owning bundle's errors or warnings.");
            return;
        }

        list[index] = value;
    }
}
