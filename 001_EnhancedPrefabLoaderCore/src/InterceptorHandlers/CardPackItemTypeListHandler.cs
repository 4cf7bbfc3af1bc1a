/*
 * Extends the card pack item type list with mod pack types. Reads past the game's own entries come
 * from the lookup library's sorted pack types, and Contains also checks the keys of the generation
 * data lookup.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class CardPackItemTypeListHandler : BaseListHandler<EItemType>
{
    public CardPackItemTypeListHandler()
    {
        AcceptedFieldNames.Add("StockItemData_ScriptableObject.m_CardPackItemTypeList");
    }

    public override int Count(List<EItemType> list, string fieldName)
    {
        return list.Count + EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.Count;
    }

    public override EItemType GetItem(List<EItemType> list, int index, string fieldName)
    {
        if (index >= list.Count)
        {
            var sortedIndex = index - list.Count;
            var sortedTypes = EplRuntimeData.Assets.LookupLibrary.SortedPackTypes;

            // Indices beyond the sorted types yield the cast value -1. For example, with a list of
            // 5, 2 sorted types and index 7, sortedIndex is 2, which is out of range.
            if (sortedIndex >= sortedTypes.Count)
                return (EItemType)(-1);

            return sortedTypes[sortedIndex];
        }

        return list[index];
    }

    public override bool Contains(List<EItemType> list, EItemType value, string fieldName)
    {
        return list.Contains(value) || EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.ContainsKey(value);
    }
}
