namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Draws mod cards in the game's CardUI.
/// </summary>
public interface ICardUIService
{
    /// <summary>
    /// Restyles the CardUI for the mod card: its card back, foil mask and the mod card layout. The
    /// card's art is not set here: the game's own SetCardUI draws it, from the card's expansion.
    /// </summary>
    /// <exception cref="System.ArgumentException">Thrown when the card's expansion is not registered.</exception>
    void ApplyEplCardUI(CardUI cardUI, CardData cardData);

    /// <summary>
    /// Undoes ApplyEplCardUI, returning the CardUI to the game's own look.
    /// </summary>
    void RestoreOriginalCardUI(CardUI cardUI, CardData cardData);
}
