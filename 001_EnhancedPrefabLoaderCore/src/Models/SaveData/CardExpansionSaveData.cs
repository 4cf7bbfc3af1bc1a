using System;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// The player's collection and card prices for one mod expansion. Every list holds one slot per
/// available card: one per card, or two (non-foil, foil) when the expansion has random foils.
/// </summary>
internal class CardExpansionSaveData : EplBaseSaveData, IResettable, IPriceResettable, IPostLoadNormalizer
{
    /// <summary>
    /// Graded prices per card: grade g is stored at element g-1.
    /// </summary>
    private const int GradeCount = 10;

    public List<int> CardCountList { get; set; } = [];
    public List<bool> IsCardCollectedList { get; set; } = [];
    public List<float> CardPriceList { get; set; } = [];
    public List<List<float>> GradedCardPriceList { get; set; } = [];
    public List<MarketPrice> CardMarketPriceList { get; set; } = [];

    public CardExpansionSaveData()
    {
    }

    public CardExpansionSaveData(int availableCardCount)
    {
        Resize(availableCardCount);
    }

    public void Reset()
    {
        for (int i = 0; i < CardCountList.Count; i++)
        {
            CardCountList[i] = 0;
            IsCardCollectedList[i] = false;
            CardPriceList[i] = 0f;
            GradedCardPriceList[i] = NewGradedPrices();
        }
        ResetPrices();
    }

    /// <summary>
    /// Clears every card's generated market price and price movement, so that the next price
    /// generation fills them anew. The player's own set prices stay.
    /// </summary>
    public void ResetPrices()
    {
        for (int i = 0; i < CardMarketPriceList.Count; i++)
        {
            CardMarketPriceList[i] = new MarketPrice();
        }
    }

    /// <summary>
    /// A loaded entry carries the card count of the save, so every list is fitted to the card count
    /// of the expansion now loaded under the key's expansion type: slots of new cards are added
    /// empty and slots past the last card are dropped. Missing lists are recreated. When the
    /// expansion is not loaded, the lists are only fitted to the length of the card count list.
    /// </summary>
    public void NormalizeAfterLoad(string key)
    {
        CardCountList ??= [];
        int availableCardCount = CardCountList.Count;

        string typeName = key.Substring(key.IndexOf(':') + 1);
        if (Enum.TryParse(typeName, out ECardExpansionType expansionType)
            && EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out var expansionData))
        {
            availableCardCount = expansionData.Cards.Count * (expansionData.HasRandomFoils ? 2 : 1);
        }

        Resize(availableCardCount);
    }

    private void Resize(int availableCardCount)
    {
        CardCountList = Fit(CardCountList, availableCardCount, () => 0);
        IsCardCollectedList = Fit(IsCardCollectedList, availableCardCount, () => false);
        CardPriceList = Fit(CardPriceList, availableCardCount, () => 0f);
        GradedCardPriceList = Fit(GradedCardPriceList, availableCardCount, NewGradedPrices);
        CardMarketPriceList = Fit(CardMarketPriceList, availableCardCount, () => new MarketPrice());

        for (int i = 0; i < availableCardCount; i++)
        {
            GradedCardPriceList[i] = Fit(GradedCardPriceList[i], GradeCount, () => 0f);
            CardMarketPriceList[i] ??= new MarketPrice();
        }
    }

    private static List<float> NewGradedPrices() => Fit(null, GradeCount, () => 0f);

    private static List<T> Fit<T>(List<T> list, int count, Func<T> create)
    {
        list ??= new List<T>(count);
        if (list.Count > count)
        {
            list.RemoveRange(count, list.Count - count);
        }
        while (list.Count < count)
        {
            list.Add(create());
        }
        return list;
    }
}
