/*
 * Turns each valid card-expansion description from a bundle into runtime expansion data and
 * registers it. For each expansion, it parses the expansion type and builds one ModCardData per
 * listed card, keyed by a monster type taken from the card's position. It then stores a
 * ModCardExpansionData in the shared expansion library under that type, records the type on the
 * bundle, and registers save data sized from the card count. Enum names are read with Enum.Parse,
 * so an unknown name throws out of Process and leaves later expansions in the list unprocessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static BundleAssetsPreloader;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Cards;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Cards.PriceGenerators;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Core.Models.SaveData;
using EnhancedPrefabLoader.Shared.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.LoadingPipeline.Processors;

internal class CardExpansionProcessor
{
    internal void Process(List<CardExpansionInfo> cardExpansions, BundleInfo bundleInfo, BundleAssets assets)
    {
        foreach (var cardExpansion in cardExpansions.Where(ce => ce.IsValid))
        {
            // A new dictionary is made for each expansion, so card keys restart for every
            // expansion.
            var cards = new Dictionary<EMonsterType, ModCardData>();
            var expansionType = Enum.Parse<ECardExpansionType>(cardExpansion.CardExpansion);

            foreach (var (card, index) in cardExpansion.Cards.Select((card, index) => (card, index)))
            {
                // The monster type comes from the card's position: index 0 becomes (EMonsterType)1
                // and index 2 becomes 3, so the value 0 is never used as a key.
                var monsterType = (EMonsterType)(index + 1);

                cards[monsterType] = new ModCardData
                {
                    Icon = new StreamingAsset<Sprite>(bundleInfo.BundlePath, card.Sprite),
                    FoilMask = string.IsNullOrWhiteSpace(card.FoilMask) ? null : new StreamingAsset<Sprite>(bundleInfo.BundlePath, card.FoilMask),
                    Cardback = string.IsNullOrWhiteSpace(card.Cardback) ? null : new StreamingAsset<Texture>(bundleInfo.BundlePath, card.Cardback),
                    IsFoil = card.IsFoil,
                    ExpansionType = expansionType,
                    BorderType = Enum.Parse<ECardBorderType>(card.BorderType),
                    MonsterData = new MonsterData
                    {
                        Name = card.Name,
                        ElementIndex = Enum.Parse<EElementIndex>(card.ElementType),
                        Rarity = Enum.Parse<ERarity>(card.Rarity),
                        MonsterType = monsterType,
                        NextEvolution = EMonsterType.None,
                        PreviousEvolution = EMonsterType.None,
                        Description = "xxx yyy",
                    },
                };
            }

            var rarities = cardExpansion.Rarities.Select(r => Enum.Parse<ERarity>(r)).ToList();
            var cardPriceGeneratorStrategy = Enum.Parse<CardPriceGenerationStrategy>(cardExpansion.CardPriceStrategy);

            // The indexer replaces any entry already stored for this expansion type, so the last
            // expansion processed with a given type wins. Play-card material names that are not in
            // the bundle's materials are dropped silently.
            EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData[expansionType] = new ModCardExpansionData
            {
                // Basic expansion data
                Name = cardExpansion.Name,
                MenuCategory = cardExpansion.MenuCategory,
                HasRandomFoils = cardExpansion.HasRandomFoils,
                FoilChance = cardExpansion.FoilChance,
                Cards = cards,
                Rarities = rarities,
                CardBack = new StreamingAsset<Texture>(bundleInfo.BundlePath, cardExpansion.Cardback),
                FoilMask = new StreamingAsset<Sprite>(bundleInfo.BundlePath, cardExpansion.FoilMask),
                TradeUnlockLevel = cardExpansion.TradeUnlockLevel,
                CardPriceGenerator = CardPriceGeneratorFactory.For(cardPriceGeneratorStrategy, cardExpansion),
                CardExpGenerator = new CardExpGenerator(),
                PlayCardMaterials = [.. cardExpansion.PlayCardMaterials.Where(assets.Materials.ContainsKey).Select(m => assets.Materials[m])],
            };

            bundleInfo.expansionTypes.Add(expansionType);

            // Each card counts once, or twice when random foils are on; for example, 30 cards with
            // HasRandomFoils gives 60.
            var availableCardCount = cards.Count * (cardExpansion.HasRandomFoils ? 2 : 1);
            EplRuntimeData.Services.SaveDataManager.RegisterSaveData(
                bundleInfo.BundleId,
                expansionType,
                new CardExpansionSaveData(availableCardCount));
        }
    }
}
