/*
 * Extends the game's item-license list in CPlayerData with virtual entries for mod restock items,
 * whose values are kept in per-item save data instead of the list. Indices below the game's
 * restock-data count go to the real list. Higher indices map in order to EplRuntimeData's restock
 * entries and read or write the big-box or small-box unlock flag in that item's save data.
 */
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ItemUnlockedListHandler : BaseListHandler<bool>
{
    public ItemUnlockedListHandler()
    {
        AcceptedFieldNames.Add("CPlayerData.m_IsItemLicenseUnlocked");
    }

    public override int Count(List<bool> list, string fieldName)
    {
        // The reported length is the real list plus one slot for each mod restock entry.
        return list.Count + EplRuntimeData.Assets.ItemLibrary.RestockEntries.Count;
    }
    public override bool GetItem(List<bool> list, int index, string fieldName)
    {
        // The split point is the game's restock-data count, not the length of the list passed in.
        // Example: with 100 base restock entries, index 103 maps to mod entry 3.
        var baseCount = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList.Count;

        if (index >= baseCount)
        {
            var modRestockIndex = index - baseCount;
            if (modRestockIndex >= EplRuntimeData.Assets.ItemLibrary.RestockEntries.Count)
                return false;

            var restockEntry = EplRuntimeData.Assets.ItemLibrary.RestockEntries[modRestockIndex];
            var itemType     = restockEntry.RestockData.itemType;

            // An item with no save data reads as locked.
            if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType, Models.SaveData.ItemSaveData>(
                    itemType, out var saveData))
                return false;

            return restockEntry.RestockData.isBigBox
                       ? saveData.IsBigBoxUnlocked
                       : saveData.IsSmallBoxUnlocked;
        }

        return list[index];
    }

    public override void SetItem(List<bool> list, int index, bool value, string fieldName)
    {
        var baseCount = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList.Count;

        if (index >= baseCount)
        {
            var modRestockIndex = index - baseCount;
            // Indices past the mod entries are ignored on write, just as they read as false.
            if (modRestockIndex >= EplRuntimeData.Assets.ItemLibrary.RestockEntries.Count)
                return;

            var restockEntry = EplRuntimeData.Assets.ItemLibrary.RestockEntries[modRestockIndex];
            var itemType     = restockEntry.RestockData.itemType;

            if (!EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType, Models.SaveData.ItemSaveData>(
                    itemType, out var saveData))
            {
                // A write with no save-data entry is logged and discarded instead of being stored
                // in the list.
                ModLogger.Error(
                    $"Dropped save-data write to {fieldName} for '{itemType}' — no registered save data " +
                    "entry, so this value cannot persist. Check earlier log entries for the owning " +
                    "bundle's errors or warnings.");
                return;
            }

            if (restockEntry.RestockData.isBigBox)
                saveData.IsBigBoxUnlocked = value;
            else
                saveData.IsSmallBoxUnlocked = value;
        }
        else
            list[index] = value;
    }
}
