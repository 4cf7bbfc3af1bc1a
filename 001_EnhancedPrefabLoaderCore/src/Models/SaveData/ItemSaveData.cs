
namespace EnhancedPrefabLoader.Core.Models.SaveData;

/// <summary>
/// The player's progress with one mod item: its stock count, prices, price history and the licence
/// of each box size.
/// </summary>
internal class ItemSaveData : EplBaseSaveData, IResettable, IPriceResettable
{
    public int CurrentItemCount { get; set; }
    public float AverageItemCost { get; set; }
    public float GeneratedCostPrice { get; set; }
    public float GeneratedMarketPrice { get; set; }
    public float ItemPrice { get; set; }
    public float ItemPriceChangePercent { get; set; }
    public FloatList ItemPriceChangeHistory { get; set; }
    public bool IsBigBoxUnlocked { get; set; }
    public bool IsSmallBoxUnlocked { get; set; }

    public void Reset()
    {
        CurrentItemCount = 0;
        AverageItemCost = 0f;
        ItemPrice = 0f;
        IsBigBoxUnlocked = false;
        IsSmallBoxUnlocked = false;
        ResetPrices();
    }

    /// <summary>
    /// Clears the generated cost and market price and the price movement. The player's own set
    /// price and average cost stay.
    /// </summary>
    public void ResetPrices()
    {
        GeneratedCostPrice = 0f;
        GeneratedMarketPrice = 0f;
        ItemPriceChangePercent = 0f;
        ItemPriceChangeHistory = null;
    }
}
