/*
 * Reports the stock item data list as base item types plus mod items, and serves a mod item's
 * BaseItemData past the base count.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ItemDataListHandler : BaseListHandler<ItemData>
{
    public ItemDataListHandler()
    {
        AcceptedFieldNames.Add("StockItemData_ScriptableObject.m_ItemDataList");
    }

    public override int Count(List<ItemData> list, string fieldName)
    {
        // Uses the base count, not list.Count: a base count of 100 with 3 mod items gives 103.
        return ItemTypeResolver.BaseItemTypeCount + EplRuntimeData.Assets.ItemLibrary.ItemData.Count;
    }

    public override ItemData GetItem(List<ItemData> list, int index, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            // Unknown types get an ItemData with an empty price change type list rather than null.
            if (!EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(itemType, out var modItemData))
                return new ItemData
                {
                    affectedPriceChangeType = []
                };

            return modItemData.BaseItemData;
        }

        return list[index];
    }
}
