/*
 * Mirrors the deco data handler for purchase data. Past the base deco object count, entries are
 * read from and written to the BasePurchaseData of mod deco objects in the deco library. Count
 * adds the number of those objects to the game's list.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class DecoPurchaseDataListHandler : BaseListHandler<DecoPurchaseData>
{
    public DecoPurchaseDataListHandler()
    {
        AcceptedFieldNames.Add("ShelfData_ScriptableObject.m_DecoPurchaseDataList");
    }

    public override int Count(List<DecoPurchaseData> list, string fieldName)
    {
        return list.Count + EplRuntimeData.Assets.DecoLibrary.DecoObjectData.Count;
    }

    public override DecoPurchaseData GetItem(List<DecoPurchaseData> list, int index, string fieldName)
    {
        if (index >= DecoObjectResolver.BaseDecoObjectCount)
        {
            var decoObject = DecoObjectResolver.Resolve(index);
            // A missing entry reads as a new, empty DecoPurchaseData, so callers never get null
            // here.
            if (!EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(
                    decoObject, out var data))
                return new DecoPurchaseData();

            return data.BasePurchaseData;
        }

        return list[index];
    }

    public override void SetItem(List<DecoPurchaseData> list, int index, DecoPurchaseData value, string fieldName)
    {
        if (index >= DecoObjectResolver.BaseDecoObjectCount)
        {
            var decoObject = DecoObjectResolver.Resolve(index);
            // If there is no entry for the resolved object, the value is discarded without a log
            // message.
            if (EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(
                    decoObject, out var existing))
                existing.BasePurchaseData = value;

            return;
        }

        list[index] = value;
    }
}
