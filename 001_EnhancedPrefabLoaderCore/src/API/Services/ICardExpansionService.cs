using EnhancedPrefabLoader.API.Behaviors;

namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Configures registered card expansions. Every member throws <see cref="System.ArgumentException"/>
/// for an expansion (or card) that is not registered.
/// </summary>
public interface ICardExpansionService
{
    /// <summary>
    /// Replaces the generator that prices the expansion's cards.
    /// </summary>
    void SetCardPriceGenerator(ECardExpansionType expansionType, ICardPriceGenerator generator);

    /// <summary>
    /// Replaces the generator that gives EXP for the expansion's cards.
    /// </summary>
    void SetCardExpGenerator(ECardExpansionType expansionType, ICardExpGenerator generator);

    /// <summary>
    /// Sets the chance, as a fraction, that a card of an expansion with random foils is foil.
    /// </summary>
    void SetFoilChance(ECardExpansionType expansionType, float foilChance);

    /// <summary>
    /// Generates a market price for the card with the expansion's price generator.
    /// </summary>
    float GenerateCardMarketPrice(ECardExpansionType cardExpansionType, EMonsterType monsterType, bool isFoil);

    /// <summary>
    /// Generates a market price for the card with the expansion's price generator.
    /// </summary>
    float GenerateCardMarketPrice(CardData cardData);

    /// <summary>
    /// Generates the EXP the card gives, with the expansion's EXP generator.
    /// </summary>
    float GenerateCardExp(CardData cardData);
}
