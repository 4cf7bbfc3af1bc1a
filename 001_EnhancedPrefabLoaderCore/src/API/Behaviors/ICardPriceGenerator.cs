using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Behaviors;

/// <summary>
/// Prices the cards of a card expansion.
/// </summary>
public interface ICardPriceGenerator
{
    /// <summary>
    /// Returns a market price for one card.
    /// </summary>
    /// <param name="expansionType">The card's expansion.</param>
    /// <param name="monsterType">The card's monster.</param>
    /// <param name="borderType">The card's border.</param>
    /// <param name="rarity">The monster's rarity.</param>
    /// <param name="expansionRarities">The expansion's rarities, in the expansion's order.</param>
    /// <param name="isFoil">Whether the card is foil.</param>
    float GenerateCardMarketPrice(ECardExpansionType expansionType, EMonsterType monsterType, ECardBorderType borderType, ERarity rarity, List<ERarity> expansionRarities, bool isFoil);
}
