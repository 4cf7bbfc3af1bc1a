using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// A mod card expansion. The monster order, index lookup and rarity pools are derived from Cards on
/// first read and kept, and handed out as the same instances each time; assigning Cards rebuilds
/// them on the next read.
/// </summary>
internal class ModCardExpansionData
{
    private Dictionary<EMonsterType, ModCardData> cards = [];
    private List<EMonsterType> sortedMonsterTypes;
    private Dictionary<EMonsterType, int> monsterTypeIndexLookup;
    private Dictionary<ERarity, List<MonsterData>> cardsByRarity;

    internal string Name { get; set; }
    internal string MenuCategory { get; set; }
    internal bool HasRandomFoils { get; set; }
    internal float FoilChance { get; set; }
    internal List<ERarity> Rarities { get; set; } = [];
    internal StreamingAsset<Texture> CardBack { get; set; }
    internal StreamingAsset<Sprite> FoilMask { get; set; }
    internal int TradeUnlockLevel { get; set; }
    internal ICardPriceGenerator CardPriceGenerator { get; set; }
    internal ICardExpGenerator CardExpGenerator { get; set; }
    internal List<Material> PlayCardMaterials { get; set; } = [];

    internal Dictionary<EMonsterType, ModCardData> Cards
    {
        get => cards;
        set
        {
            cards = value;
            sortedMonsterTypes = null;
            monsterTypeIndexLookup = null;
            cardsByRarity = null;
        }
    }

    /// <summary>
    /// Monster types in ascending order. A card's position here is its save index (doubled with
    /// random foils).
    /// </summary>
    internal List<EMonsterType> SortedMonsterTypes => sortedMonsterTypes ??= [.. cards.Keys.OrderBy(monsterType => monsterType)];

    /// <summary>
    /// The inverse of SortedMonsterTypes: monster type to its position there.
    /// </summary>
    internal Dictionary<EMonsterType, int> MonsterTypeIndexLookup => monsterTypeIndexLookup ??= SortedMonsterTypes
        .Select((monsterType, index) => (monsterType, index))
        .ToDictionary(entry => entry.monsterType, entry => entry.index);

    /// <summary>
    /// The cards' monster data grouped by rarity, each list in monster type order.
    /// </summary>
    internal Dictionary<ERarity, List<MonsterData>> CardsByRarity => cardsByRarity ??= MonsterDataList
        .GroupBy(monsterData => monsterData.Rarity)
        .ToDictionary(group => group.Key, group => group.ToList());

    /// <summary>
    /// The cards' monster data in monster type order.
    /// </summary>
    internal IEnumerable<MonsterData> MonsterDataList => SortedMonsterTypes.Select(monsterType => cards[monsterType].MonsterData);
}
