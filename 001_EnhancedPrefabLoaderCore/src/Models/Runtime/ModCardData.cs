using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// One card of a mod expansion. FoilMask and Cardback are null when the card names none; the
/// expansion's own mask and back are used then.
/// </summary>
internal class ModCardData
{
    internal StreamingAsset<Sprite> Icon { get; set; }
    internal StreamingAsset<Sprite> FoilMask { get; set; }
    internal StreamingAsset<Texture> Cardback { get; set; }
    internal bool IsFoil { get; set; }
    internal ECardExpansionType ExpansionType { get; set; }
    internal ECardBorderType BorderType { get; set; }
    internal MonsterData MonsterData { get; set; }

    /// <summary>
    /// Builds a new game card for this card on each call, so callers may change the grade, foil or
    /// new flags on it without touching the mod data.
    /// </summary>
    internal CardData ToCardData() => new CardData
    {
        monsterType = MonsterData.MonsterType,
        expansionType = ExpansionType,
        borderType = BorderType,
        isFoil = IsFoil,
    };
}
