// Stand-in for the game's Assembly-CSharp (the game can't be had here): CGameData (the saved player state)
// and CSaveLoad, which writes it as JSON to Application.persistentDataPath/save_{slot}.json and reads it back.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class CGameData
{
    public int m_ShopLevel;
    public int m_CurrentDay;
    public double m_CoinAmountDouble;
    public int m_UnlockRoomCount;
    public int m_UnlockWarehouseRoomCount;
    public List<int> m_CurrentTotalItemCountList;
    public List<float> m_GeneratedMarketPriceList;
    public List<float> m_GeneratedCostPriceList;
    public List<float> m_ItemPricePercentChangeList;
    public List<float> m_AverageItemCostList;
    public List<float> m_SetItemPriceList;
    public List<FloatList> m_ItemPricePercentPastChangeList;
    public List<bool> m_IsItemLicenseUnlocked;
    public List<int> m_DecorationInventoryList;
    public List<int> m_CollectionSortingMethodIndexList;
    public List<int> m_StockSoldList;
    public List<CompactCardDataAmount> m_GradedCardInventoryList;

    /// <summary>Copies the loaded data into CPlayerData (lists missing from the file keep their current value).</summary>
    public void PropagateLoadData()
    {
        CPlayerData.m_ShopLevel = m_ShopLevel;
        CPlayerData.m_CurrentDay = m_CurrentDay;
        CPlayerData.m_CoinAmountDouble = m_CoinAmountDouble;
        CPlayerData.m_UnlockRoomCount = m_UnlockRoomCount;
        CPlayerData.m_UnlockWarehouseRoomCount = m_UnlockWarehouseRoomCount;
        CPlayerData.m_CurrentTotalItemCountList = m_CurrentTotalItemCountList ?? CPlayerData.m_CurrentTotalItemCountList;
        CPlayerData.m_GeneratedMarketPriceList = m_GeneratedMarketPriceList ?? CPlayerData.m_GeneratedMarketPriceList;
        CPlayerData.m_GeneratedCostPriceList = m_GeneratedCostPriceList ?? CPlayerData.m_GeneratedCostPriceList;
        CPlayerData.m_ItemPricePercentChangeList = m_ItemPricePercentChangeList ?? CPlayerData.m_ItemPricePercentChangeList;
        CPlayerData.m_AverageItemCostList = m_AverageItemCostList ?? CPlayerData.m_AverageItemCostList;
        CPlayerData.m_SetItemPriceList = m_SetItemPriceList ?? CPlayerData.m_SetItemPriceList;
        CPlayerData.m_ItemPricePercentPastChangeList = m_ItemPricePercentPastChangeList ?? CPlayerData.m_ItemPricePercentPastChangeList;
        CPlayerData.m_IsItemLicenseUnlocked = m_IsItemLicenseUnlocked ?? CPlayerData.m_IsItemLicenseUnlocked;
        CPlayerData.m_DecorationInventoryList = m_DecorationInventoryList ?? CPlayerData.m_DecorationInventoryList;
        CPlayerData.m_CollectionSortingMethodIndexList = m_CollectionSortingMethodIndexList ?? CPlayerData.m_CollectionSortingMethodIndexList;
        CPlayerData.m_StockSoldList = m_StockSoldList ?? CPlayerData.m_StockSoldList;
        CPlayerData.m_GradedCardInventoryList = m_GradedCardInventoryList ?? CPlayerData.m_GradedCardInventoryList;
    }
}

public class CSaveLoad
{
    private static readonly JsonSerializerOptions s_JsonOptions = new JsonSerializerOptions { IncludeFields = true };

    private static string GetSavePath(int slotIndex) => Path.Combine(Application.persistentDataPath, $"save_{slotIndex}.json");

    public static void Save(int saveSlotIndex, bool skipJSONSave)
    {
        if (skipJSONSave)
            return;
        CGameData gameData = new CGameData
        {
            m_ShopLevel = CPlayerData.m_ShopLevel,
            m_CurrentDay = CPlayerData.m_CurrentDay,
            m_CoinAmountDouble = CPlayerData.m_CoinAmountDouble,
            m_UnlockRoomCount = CPlayerData.m_UnlockRoomCount,
            m_UnlockWarehouseRoomCount = CPlayerData.m_UnlockWarehouseRoomCount,
            m_CurrentTotalItemCountList = CPlayerData.m_CurrentTotalItemCountList,
            m_GeneratedMarketPriceList = CPlayerData.m_GeneratedMarketPriceList,
            m_GeneratedCostPriceList = CPlayerData.m_GeneratedCostPriceList,
            m_ItemPricePercentChangeList = CPlayerData.m_ItemPricePercentChangeList,
            m_AverageItemCostList = CPlayerData.m_AverageItemCostList,
            m_SetItemPriceList = CPlayerData.m_SetItemPriceList,
            m_ItemPricePercentPastChangeList = CPlayerData.m_ItemPricePercentPastChangeList,
            m_IsItemLicenseUnlocked = CPlayerData.m_IsItemLicenseUnlocked,
            m_DecorationInventoryList = CPlayerData.m_DecorationInventoryList,
            m_CollectionSortingMethodIndexList = CPlayerData.m_CollectionSortingMethodIndexList,
            m_StockSoldList = CPlayerData.m_StockSoldList,
            m_GradedCardInventoryList = CPlayerData.m_GradedCardInventoryList
        };
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(GetSavePath(saveSlotIndex), JsonSerializer.Serialize(gameData, s_JsonOptions));
    }

    public static void Load(int slotIndex)
    {
        string path = GetSavePath(slotIndex);
        if (!File.Exists(path))
            return;
        CGameData gameData = JsonSerializer.Deserialize<CGameData>(File.ReadAllText(path), s_JsonOptions);
        gameData?.PropagateLoadData();
    }
}
