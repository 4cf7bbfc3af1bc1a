// Stand-in for the game's Assembly-CSharp (the game can't be had here): InteractableObject and its subclasses
// (A to InteractionPlayerController), card shelves, and InteractionPlayerController.
using System.Collections.Generic;
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
    public bool m_IsBoxedUp;
    public EDecoObject m_DecoObjectType;
    public EObjectType m_ObjectType;
    public InteractablePackagingBox_Shelf m_InteractablePackagingBox_Shelf;
    public virtual void OnDestroyed() { }
}

public class CardShelf : InteractableObject
{
    public ElectronicCardListener m_ElectronicCardListener;
    public List<InteractableCardCompartment> m_CardCompartmentList = new List<InteractableCardCompartment>();

    /// <summary>Puts each card of the list in the compartment of the same index, as a card view stored there; a card whose monster the game doesn't know stays off the shelf.</summary>
    public void LoadCardCompartment(List<CardData> cardDataList)
    {
        int count = Mathf.Min(cardDataList.Count, m_CardCompartmentList.Count);
        for (int i = 0; i < count; i++)
        {
            if (InventoryBase.GetMonsterData(cardDataList[i].monsterType) == null) continue;
            Card3dUIGroup card3dUI = CSingleton<Card3dUISpawner>.Instance.GetCardUI();
            card3dUI.m_CardUI.m_CardData = cardDataList[i];
            InteractableCard3d card3d = card3dUI.gameObject.AddComponent<InteractableCard3d>();
            card3d.m_Card3dUI = card3dUI;
            card3d.transform.SetParent(m_CardCompartmentList[i].transform, false);
            m_CardCompartmentList[i].m_StoredCardList.Add(card3d);
        }
    }
}

public class CardItemCombiShelf : CardShelf
{
    public List<ShelfCompartment> m_ItemCompartmentList = new List<ShelfCompartment>();
    public List<ShelfCompartment> GetShelfItemCompartmentList() => m_ItemCompartmentList;
}

public class InteractableAutoPackOpener : InteractableObject
{
    public AutoCardOpenerUI m_AutoCardOpenerUI;
    public bool m_IsProcessing;
    public int m_MaxPackCount;
    public int m_PackOpenedCount;
    public List<CompactCardDataAmount> m_CompactCardDataAmountList = new List<CompactCardDataAmount>();
    public List<Item> m_StoredItemList = new List<Item>();
    public void OpenPack() { }

    /// <summary>The player puts the items in hand into the opener.</summary>
    public void StoreHeldItems()
    {
        InteractionPlayerController player = CSingleton<InteractionPlayerController>.Instance;
        m_StoredItemList.AddRange(player.m_HoldItemList);
        player.m_HoldItemList.Clear();
    }
    public void RemoveItem(Item item) { }
}

public class InteractableBulkDonationBox : InteractableObject
{
    public List<CompactCardDataAmount> m_CompactCardDataAmountList = new List<CompactCardDataAmount>();
}

// Placeholder name: the plugin reaches this type only through fields of card lists.
public class InteractableCard3d : InteractableObject
{
    public Card3dUIGroup m_Card3dUI;
    public void LerpToTransform(Transform targetTransform, Transform targetLookAt, float speed) { }
    public void SetIsDisplayedOnShelf(bool isDisplayed) { }
    public void SetTargetRotation(Quaternion rotation) { }
}

public class InteractableCardCompartment : InteractableObject
{
    public CardShelf m_CardShelf;
    public List<InteractableCard3d> m_StoredCardList = new List<InteractableCard3d>();
    public List<InteractableCardPriceTag> m_InteractablePriceTagList = new List<InteractableCardPriceTag>();
    public void SetPriceTagCardData(CardData cardData) { }
    public void SetPriceTagVisibility(bool isVisible) { }
}

public class InteractableCardPriceTag : InteractableObject
{
    public void SetPriceChecked(bool isChecked) { }
}

public class InteractableCardStorageShelf : InteractableObject
{
    public List<CompactCardDataAmount> m_CompactCardDataAmountList = new List<CompactCardDataAmount>();
}

public class InteractableDecoration : InteractableObject { }

// Placeholder name: the plugin reaches this type only through a field of card boxes.
public class InteractablePackagingBox_Card : InteractableObject
{
    public List<CardData> m_StoredCardDataList = new List<CardData>();
    public List<InteractableCard3d> m_StoredCardList = new List<InteractableCard3d>();
}

public class InteractablePackagingBox_Item : InteractableObject
{
    public bool m_IsStored;
    public EItemType m_ItemType;
    public ShelfCompartment m_BoxStoredCompartment;
    public ShelfCompartment m_ItemCompartment;
}

// Placeholder name: the plugin reaches this type only through InteractableObject.m_InteractablePackagingBox_Shelf.
public class InteractablePackagingBox_Shelf : InteractableObject { }

public class InteractablePlayTable : InteractableObject
{
    public int m_CurrentPlayerCount;
    public int m_MaxSeatCount;
    public List<CustomerTournamentData> m_CustomerTournamentDataList = new List<CustomerTournamentData>();
    public List<TableGameItemSetData> m_TableGameItemSetDataList = new List<TableGameItemSetData>();
    public void CustomerHasReached() => m_CurrentPlayerCount++;
    public void StopTableGame() { }
}

// Placeholder name: the plugin reaches this type only through Item.m_InteractableScanItem.
public class InteractableScanItem : MonoBehaviour { }

public class InteractableStorageCompartment : MonoBehaviour
{
    public ShelfCompartment m_ShelfCompartment;
}

public class InteractableWorkbench : InteractableObject
{
    public List<EItemType> m_ValidStoreItemTypeList = new List<EItemType>();
    public List<Item> m_StoredItemList = new List<Item>();
    public EItemType GetBulkBoxItemType(ECardExpansionType cardExpansionType, float totalPrice) => EItemType.BulkBox_TetramonBase;
    public void Awake() { }

    /// <summary>The player uses the workbench: its screen opens on it.</summary>
    public void UseWorkbench() => WorkbenchUIScreen.OpenScreen(this);
    public void RemoveItem(Item item) { }
}

public class InteractionPlayerController : CSingleton<InteractionPlayerController>
{
    public bool m_IsHoldItemMode;
    public Camera m_Cam;
    public CollectionBinderFlipAnimCtrl m_CollectionBinderFlipAnimCtrl;
    public GameObject m_WalkerCtrl;
    public List<InteractableCard3d> m_CurrentHoldingCard3dList = new List<InteractableCard3d>();
    public List<Item> m_HoldItemList = new List<Item>();
    public List<Transform> m_HoldCardPackPosList = new List<Transform>();
    public List<Transform> m_HoldCardPosList = new List<Transform>();
    public MeshFilter m_OpenCardBoxMeshFilter;
    public MeshRenderer m_OpenCardBoxMesh;
    public CardOpeningSequence m_CardOpeningSequence;
    public bool CanOpenCardBox() => m_HoldItemList.Count > 0 && CardBoxToCardPack(m_HoldItemList[0].GetItemType()) != EItemType.None;
    public bool CanOpenPack() => m_HoldItemList.Count > 0 && IsCardPackType(m_HoldItemList[0].GetItemType());

    /// <summary>Picks up an item of a type (from a box or a shelf), shown with that type's mesh data.</summary>
    public Item HoldItem(EItemType itemType)
    {
        Item item = ItemSpawnManager.GetItem(m_WalkerCtrl.transform);
        ItemMeshData itemMeshData = InventoryBase.GetItemMeshData(itemType);
        item.SetMesh(itemMeshData.mesh, itemMeshData.material, itemType, itemMeshData.meshSecondary, itemMeshData.materialSecondary, itemMeshData.materialList);
        m_HoldItemList.Add(item);
        m_IsHoldItemMode = true;
        return item;
    }

    /// <summary>Opens the first held item: a card pack on the card opening screen, a card box into packs in hand, one per pack hold position.</summary>
    public void EvaluateOpenCardPack()
    {
        if (CanOpenPack())
        {
            Item pack = m_HoldItemList[0];
            m_HoldItemList.RemoveAt(0);
            m_CardOpeningSequence.ReadyingCardPack(pack);
            m_CardOpeningSequence.OpenScreen(InventoryBase.ItemTypeToCollectionPackType(pack.GetItemType()), false, false);
        }
        else if (CanOpenCardBox())
        {
            EItemType packType = CardBoxToCardPack(m_HoldItemList[0].GetItemType());
            ItemSpawnManager.DisableItem(m_HoldItemList[0]);
            m_HoldItemList.RemoveAt(0);
            for (int i = 0; i < m_HoldCardPackPosList.Count; i++)
                HoldItem(packType);
        }
    }

    public bool IsHoldingSpray() => false;
    public static bool IsCardPackType(EItemType itemType) => false;
    public static EItemType CardBoxToCardPack(EItemType cardBoxItemType) => EItemType.None;
    public void ExitHoldCardMode() { }
    public void SetCurrentGameState(EGameState state) { }
}
