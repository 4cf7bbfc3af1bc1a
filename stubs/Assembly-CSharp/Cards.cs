// Stand-in for the game's Assembly-CSharp (the game can't be had here): card UI, pack opening and binder behaviours.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Placeholder name: the plugin reaches this type only through InteractableAutoPackOpener.m_AutoCardOpenerUI.
public class AutoCardOpenerUI : MonoBehaviour
{
    public void UpdatePackCountText(int count, int maxCount) { }
}

// Placeholder name: the plugin reaches this type only through CollectionBinderFlipAnimCtrl.m_BinderPageGrpList.
public class BinderPageGrp : MonoBehaviour
{
    public List<Card3dUIGroup> m_CardList = new List<Card3dUIGroup>();

    /// <summary>Shows a card in a slot of the page; a slot whose card the player has none of stays empty.</summary>
    public void SetSingleCard(int cardIndex, CardData cardData, int cardCount, ECollectionSortingType sortingType)
    {
        m_CardList[cardIndex].gameObject.SetActive(cardCount > 0);
        if (cardData != null) m_CardList[cardIndex].m_CardUI.SetCardUI(cardData);
    }
}

public class Card3dUIGroup : MonoBehaviour
{
    public CardUI m_CardUI;
    public GameObject m_CardBackMesh;
    public TextMeshProUGUI m_GradeExpansionRarityText;
    public void EvaluateCardGrade(CardData cardData) { }
}

public class Card3dUISpawner : CSingleton<Card3dUISpawner>
{
    /// <summary>A new card view for a card shown in the world.</summary>
    public Card3dUIGroup GetCardUI()
    {
        Card3dUIGroup card3dUI = new GameObject("Card3dUI").AddComponent<Card3dUIGroup>();
        card3dUI.m_CardUI = card3dUI.gameObject.AddComponent<CardUI>();
        return card3dUI;
    }
}

public class CardExpansionSelectScreen : CSingleton<CardExpansionSelectScreen>
{
    public ControllerScreenUIExtension m_ControllerScreenUIExtension;
    public GameObject m_ScreenGrp;
    public static void OpenScreen(ECardExpansionType initCardExpansion) { }

    /// <summary>The player picks an expansion: the screen closes and tells the screen that opened it.</summary>
    public void OnPressButton(int index)
    {
        m_ScreenGrp.SetActive(false);
        CEventManager.QueueEvent(new CEventPlayer_OnCardExpansionSelectScreenUpdated { m_CardExpansionTypeIndex = index });
    }
}

public class CardFanRandomizer : MonoBehaviour
{
    public List<GameObject> m_CardFanGrpList = new List<GameObject>();
    public List<Material> m_PlayCardMatList = new List<Material>();
    public List<MeshRenderer> m_MeshRendererList = new List<MeshRenderer>();
    public void RandomizePlayCard() { }
}

public class CardOpeningSequence : MonoBehaviour
{
    public bool m_HasFoilCard;
    public bool m_IsScreenActive;
    public ECollectionPackType m_CollectionPackType;
    public int m_CurrentOpenedCardIndex;
    public int m_StateIndex;
    public int m_TotalCardValue;
    public int m_TotalExpGained;
    public Item m_CurrentItem;
    public List<bool> m_IsNewlList = new List<bool>();
    public List<Card3dUIGroup> m_Card3dUIList = new List<Card3dUIGroup>();
    public List<CardData> m_ManualOpenCardDataList = new List<CardData>();
    public List<float> m_CardValueList = new List<float>();
    public SkinnedMeshRenderer m_CardPackMesh;
    public void ReadyingCardPack(Item item) { m_CurrentItem = item; }
    public void OpenScreen(ECollectionPackType collectionPackType, bool isMultiPack, bool isPremiumPack) { }

    /// <summary>
    /// The pack-opening loop: while the screen is open, each frame reveals the next card and adds its EXP,
    /// (border + 1) x ceil((border + 1) / 2), x 8 for foils, to m_TotalExpGained and its value to m_TotalCardValue;
    /// the screen closes with the last card.
    /// </summary>
    public void Update()
    {
        if (!m_IsScreenActive)
            return;
        int cardCount = m_ManualOpenCardDataList.Count;
        int valueCount = m_CardValueList.Count;
        bool hasCardLeft = m_CurrentOpenedCardIndex < cardCount;
        bool isLastCard = m_CurrentOpenedCardIndex >= cardCount - 1;
        int cardIndex = m_CurrentOpenedCardIndex;
        if (hasCardLeft)
        {
            int cardExp = ((int)m_ManualOpenCardDataList[cardIndex].GetCardBorderType() + 1) * Mathf.CeilToInt(((int)m_ManualOpenCardDataList[cardIndex].GetCardBorderType() + 1) / 2f) * (m_ManualOpenCardDataList[cardIndex].isFoil ? 8 : 1);
            m_TotalExpGained += cardExp;
            if (cardIndex < valueCount)
                m_TotalCardValue += Mathf.RoundToInt(m_CardValueList[cardIndex]);
            if (cardIndex < m_Card3dUIList.Count)
                m_Card3dUIList[cardIndex].gameObject.SetActive(true);
            m_CurrentOpenedCardIndex++;
        }
        if (isLastCard)
            m_IsScreenActive = false;
    }
}

public class CardRaritySelectScreen : CSingleton<CardRaritySelectScreen>
{
    public GameObject m_ScreenGrp;
    public int m_CurrentIndex;
    public static void OpenScreen() => Instance.m_ScreenGrp.SetActive(true);

    /// <summary>The player picks a rarity (-1 for any): the screen closes and tells the screen that opened it.</summary>
    public void OnPressButton(int index)
    {
        m_ScreenGrp.SetActive(false);
        CEventManager.QueueEvent(new CEventPlayer_OnCardRaritySelectScreenUpdated(index));
    }
}

public class CardUI : MonoBehaviour
{
    public Card3dUIGroup m_Card3dUIGroup;
    public CardData m_CardData;
    public GameObject m_CenterFoilGlitter;
    public GameObject m_CenterFrameMaskGrp;
    public GameObject m_EvoAndArtistNameGrp;
    public GameObject m_FoilGrp;
    public GameObject m_StatGrp;
    public Image m_CardBGImage;
    public Image m_CenterFrameImage;
    public Image m_CenterFrameMaskImage;
    public Image m_RarityImage;
    public TextMeshProUGUI m_FirstEditionText;
    public TextMeshProUGUI m_MonsterNameText;
    public TextMeshProUGUI m_NumberText;
    public TextMeshProUGUI m_RarityText;
    public CardData GetCardData() => m_CardData;

    /// <summary>Draws a card: its monster's name and rarity.</summary>
    public void SetCardUI(CardData cardData)
    {
        m_CardData = cardData;
        MonsterData monsterData = InventoryBase.GetMonsterData(cardData.monsterType);
        m_MonsterNameText.text = monsterData?.GetName();
        m_RarityText.text = monsterData?.GetRarityName();
    }
}

public class CollectionBinderFlipAnimCtrl : MonoBehaviour
{
    public ECardExpansionType m_ExpansionType;
    public ECollectionSortingType m_SortingType;
    public int m_MaxIndex;
    public List<BinderPageGrp> m_BinderPageGrpList = new List<BinderPageGrp>();
    public List<int> m_SortedIndexList = new List<int>();
    public int m_CurrentViewIndex;
    public TextMeshProUGUI m_ViewUpCloseNameText;

    /// <summary>The player looks closely at the binder's card at m_CurrentViewIndex of the sorted list: its name shows.</summary>
    public void EnterViewUpCloseState()
    {
        CardData cardData = CPlayerData.GetCardData(m_SortedIndexList[m_CurrentViewIndex], m_ExpansionType, false);
        MonsterData monsterData = InventoryBase.GetMonsterData(cardData.monsterType);
        m_ViewUpCloseNameText.text = monsterData?.GetName();
    }

    public void SetCanUpdateSort(bool canUpdate) { }

    /// <summary>Lists the binder's card indices by their monster's rarity, rarest first, on pages of twelve.</summary>
    public void SortByCardRarity()
    {
        int cardCount = CPlayerData.GetCardCollectedList(m_ExpansionType, false).Count;
        List<ERarity> rarityList = new List<ERarity>();
        m_SortedIndexList.Clear();
        for (int i = 0; i < cardCount; i++)
        {
            rarityList.Add(InventoryBase.GetMonsterData(CPlayerData.GetMonsterTypeFromCardSaveIndex(i, m_ExpansionType)).Rarity);
            m_SortedIndexList.Add(i);
        }
        m_SortedIndexList.Sort((a, b) => rarityList[b] != rarityList[a] ? rarityList[b].CompareTo(rarityList[a]) : a.CompareTo(b));
        m_MaxIndex = (cardCount + 11) / 12;
    }

    public void UpdateBinderAllCardUI(int binderIndex, int pageIndex) { }
}

public class CollectionBinderUI : MonoBehaviour
{
    public GameObject m_ExpansionSelectScreen;
    public List<Transform> m_ExpansionBtnList = new List<Transform>();

    /// <summary>The player switches the binder to an expansion: the switcher closes and the player's binder shows it.</summary>
    public void OnPressSwitchExpansion(int index)
    {
        m_ExpansionSelectScreen.SetActive(false);
        CSingleton<InteractionPlayerController>.Instance.m_CollectionBinderFlipAnimCtrl.m_ExpansionType = (ECardExpansionType)index;
    }

    public void OnPressSwitchToGradedAlbum() { }

    /// <summary>Opens the binder's expansion switcher.</summary>
    public void OpenSortAlbumScreen(int sortingMethodIndex, int currentExpansionIndex, bool isGradedCardAlbum) => m_ExpansionSelectScreen.SetActive(true);
}

// Placeholder name: the plugin reaches this type only through CardShelf.m_ElectronicCardListener.
public class ElectronicCardListener : MonoBehaviour
{
    public void UpdateCardUI(CardData cardData) { }
}
