// Stand-in for the game's Assembly-CSharp (the game can't be had here): CPlayerData, the static player state.
// The ten per-item/per-deco List fields below are the ones the preloader weaves; the methods that read
// and write them index them directly, so that weaving has real calls to rewrite.
using System.Collections.Generic;
using System.Linq;

public class CPlayerData
{
    /// <summary>Base game item types; the plugin treats indices from here on as mod items.</summary>
    public const int BaseItemTypeCount = 130;
    /// <summary>Base game deco objects; the plugin treats indices from here on as mod decos.</summary>
    public const int BaseDecoObjectCount = 184;
    /// <summary>Base game collection sort slots (one per base expansion slot).</summary>
    public const int BaseCollectionSortCount = 8;

    // Woven lists (Patcher.Initialize), one slot per item type / restock entry / deco / expansion.
    public static List<int> m_CurrentTotalItemCountList = NewList(BaseItemTypeCount, 0);
    public static List<float> m_GeneratedMarketPriceList = NewList(BaseItemTypeCount, 0f);
    public static List<float> m_GeneratedCostPriceList = NewList(BaseItemTypeCount, 0f);
    public static List<float> m_ItemPricePercentChangeList = NewList(BaseItemTypeCount, 0f);
    public static List<float> m_AverageItemCostList = NewList(BaseItemTypeCount, 0f);
    public static List<float> m_SetItemPriceList = NewList(BaseItemTypeCount, 0f);
    public static List<FloatList> m_ItemPricePercentPastChangeList = Enumerable.Range(0, BaseItemTypeCount).Select(_ => new FloatList()).ToList();
    public static List<bool> m_IsItemLicenseUnlocked = NewList(BaseItemTypeCount, false);
    public static List<int> m_DecorationInventoryList = NewList(BaseDecoObjectCount, 0);
    public static List<int> m_CollectionSortingMethodIndexList = NewList(BaseCollectionSortCount, 0);

    public static bool m_IsShopOpen;
    public static CustomerTournamentData m_PlayerTournamentData = new CustomerTournamentData();
    public static double m_CoinAmountDouble;
    public static ECardExpansionType m_DonationQuickFillCardExpansionType;
    public static ECardExpansionType m_QuickFillCardExpansionType;
    public static ECardExpansionType m_WorkbenchCardExpansionType;
    public static ERestockSortingType m_RestockSortingType;
    public static GradeCardSubmitSet m_CurrentGradeCardSubmitSet;
    public static int m_CurrentDay;
    public static int m_ShopLevel;
    public static int m_UnlockRoomCount;
    public static int m_UnlockWarehouseRoomCount;
    public static List<CardData> m_HoldCardDataList = new List<CardData>();
    public static List<CompactCardDataAmount> m_GradedCardInventoryList = new List<CompactCardDataAmount>();
    public static List<DeckCompactCardDataList> m_DeckCompactCardDataList = new List<DeckCompactCardDataList>();
    public static List<EItemType> m_HoldItemTypeList = new List<EItemType>();
    public static List<GradeCardSubmitSet> m_GradeCardInProgressList = new List<GradeCardSubmitSet>();
    public static List<int> m_SpawnBoxItemCountWaitingList = new List<int>();
    public static List<int> m_SpawnBoxRestockIndexWaitingList = new List<int>();
    public static List<int> m_StockSoldList = NewList(BaseItemTypeCount, 0);
    public static List<PackageBoxItemSaveData> m_PackageBoxItemSaveDataList = new List<PackageBoxItemSaveData>();
    public static TournamentData m_TournamentData = new TournamentData();

    private static List<T> NewList<T>(int count, T value) => Enumerable.Repeat(value, count).ToList();

    /// <summary>The shop's open sign: the day's clock runs only while the shop is open.</summary>
    public static void SetShopOpen(bool isOpen) => m_IsShopOpen = isOpen;

    #region Items (woven lists)

    public static float GetItemCost(EItemType itemType) => m_GeneratedCostPriceList[(int)itemType];
    public static float GetItemMarketPrice(EItemType itemType) => m_GeneratedMarketPriceList[(int)itemType];
    public static float GetItemPricePercentChange(EItemType itemType) => m_ItemPricePercentChangeList[(int)itemType];
    public static List<float> GetPastItemPricePercentChange(EItemType itemType) => m_ItemPricePercentPastChangeList[(int)itemType].floatDataList;
    public static float GetAverageItemCost(EItemType itemType) => m_AverageItemCostList[(int)itemType];
    public static void SetAverageItemCost(EItemType itemType, float cost) => m_AverageItemCostList[(int)itemType] = cost;
    public static float GetItemPrice(EItemType itemType) => m_SetItemPriceList[(int)itemType];
    public static void SetItemPrice(EItemType itemType, float priceSet) => m_SetItemPriceList[(int)itemType] = priceSet;
    public static int GetCurrentTotalItemCount(EItemType itemType) => m_CurrentTotalItemCountList[(int)itemType];
    public static void AddCurrentTotalItemCount(EItemType itemType, int addAmount) => m_CurrentTotalItemCountList[(int)itemType] += addAmount;
    public static bool GetIsItemLicenseUnlocked(int index) => m_IsItemLicenseUnlocked[index];
    public static void SetUnlockItemLicense(int index) => m_IsItemLicenseUnlocked[index] = true;
    public static int GetDecorationInventory(EDecoObject decoObject) => m_DecorationInventoryList[(int)decoObject];
    public static void AddDecorationInventory(EDecoObject decoObject, int addAmount) => m_DecorationInventoryList[(int)decoObject] += addAmount;
    public static int GetCollectionSortingMethodIndex(ECardExpansionType expansionType) => m_CollectionSortingMethodIndexList[(int)expansionType];
    public static void SetCollectionSortingMethodIndex(ECardExpansionType expansionType, int sortingMethodIndex) => m_CollectionSortingMethodIndexList[(int)expansionType] = sortingMethodIndex;

    #endregion

    #region Cards

    /// <summary>Cards per monster: six borders, doubled with foils; Ghost cards have the full-art border only.</summary>
    public static int GetCardAmountPerMonsterType(ECardExpansionType expansionType, bool includeFoilCount)
    {
        int borderCount = expansionType == ECardExpansionType.Ghost ? 1 : 6;
        return includeFoilCount ? borderCount * 2 : borderCount;
    }

    public static ECardBorderType GetCardBorderType(int borderTypeIndex, ECardExpansionType expansionType)
    {
        return expansionType == ECardExpansionType.Ghost ? ECardBorderType.FullArt : (ECardBorderType)(borderTypeIndex % GetCardAmountPerMonsterType(expansionType, false));
    }

    public static EMonsterType GetMonsterTypeFromCardSaveIndex(int index, ECardExpansionType expansionType)
    {
        List<EMonsterType> shownMonsterList = InventoryBase.GetShownMonsterList(expansionType);
        int monsterIndex = index / GetCardAmountPerMonsterType(expansionType, true);
        return shownMonsterList != null && monsterIndex >= 0 && monsterIndex < shownMonsterList.Count ? shownMonsterList[monsterIndex] : EMonsterType.None;
    }

    public static CardData GetCardData(int cardIndex, ECardExpansionType expansionType, bool isDestiny = false)
    {
        int perMonster = GetCardAmountPerMonsterType(expansionType, false);
        return new CardData
        {
            monsterType = GetMonsterTypeFromCardSaveIndex(cardIndex, expansionType),
            isFoil = cardIndex % GetCardAmountPerMonsterType(expansionType, true) >= perMonster,
            borderType = GetCardBorderType(cardIndex, expansionType),
            expansionType = expansionType,
            isDestiny = isDestiny
        };
    }

    public static bool HasGradedCardInAlbum(CardData cardData) => false;
    public static CardData GetGradedCardData(CompactCardDataAmount compactCardData)
    {
        CardData cardData = GetCardData(compactCardData.cardSaveIndex, compactCardData.expansionType, compactCardData.isDestiny);
        cardData.cardGrade = compactCardData.amount;
        cardData.gradedCardIndex = compactCardData.gradedCardIndex;
        return cardData;
    }
    /// <summary>
    /// Every card price getter here, and the price-change getter, returns 0 whatever the card. In
    /// the game, each card has its own market price that changes over time.
    /// </summary>
    public static float GetCardMarketPrice(CardData cardData) => 0f;
    public static float GetCardMarketPrice(int index, ECardExpansionType expansionType, bool isDestiny = false, int cardGrade = 0) => 0f;
    public static float GetCardMarketPriceCustomPercent(int index, ECardExpansionType expansionType, bool isDestiny, float percent, int cardGrade) => 0f;
    public static float GetCardPrice(CardData cardData) => 0f;
    public static float GetCardPricePercentChange(int cardIndex, ECardExpansionType expansionType, bool isDestiny) => 0f;
    public static float GetCardPriceUsingIndex(int index, ECardExpansionType expansionType, bool isDestiny, int cardGrade) => 0f;
    public static int GetCardAmount(CardData cardData) => GetCardAmountByIndex(GetCardSaveIndex(cardData), cardData.expansionType, cardData.isDestiny);

    /// <summary>The count at a save index of the collected list; a card outside the list (the base collection is kept empty here) has none.</summary>
    public static int GetCardAmountByIndex(int index, ECardExpansionType expansionType, bool isDestiny = false)
    {
        List<int> cardCountList = GetCardCollectedList(expansionType, isDestiny);
        return index >= 0 && index < cardCountList.Count ? cardCountList[index] : 0;
    }
    /// <summary>
    /// This stub returns save index 0 for every card, so GetCardAmount always looks up index 0. In
    /// the game, each card maps to its own save index.
    /// </summary>
    public static int GetCardSaveIndex(CardData cardData) => 0;
    public static int GetTotalCardCollectedAmount() => 0;
    public static List<bool> GetIsCardCollectedList(ECardExpansionType expansionType, bool isDimension = false) => new List<bool>();
    public static List<float> GetPastCardPricePercentChange(int cardIndex, ECardExpansionType expansionType, bool isDestiny) => new List<float>();
    /// <summary>
    /// Both collected lists come back new and empty on each call in this stub, so every count read
    /// through them is 0. In the game, they hold the player's collection for that expansion.
    /// </summary>
    public static List<int> GetCardCollectedList(ECardExpansionType expansionType, bool isDimension = false) => new List<int>();
    public static string GetFullCardTypeName(CardData cardData, bool ignoreRarity) => string.Empty;
    /// <summary>
    /// AddCard, ReduceCard, SetCard and the other card writers below do nothing in this stub. In
    /// the game, they change the player's card counts, prices and graded cards.
    /// </summary>
    public static void AddCard(CardData cardData, int addAmount) { }
    public static void AddCardPricePercentChange(int cardIndex, ECardExpansionType expansionType, bool isDestiny, float percentChange) { }
    public static void ReduceCard(CardData cardData, int reduceAmount) { }
    public static void ReduceCardUsingIndex(int index, ECardExpansionType expansionType, bool isDestiny, int reduceAmount) { }
    public static void RemoveGradedCard(CardData cardData, bool removeFromAlbumList) { }
    public static void SetCard(CardData cardData, int amount) { }
    public static void SetCardGeneratedMarketPrice(int cardIndex, ECardExpansionType expansionType, bool isDestiny, float price) { }
    public static void SetCardPrice(CardData cardData, float priceSet) { }
    public static void UpdatePastCardPricePercentChange() { }

    #endregion
}
