// Stand-in for the game's Assembly-CSharp (the game can't be had here): InventoryBase, whose static
// lookups index the data assets' lists, so the preloader's weaving has real calls to redirect.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static lookups over the singleton's three data assets. Item, mesh, restock and card-setting
/// getters index their lists directly by enum value or index. Restock, object and monster lookups
/// scan linearly and give -1, null or an empty list when nothing matches. GetMonsterData first
/// picks one of four monster lists by numeric ranges of the enum value. In this stub,
/// GetShownMonsterList ignores the expansion and returns every base monster, and both pack
/// conversions always return default.
/// </summary>
public class InventoryBase : CSingleton<InventoryBase>
{
    public StockItemData_ScriptableObject m_StockItemData_SO;
    public ShelfData_ScriptableObject m_ObjectData_SO;
    public MonsterData_ScriptableObject m_MonsterData_SO;

    public override void Awake() => base.Awake();

    public static ItemData GetItemData(EItemType itemType) => Instance.m_StockItemData_SO.m_ItemDataList[(int)itemType];

    public static ItemMeshData GetItemMeshData(EItemType itemType) => Instance.m_StockItemData_SO.m_ItemMeshDataList[(int)itemType];

    public static RestockData GetRestockData(int index) => Instance.m_StockItemData_SO.m_RestockDataList[index];

    public static int GetRestockDataIndex(EItemType itemType)
    {
        List<RestockData> restockDataList = Instance.m_StockItemData_SO.m_RestockDataList;
        for (int i = 0; i < restockDataList.Count; i++)
            if (restockDataList[i].itemType == itemType) return i;
        return -1;
    }

    public static List<int> GetRestockDataIndexList(EItemType itemType)
    {
        List<int> result = new List<int>();
        List<RestockData> restockDataList = Instance.m_StockItemData_SO.m_RestockDataList;
        for (int i = 0; i < restockDataList.Count; i++)
            if (restockDataList[i].itemType == itemType) result.Add(i);
        return result;
    }

    public static List<RestockData> GetRestockDataUsingItemType(EItemType itemType)
    {
        List<RestockData> result = new List<RestockData>();
        List<RestockData> restockDataList = Instance.m_StockItemData_SO.m_RestockDataList;
        for (int i = 0; i < restockDataList.Count; i++)
            if (restockDataList[i].itemType == itemType) result.Add(restockDataList[i]);
        return result;
    }

    public static int GetUnlockItemLevelRequired(EItemType itemType)
    {
        int index = GetRestockDataIndex(itemType);
        return index < 0 ? 0 : GetRestockData(index).licenseShopLevelRequired;
    }

    public static EItemType GetRandomItemTypeFromCategory(EItemCategory category, bool unlockedOnly)
    {
        List<EItemType> candidates = new List<EItemType>();
        List<ItemData> itemDataList = Instance.m_StockItemData_SO.m_ItemDataList;
        for (int i = 0; i < itemDataList.Count; i++)
        {
            if (itemDataList[i].category != category) continue;
            int restockIndex = GetRestockDataIndex((EItemType)i);
            if (unlockedOnly && (restockIndex < 0 || !CPlayerData.GetIsItemLicenseUnlocked(restockIndex))) continue;
            candidates.Add((EItemType)i);
        }
        return candidates.Count == 0 ? EItemType.None : candidates[Random.Range(0, candidates.Count)];
    }

    public static MonsterData GetMonsterData(EMonsterType monsterType)
    {
        MonsterData_ScriptableObject so = Instance.m_MonsterData_SO;
        int type = (int)monsterType;
        List<MonsterData> sourceList = type < 122 ? so.m_DataList
            : type < 1113 ? so.m_MegabotDataList
            : type < 2050 ? so.m_FantasyRPGDataList
            : so.m_CatJobDataList;
        for (int i = 0; i < sourceList.Count; i++)
            if (sourceList[i].MonsterType == monsterType) return sourceList[i];
        return null;
    }

    public static List<EMonsterType> GetShownMonsterList(ECardExpansionType expansionType)
    {
        List<EMonsterType> result = new List<EMonsterType>();
        foreach (MonsterData monsterData in Instance.m_MonsterData_SO.m_DataList)
            if (monsterData.MonsterType != EMonsterType.None) result.Add(monsterData.MonsterType);
        return result;
    }

    public static CardUISetting GetCardUISetting(ECardExpansionType expansionType) => Instance.m_MonsterData_SO.m_CardUISettingList[(int)expansionType];

    public static CardUISetting GetCardUISettingWithBorder(ECardExpansionType expansionType) => Instance.m_MonsterData_SO.m_CardUISettingList[(int)expansionType];

    public static Sprite GetCardBackImage(ECardExpansionType expansionType) => Instance.m_MonsterData_SO.m_CardBackImageList[(int)expansionType];

    public static Sprite GetCardFoilMaskImage(ECardExpansionType expansionType) => Instance.m_MonsterData_SO.m_CardFoilMaskImageList[(int)expansionType];

    public static string GetCardExpansionName(ECardExpansionType cardExpansion) => cardExpansion.ToString();

    public static ECardExpansionType GetCardExpansionType(ECollectionPackType collectionPackType) => default;

    public static ECollectionPackType ItemTypeToCollectionPackType(EItemType itemType) => default;

    public static ObjectData GetObjectData(EObjectType objType)
    {
        List<ObjectData> objectDataList = Instance.m_ObjectData_SO.m_ObjectDataList;
        for (int i = 0; i < objectDataList.Count; i++)
            if (objectDataList[i].objectType == objType) return objectDataList[i];
        return null;
    }

    public static FurniturePurchaseData GetFurniturePurchaseData(int index) => Instance.m_ObjectData_SO.m_FurniturePurchaseDataList[index];

    public static DecoPurchaseData GetItemDecoPurchaseData(EDecoObject decoObject) => Instance.m_ObjectData_SO.m_DecoPurchaseDataList[(int)decoObject];
}
