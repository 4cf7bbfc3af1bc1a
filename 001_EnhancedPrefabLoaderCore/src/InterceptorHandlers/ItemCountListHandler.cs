/*
 * Routes the player's total item count list through save data for mod item types. Indices below
 * the base item type count use the game's list. Later indices resolve to an EItemType, whose
 * ItemSaveData holds CurrentItemCount.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ItemCountListHandler : BaseListHandler<int>
{
    public ItemCountListHandler()
    {
        AcceptedFieldNames.Add("CPlayerData.m_CurrentTotalItemCountList");
    }

    public override int GetItem(List<int> list, int index, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);

            // Without registered save data, the count reads as 0.
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType,
                    Models.SaveData.ItemSaveData>(
                    itemType, out var data))
                return data.CurrentItemCount;

            return 0;
        }

        return list[index];
    }

    public override void SetItem(List<int> list, int index, int value, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);

            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType,
                    Models.SaveData.ItemSaveData>(
                    itemType, out var data))
            {
                data.CurrentItemCount = value;
                return;
            }

            // Writes without a save data entry are logged as errors and dropped, leaving no trace
            // in the game's list.
            ModLogger.Error(
                $"Dropped save-data write to {fieldName} for '{itemType}' — no registered save data entry, so this value cannot persist. Check earlier log entries for the owning bundle's errors or warnings.");
            return;
        }

        // Base indices write straight into the game's list.
        list[index] = value;
    }
}
