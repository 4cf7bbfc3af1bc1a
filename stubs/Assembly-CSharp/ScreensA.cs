// Stand-in for the game's Assembly-CSharp (the game can't be had here): UI screens and panels, A to InteractionPlayerController
// (the rest are in Screens.cs).
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BulkDonationBoxQuickFillScreen : UIScreenBase
{
    public ECardExpansionType m_CurrentCardExpansionType;
    public int m_RarityLimitIndex = -1;
    public void OnCardExpansionUpdated(CEventPlayer_OnCardExpansionSelectScreenUpdated evt) => m_CurrentCardExpansionType = (ECardExpansionType)evt.m_CardExpansionTypeIndex;
    public void OnPressChangeRarityButton() { }
    public void OnRarityLimitUpdated(CEventPlayer_OnCardRaritySelectScreenUpdated evt) => m_RarityLimitIndex = evt.m_CardRarityIndex;

    /// <summary>Fills the donation box with the collected cards of the current expansion up to the rarity limit (-1 for any): they leave the collection.</summary>
    public void RunBundleCardBulkFunction()
    {
        int rarityLimit = m_RarityLimitIndex;
        ECardExpansionType expansionType = m_CurrentCardExpansionType;
        List<int> cardCountList = CPlayerData.GetCardCollectedList(expansionType, false);
        for (int i = 0; i < cardCountList.Count; i++)
        {
            if (cardCountList[i] <= 0) continue;
            CardData cardData = CPlayerData.GetCardData(i, expansionType, false);
            if (rarityLimit >= 0 && (int)InventoryBase.GetMonsterData(cardData.monsterType).Rarity > rarityLimit) continue;
            CPlayerData.ReduceCardUsingIndex(i, expansionType, false, cardCountList[i]);
        }
    }
}

public class CheckPricePanelUI : UIElementPanel
{
    public EItemType m_ItemType;
    public Image m_ItemImage;
    public TextMeshProUGUI m_NameText;

    public void InitItem(CheckPriceScreen checkPriceScreen, EItemType itemType)
    {
        m_ItemType = itemType;
        ItemData itemData = InventoryBase.GetItemData(itemType);
        m_ItemImage.sprite = itemData.icon;
    }

    /// <summary>Shows the card at a save index of an expansion: its name.</summary>
    public void InitCard(CheckPriceScreen checkPriceScreen, int index, ECardExpansionType expansionType, bool isDestiny, int cardGrade)
    {
        CardData cardData = new CardData();
        cardData.monsterType = CPlayerData.GetMonsterTypeFromCardSaveIndex(index, expansionType);
        cardData.isDestiny = isDestiny;
        cardData.cardGrade = cardGrade;
        cardData.expansionType = expansionType;
        MonsterData monsterData = InventoryBase.GetMonsterData(cardData.monsterType);
        m_NameText.text = monsterData?.GetName();
    }
}

public class CheckPriceScreen : GenericSliderScreen
{
    public GameObject m_ScrollEndParent;
    public List<CheckPricePanelUI> m_CheckPricePanelUIList = new List<CheckPricePanelUI>();
    public void EvaluateItemPanelUI(int pageIndex) { }
    public void Init() { }
}

public class ControllerButton : MonoBehaviour { }

public class ControllerScreenUIExtManager : CSingleton<ControllerScreenUIExtManager>
{
    public static void OnOpenScreen(ControllerScreenUIExtension screen) { }
}

public class ControllerScreenUIExtension : MonoBehaviour
{
    public ControllerButton m_StartControllerButton;
    public List<ControllerBtnList> m_ControllerBtnColumnList = new List<ControllerBtnList>();
    public List<ECtrlBtnXChangeMethod> m_CtrlBtnXChangeMethodList = new List<ECtrlBtnXChangeMethod>();
    public void OnOpenScreen() { }
    public void SetControllerUIActive(bool isActive) { }
}

public class CustomerTradeCardScreen : UIScreenBase
{
    public Animation m_CustomerTopTextAnim;
    public bool m_HasAccepted;
    public bool m_IsTrading;
    public CardData m_CardData_L;
    public CardData m_CardData_R;
    public CardUI m_CardUI_Album;
    public CardUI m_CardUI_Album_L;
    public CardUI m_CardUI_Buying;
    public CardUI m_CardUI_L;
    public CardUI m_CardUI_R;
    public Customer m_CurrentCustomer;
    public float m_LastPriceSet;
    public float m_PriceSet;
    public float m_SellCardAskPrice;
    public float m_SellCardMarketPrice;
    public GameObject m_AcceptBtn;
    public GameObject m_CancelBtn;
    public GameObject m_CustomerSellingText;
    public GameObject m_CustomerTradingText;
    public GameObject m_DoneBtn;
    public GameObject m_IsNewUI;
    public GameObject m_LetMeThinkBtn;
    public GameObject m_SellGrp_R;
    public GameObject m_TradeGrp_R;
    public int m_DeclineCount;
    public int m_MaxDeclineCount;
    public List<string> m_CustomerSellCardTextList = new List<string>();
    public List<string> m_CustomerTradeCardTextList = new List<string>();
    public TextMeshProUGUI m_AlbumCardCount;
    public TextMeshProUGUI m_AlbumCardCount_L;
    public TextMeshProUGUI m_CustomerTopText;
    public TextMeshProUGUI m_MarketPrice_L;
    public TextMeshProUGUI m_MarketPrice_R;
    public void OnInputTextUpdated(string text) { }
    public void SetCustomer(Customer customer, CustomerTradeData customerTradeData) { }
}

public class DeckEditScreen : UIScreenBase
{
    public ControllerScreenUIExtension m_ControllerScreenUIExtension;
    public void UpdateSelectedCardData(CardData cardData) { }

    /// <summary>The player picks a card of the collection to put in the deck: it leaves the collection.</summary>
    public void OnPressCardPanel(int cardIndex, ECardExpansionType expansionType)
    {
        CardData cardData = CPlayerData.GetCardData(cardIndex, expansionType, false);
        CPlayerData.ReduceCard(cardData, 1);
        UpdateSelectedCardData(cardData);
    }
}

public class FurnitureShopConfirmPurchaseScreen : UIScreenBase
{
    public Image m_Image;
    public int m_Index;

    /// <summary>Shows the furniture about to be bought: its image.</summary>
    public void UpdateData()
    {
        FurniturePurchaseData furniturePurchaseData = InventoryBase.GetFurniturePurchaseData(m_Index);
        m_Image.sprite = furniturePurchaseData.icon;
    }
}

public class FurnitureShopPanelUI : UIElementPanel
{
    public Image m_Image;

    public void Init(FurnitureShopUIScreen furnitureShopUIScreen, int index)
    {
        FurniturePurchaseData furniturePurchaseData = InventoryBase.GetFurniturePurchaseData(index);
        m_Image.sprite = furniturePurchaseData.icon;
    }
}

public class FurnitureShopUIScreen : GenericSliderScreen
{
    public List<FurnitureShopPanelUI> m_FurnitureShopPanelUIList = new List<FurnitureShopPanelUI>();
    public FurnitureShopConfirmPurchaseScreen m_FurnitureShopConfirmPurchaseScreen;

    public void Init()
    {
        int furnitureCount = CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_FurniturePurchaseDataList.Count;
        for (int i = 0; i < m_FurnitureShopPanelUIList.Count; i++)
        {
            if (i < furnitureCount) m_FurnitureShopPanelUIList[i].Init(this, i);
            m_FurnitureShopPanelUIList[i].SetActive(i < furnitureCount);
        }
    }

    /// <summary>The player picks the furniture at a purchase index: the confirm screen shows it.</summary>
    public void OnPressPanelUIButton(int index)
    {
        m_FurnitureShopConfirmPurchaseScreen.m_Index = index;
        m_FurnitureShopConfirmPurchaseScreen.UpdateData();
    }
}

public class GenericSliderScreen : UIScreenBase
{
    public bool m_EvalSliderMaxOnOpen;
    public bool m_ResetScrollPosOnOpen;
    public float m_GamepadJoystickSpeedMultiplier;
    public float m_LerpPosX;
    public float m_MaximizePosY;
    public float m_MaxPosXClamp;
    public float m_PosX;
    public float m_ScrollEndPosOffsetYAmount;
    public float m_ScrollSpeedMultiplier;
    public GameObject m_ScrollEndComparer;
    public GameObject m_ScrollEndPos;
    public GameObject m_ScrollEndPosParent;
    public GameObject m_SliderGrp;
    public Transform m_VerticalLayoutGrp;
    public VerticalLayoutGroup m_VerticalLayout;
    public IEnumerator EvaluateActiveRestockUIScroller() { yield break; }
}

public class HostTournamentScreen : UIScreenBase
{
    public List<Image> m_RewardSideItemImageList = new List<Image>();
    public List<EItemType> m_RewardSideItemTypeList = new List<EItemType>();

    /// <summary>The player adds an item as a side reward of the tournament they host: the reward images show it.</summary>
    public void OnPressAddSideReward(EItemType itemType)
    {
        m_RewardSideItemTypeList.Add(itemType);
        EvaluateSideRewardImage();
    }

    /// <summary>Shows each side reward's item image.</summary>
    public void EvaluateSideRewardImage()
    {
        int imageCount = m_RewardSideItemImageList.Count;
        List<EItemType> itemTypeList = m_RewardSideItemTypeList;
        int rewardCount = itemTypeList.Count;
        int shownCount = Mathf.Min(imageCount, rewardCount);
        for (int i = 0; i < shownCount; i++)
        {
            ItemData itemData = InventoryBase.GetItemData(itemTypeList[i]);
            m_RewardSideItemImageList[i].sprite = itemData.icon;
        }
    }
}
