/*
 * Maps a card's market price to experience. Prices below 10 interpolate from 2 to 10, and higher
 * prices grow with log10, so 100 gives 57. The result is clamped to 2–150.
 */
using EnhancedPrefabLoader.API.Behaviors;
using TMPro;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Cards.ExpGenerators;

internal class CardExpGenerator : ICardExpGenerator
{
    public float CalculateExp(CardData cardData)
    {
        float marketPrice = Mathf.Max(0.01f, CPlayerData.GetCardMarketPrice(cardData));
        var exp = marketPrice < 10 ? Mathf.RoundToInt(Mathf.Lerp(2, 10, marketPrice / 10)) : Mathf.RoundToInt(10 + (Mathf.Log10(marketPrice) - 1) * 47.1831f);
        return Mathf.Clamp(exp, 2, 150);
    }
}
