/*
 * Appends the mod restock entries after the game's own restock-data list, so its count and indexer
 * see both. An index beyond both lists returns a new default RestockData instead of throwing.
 */
using CollectionWeaver.Core;

using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class RestockDataListInterceptor : BaseListHandler<RestockData>
{
    public RestockDataListInterceptor()
    {
        AcceptedFieldNames.Add("StockItemData_ScriptableObject.m_RestockDataList");
    }

    public override int Count(List<RestockData> list, string fieldName)
    {
        return list.Count + EplRuntimeData.Assets.ItemLibrary.RestockEntries.Count;
    }

    public override RestockData GetItem(List<RestockData> list, int index, string fieldName)
    {
        if (index >= list.Count)
        {
            // Example: with 80 base entries, index 82 returns mod entry 2.
            index -= list.Count;

            if (index >= EplRuntimeData.Assets.ItemLibrary.RestockEntries.Count)
                return new RestockData();

            return EplRuntimeData.Assets.ItemLibrary.RestockEntries[index].RestockData;
        }

        return list[index];
    }
}
