// Stand-in for the game's Assembly-CSharp (the game can't be had here): the scene's manager singletons.
// RestockManager.Init and PriceChangeManager.EvaluatePriceChange keep the IL shape the plugin's
// transpilers look for.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The scene's manager singletons, mostly reduced to fields and empty hooks. The clock adds one
/// game minute per real second while the shop is open, and at 21:00 it ends the day once and queues
/// the day-end event. Restock pricing, box spawning and object spawning read the inventory
/// singleton's data lists and write shared static player data or the managers' own lists. Sound,
/// phone, room, price-crash and brightness methods do nothing in this stub.
/// </summary>
public class ItemSpawnManager : CSingleton<ItemSpawnManager>
{
    public Item m_ItemPrefab;

    public static Item GetItem(Transform parent) => Object.Instantiate(Instance.m_ItemPrefab, parent);

    public static void DisableItem(Item item) => item.gameObject.SetActive(false);
}

public class LoadingScreen : CSingleton<LoadingScreen>
{
    /// <summary>The percentage the loading bar shows.</summary>
    public static int PercentDone { get; private set; }

    public static void SetPercentDone(int percent) => PercentDone = percent;
}

public class PhoneManager : CSingleton<PhoneManager>
{
    public static void SetCanClosePhone(bool canClose) { }
}

public class SoundManager : CSingleton<SoundManager>
{
    /// <summary>
    /// The sound methods play nothing in this stub and ignore all their arguments, where the game
    /// plays the named audio.
    /// </summary>
    public static void BlendToMusic(string musicName, float blendSpeed) { }

    public static void GenericConfirm(float volume = 1f, float pitch = 1f) { }

    public static void GenericMenuOpen(float volume = 1f, float pitch = 1f) { }

    public static void PlayAudio(string audioName, float volume) { }
}

public class NotEnoughResourceTextPopup : CSingleton<NotEnoughResourceTextPopup>
{
    public List<GameObject> m_ShowTextGameObjectList = new List<GameObject>();
    public List<TextMeshProUGUI> m_ShowTextList = new List<TextMeshProUGUI>();
}

public class UnlockRoomManager : CSingleton<UnlockRoomManager>
{
    public void SetWallBarVisibility(bool isVisible, bool isShopLotB) { }
}

public class LightManager : CSingleton<LightManager>
{
    public bool m_CanChangeBGM;
    public bool m_HasDayEnded;
    public bool m_IsLerpingSunIntensity;
    public Color m_CardBackMatOriginalEmissionColor;
    public float m_GlobalBrightness = 1f;
    public float m_LerpStartBrightness;
    public float m_TimeMinFloat;
    public GameObject m_ShoplightGrp;
    public int m_TimeHour = 8;
    public int m_TimeMin;
    public int m_TImeOfDayIndex;
    public List<Color> m_ItemMatOriginalColorList = new List<Color>();
    public List<Material> m_ItemMatList = new List<Material>();
    public SkyboxBlender m_SkyboxBlender;
    public string m_TimeOfDayString = "Morning";
    public string m_TimeString = "08:00AM";

    public override void Awake() => base.Awake();

    public void Update()
    {
        if (CPlayerData.m_IsShopOpen && !m_HasDayEnded)
        {
            m_TimeMinFloat += Time.deltaTime;
            m_TimeMin = (int)m_TimeMinFloat;
        }
        EvaluateTimeClock();
    }

    public void EvaluateTimeClock()
    {
        if (m_TimeMin >= 60)
        {
            m_TimeMinFloat = 0f;
            m_TimeMin = 0;
            m_TimeHour++;
        }
        if (m_TimeHour >= 21 && !m_HasDayEnded)
        {
            m_TimeHour = 21;
            m_TimeMin = 0;
            m_HasDayEnded = true;
            m_TimeOfDayString = "Day End";
            CEventManager.QueueEvent(new CEventPlayer_OnDayEnded());
        }
        m_TimeString = $"{(m_TimeHour > 12 ? m_TimeHour - 12 : m_TimeHour):00}:{m_TimeMin:00}{(m_TimeHour >= 12 ? "PM" : "AM")}";
    }

    public void EvaluateWorldUIBrightness() { }
}

public class PriceChangeManager : CSingleton<PriceChangeManager>
{
    public float m_PriceChangeMin = -5f;
    public float m_PriceChangeMax = 5f;

    /// <summary>Picks a rising and a falling price change type and applies both to each base expansion.</summary>
    public void EvaluatePriceChange()
    {
        int expansionCount = (int)ECardExpansionType.Ghost + 1;
        EPriceChangeType positive = (EPriceChangeType)Random.Range(0, 11);
        EPriceChangeType negative = (EPriceChangeType)Random.Range(0, 11);
        if (negative == positive) negative = (EPriceChangeType)(((int)positive + 1) % 11);
        for (int i = 0; i < expansionCount; i++)
        {
            UpdateCardMarketPrice((ECardExpansionType)i, positive, true);
            UpdateCardMarketPrice((ECardExpansionType)i, negative, false);
        }
    }

    public void EvaluatePriceCrash() { }

    public void EvaluateCardPriceCrash(ECardExpansionType expansionType) { }

    public void UpdateCardMarketPrice(ECardExpansionType expansionType, EPriceChangeType priceChangeType, bool isIncrease) { }
}

public class RestockManager : CSingleton<RestockManager>
{
    public List<InteractablePackagingBox_Item> m_SpawnBoxItemWaitingList = new List<InteractablePackagingBox_Item>();
    private readonly List<InteractablePackagingBox_Item> m_ItemPackagingBoxList = new List<InteractablePackagingBox_Item>();

    public override void Awake() => base.Awake();

    /// <summary>Generates each item's cost from its base cost, then its market price from that cost.</summary>
    public void Init()
    {
        int count = System.Math.Min(CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_ItemDataList.Count, System.Math.Min(CPlayerData.m_GeneratedCostPriceList.Count, CPlayerData.m_GeneratedMarketPriceList.Count));
        for (int i = 0; i < count; i++)
        {
            CPlayerData.m_GeneratedCostPriceList[i] = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_ItemDataList[i].baseCost * Random.Range(1f, 1.3f);
            if (CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_ItemDataList[i].boxFollowItemPrice != EItemType.None)
                CPlayerData.m_GeneratedCostPriceList[i] = CPlayerData.GetItemCost(CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_ItemDataList[i].boxFollowItemPrice) * 8f;
            CPlayerData.m_GeneratedMarketPriceList[i] = CPlayerData.m_GeneratedCostPriceList[i] * Random.Range(1.5f, 3f);
        }
    }

    public void GenerateCardMarketPrice(ECardExpansionType expansionType) { }

    public static float GetItemMarketPrice(EItemType itemType) => CPlayerData.GetItemMarketPrice(itemType);

    /// <summary>
    /// The capacity here is fixed at 64 or 32 and ignores the item type, unlike the game, where a
    /// box's capacity depends on its item.
    /// </summary>
    public static int GetMaxItemCountInBox(EItemType itemType, bool isBigBox) => isBigBox ? 64 : 32;

    public static List<InteractablePackagingBox_Card> GetCardPackagingBoxList() => CSingleton<ShelfManager>.Instance.m_SpawnedPackageBoxCardList;

    public static List<InteractablePackagingBox_Item> GetItemPackagingBoxList() => Instance.m_ItemPackagingBoxList;

    public static List<ShelfCompartment> GetWarehouseCompartmentList()
    {
        List<ShelfCompartment> result = new List<ShelfCompartment>();
        foreach (InteractableObject interactableObject in CSingleton<ShelfManager>.Instance.m_InteractableObjectList)
            if (interactableObject is WarehouseShelf warehouseShelf)
                foreach (InteractableStorageCompartment storage in warehouseShelf.m_StorageCompartmentList)
                    result.Add(storage.m_ShelfCompartment);
        return result;
    }

    public static void SpawnPackageBoxItem(EItemType itemType, int amount, bool isBigBox)
    {
        InteractablePackagingBox_Item box = new GameObject("PackagingBox_" + itemType).AddComponent<InteractablePackagingBox_Item>();
        box.m_ItemType = itemType;
        box.m_ItemCompartment = box.gameObject.AddComponent<ShelfCompartment>();
        box.m_ItemCompartment.m_ItemType = itemType;
        box.m_ItemCompartment.m_ItemAmount = amount;
        Instance.m_ItemPackagingBoxList.Add(box);
    }
}

public class ShelfManager : CSingleton<ShelfManager>
{
    public Transform m_ShelfParentGrp;
    public List<Shelf> m_ShelfList = new List<Shelf>();
    public List<CardShelf> m_CardShelfList = new List<CardShelf>();
    public List<CardItemCombiShelf> m_CardItemCombiShelfList = new List<CardItemCombiShelf>();
    public List<InteractableAutoPackOpener> m_AutoPackOpenerList = new List<InteractableAutoPackOpener>();
    public List<InteractableBulkDonationBox> m_BulkDonationBoxList = new List<InteractableBulkDonationBox>();
    public List<InteractableCardStorageShelf> m_CardStorageShelfList = new List<InteractableCardStorageShelf>();
    public List<InteractableObject> m_DecoObjectList = new List<InteractableObject>();
    public List<InteractableObject> m_InteractableObjectList = new List<InteractableObject>();
    public List<InteractablePackagingBox_Card> m_SpawnedPackageBoxCardList = new List<InteractablePackagingBox_Card>();
    public List<InteractablePlayTable> m_PlayTableList = new List<InteractablePlayTable>();
    public List<InteractableWorkbench> m_WorkbenchList = new List<InteractableWorkbench>();

    public void Update() { }

    public static InteractableObject SpawnInteractableObject(EObjectType objType)
    {
        InteractableObject prefab = InventoryBase.GetObjectData(objType).spawnPrefab;
        if (!prefab) return null;
        InteractableObject spawned = Object.Instantiate(prefab, Instance.m_ShelfParentGrp);
        spawned.m_ObjectType = objType;
        Instance.m_InteractableObjectList.Add(spawned);
        return spawned;
    }

    public static InteractableObject SpawnDecoObject(EDecoObject objType)
    {
        InteractableObject prefab = CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_DecoDataList[(int)objType].spawnPrefab;
        if (!prefab) return null;
        InteractableObject spawned = Object.Instantiate(prefab, Instance.m_ShelfParentGrp);
        spawned.m_DecoObjectType = objType;
        Instance.m_DecoObjectList.Add(spawned);
        return spawned;
    }
}

public class ShopCustomizationManager : CSingleton<ShopCustomizationManager>
{
    public GameObject m_ShopWall_NoBar, m_ShopWall_NoBarB, m_ShopWall_WithBar, m_ShopWall_WithBarB;
    public Material m_WallMat, m_WallMatB, m_FloorMat, m_FloorMatB, m_CeilingMat, m_CeilingMatB;

    public void ChangeWallMaterial(int index, bool isShopLotB) => ApplyColor(isShopLotB ? m_WallMatB : m_WallMat, CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_WallDecoDataList[index]);

    public void ChangeFloorMaterial(int index, bool isShopLotB) => ApplyColor(isShopLotB ? m_FloorMatB : m_FloorMat, CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_FloorDecoDataList[index]);

    public void ChangeCeilingMaterial(int index, bool isShopLotB) => ApplyColor(isShopLotB ? m_CeilingMatB : m_CeilingMat, CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_CeilingDecoDataList[index]);

    private static void ApplyColor(Material material, ShopDecoData shopDecoData)
    {
        if (material) material.SetColor("_Color", shopDecoData.color);
    }
}
