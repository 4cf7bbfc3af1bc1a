// Stand-in for the game's Assembly-CSharp (the game can't be had here): shelves, compartments, table
// sets, workers and the streamed-texture loader of the shop world.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Shelf : InteractableObject
{
    public List<ShelfCompartment> m_ItemCompartmentList = new List<ShelfCompartment>();

    public void SetHalfVisibility(bool isHalfVisible) { }
}

public class WarehouseShelf : InteractableObject
{
    public List<InteractableStorageCompartment> m_StorageCompartmentList = new List<InteractableStorageCompartment>();
}

public class ShelfCompartment : MonoBehaviour
{
    public EItemType m_ItemType = EItemType.None;
    public int m_ItemAmount;
    public List<Item> m_StoredItemList = new List<Item>();
    public List<InteractablePackagingBox_Item> m_InteractablePackagingBoxList = new List<InteractablePackagingBox_Item>();
    private readonly List<StoredBoxRecord> m_StoredBoxRecordList = new List<StoredBoxRecord>();

    public void AddStoredBoxRecord(StoredBoxRecord record) => m_StoredBoxRecordList.Add(record);

    public int GetStoredBoxRecordCount() => m_StoredBoxRecordList.Count;

    public StoredBoxRecord PeekStoredBoxRecord(int index) => m_StoredBoxRecordList[index];

    public bool TryPopLastStoredBoxRecord(ref StoredBoxRecord record)
    {
        if (m_StoredBoxRecordList.Count == 0) return false;
        record = m_StoredBoxRecordList[m_StoredBoxRecordList.Count - 1];
        m_StoredBoxRecordList.RemoveAt(m_StoredBoxRecordList.Count - 1);
        return true;
    }

    public void RemoveBox(InteractablePackagingBox_Item box)
    {
        if (m_InteractablePackagingBoxList.Remove(box) && m_ItemAmount > 0) m_ItemAmount--;
    }

    public void RemoveLabel(bool isPlaySound) { }

    /// <summary>Puts an item of a type on the compartment, shown with that type's mesh data.</summary>
    public Item SpawnItem(EItemType itemType)
    {
        Item item = ItemSpawnManager.GetItem(transform);
        ItemMeshData itemMeshData = InventoryBase.GetItemMeshData(itemType);
        item.SetMesh(itemMeshData.mesh, itemMeshData.material, itemType, itemMeshData.meshSecondary, itemMeshData.materialSecondary, itemMeshData.materialList);
        m_StoredItemList.Add(item);
        return item;
    }
}

public class TableGameItemSet : MonoBehaviour
{
    public TableGameItemSetData m_TableGameItemSetData = new TableGameItemSetData();
    public MeshRenderer m_PlayMatMesh;
    public MeshRenderer m_DeckBoxMesh;
    public MeshRenderer m_ComicBookMesh;

    /// <summary>Sets the table with a random play mat, deck box and comic book.</summary>
    public void RandomizeSetup()
    {
        m_TableGameItemSetData.playMatType = InventoryBase.GetRandomItemTypeFromCategory(EItemCategory.PlayMat, false);
        m_TableGameItemSetData.deckBoxType = InventoryBase.GetRandomItemTypeFromCategory(EItemCategory.DeckBox, false);
        m_TableGameItemSetData.comicBookType = InventoryBase.GetRandomItemTypeFromCategory(EItemCategory.ComicBook, false);
    }

    /// <summary>Sets the table with the items a set names.</summary>
    public void SpecificSetup(TableGameItemSetData tableGameItemSetData) => m_TableGameItemSetData = tableGameItemSetData;
}

public class SkyboxBlender : MonoBehaviour
{
    public float rotationSpeed;
}

public class Worker : MonoBehaviour
{
    public List<EItemType> m_CardPackItemTypeList = new List<EItemType>();
    private List<bool> m_CardPackItemTypeEnabledList = new List<bool>();

    public List<bool> GetCardPackItemTypeEnabledList() => m_CardPackItemTypeEnabledList;

    public void LoadWorkerSaveData()
    {
        List<EItemType> packTypes = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_CardPackItemTypeList;
        m_CardPackItemTypeList = new List<EItemType>();
        for (int i = 0; i < packTypes.Count; i++) m_CardPackItemTypeList.Add(packTypes[i]);
    }
}

public class LoadStreamTexture : MonoBehaviour
{
    public Texture2D LoadPNG(string filePath)
    {
        if (!File.Exists(filePath)) return null;
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(filePath));
        return texture;
    }

    public void WriteImageOnDisk(Texture2D texture) { }
}
