/*
 * Maps five per-item float price lists onto fields of one ItemSaveData per mod item type: market
 * price, cost price, price change percent, average cost and set price. Base item indices use the
 * game's list. Later indices resolve to an item type, and the field name picks which save data
 * field is read or written.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ItemPriceListHandler : BaseListHandler<float>
{
    public ItemPriceListHandler()
    {
        AcceptedFieldNames.Add("CPlayerData.m_GeneratedMarketPriceList");
        AcceptedFieldNames.Add("CPlayerData.m_GeneratedCostPriceList");
        AcceptedFieldNames.Add("CPlayerData.m_ItemPricePercentChangeList");
        AcceptedFieldNames.Add("CPlayerData.m_AverageItemCostList");
        AcceptedFieldNames.Add("CPlayerData.m_SetItemPriceList");
    }

    /// <summary>
    /// The base count plus the number of mod items, independent of the list's own length.
    /// </summary>
    public override int Count(List<float> list, string fieldName)
    {
        return ItemTypeResolver.BaseItemTypeCount + EplRuntimeData.Assets.ItemLibrary.ItemData.Count;
    }

    public override float GetItem(List<float> list, int index, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            // Field names are matched by suffix, so the class prefix does not matter; a name
            // matching no suffix reads 0.
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType,
                    Models.SaveData.ItemSaveData>(
                    itemType, out var data))
                return fieldName switch
                {
                    _ when fieldName.EndsWith("m_GeneratedMarketPriceList") => data.GeneratedMarketPrice,
                    _ when fieldName.EndsWith("m_GeneratedCostPriceList") => data.GeneratedCostPrice,
                    _ when fieldName.EndsWith("m_ItemPricePercentChangeList") => data.ItemPriceChangePercent,
                    _ when fieldName.EndsWith("m_AverageItemCostList") => data.AverageItemCost,
                    _ when fieldName.EndsWith("m_SetItemPriceList") => data.ItemPrice,
                    _ => 0
                };

            // Items without save data read 0 for every one of the five lists.
            return 0f;
        }

        return list[index];
    }

    public override void SetItem(List<float> list, int index, float value, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<EItemType,
                    Models.SaveData.ItemSaveData>(
                    itemType, out var data))
            {
                // These are independent checks, each writing only the field whose list name the
                // field name ends with; a name matching none of them changes nothing.
                if (fieldName.EndsWith("m_AverageItemCostList")) data.AverageItemCost = value;
                if (fieldName.EndsWith("m_SetItemPriceList")) data.ItemPrice = value;
                if (fieldName.EndsWith("m_GeneratedCostPriceList")) data.GeneratedCostPrice = value;
                if (fieldName.EndsWith("m_GeneratedMarketPriceList")) data.GeneratedMarketPrice = value;
                if (fieldName.EndsWith("m_ItemPricePercentChangeList")) data.ItemPriceChangePercent = value;
                return;
            }

            // A missing entry drops the write with an error log; the game's list is not used as a
            // fallback.
            ModLogger.Error(
                $"Dropped save-data write to {fieldName} for '{itemType}' — no registered save data entry, so this value cannot persist. Check earlier log entries for the owning bundle's errors or warnings.");

            return;
        }

        // Base item indices store their values in the game's list.
        list[index] = value;
    }
}
