using EnhancedPrefabLoader.API.Models;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedPrefabLoader.API.Assets;

/// <summary>
/// Card expansions registered by bundles. Getters return null for an expansion or card that is not
/// registered, unless stated otherwise.
/// </summary>
public interface ICardExpansionLibrary
{
    /// <summary>
    /// The expansion's card back texture.
    /// </summary>
    StreamingAsset<Texture> GetCardExpansionCardBack(ECardExpansionType cardExpansionType);

    /// <summary>
    /// The expansion's foil mask.
    /// </summary>
    StreamingAsset<Sprite> GetCardExpansionFoilMask(ECardExpansionType cardExpansionType);

    /// <summary>
    /// The card's own foil mask, or else the expansion's.
    /// </summary>
    StreamingAsset<Sprite> GetCardFoilMask(ECardExpansionType cardExpansionType, EMonsterType monsterType);

    /// <summary>
    /// The card's own back, or else the expansion's.
    /// </summary>
    StreamingAsset<Texture> GetCardBack(ECardExpansionType cardExpansionType, EMonsterType monsterType);

    /// <summary>
    /// The card's art.
    /// </summary>
    StreamingAsset<Sprite> GetCardSprite(ECardExpansionType cardExpansionType, EMonsterType monsterType);

    /// <summary>
    /// A new dictionary of every card's art in the expansion; empty for an unknown expansion.
    /// </summary>
    IReadOnlyDictionary<EMonsterType, StreamingAsset<Sprite>> GetCardSprites(ECardExpansionType cardExpansionType);

    /// <summary>
    /// The card's monster data, or the game's own when the card is not registered here.
    /// </summary>
    MonsterData GetMonsterData(CardData cardData);

    /// <summary>
    /// The card's monster data, or the game's own when the card is not registered here.
    /// </summary>
    MonsterData GetMonsterData(ECardExpansionType expansionType, EMonsterType monsterType);

    /// <summary>
    /// True when the card is always foil; never for an expansion with random foils.
    /// </summary>
    bool IsCardFoil(ECardExpansionType expansionType, EMonsterType monsterType);

    /// <summary>
    /// True once the player has unlocked a box licence of any of the expansion's items.
    /// </summary>
    bool IsCardExpansionUnlocked(ECardExpansionType expansionType);
}
