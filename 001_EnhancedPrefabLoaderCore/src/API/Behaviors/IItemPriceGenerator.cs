namespace EnhancedPrefabLoader.API.Behaviors;

/// <summary>
/// Prices the items of one bundle, in place of the built-in pricing. Set through
/// IItemService.SetItemPriceGenerator.
/// </summary>
public interface IItemPriceGenerator
{
    /// <summary>
    /// Returns the purchase cost of an item.
    /// </summary>
    /// <param name="itemType">The item to price.</param>
    /// <param name="baseCost">The item's base cost.</param>
    float GenerateItemCost(EItemType itemType, float baseCost);

    /// <summary>
    /// Returns the market price of an item.
    /// </summary>
    /// <param name="itemType">The item to price.</param>
    /// <param name="costPrice">The item's cost price.</param>
    /// <param name="minMarkup">The minimum markup.</param>
    /// <param name="maxMarkup">The maximum markup.</param>
    float GenerateItemMarketPrice(EItemType itemType, float costPrice, float minMarkup, float maxMarkup);
}
