/*
 * Serves the shelf deco data list. The game's entries stay in place, and indices from the base
 * deco object count up map to the DecoData of mod deco objects held in the deco library. Count
 * grows by the number of those objects.
 */
using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class DecoDataListHandler : BaseListHandler<DecoData>
{
    public DecoDataListHandler()
    {
        AcceptedFieldNames.Add("ShelfData_ScriptableObject.m_DecoDataList");
    }

    public override int Count(List<DecoData> list, string fieldName)
    {
        return list.Count + EplRuntimeData.Assets.DecoLibrary.DecoObjectData.Count;
    }

    public override DecoData GetItem(List<DecoData> list, int index, string fieldName)
    {
        if (index >= DecoObjectResolver.BaseDecoObjectCount)
        {
            var decoObject = DecoObjectResolver.Resolve(index);
            // An unknown deco object yields an empty DecoData instead of an exception.
            if (!EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(
                    decoObject, out var data))
                return new DecoData();

            return data.BaseDecoData;
        }

        return list[index];
    }

    public override void SetItem(List<DecoData> list, int index, DecoData value, string fieldName)
    {
        if (index >= DecoObjectResolver.BaseDecoObjectCount)
        {
            var decoObject = DecoObjectResolver.Resolve(index);
            // Writes for unregistered objects are dropped without any log message, unlike the
            // save-data handlers, which log an error.
            if (EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(
                    decoObject, out var existing))
                existing.BaseDecoData = value;

            return;
        }

        list[index] = value;
    }
}
