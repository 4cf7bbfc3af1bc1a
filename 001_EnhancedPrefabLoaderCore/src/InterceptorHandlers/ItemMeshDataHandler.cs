using System.Collections.Generic;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.Core.Utils;

namespace EnhancedPrefabLoader.Core.InterceptorHandlers;

[InterceptorHandler]
public class ItemMeshDataHandler : BaseListHandler<ItemMeshData>
{
    public ItemMeshDataHandler()
    {
        AcceptedFieldNames.Add("StockItemData_ScriptableObject.m_ItemMeshDataList");
    }

    public override int Count(List<ItemMeshData> list, string fieldName)
    {
        // Sized from ItemData like the other item lists, so each mod item keeps its slot; one
        // without mesh data reads an empty entry.
        return ItemTypeResolver.BaseItemTypeCount + EplRuntimeData.Assets.ItemLibrary.ItemData.Count;
    }

    public override ItemMeshData GetItem(List<ItemMeshData> list, int index, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            if (!EplRuntimeData.Assets.ItemLibrary.ItemMeshData.TryGetValue(itemType, out var itemMeshData))
                return new ItemMeshData();

            return itemMeshData;
        }

        return list[index];
    }

    public override void SetItem(List<ItemMeshData> list, int index, ItemMeshData value, string fieldName)
    {
        if (index >= ItemTypeResolver.BaseItemTypeCount)
        {
            var itemType = ItemTypeResolver.Resolve(index);
            // Stores by item type and adds an entry if none exists.
            EplRuntimeData.Assets.ItemLibrary.ItemMeshData[itemType] = value;
            return;
        }

        list[index] = value;
    }
}
