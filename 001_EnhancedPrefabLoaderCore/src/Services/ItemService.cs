using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Core.Models.SaveData;
using EnhancedPrefabLoader.Core.Packs.PackGenerators;
using EnhancedPrefabLoader.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Services
{
    /// <summary>
    /// Handles item, restock, and licensing management.
    /// </summary>
    internal class ItemService : IItemService
    {
        /// <summary>
        /// Sets a fully custom pack generator for a registered pack item.
        /// </summary>
        /// <param name="pack">The pack item to configure.</param>
        /// <param name="generator">The generator implementation.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetPackGenerator(EItemType pack, IPackGenerator generator)
        {
            // Replaces only the normal-pack generator. God packs roll through GodPackGenerator, so
            // this call never changes how god packs are filled.
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            generationData.PackGenerator = generator;
        }

        /// <summary>
        /// Sets the normal rarity weight for a registered pack item.
        /// </summary>
        /// <param name="pack">The pack item to configure.</param>
        /// <param name="rarity">The rarity to update.</param>
        /// <param name="weight">The new weight.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetNormalGenerationWeight(EItemType pack, ERarity rarity, float weight)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            // A pack with an empty table stays empty rather than gaining a single rarity. The
            // event in GeneratePackContent then still sees the table as absent and passes null for
            // it.
            if (generationData.NormalGenerationWeights.Count == 0)
            {
                return; // Pack has no normal rarity weights (e.g., foil-only pack)
            }

            generationData.NormalGenerationWeights[rarity] = weight;
        }

        /// <summary>
        /// Sets the god-pack rarity weight for a registered pack item.
        /// </summary>
        /// <param name="pack">The pack item to configure.</param>
        /// <param name="rarity">The rarity to update.</param>
        /// <param name="weight">The new weight.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetGodGenerationWeight(EItemType pack, ERarity rarity, float weight)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            // Same rule as the normal table: an empty god table stays empty and is reported to
            // listeners as null.
            if (generationData.GodGenerationWeights.Count == 0)
            {
                return; // Pack has no god rarity weights
            }

            generationData.GodGenerationWeights[rarity] = weight;
        }

        /// <summary>
        /// Sets the weight for a specific rarity within a pack slot.
        /// </summary>
        /// <param name="pack">The pack item to configure.</param>
        /// <param name="slot">The slot to update.</param>
        /// <param name="rarity">The slot rarity.</param>
        /// <param name="weight">The new weight.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetSlotWeight(EItemType pack, PackSlot slot, ERarity rarity, float weight)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            // An unknown slot is ignored rather than created, so the pack's slot layout never
            // changes from here.
            if (!generationData.PackSlotWeights.TryGetValue(slot, out var weights))
            {
                return; // Pack doesnt have this slot
            }

            weights[rarity] = weight; // Update the rarity weight in the slot
        }

        /// <summary>
        /// Sets a custom item price generator for a registered bundle.
        /// </summary>
        /// <param name="bundleId">The bundle ID whose items should use the generator.</param>
        /// <param name="generator">The generator implementation.</param>
        public void SetItemPriceGenerator(string bundleId, IItemPriceGenerator generator)
        {
            // Keyed by bundle ID. A later call for the same bundle replaces the earlier generator,
            // and the ID is not checked against registered bundles.
            EplRuntimeData.Assets.ItemLibrary.ItemPriceGenerators[bundleId] = generator;
        }

        /// <summary>
        /// Generates pack contents for a registered pack item.
        /// </summary>
        /// <param name="pack">The pack item to generate content for.</param>
        /// <returns>The generated pack cards.</returns>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        /// <exception cref="InvalidOperationException">Thrown when expansion data cannot be found.</exception>
        public List<CardData> GeneratePackContent(EItemType pack)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"Type {pack} is not a valid pack.");
            }

            // GodPackPercentage is a fraction compared against Random.value: 0.05 gives roughly 5
            // god packs per 100. A value of 0 never rolls one. The roll is made before the event
            // so listeners are told the outcome.
            bool isGodPack = generationData.CanHaveGodPack && UnityEngine.Random.value < generationData.GodPackPercentage;
            EplRuntimeData.Events.ItemEvents.FireBeforePackGenerated(new PackGenerationEventArgs
            {
                Pack = pack,
                IsGodPack = isGodPack,
                NormalWeights = generationData.NormalGenerationWeights.Count > 0 ? generationData.NormalGenerationWeights : null,
                GodWeights = generationData.GodGenerationWeights.Count > 0 ? generationData.GodGenerationWeights : null,
                SlotWeights = generationData.PackSlotWeights.Count > 0 ? generationData.PackSlotWeights : null
            });

            // God packs use their own generator. Either generator may be unset, and that case
            // falls back to all-random generation, logging an error on every pack opened.
            IPackGenerator? gen = isGodPack ? generationData.GodPackGenerator : generationData.PackGenerator;
            if (gen == null)
            {
                ModLogger.Error($"Pack {pack} has no pack generator assigned. API managed packs need a " +
                                "generator set via SetPackGenerator. Falling back to all random generation.");
                gen = PackGeneratorFactory.For(PackGenerationStrategy.AllRandom, generationData);
            }

            // This check comes after BeforePackGenerated has fired. A missing expansion therefore
            // throws after listeners have already been notified, and AfterPackGenerated is never
            // fired.
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(generationData.Expansion, out var expansionData))
            {
                throw new InvalidOperationException($"Unable to find expansion data for {generationData.Expansion}");
            }

            var monsterList = expansionData.MonsterDataList.ToList();
            var packContent = gen.GeneratePack(generationData.Expansion, monsterList, expansionData.HasRandomFoils);

            // Track new cards
            CardExpansionSaveData? expansionSave = EplRuntimeData.Services.SaveDataManager
                .TryGetSaveData<ECardExpansionType, CardExpansionSaveData>(generationData.Expansion, out var s) ? s : null;

            // Construct the final result
            var cards = new List<CardData>();
            foreach (var mData in packContent)
            {
                // Every monster type the generator returns must have an entry in the expansion's
                // Cards.
                var card = expansionData.Cards[mData.MonsterType].ToCardData();

                // Foil is rolled only for expansions with random foils, and every card of a god
                // pack is foil. Otherwise isFoil keeps whatever ToCardData set.
                if (expansionData.HasRandomFoils)
                {
                    card.isFoil = isGodPack || UnityEngine.Random.value < expansionData.FoilChance;
                }

                if (expansionSave != null)
                {
                    // CardCountList has no slot for None. With random foils each monster takes two
                    // slots, non-foil then foil. Example: MonsterType 3 gives index 2, or 4
                    // non-foil and 5 foil with foils.
                    int index = (int)mData.MonsterType - 1; // Subtract 1 to account for the 'None' type
                    if (expansionData.HasRandomFoils)
                    {
                        index = index * 2 + (card.isFoil ? 1 : 0);
                    }

                    // Counts are not updated here, so the same new card appearing twice in one
                    // pack is marked new both times. Without save data isNew is left as ToCardData
                    // set it.
                    card.isNew = expansionSave.CardCountList[index] == 0;
                }

                cards.Add(card);
            }

            EplRuntimeData.Events.ItemEvents.FireAfterPackGenerated(new PackGeneratedEventArgs
            {
                Pack = pack,
                IsGodPack = isGodPack,
                Cards = cards
            });

            return cards;
        }

        /// <summary>
        /// Generates the purchase cost for an item using the registered item pricing behavior.
        /// </summary>
        /// <param name="itemType">The item type to price.</param>
        /// <returns>The generated item cost.</returns>
        public float GenerateItemCost(EItemType itemType)
        {
            var itemData = InventoryBase.GetItemData(itemType);
            var bundleId = EplRuntimeData.Assets.BundleRegistry.GetBundleIdFor(itemType);
            // A bundle's price generator takes precedence over both built-in rules below.
            if (bundleId != null && EplRuntimeData.Assets.ItemLibrary.ItemPriceGenerators.TryGetValue(bundleId, out var gen))
            {
                return gen.GenerateItemCost(itemType, itemData.baseCost);
            }

            // Range(0.9, 1.3) clamped to 1..1.3 turns the quarter of rolls below 1 into exactly
            // baseCost: baseCost 10 gives 10 to 13. A box follows 8 times the followed item's
            // current cost, with its roll of 0.9..1.2 clamped to 1..1.15. A cost of 2 gives 16 to
            // 18.4.
            if (itemData.boxFollowItemPrice == EItemType.None)
            {
                // Market price is between x1 to x1.3
                return itemData.baseCost * UnityEngine.Mathf.Clamp(UnityEngine.Random.Range(0.9f, 1.3f), 1f, 1.3f);
            }

            // Market price is between x8 to x9.2
            return CPlayerData.GetItemCost(itemData.boxFollowItemPrice) * 8f
                * UnityEngine.Mathf.Clamp(UnityEngine.Random.Range(0.9f, 1.2f), 1f, 1.15f);
        }

        /// <summary>
        /// Generates a market price using the registered bundle-aware pricing strategy.
        /// </summary>
        /// <param name="itemType">The item type being stocked.</param>
        /// <param name="costPrice">The cost price of the item.</param>
        /// <param name="minMarkup">The minimum randomized markup.</param>
        /// <param name="maxMarkup">The maximum randomized markup.</param>
        /// <returns>The generated market price.</returns>
        public float GenerateItemMarketPrice(EItemType itemType, float costPrice, float minMarkup, float maxMarkup)
        {
            var itemData = InventoryBase.GetItemData(itemType);
            var bundleId = EplRuntimeData.Assets.BundleRegistry.GetBundleIdFor(itemType);

            // A bundle's generator takes precedence here too, so the markup rules below apply only
            // to items without one.
            if (bundleId != null && EplRuntimeData.Assets.ItemLibrary.ItemPriceGenerators.TryGetValue(bundleId, out var gen))
            {
                return gen.GenerateItemMarketPrice(itemType, costPrice, minMarkup, maxMarkup);
            }

            if (itemData.boxFollowItemPrice == EItemType.None)
            {
                // Example: costPrice 10 with markups 1.5 and 3.0 gives 15 to 30.
                return costPrice * UnityEngine.Random.Range(minMarkup, maxMarkup);
            }

            // Boxes ignore costPrice and take 8 times the followed item's current market price
            // times the markup.
            return CPlayerData.GetItemMarketPrice(itemData.boxFollowItemPrice) * 8f
                * UnityEngine.Random.Range(minMarkup, maxMarkup);
        }

        /// <summary>
        /// Generates a market price for an inventory slot by resolving the slot's effective item type and
        /// applying percentage-based markup randomisation.
        /// </summary>
        /// <param name="index">The slot's stored item index, resolved against any final-type override map.</param>
        /// <param name="costPrice">The cost price of the item.</param>
        /// <returns>The generated market price.</returns>
        internal float GenerateItemMarketPrice(int index, float costPrice)
        {
            // The stored index can be overridden, so it is resolved to the effective item type
            // before any item data is read.
            var itemType = ItemTypeResolver.Resolve(index);
            var itemData = InventoryBase.GetItemData(itemType);

            float minMarkup = itemData.marketPriceMinPercent;
            float maxMarkup = itemData.marketPriceMaxPercent;

            // Fall back to default markups when none are set
            if (minMarkup == 0f)
            {
                // Only the minimum is checked, so a zero minimum also discards any maximum that
                // was set. With these defaults a cost of 10 gives 15 to 30.
                minMarkup = 1.5f;
                maxMarkup = 3.0f;
            }

            return GenerateItemMarketPrice(itemType, costPrice, minMarkup, maxMarkup);
        }

        /// <summary>
        /// Sets the god-pack percentage for a registered pack item.
        /// </summary>
        /// <param name="pack">The pack item to configure.</param>
        /// <param name="percentage">The new god-pack percentage.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetGodPackPercentage(EItemType pack, float percentage)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            // Has no effect on rolls while CanHaveGodPack is false for this pack.
            generationData.GodPackPercentage = percentage;
        }

        /// <summary>
        /// Enables or disables the god-pack chance for a registered pack item.
        /// </summary>
        /// <param name="pack">The pack item to configure.</param>
        /// <param name="enabled">Whether rolling for a god pack is enabled.</param>
        /// <param name="percentage">The new god-pack probability.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetGodPack(EItemType pack, bool enabled, float percentage)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            // Sets both fields, so disabling here also overwrites the stored percentage.
            generationData.CanHaveGodPack = enabled;
            generationData.GodPackPercentage = percentage;
        }

        /// <summary>
        /// Toggles whether a registered pack can roll god packs.
        /// </summary>
        /// <param name="pack">The pack item to update.</param>
        /// <param name="enabled">Whether god packs should be available.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="pack"/> is not a registered card pack.</exception>
        public void SetCanHaveGodPacks(EItemType pack, bool enabled)
        {
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(pack, out var generationData))
            {
                throw new ArgumentException($"{pack} is not a registered card pack item.");
            }

            generationData.CanHaveGodPack = enabled;
        }

        /// <summary>
        /// Makes one item follow another item's pricing settings.
        /// </summary>
        /// <param name="itemType">The item to update.</param>
        /// <param name="sourceItemType">The source item to copy pricing from.</param>
        public void SetFollowItemPrice(EItemType itemType, EItemType sourceItemType)
        {
            var item = InventoryBase.GetItemData(itemType);
            var sourceItem = InventoryBase.GetItemData(sourceItemType);
            // Values are read once at call time; later changes to the source item are not
            // followed. boxFollowItemPrice is left as it was.
            item.baseCost = sourceItem.baseCost;
            item.marketPriceMinPercent = sourceItem.marketPriceMinPercent;
            item.marketPriceMaxPercent = sourceItem.marketPriceMaxPercent;
        }

        /// <summary>
        /// Sets the market price percentage range for an item.
        /// </summary>
        /// <param name="itemType">The item to update.</param>
        /// <param name="min">The minimum markup percentage.</param>
        /// <param name="max">The maximum markup percentage.</param>
        public void SetMarketPricePercent(EItemType itemType, float min, float max)
        {
            var item = InventoryBase.GetItemData(itemType);
            item.marketPriceMinPercent = min;
            item.marketPriceMaxPercent = max;
        }

        /// <summary>
        /// Makes a box item follow another item's box price.
        /// </summary>
        /// <param name="itemType">The box item to update.</param>
        /// <param name="followItemType">The item whose price the box should follow.</param>
        public void SetAutoBoxPrice(EItemType itemType, EItemType followItemType)
        {
            var item = InventoryBase.GetItemData(itemType);
            // Any value other than None makes both cost and market price use 8 times the followed
            // item's price. None returns to the item's own pricing.
            item.boxFollowItemPrice = followItemType;
        }

        /// <summary>
        /// Sets the license unlock price for a box item and size.
        /// </summary>
        /// <param name="itemType">The box item to update.</param>
        /// <param name="isBigBox">Whether the update targets the big box license.</param>
        /// <param name="price">The new license price.</param>
        public void SetLicensePrice(EItemType itemType, bool isBigBox, float price)
        {
            // Small and big box licences are separate entries. Only the first match is updated,
            // and an unmatched pair is ignored without error.
            foreach (var item in EplRuntimeData.Assets.ItemLibrary.RestockEntries)
            {
                if (item.RestockData.itemType == itemType && item.RestockData.isBigBox == isBigBox)
                {
                    item.RestockData.licensePrice = price;
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the required shop level to unlock a box license.
        /// </summary>
        /// <param name="itemType">The box item to update.</param>
        /// <param name="isBigBox">Whether the requirement targets the big box license.</param>
        /// <param name="level">The required shop level.</param>
        public void SetLicenseLevel(EItemType itemType, bool isBigBox, int level)
        {
            // Same matching rule as SetLicensePrice: first match only, and no match is ignored.
            foreach (var item in EplRuntimeData.Assets.ItemLibrary.RestockEntries)
            {
                if (item.RestockData.itemType == itemType && item.RestockData.isBigBox == isBigBox)
                {
                    item.RestockData.licenseShopLevelRequired = level;
                    return;
                }
            }
        }

        /// <summary>
        /// Generates a purchase cost for a raw item index, resolving overrides before delegating.
        /// </summary>
        /// <param name="index">The item index to price, which may be overridden at runtime.</param>
        /// <returns>The generated item cost.</returns>
        internal float GenerateItemCost(int index)
        {
            // The index is resolved to its effective item type before pricing.
            var itemType = ItemTypeResolver.Resolve(index);
            return GenerateItemCost(itemType);
        }
    }
}
