namespace EnhancedPrefabLoader.API.Behaviors;

/// <summary>
/// Gives the EXP a card of a card expansion is worth.
/// </summary>
public interface ICardExpGenerator
{
    /// <summary>
    /// Returns the card's EXP; callers truncate it to a whole number.
    /// </summary>
    float CalculateExp(CardData cardData);
}
