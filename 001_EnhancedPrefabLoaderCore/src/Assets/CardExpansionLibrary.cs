/*
 * Stores custom card expansions, keyed by expansion type, and answers lookups for their card
 * backs, foil masks, card icons, monster data and foil flags. Card-level lookups look for the
 * expansion first and then the card inside it. Foil masks and card backs fall back from the card's
 * own asset to the expansion's asset. Monster data falls back to InventoryBase when nothing is
 * registered. The unlock check reads the shared runtime lookup and save data rather than this
 * class's own dictionary.
 */
using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Assets
{
    internal class CardExpansionLibrary : ICardExpansionLibrary
    {
        /// <summary>
        /// The single source for every getter in this class, so an expansion that is missing here
        /// makes them return null, an empty result, false or the InventoryBase fallback.
        /// </summary>
        internal Dictionary<ECardExpansionType, ModCardExpansionData> CardExpansionData { get; set; } = new();
        /// <summary>
        /// Built from CardExpansionData on first read and then cached in _playCardMaterialSets.
        /// Expansions with no play materials are skipped, and entries added later only appear if
        /// the cache is cleared to null.
        /// </summary>
        internal List<(ECardExpansionType CardExpansionType, List<Material> PlayMaterials)> PlayCardMaterialSets =>
            _playCardMaterialSets ??= CardExpansionData.Where(kvp => kvp.Value.PlayCardMaterials.Count > 0)
                                                       .Select(kvp => (kvp.Key, kvp.Value.PlayCardMaterials)).ToList();

        private List<(ECardExpansionType CardExpansionType, List<Material> PlayMaterials)> _playCardMaterialSets;
        internal Dictionary<ECardExpansionType, int> CurrentExpansionToCurrentSort { get; set; } = [];
        /// <summary>
        /// Fixed, shared list of exactly four expansion types, created once for all instances.
        /// </summary>
        internal static IReadOnlyList<ECardExpansionType> BaseExpansionTypes { get; } = [ECardExpansionType.Tetramon,
                                                                                         ECardExpansionType.Destiny,
                                                                                         ECardExpansionType.Ghost,
                                                                                         ECardExpansionType.Starter];
        /// <summary>
        /// Returns null when the expansion is not registered.
        /// </summary>
        public StreamingAsset<Texture> GetCardExpansionCardBack(ECardExpansionType cardExpansionType) => CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData modCardExpansionData) ? modCardExpansionData.CardBack : null;
        public StreamingAsset<Sprite> GetCardExpansionFoilMask(ECardExpansionType cardExpansionType) => CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData modCardExpansionData) ? modCardExpansionData.FoilMask : null;
        /// <summary>
        /// Returns the card's own mask if it has one, otherwise the expansion's mask. An expansion
        /// that has a mask and a card whose FoilMask is null gives the expansion mask, and a card
        /// that is not registered gives null.
        /// </summary>
        public StreamingAsset<Sprite> GetCardFoilMask(ECardExpansionType cardExpansionType, EMonsterType monsterType) => CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData modCardExpansionData) && modCardExpansionData.Cards.TryGetValue(monsterType, out ModCardData cardData) ? cardData.FoilMask ?? modCardExpansionData.FoilMask : null;
        /// <summary>
        /// Uses the same card-then-expansion fallback as GetCardFoilMask, with null when the
        /// expansion or card is missing.
        /// </summary>
        public StreamingAsset<Texture> GetCardBack(ECardExpansionType cardExpansionType, EMonsterType monsterType) => CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData modCardExpansionData) && modCardExpansionData.Cards.TryGetValue(monsterType, out ModCardData cardData) ? cardData.Cardback ?? modCardExpansionData.CardBack : null;
        public StreamingAsset<Sprite> GetCardSprite(ECardExpansionType cardExpansionType, EMonsterType monsterType) => CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData modCardExpansionData) && modCardExpansionData.Cards.TryGetValue(monsterType, out ModCardData cardData) ? cardData.Icon : null;
        /// <summary>
        /// Builds a new dictionary on each call. An unknown expansion gives an empty dictionary
        /// rather than null.
        /// </summary>
        public IReadOnlyDictionary<EMonsterType, StreamingAsset<Sprite>> GetCardSprites(ECardExpansionType cardExpansionType) => CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData modCardExpansion) ? modCardExpansion.Cards.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Icon) : new Dictionary<EMonsterType, StreamingAsset<Sprite>>();
        /// <summary>
        /// Uses the registered card's MonsterData when both the expansion and the card exist.
        /// Otherwise it falls back to InventoryBase for the monster type alone.
        /// </summary>
        public MonsterData GetMonsterData(CardData cardData)
        {
            if (CardExpansionData.TryGetValue(cardData.expansionType, out ModCardExpansionData modCardExpansionData))
            {
                return modCardExpansionData.Cards.TryGetValue(cardData.monsterType, out ModCardData modCardData) ? modCardData.MonsterData : InventoryBase.GetMonsterData(cardData.monsterType);
            }
            return InventoryBase.GetMonsterData(cardData.monsterType);
        }

        /// <summary>
        /// Overload with the same fallback rule that takes the two keys directly instead of a
        /// CardData.
        /// </summary>
        public MonsterData GetMonsterData(ECardExpansionType expansionType, EMonsterType monsterType)
        {
            if (CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData modCardExpansionData))
            {
                return modCardExpansionData.Cards.TryGetValue(monsterType, out ModCardData cardData) ? cardData.MonsterData : InventoryBase.GetMonsterData(monsterType);
            }
            return InventoryBase.GetMonsterData(monsterType);
        }

        /// <summary>
        /// False when the expansion uses random foils, so a card's IsFoil only counts for
        /// expansions with fixed foils. It is also false for an unknown expansion or card.
        /// </summary>
        public bool IsCardFoil(ECardExpansionType expansionType, EMonsterType monsterType) => CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData modCardExpansionData)
                                                                                            && !modCardExpansionData.HasRandomFoils
                                                                                            && modCardExpansionData.Cards.TryGetValue(monsterType, out var card)
                                                                                            && card.IsFoil;

        /// <summary>
        /// True as soon as any item linked to the expansion has save data with its big or small box
        /// unlocked. There is no linked item list, an empty list, or no unlocked item gives false.
        /// </summary>
        public bool IsCardExpansionUnlocked(ECardExpansionType expansionType)
        {
            bool hasExpansionItems = EplRuntimeData.Assets.LookupLibrary.ExpansionItemLookup.TryGetValue(expansionType, out var expansionItems);
            if (!hasExpansionItems)
            {
                return false;
            }
            foreach (EItemType item in expansionItems)
            {
                var hasSaveData = EplRuntimeData.Services.SaveDataManager.TryGetSaveData(item, out Models.SaveData.ItemSaveData saveData);
                if (hasSaveData && (saveData.IsBigBoxUnlocked || saveData.IsSmallBoxUnlocked))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
