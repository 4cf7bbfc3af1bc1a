/*
 * Checks item definitions from one bundle, recording each problem in the bundle's error or warning
 * list and in the mod log, and marking a failing item by setting its IsValid to false rather than
 * removing it. Validate makes one pass over every item. For card packs not managed by the API it
 * calls ValidatePackGeneration, which in turn calls ValidateWeightRarityKeys. A second pass then
 * rechecks still-valid card boxes against the packs they spawn. Card packs read each expansion's
 * IsValid flag, so that flag must already be set when this runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Packs.PackGenerators;
using EnhancedPrefabLoader.Shared.Models;
using Logger = ModLogger;

namespace EnhancedPrefabLoader.Core.LoadingPipeline.Validators;

internal class ItemValidator
{
    /// <summary>
    /// Checks within one item don't stop at the first failure, so an item can collect several
    /// errors. An item with a blank name is still checked further, and its later messages print an
    /// empty name.
    /// </summary>
    internal void Validate(List<ItemInfo> items, List<CardExpansionInfo> expansions, BundleInfo bundleInfo)
    {
        foreach (var item in items)
        {
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                bundleInfo.errors.Add($"An item in {bundleInfo.Name} is missing a name and will not be processed");
                Logger.Error($"An item in {bundleInfo.Name} is missing a name and will not be processed");
                item.IsValid = false;
            }

            if (string.IsNullOrWhiteSpace(item.SpriteName))
            {
                bundleInfo.warnings.Add($"{item.Name} is missing a sprite");
                Logger.Warning($"{item.Name} is missing a sprite");
            }

            // Enum.TryParse without the ignoreCase flag matches names case-sensitively, so
            // "cardPack" fails where "CardPack" would pass. It returns false for null, and it also
            // accepts any integer string, including one that names no defined member.
            if (!Enum.TryParse(item.ItemType, out EItemType _))
            {
                bundleInfo.errors.Add($"{item.Name} has an invalid item type and will not be processed");
                Logger.Error($"{item.Name} has an invalid item type and will not be processed");
                item.IsValid = false;
            }

            if (!Enum.TryParse(item.ItemCategory, out EItemCategory category))
            {
                bundleInfo.errors.Add($"{item.Name} has an invalid item category and will not be processed");
                Logger.Error($"{item.Name} has an invalid item category and will not be processed");
                item.IsValid = false;
            }else if (!item.AddItemAsAccessory && !item.AddItemAsBoardGame && !item.AddItemAsFigurine && category != EItemCategory.MainProduct)
            {
                bundleInfo.warnings.Add(
                    $"{item.Name} has no shop categories assigned and will not appear in any shop tab");
                Logger.Warning($"{item.Name} has no shop categories assigned and will not appear in any shop tab");
            }

            // Every entry is checked, and each bad entry adds its own error, so two misspelled
            // entries give two errors.
            if (item.PriceAffectedBy.Count > 0)
            {
                foreach (var priceAffecter in item.PriceAffectedBy)
                {
                    if (!Enum.TryParse(priceAffecter, out EPriceChangeType _))
                    {
                        bundleInfo.errors.Add(
                            $"{item.Name} specifies an invalid price affected by type {priceAffecter} for price affected by and will not be processed");
                        Logger.Error(
                            $"{item.Name} specifies an invalid price affected by type {priceAffecter} for price affected by and will not be processed");
                        item.IsValid = false;
                    }
                }
            }

            // MeshToUse is parsed only when UsesBaseGameMesh is set; otherwise any value is
            // ignored.
            if (item.UsesBaseGameMesh && !Enum.TryParse(item.MeshToUse, out EItemType _))
            {
                bundleInfo.errors.Add(
                    $"{item.Name} specifies an invalid item type {item.MeshToUse} for mesh to use and will not be processed");
                Logger.Error(
                    $"{item.Name} specifies an invalid item type {item.MeshToUse} for mesh to use and will not be processed");
                item.IsValid = false;
            }

            if (item.IsCardBox)
            {
                if (!Enum.TryParse(item.SpawnsPackType, out EItemType _))
                {
                    bundleInfo.errors.Add(
                        $"{item.Name} specifies an invalid spawn pack type {item.SpawnsPackType} and will not be processed");
                    Logger.Error(
                        $"{item.Name} specifies an invalid spawn pack type {item.SpawnsPackType} and will not be processed");
                    item.IsValid = false;
                }
            }

            if (item.IsCardPack)
            {
                if (!Enum.TryParse(item.CardExpansion, out ECardExpansionType _))
                {
                    bundleInfo.errors.Add(
                        $"{item.Name} is declard to be a pack for an invalid expansion type {item.CardExpansion} and will not be processed.");
                    Logger.Error(
                        $"{item.Name} is declard to be a pack for an invalid expansion type {item.CardExpansion} and will not be processed.");
                    item.IsValid = false;
                }
                else
                {
                    // The expansion is found by plain string equality on CardExpansion, and only
                    // the first match counts.
                    var expansion = expansions.FirstOrDefault(e => e.CardExpansion == item.CardExpansion);
                    // An expansion that is missing and one already marked invalid both make the
                    // pack invalid.
                    if (expansion == null || !expansion.IsValid)
                    {
                        bundleInfo.errors.Add(
                            $"{item.Name} references expansion {item.CardExpansion} which was not processed and will not be processed");
                        Logger.Error(
                            $"{item.Name} references expansion {item.CardExpansion} which was not processed and will not be processed");
                        item.IsValid = false;
                    }
                    else if (!item.CanHaveDuplicates && expansion.Cards.Count < 7)
                    {
                        bundleInfo.warnings.Add(
                            $"{item.Name} disallows duplicates but expansion {item.CardExpansion} only has {expansion.Cards.Count} cards; packs will include duplicates to fill all 7 slots");
                        Logger.Warning(
                            $"{item.Name} disallows duplicates but expansion {item.CardExpansion} only has {expansion.Cards.Count} cards; packs will include duplicates to fill all 7 slots");
                    }
                }

                // The pack type is checked even when the expansion check above has already failed.
                if (!Enum.TryParse(item.PackType, out ECollectionPackType _))
                {
                    bundleInfo.errors.Add(
                        $"{item.Name} has an invalid pack type declard and will not be processed.");
                    Logger.Error(
                        $"{item.Name} has an invalid pack type declard and will not be processed.");
                    item.IsValid = false;
                }

                // When ApiManaged is set, all generation-strategy and weight checks are skipped.
                if (!item.ApiManaged)
                {
                    ValidatePackGeneration(item, bundleInfo);
                }
            }
        }

        // a card box whose spawn pack is missing or invalid spawns nothing and will never function
        foreach (var item in items.Where(i => i.IsValid && i.IsCardBox))
        {
            // This runs after the first pass, so a pack listed after its box has already been
            // judged. The pack is matched by ItemType equal to SpawnsPackType among card packs,
            // and only the first match decides.
            var targetPack = items.FirstOrDefault(i => i.IsCardPack && i.ItemType == item.SpawnsPackType);
            if (targetPack == null || !targetPack.IsValid)
            {
                bundleInfo.errors.Add(
                    $"{item.Name} spawns pack {item.SpawnsPackType} which was not processed and will not be processed");
                Logger.Error(
                    $"{item.Name} spawns pack {item.SpawnsPackType} which was not processed and will not be processed");
                item.IsValid = false;
            }
        }

    }

    /// <summary>
    /// Checks a card pack's generation setup. An unparseable strategy returns at once, so the
    /// weight-key and slot checks are skipped for it.
    /// </summary>
    private void ValidatePackGeneration(ItemInfo item, BundleInfo bundleInfo)
    {
        if (!Enum.TryParse(item.PackGenerationStrategy, out PackGenerationStrategy generationStrategy))
        {
            bundleInfo.errors.Add(
                $"{item.Name} has an invalid pack generation strategy declard and will not be processed.");
            Logger.Error(
                $"{item.Name} has an invalid pack generation strategy declard and will not be processed.");
            item.IsValid = false;
            return;
        }

        // check if pack generation weights are valid by having atleast 1 normal weight greater than 0
        var allNormalWeightsAreZero = item.NormalWeights.Count > 0
            ? item.NormalWeights.Values.All(w => w <= 0)
            : item.GenerationWeights.TrueForAll(w => w.NormalWeight <= 0);
        // The NormalWeights dictionary takes precedence, and GenerationWeights is read only when
        // the dictionary is empty. TrueForAll is true for an empty list, so a pack with no normal
        // weights at all counts as all zero. For example, {"Common":0,"Rare":5} passes, but an
        // empty dictionary with an empty list fails under AllRandomWeighted.
        if (generationStrategy == PackGenerationStrategy.AllRandomWeighted && !item.NormalWeightsSuppliedByApi &&
            allNormalWeightsAreZero)
        {
            bundleInfo.errors.Add(
                $"{item.Name} has a pack generation strategy that requires at least 1 normal weight to be greater than 0. Item does not meet this and will not be processed");
            Logger.Error(
                $"{item.Name} has a pack generation strategy that requires at least 1 normal weight to be greater than 0. Item does not meet this and will not be processed");
            item.IsValid = false;
        }

        // God weights use the same rule as normal weights. An error follows only when
        // CanHaveGodPacks is set and the API doesn't supply these weights.
        var allGodPackWeightsAreZero = item.GodWeights.Count > 0
            ? item.GodWeights.Values.All(w => w <= 0)
            : item.GenerationWeights.TrueForAll(w => w.GodPackWeight <= 0);
        if (item.CanHaveGodPacks && !item.GodWeightsSuppliedByApi && allGodPackWeightsAreZero)
        {
            bundleInfo.errors.Add(
                $"{item.Name} can have god packs and requires at least 1 god pack weight to be greater than 0. Item does not meet this and will not be processed");
            Logger.Error(
                $"{item.Name} can have god packs and requires at least 1 god pack weight to be greater than 0. Item does not meet this and will not be processed");
            item.IsValid = false;
        }

        // verify every rarity key in the per-rarity weight dictionaries is a known ERarity value
        ValidateWeightRarityKeys(item, generationStrategy, bundleInfo);

        // When the API supplies slot weights, the Guaranteed coverage checks below are skipped,
        // but the key check above has already run.
        if (item.SlotWeightsSuppliedByApi)
            return;

        // Under Guaranteed with a SlotWeights dictionary, each slot entry needs at least one
        // rarity, and each empty slot gives its own error.
        if (generationStrategy == PackGenerationStrategy.Guaranteed && item.SlotWeights.Count > 0)
        {
            foreach (var slot in item.SlotWeights)
            {
                if (slot.Value.Count == 0)
                {
                    bundleInfo.errors.Add(
                        $"{item.Name} has slot {slot.Key} with no rarities assigned and will not be processed");
                    Logger.Error(
                        $"{item.Name} has slot {slot.Key} with no rarities assigned and will not be processed");
                    item.IsValid = false;
                }
            }

            // Guaranteed packs fill every slot from SlotWeights, so the SlotWeights must cover all pack slots
            var combined = (PackSlot)0;
            // Keys that fail to parse are skipped here because ValidateWeightRarityKeys reports
            // them. Enum.TryParse also accepts comma-separated names and ORs them, so one key can
            // cover several slots.
            foreach (var slot in item.SlotWeights)
            {
                if (Enum.TryParse(slot.Key, out PackSlot mask))
                {
                    combined |= mask;
                }
            }

            var missingSlots = new List<PackSlot>();
            // Every declared PackSlot value except None and All is tested. A slot is missing when
            // it shares no bit with the combined mask; for example, keys covering two of three
            // slots leave the third listed.
            foreach (PackSlot slot in Enum.GetValues(typeof(PackSlot)))
            {
                if (slot == PackSlot.None || slot == PackSlot.All)
                    continue;

                if ((combined & slot) == PackSlot.None)
                {
                    missingSlots.Add(slot);
                }
            }

            if (missingSlots.Count > 0)
            {
                bundleInfo.errors.Add(
                    $"{item.Name} uses the Guaranteed strategy but its slot weights do not cover {string.Join(", ", missingSlots)}; packs would come up short, item will not be processed");
                Logger.Error(
                    $"{item.Name} uses the Guaranteed strategy but its slot weights do not cover {string.Join(", ", missingSlots)}; packs would come up short, item will not be processed");
                item.IsValid = false;
            }
        }
        else if (generationStrategy == PackGenerationStrategy.Guaranteed && item.GenerationWeights.Count == 0)
        {
            bundleInfo.errors.Add(
                $"{item.Name} uses the Guaranteed strategy but declares no slot weights; packs would be empty, item will not be processed");
            Logger.Error(
                $"{item.Name} uses the Guaranteed strategy but declares no slot weights; packs would be empty, item will not be processed");
            item.IsValid = false;
        }
    }

    /// <summary>
    /// Collects every unparseable weight key into one error. A dictionary is checked only when the
    /// strategy or CanHaveGodPacks calls for it and the API doesn't supply it.
    /// </summary>
    private void ValidateWeightRarityKeys(ItemInfo item, PackGenerationStrategy generationStrategy,
        BundleInfo bundleInfo)
    {
        // Each flag mirrors the condition ValidatePackGeneration uses before it checks that set of
        // weights, so a key is checked only where its weights are required.
        var normalIsAuthority = generationStrategy == PackGenerationStrategy.AllRandomWeighted
                                && !item.NormalWeightsSuppliedByApi;
        var godIsAuthority = item.CanHaveGodPacks && !item.GodWeightsSuppliedByApi;
        var slotIsAuthority = generationStrategy == PackGenerationStrategy.Guaranteed
                              && !item.SlotWeightsSuppliedByApi;

        // A HashSet means a key misspelled in several dictionaries is listed once.
        var unknownRarities = new HashSet<string>();

        if (normalIsAuthority)
        {
            foreach (var rarity in item.NormalWeights.Keys)
            {
                if (!Enum.TryParse(rarity, out ERarity _))
                    unknownRarities.Add(rarity);
            }
        }

        if (godIsAuthority)
        {
            foreach (var rarity in item.GodWeights.Keys)
            {
                if (!Enum.TryParse(rarity, out ERarity _))
                    unknownRarities.Add(rarity);
            }
        }

        if (slotIsAuthority)
        {
            foreach (var slot in item.SlotWeights)
            {
                // Slot keys that aren't PackSlot names land in the same set as bad rarity names.
                if (!Enum.TryParse(slot.Key, out PackSlot _))
                    unknownRarities.Add(slot.Key);

                foreach (var rarity in slot.Value.Keys)
                {
                    if (!Enum.TryParse(rarity, out ERarity _))
                        unknownRarities.Add(rarity);
                }
            }
        }

        // if an authoritative dictionary is empty, validate the legacy list that is used as its fallback
        // so misspelled keys don't survive into generation
        if ((normalIsAuthority && item.NormalWeights.Count == 0)
            || (godIsAuthority && item.GodWeights.Count == 0)
            || (slotIsAuthority && item.SlotWeights.Count == 0))
        {
            // The legacy list is checked once, even when more than one authoritative dictionary is
            // empty.
            foreach (var weight in item.GenerationWeights)
            {
                if (!Enum.TryParse(weight.Rarity, out ERarity _))
                    unknownRarities.Add(weight.Rarity);
            }
        }

        // All unknown keys share one message and one error entry, for example "Rare, Epik".
        if (unknownRarities.Count > 0)
        {
            var msg =
                $"{item.Name} has unknown weight keys ({string.Join(", ", unknownRarities)}) and will not be processed";
            bundleInfo.errors.Add(msg);
            Logger.Error(msg);
            item.IsValid = false;
        }
    }
}
