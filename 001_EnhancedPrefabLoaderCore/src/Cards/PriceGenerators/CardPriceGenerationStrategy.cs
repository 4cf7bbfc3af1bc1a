namespace EnhancedPrefabLoader.Core.Cards.PriceGenerators;

/// <summary>
/// Parsed by name from a card expansion's CardPriceStrategy. A blank strategy is sanitized to Default.
/// </summary>
internal enum CardPriceGenerationStrategy
{
    Default,
    RarityDriven
}
