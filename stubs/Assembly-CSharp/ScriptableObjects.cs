// Stand-in for the game's Assembly-CSharp (the game can't be had here): the data assets InventoryBase
// holds. The preloader weaves the List fields named in its Patcher.
using System.Collections.Generic;
using UnityEngine;

public class StockItemData_ScriptableObject : ScriptableObject
{
    public List<ItemData> m_ItemDataList = new List<ItemData>();
    public List<ItemMeshData> m_ItemMeshDataList = new List<ItemMeshData>();
    public List<RestockData> m_RestockDataList = new List<RestockData>();
    public List<EItemType> m_CardPackItemTypeList = new List<EItemType>();
    public List<EItemType> m_ShownItemType = new List<EItemType>();
    public List<EItemType> m_ShownAccessoryItemType = new List<EItemType>();
    public List<EItemType> m_ShownFigurineItemType = new List<EItemType>();
    public List<EItemType> m_ShownBoardGameItemType = new List<EItemType>();
}

public class ShelfData_ScriptableObject : ScriptableObject
{
    public List<ObjectData> m_ObjectDataList = new List<ObjectData>();
    public List<FurniturePurchaseData> m_FurniturePurchaseDataList = new List<FurniturePurchaseData>();
    public List<DecoData> m_DecoDataList = new List<DecoData>();
    public List<DecoPurchaseData> m_DecoPurchaseDataList = new List<DecoPurchaseData>();
    public List<EDecoObject> m_PosterDecoList = new List<EDecoObject>();
    public List<EDecoObject> m_OtherDecoList = new List<EDecoObject>();
    public List<ShopDecoData> m_WallDecoDataList = new List<ShopDecoData>();
    public List<ShopDecoData> m_FloorDecoDataList = new List<ShopDecoData>();
    public List<ShopDecoData> m_CeilingDecoDataList = new List<ShopDecoData>();
}

public class MonsterData_ScriptableObject : ScriptableObject
{
    public List<MonsterData> m_DataList = new List<MonsterData>();
    public List<MonsterData> m_MegabotDataList = new List<MonsterData>();
    public List<MonsterData> m_FantasyRPGDataList = new List<MonsterData>();
    public List<MonsterData> m_CatJobDataList = new List<MonsterData>();
    public List<CardUISetting> m_CardUISettingList = new List<CardUISetting>();
    public List<Sprite> m_CardBackImageList = new List<Sprite>();
    public List<Sprite> m_CardFoilMaskImageList = new List<Sprite>();
}

public class PriceTagAtlasMap : ScriptableObject
{
    public Dictionary<EItemType, int> m_ItemCache;
    public Dictionary<EObjectType, int> m_ObjectCache;
    public float[] cellAdvance;
    public int[] digitIndex;
    public int[] itemCellIndices;
    public int[] itemTypeValues;
    public int[] objectCellIndices;
    public int[] objectTypeValues;
    public int barcodeIndex, centIndex, commaIndex, dollarIndex, eIndex, euroIndex, mIndex, minusIndex, nIndex;
    public int periodIndex, pIndex, poundIndex, priceZeroIndex, rIndex, sIndex, spaceIndex, yenIndex;
}
