// Stand-in for the game's Assembly-CSharp (the game can't be had here): the game's screens and panels
// from ItemPriceGraphScreen on. Methods the plugin transpiles keep the IL shape its matchers look for
// (e.g. "m_ItemImage.sprite = itemData.icon" with the item data in the local the matcher names).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI screens and panels that mostly fetch item or monster data through the inventory lookups and
/// show its icon or name. Restock panels fill, in order, from the restock entries of a tab's shown
/// item types and hide the rest. Buying takes the item cost times the box capacity from the coins
/// and queues the restock index. The workbench removes collected cards up to a rarity and spawns
/// one bulk box for their total price. Many handlers are empty in this stub.
/// </summary>
public class ItemPriceGraphScreen : UIScreenBase
{
    public Image m_ItemImage;
    public TextMeshProUGUI m_NameText;

    public void ShowCardPriceChart(int index, ECardExpansionType expansionType, bool isDestiny, int cardGrade)
    {
        float price = CPlayerData.GetCardMarketPrice(index, expansionType, isDestiny, cardGrade);
        List<float> pastPercentChanges = CPlayerData.GetPastCardPricePercentChange(index, expansionType, isDestiny);
        CardData cardData = new CardData();
        cardData.monsterType = CPlayerData.GetMonsterTypeFromCardSaveIndex(index, expansionType);
        cardData.expansionType = expansionType;
        cardData.isDestiny = isDestiny;
        cardData.cardGrade = cardGrade;
        MonsterData monsterData = InventoryBase.GetMonsterData(cardData.monsterType);
        ShowChart(monsterData?.GetName(), price, pastPercentChanges);
    }

    public void ShowItemPriceChart(EItemType itemType)
    {
        float price = CPlayerData.GetItemMarketPrice(itemType);
        float cost = CPlayerData.GetItemCost(itemType);
        ItemData itemData = InventoryBase.GetItemData(itemType);
        m_ItemImage.sprite = itemData.icon;
        ShowChart(itemData.name, price, new List<float> { cost });
    }

    /// <summary>
    /// Only the title is shown in this stub, and the price and points are ignored, where the game
    /// plots them as a chart.
    /// </summary>
    private void ShowChart(string title, float price, List<float> points) => m_NameText.text = title;
}

public class RestockItemAddToCartScreen : UIScreenBase { }

public class RestockItemCheckoutScreen : UIScreenBase { }

public class RestockItemPanelUI : UIElementPanel
{
    public EItemType m_ItemType;
    public Image m_ItemImage;
    public int m_Index;
    public RestockItemScreen m_RestockItemScreen;

    public void Init(RestockItemScreen restockItemScreen, int index)
    {
        m_RestockItemScreen = restockItemScreen;
        m_Index = index;
        RestockData restockData = InventoryBase.GetRestockData(index);
        ItemData itemData = InventoryBase.GetItemData(restockData.itemType);
        m_ItemType = restockData.itemType;
        m_ItemImage.sprite = itemData.icon;
    }

    public void OnPressPurchaseButton() => m_RestockItemScreen.OnPressAddToCartButton(m_Index);

    /// <summary>Shows the restock entries of the item types on the panels, in order; the panels left over hide.</summary>
    internal static void InitPanels(List<RestockItemPanelUI> panels, List<EItemType> itemTypes, RestockItemScreen restockItemScreen)
    {
        List<int> restockIndexList = new List<int>();
        foreach (EItemType itemType in itemTypes) restockIndexList.AddRange(InventoryBase.GetRestockDataIndexList(itemType));
        for (int i = 0; i < panels.Count; i++)
        {
            if (i < restockIndexList.Count) panels[i].Init(restockItemScreen, restockIndexList[i]);
            panels[i].SetActive(i < restockIndexList.Count);
        }
    }
}

public class RestockItemScreen : GenericSliderScreen
{
    public GameObject m_CartNotification;
    public List<ControllerButton> m_SortBtnList = new List<ControllerButton>();
    public List<GameObject> m_PageButtonHighlightList = new List<GameObject>();
    public List<RestockItemPanelUI> m_RestockItemPanelUIList = new List<RestockItemPanelUI>();
    public RestockItemAddToCartScreen m_RestockItemAddToCartScreen;
    public RestockItemCheckoutScreen m_RestockItemCheckoutScreen;
    public TextMeshProUGUI m_TotalCartItemCountText;
    public TextMeshProUGUI m_TotalCostText;
    public UIScreenBase m_SortUIScreen;

    public void Init() => EvaluateRestockItemPanelUI(0);

    /// <summary>Shows a tab's restock entries, those of its shown items: cards (0), accessories (1) or figurines (2).</summary>
    public virtual void EvaluateRestockItemPanelUI(int pageIndex)
    {
        StockItemData_ScriptableObject stockItemData = CSingleton<InventoryBase>.Instance.m_StockItemData_SO;
        RestockItemPanelUI.InitPanels(m_RestockItemPanelUIList, new[] { stockItemData.m_ShownItemType, stockItemData.m_ShownAccessoryItemType, stockItemData.m_ShownFigurineItemType }[pageIndex], this);
    }

    /// <summary>Buys a box of the restock entry: its cost leaves the coins and the box waits to be delivered.</summary>
    public void OnPressAddToCartButton(int index)
    {
        RestockData restockData = InventoryBase.GetRestockData(index);
        CPlayerData.m_CoinAmountDouble -= CPlayerData.GetItemCost(restockData.itemType) * RestockManager.GetMaxItemCountInBox(restockData.itemType, restockData.isBigBox);
        CPlayerData.m_SpawnBoxRestockIndexWaitingList.Add(index);
        CPlayerData.m_SpawnBoxItemCountWaitingList.Add(1);
    }

    /// <summary>
    /// Checkout does nothing in this stub, because purchases already take effect when added to the
    /// cart.
    /// </summary>
    public void OnPressCheckoutButton() { }

    public void OpenSortScreen() { if (m_SortUIScreen) m_SortUIScreen.gameObject.SetActive(true); }

    public void CloseSortScreen() { if (m_SortUIScreen) m_SortUIScreen.CloseScreen(); }
}

public class RestockItemBoardGameScreen : GenericSliderScreen
{
    public List<RestockItemPanelUI> m_RestockItemPanelUIList = new List<RestockItemPanelUI>();
    public RestockItemScreen m_RestockItemScreen;

    /// <summary>Shows the restock entries of the shown board games; a box bought here joins the restock screen's cart.</summary>
    public void EvaluateRestockItemPanelUI() =>
        RestockItemPanelUI.InitPanels(m_RestockItemPanelUIList, CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_ShownBoardGameItemType, m_RestockItemScreen);
}

public class SetItemPriceScreen : UIScreenBase
{
    public Image m_ItemImage;

    public void OpenScreen(EItemType itemType)
    {
        m_ItemImage.sprite = InventoryBase.GetItemData(itemType).icon;
    }

    public void OpenSetCardPriceScreen(CardData cardData) { }
}

public class SettingScreen : CSingleton<SettingScreen>
{
    public GameObject m_ScreenGrp;
    public GameObject m_GameSettingScreen;
    public GameObject m_DisplaySettingScreen;
    public GameObject m_LanguageScreen;
    public GameObject m_KeybindScreen;
    public GameObject m_KeybindChangesConfirmScreen;
    public List<GameObject> m_SubSettingBtnHighlight = new List<GameObject>();

    public static void OpenScreen(bool isTitleScreen)
    {
        if (Instance && Instance.m_ScreenGrp) Instance.m_ScreenGrp.SetActive(true);
    }

    public void OnPressGameSetting() => ShowSubScreen(m_GameSettingScreen);

    public void OnPressDisplaySetting() => ShowSubScreen(m_DisplaySettingScreen);

    public void OnPressLanguage() => ShowSubScreen(m_LanguageScreen);

    public void OnPressKeybindSetting() => ShowSubScreen(m_KeybindScreen);

    private void ShowSubScreen(GameObject screen)
    {
        foreach (GameObject subScreen in new[] { m_GameSettingScreen, m_DisplaySettingScreen, m_LanguageScreen, m_KeybindScreen })
            if (subScreen) subScreen.SetActive(subScreen == screen);
    }
}

public class ShopBuyDecoUIScreen : UIScreenBase
{
    public int m_CategoryIndex;

    /// <summary>
    /// Buying decorations does nothing in this stub, so no coins are spent and nothing is spawned.
    /// </summary>
    public void OnPressBuyShopDeco(int shopDecoIndex) { }

    public void OnPressBuyShopDecoItem(EDecoObject itemType) { }
}

public class ShopDecoPanelUI : UIElementPanel
{
    public Image m_Image;
    public DecoPurchaseData m_DecoPurchaseData;

    public void InitDecoObject(ShopBuyDecoUIScreen shopBuyDecoUIScreen, EDecoObject decoObject)
    {
        m_DecoPurchaseData = InventoryBase.GetItemDecoPurchaseData(decoObject);
        m_Image.sprite = m_DecoPurchaseData.icon;
    }
}

public class ShowCardObtainedPage : MonoBehaviour
{
    public int m_TotalExpGained;
    public List<CardData> m_CardDataList = new List<CardData>();

    /// <summary>Opens the page on the cards the player obtained.</summary>
    public void OpenScreen(List<CardData> cardDataList)
    {
        m_CardDataList = cardDataList;
        ShowCardObtained();
    }

    /// <summary>Adds each shown card's EXP, (border + 1) x 8 for foils, to m_TotalExpGained.</summary>
    public void ShowCardObtained()
    {
        int cardCount = m_CardDataList.Count;
        int newCardCount = 0;
        float totalValue = 0f;
        for (int i = 0; i < cardCount; i++)
        {
            CardData cardData = m_CardDataList[i];
            int exp = ((int)cardData.GetCardBorderType() + 1) * (cardData.isFoil ? 8 : 1);
            m_TotalExpGained += exp;
            totalValue += CPlayerData.GetCardMarketPrice(cardData);
            if (cardData.isNew) newCardCount++;
        }
    }
}

public class TournamentPrizePanelUI : UIElementPanel
{
    public Image m_ItemImage;
    public TextMeshProUGUI m_NameText;

    public void InitItem(EItemType itemType)
    {
        ItemData itemData = InventoryBase.GetItemData(itemType);
        m_ItemImage.sprite = itemData.icon;
    }

    /// <summary>Shows a card prize: its image and name.</summary>
    public void InitCard(CardData cardData)
    {
        MonsterData monsterData = InventoryBase.GetMonsterData(cardData.monsterType);
        m_ItemImage.sprite = monsterData?.GetIcon(cardData.expansionType);
        m_NameText.text = monsterData?.GetName();
    }
}

public class TournamentPrizeUIGrp : MonoBehaviour
{
    public List<Image> m_ItemImageList = new List<Image>();

    public void UpdatePrizeData(TournamentPrizeDataList prizeDataList)
    {
        int prizeCount = prizeDataList.m_PrizeDataList.Count;
        int imageCount = m_ItemImageList.Count;
        for (int i = 0; i < prizeCount && i < imageCount; i++)
        {
            ItemData itemData = InventoryBase.GetItemData(prizeDataList.m_PrizeDataList[i].m_ItemType);
            m_ItemImageList[i].sprite = itemData.icon;
        }
    }
}

public class UI_BarcodeScannerScreen : UIScreenBase
{
    public Image m_ItemImage;

    public void UpdateScannerUI(EItemType itemType)
    {
        ItemData itemData = InventoryBase.GetItemData(itemType);
        m_ItemImage.sprite = itemData.icon;
    }
}

public class UI_CashCounterScreen : UIScreenBase
{
    public TextMeshProUGUI m_CardNameText;
    public List<CardData> m_ScannedCardDataList = new List<CardData>();

    /// <summary>A card of the collection is scanned at the counter: it joins the scanned cards and its name shows.</summary>
    public void OnCardScanned(int cardIndex, ECardExpansionType expansionType)
    {
        CardData cardData = CPlayerData.GetCardData(cardIndex, expansionType, false);
        m_ScannedCardDataList.Add(cardData);
        m_CardNameText.text = InventoryBase.GetMonsterData(cardData.monsterType)?.GetName();
    }

    /// <summary>Shows the last scanned card's name again, in the new language.</summary>
    public void OnLanguageChanged()
    {
        if (m_ScannedCardDataList.Count == 0) return;
        CardData cardData = m_ScannedCardDataList[m_ScannedCardDataList.Count - 1];
        m_CardNameText.text = InventoryBase.GetMonsterData(cardData.monsterType)?.GetName();
    }
}

public class UI_PhoneScreen : UIScreenBase
{
    public void OpenChildScreen(UIScreenBase screen)
    {
        if (!screen) return;
        screen.gameObject.SetActive(true);
        if (screen.m_ScreenGroup) screen.m_ScreenGroup.SetActive(true);
    }

    public void SetPhoneButtonRaycastEnable(bool isEnable) { }
}

public class UI_PriceTag : MonoBehaviour
{
    public PriceTagAtlasMap m_AtlasMap;
    public Renderer m_InstancedRenderer;

    /// <summary>
    /// Neither price-tag method sets an image in this stub, and both ignore their argument.
    /// </summary>
    public void SetItemImage(EItemType itemType) { }

    public void SetObjectImage(EObjectType objectType) { }
}

public class WorkbenchUIScreen : CSingleton<WorkbenchUIScreen>
{
    public ECardExpansionType m_CurrentCardExpansionType;
    public InteractableWorkbench m_InteractableWorkbench;
    public Slider m_SliderPriceLimit;
    public Slider m_SliderPriceMinimum;
    public TextMeshProUGUI m_PriceLimitMaxText;
    public TextMeshProUGUI m_PriceMinimumMaxText;
    public int m_RarityLimitIndex = -1;

    /// <summary>The screen hears the expansion and rarity picks.</summary>
    public override void Awake()
    {
        base.Awake();
        CEventManager.AddListener<CEventPlayer_OnCardExpansionSelectScreenUpdated>(OnCardExpansionUpdated);
        CEventManager.AddListener<CEventPlayer_OnCardRaritySelectScreenUpdated>(OnRarityLimitUpdated);
    }

    public static void OpenScreen(InteractableWorkbench interactableWorkbench)
    {
        Instance.m_InteractableWorkbench = interactableWorkbench;
        Instance.m_CurrentCardExpansionType = CPlayerData.m_WorkbenchCardExpansionType;
    }

    public void OnCardExpansionUpdated(CEventPlayer_OnCardExpansionSelectScreenUpdated evt)
    {
        m_CurrentCardExpansionType = (ECardExpansionType)evt.m_CardExpansionTypeIndex;
        CPlayerData.m_WorkbenchCardExpansionType = m_CurrentCardExpansionType;
    }

    public void OnPressChangeRarityButton() => CardRaritySelectScreen.OpenScreen();

    public void OnRarityLimitUpdated(CEventPlayer_OnCardRaritySelectScreenUpdated evt) => m_RarityLimitIndex = evt.m_CardRarityIndex;

    /// <summary>
    /// Bundles the collected cards of the current expansion up to the rarity limit (-1 for any): they leave the
    /// collection, and the workbench's bulk box for their total market price comes in a packaging box.
    /// </summary>
    public void RunBundleCardBulkFunction()
    {
        int rarityLimit = m_RarityLimitIndex;
        ECardExpansionType expansionType = m_CurrentCardExpansionType;
        List<int> cardCountList = CPlayerData.GetCardCollectedList(expansionType, false);
        float totalPrice = 0f;
        for (int i = 0; i < cardCountList.Count; i++)
        {
            if (cardCountList[i] <= 0) continue;
            CardData cardData = CPlayerData.GetCardData(i, expansionType, false);
            if (rarityLimit >= 0 && (int)InventoryBase.GetMonsterData(cardData.monsterType).Rarity > rarityLimit) continue;
            totalPrice += CPlayerData.GetCardMarketPrice(cardData) * cardCountList[i];
            CPlayerData.ReduceCardUsingIndex(i, expansionType, false, cardCountList[i]);
        }
        RestockManager.SpawnPackageBoxItem(m_InteractableWorkbench.GetBulkBoxItemType(expansionType, totalPrice), 1, false);
    }
}

public class WorkerPackTypeOptionPanelUI : UIElementPanel
{
    public Image m_Image;
}

public class WorkerSetPackOpenerTypeOptionScreen : UIScreenBase
{
    public int m_PackPerPage = 6;
    public List<EItemType> m_CardPackItemTypeList = new List<EItemType>();
    public List<WorkerPackTypeOptionPanelUI> m_WorkerPackTypeOptionPanelUIList = new List<WorkerPackTypeOptionPanelUI>();

    public void EvaluatePanelUIPage(int pageIndex)
    {
        List<EItemType> packTypes = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_CardPackItemTypeList;
        m_CardPackItemTypeList = new List<EItemType>();
        for (int i = 0; i < packTypes.Count; i++) m_CardPackItemTypeList.Add(packTypes[i]);
        for (int i = 0; i < m_WorkerPackTypeOptionPanelUIList.Count; i++)
            m_WorkerPackTypeOptionPanelUIList[i].SetActive(pageIndex * m_PackPerPage + i < m_CardPackItemTypeList.Count);
    }
}
