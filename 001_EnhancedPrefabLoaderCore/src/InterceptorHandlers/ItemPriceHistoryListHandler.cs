/*
 * Serves the per-item price change history list. Base item indices read the game's list; mod item
 * indices resolve to an item type whose ItemSaveData holds a FloatList history. Count matches the
 * other item lists: the base count plus the number of mod items.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ItemPriceHistoryListHandler : BaseListHandler<FloatList>
{
    public ItemPriceHistoryListHandler()
    {
        AcceptedFieldNames.Add("CPlayerData.m_ItemPricePercentPastChangeList");
    }

    public override int Count(List<FloatList> list, string fieldName)
    {
        return ItemTypeResolver.BaseItemTypeCount + EplRuntimeData.Assets.ItemLibrary.ItemData.Count;
    }

    public override FloatList GetItem(List<FloatList> list, int index, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType,
                    Models.SaveData.ItemSaveData>(
                    itemType, out var data))
            {
                // A missing history or inner list is created in place on read, so the save data
                // gains a history the first time it is read.
                data.ItemPriceChangeHistory ??= new FloatList();
                data.ItemPriceChangeHistory.floatDataList ??= [];
                // An empty history is seeded with the current price change percent. A history read
                // just after registration therefore holds one value, e.g. [0.05] when the percent
                // is 0.05.
                if (data.ItemPriceChangeHistory.floatDataList.Count == 0)
                    data.ItemPriceChangeHistory.floatDataList.Add(data.ItemPriceChangePercent);

                return data.ItemPriceChangeHistory;
            }

            // Items without save data get a throwaway one-entry list holding 0, which is not
            // stored anywhere.
            return new FloatList
            {
                floatDataList = [0.0f]
            };
        }

        return list[index];
    }

    public override void SetItem(List<FloatList> list, int index, FloatList value, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType,
                    Models.SaveData.ItemSaveData>(
                    itemType, out var data))
            {
                data.ItemPriceChangeHistory = value;
                return;
            }

            // The write is dropped and logged as an error; the game's list is not used as a
            // fallback.
            ModLogger.Error(
                $"Dropped save-data write to {fieldName} for '{itemType}' — no registered save data entry, so this value cannot persist. Check earlier log entries for the owning bundle's errors or warnings.");
            return;
        }

        list[index] = value;
    }
}
