/*
 * Cleans a bundle descriptor in place before it is validated, filling blank or missing values with
 * defaults and rewriting names, types, rarities and weight-table keys through the shared Sanitize
 * extension. Expansions are processed before items, and that order matters because each card pack
 * later looks up its expansion by the already sanitized CardExpansion id. While it runs, Sanitize
 * collects every entry whose value it assumes the API will supply. When all entries are done, it
 * emits one warning per field for them, and it also warns about pack weights given to rarities the
 * matching expansion has no cards for.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Cards.PriceGenerators;
using EnhancedPrefabLoader.Shared.Extensions;
using EnhancedPrefabLoader.Shared.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EnhancedPrefabLoader.Core.LoadingPipeline;

internal class SanitizerService
{
    private const float DefaultFoilChance = 0.025f;
    private const float DefaultGodPackPercentage = 0.0002f;

    /// <summary>
    /// Every change is written straight back into descriptor and bundleInfo, and warnings are
    /// appended to bundleInfo.warnings. The assumedFields map lives only for this call, so the
    /// assumed-API warnings never mix entries from different bundles.
    /// </summary>
    internal void Sanitize(BundleDescriptor descriptor, BundleInfo bundleInfo)
    {
        // Field name -> names of the entries whose value is assumed to be supplied by the API.
        Dictionary<string, List<string>> assumedFields = [];
        const string defaultCardPriceStrategy = "Default";

        // Fall back to the bundle file when the bundle declares no name or id.
        if (string.IsNullOrWhiteSpace(bundleInfo.Name))
        {
            // For example, a BundlePath ending in "cards/mybundle.bundle" gives the name
            // "mybundle".
            bundleInfo.Name = Path.GetFileNameWithoutExtension(bundleInfo.BundlePath);
        }

        if (string.IsNullOrWhiteSpace(bundleInfo.BundleId))
        {
            bundleInfo.BundleId = bundleInfo.BundlePath;
        }

        foreach (PrefabInfo prefabInfo in descriptor.Prefabs)
        {
            if (string.IsNullOrWhiteSpace(prefabInfo.PrefabName))
            {
                // A blank PrefabName falls back to the entry's Name, so later lookups have a
                // prefab name to use.
                prefabInfo.PrefabName = prefabInfo.Name;
            }

            prefabInfo.ObjectType = prefabInfo.ObjectType.Sanitize();
            prefabInfo.DecoObject = prefabInfo.DecoObject.Sanitize();
            prefabInfo.DecoType = prefabInfo.DecoType.Sanitize();
        }
        
        foreach (CardExpansionInfo cardExpansionInfo in descriptor.CardExpansions)
        {
            cardExpansionInfo.CardExpansion = cardExpansionInfo.CardExpansion.Sanitize();

            if (string.IsNullOrWhiteSpace(cardExpansionInfo.CardPriceStrategy))
            {
                // The expansion is marked API-supplied only if it was not already, so it is
                // recorded once. Expansions that were already flagged get the default without a
                // warning.
                if (!cardExpansionInfo.CardPriceStrategySuppliedByApi)
                {
                    cardExpansionInfo.CardPriceStrategySuppliedByApi = true;
                    RecordAssumedApiField(assumedFields, nameof(CardExpansionInfo.CardPriceStrategy), cardExpansionInfo.Name);
                }
                cardExpansionInfo.CardPriceStrategy = defaultCardPriceStrategy;
            }

            cardExpansionInfo.CardPriceStrategy = cardExpansionInfo.CardPriceStrategy.Sanitize();
            // The strategy is reset here only for API-supplied values. A non-API strategy that
            // does not parse is left in place, so CardExpansionValidator can reject the expansion.
            // For example, an empty strategy becomes "Default" and is flagged at 54–57, so it
            // always reaches this point as API-supplied.
            if (cardExpansionInfo.CardPriceStrategySuppliedByApi && !Enum.TryParse(cardExpansionInfo.CardPriceStrategy, out CardPriceGenerationStrategy _))
            {
                cardExpansionInfo.CardPriceStrategy = defaultCardPriceStrategy;
            }
            
            // A chance of exactly 0 with random foils on is taken as unset and becomes 0.025,
            // which is 2.5%. Any other value, including a negative one, is kept.
            if (cardExpansionInfo.HasRandomFoils && cardExpansionInfo.FoilChance == 0f)
            {
                cardExpansionInfo.FoilChance = DefaultFoilChance;
            }
            
            for (var i = 0; i < cardExpansionInfo.Rarities.Count; i++)
            {
                cardExpansionInfo.Rarities[i] = cardExpansionInfo.Rarities[i].Sanitize();
            }
            
            foreach (CardInfo card in cardExpansionInfo.Cards)
            {
                card.Rarity = card.Rarity.Sanitize();
                card.BorderType = card.BorderType.Sanitize();
                card.ElementType = card.ElementType.Sanitize();
            }
        }
        
        foreach (ItemInfo item in descriptor.Items)
        {
            // Items with neither box type set get their big-box settings moved to the small box.
            if (!item.HasBigBox && !item.HasSmallBox)
            {
                item.HasSmallBox = true;
                item.SmallBoxHideTillUnlocked = item.BigBoxHideTillUnlocked;
                item.SmallBoxLicensePrice = item.BigBoxLicensePrice;
                item.SmallBoxLicenseLevelRequirement = item.BigBoxLicenseLevelRequirement;
                item.SmallBoxIgnoreDoubleImage = item.BigBoxIgnoreDoubleImage;
                item.BigBoxHideTillUnlocked = false;
                item.BigBoxLicensePrice = 0f;
                item.BigBoxLicenseLevelRequirement = 0;
                item.BigBoxIgnoreDoubleImage = false;
            }

            if (item.IsCardPack || item.IsCardBox || item.IsBulkBox)
            {
                // A pack, box or bulk box with no mesh of its own falls back to a base-game mesh.
                // The ternary checks pack first, then box, so an item flagged as both pack and box
                // gets BasicCardPack.
                if (string.IsNullOrWhiteSpace(item.Mesh) && !item.UsesBaseGameMesh)
                {
                    item.UsesBaseGameMesh = true;
                    item.MeshToUse = item.IsCardPack ? "BasicCardPack" : item.IsCardBox ? "BasicCardBox" : "BulkBox_TetramonBase";
                }

                // Only packs that allow god packs and have a god-pack percentage at or below zero
                // get the default of 0.0002.
                if (item.IsCardPack && item.CanHaveGodPacks && item.GodPackPercentage <= 0f)
                {
                    item.GodPackPercentage = DefaultGodPackPercentage;
                }
            }

            for (var i = 0; i < item.PriceAffectedBy.Count; i++)
            {
                item.PriceAffectedBy[i] = item.PriceAffectedBy[i].Sanitize();
            }

            if (item.IsCardPack)
            {
                // A pack without a pack type or generation strategy is assumed to be API-managed.
                if (!item.ApiManaged)
                {
                    // The check runs before the PackType fallback at 138, so a blank PackType
                    // still triggers the API-managed assumption even though it is filled in right
                    // after.
                    if (string.IsNullOrWhiteSpace(item.PackType) || string.IsNullOrWhiteSpace(item.PackGenerationStrategy))
                    {
                        item.ApiManaged = true;
                        RecordAssumedApiField(assumedFields, nameof(ItemInfo.PackGenerationStrategy), item.Name);
                        RecordAssumedApiField(assumedFields, nameof(ItemInfo.NormalWeights), item.Name);
                        RecordAssumedApiField(assumedFields, nameof(ItemInfo.GodWeights), item.Name);
                        RecordAssumedApiField(assumedFields, nameof(ItemInfo.SlotWeights), item.Name);
                        RecordAssumedApiField(assumedFields, nameof(ItemInfo.CanHaveGodPacks), item.Name);
                        RecordAssumedApiField(assumedFields, nameof(ItemInfo.GodPackPercentage), item.Name);
                    }
                }
                
                if (string.IsNullOrWhiteSpace(item.PackType))
                {
                    item.PackType = item.ItemType;
                }

                // This applies to every API-managed pack, whether it was assumed just above or
                // declared in the bundle. Five weight and god-pack values are then treated as
                // API-supplied.
                if (item.ApiManaged)
                {
                    item.NormalWeightsSuppliedByApi = true;
                    item.GodWeightsSuppliedByApi = true;
                    item.SlotWeightsSuppliedByApi = true;
                    item.CanHaveGodPacksSuppliedByApi = true;
                    item.GodPackPercentageSuppliedByApi = true;
                }
            }

            // This must run before the FollowItemPrice check at 162, because setting
            // FollowItemPriceSuppliedByApi here suppresses the invalid-value warning for every
            // item in such a bundle.
            if (descriptor.ItemPricesSuppliedByApi)
            {
                item.MarketPricePercentSuppliedByApi = true;
                item.FollowItemPriceSuppliedByApi = true;
                item.AutoBoxPriceSuppliedByApi = true;
            }

            item.CardExpansion = item.CardExpansion.Sanitize();
            item.FollowItemPrice = item.FollowItemPrice.Sanitize();
            // Blank values and "None" (matched without regard to case) are accepted as they are.
            // Any other value must parse as an EItemType name. For example, "Nonsense" is replaced
            // with "None".
            if (!string.IsNullOrWhiteSpace(item.FollowItemPrice) && !item.FollowItemPrice.Equals("None", StringComparison.OrdinalIgnoreCase) && !Enum.TryParse(item.FollowItemPrice, out EItemType _))
            {
                // Only warn when the value was not supplied by the API.
                if (!item.FollowItemPriceSuppliedByApi)
                {
                    var warning = $"{item.Name} specifies an invalid item type {item.FollowItemPrice} for FollowItemPrice. Defaulting to None.";
                    bundleInfo.warnings.Add(warning);
                    ModLogger.Warning(warning);
                }
                item.FollowItemPrice = "None";
            }
            item.ItemCategory = item.ItemCategory.Sanitize();
            item.ItemType = item.ItemType.Sanitize();
            item.PackType = item.PackType.Sanitize();
            item.SpawnsPackType = item.SpawnsPackType.Sanitize();
            item.MeshToUse = item.MeshToUse.Sanitize();

            foreach (RarityWeightInfo weight in item.GenerationWeights)
            {
                weight.Rarity = weight.Rarity.Sanitize();
            }

            // Each table is rebuilt so its keys match the sanitized rarity names used by
            // expansions. ToDictionary throws if two original keys sanitize to the same string.
            // This has to happen before the expansion lookup below, which compares keys against
            // the expansion's sanitized rarities.
            item.NormalWeights = item.NormalWeights.ToDictionary(kvp => kvp.Key.Sanitize(), kvp => kvp.Value);
            item.GodWeights = item.GodWeights.ToDictionary(kvp => kvp.Key.Sanitize(), kvp => kvp.Value);
            item.SlotWeights = item.SlotWeights.ToDictionary(kvp => kvp.Key.Sanitize(), kvp => kvp.Value.ToDictionary(inner => inner.Key.Sanitize(), inner => inner.Value));

            if (item.IsCardPack && !string.IsNullOrWhiteSpace(item.CardExpansion))
            {
                // If several expansions share an id, only the first one in the list is used. An
                // unmatched id leaves the weights untouched.
                var expansion = descriptor.CardExpansions.FirstOrDefault(e => e.CardExpansion == item.CardExpansion);
                if (expansion != null)
                {
                    // Without generation weights, every expansion rarity gets a zero entry in each weight table.
                    if (item.GenerationWeights.Count == 0)
                    {
                        // TryAdd keeps any existing weight and skips blank rarities. For example,
                        // rarities [Common, Rare] with NormalWeights {Common: 5} become {Common:
                        // 5, Rare: 0}, and each slot table gains the same zero entries.
                        foreach (var rarity in expansion.Rarities.Where(r => !string.IsNullOrWhiteSpace(r)))
                        {
                            item.NormalWeights.TryAdd(rarity, 0f);
                            item.GodWeights.TryAdd(rarity, 0f);
                            foreach (var slot in item.SlotWeights)
                            {
                                slot.Value.TryAdd(rarity, 0f);
                            }
                        }
                    }

                    // This runs for every pack that has a matching expansion, whether or not it
                    // has generation weights.
                    ZeroUnsupportedRarityWeights(item, expansion, bundleInfo);
                }
            }
        }
        
        // Runs once after all prefabs, expansions and items, so each field yields a single warning
        // that lists every affected entry.
        WarnAssumedApiFields(assumedFields, bundleInfo);
    }

    /// <summary>
    /// Files the entry name under the field's list and creates that list on first use. Recording
    /// the same name twice lists it twice.
    /// </summary>
    private void RecordAssumedApiField(Dictionary<string, List<string>> assumedFields, string field, string name)
    {
        assumedFields.GetOrAdd(field, _ => []).Add(name);
    }

    /// <summary>
    /// Emits one warning per field recorded by <see cref="RecordAssumedApiField"/>, naming the
    /// entries whose value is assumed to be supplied by the API.
    /// </summary>
    private void WarnAssumedApiFields(Dictionary<string, List<string>> assumedFields, BundleInfo bundleInfo)
    {
        foreach (var (field, names) in assumedFields)
        {
            // For example, two expansions A and B with no strategy produce one warning that begins
            // "CardPriceStrategy is not set for A, B".
            var warning = $"{field} is not set for {string.Join(", ", names)} and is assumed to be supplied via the EPL API. This assumption will likely be removed in a future release — if this value really is supplied through the API, rebundle with the \"Supplied by API\" option checked for it in the bundle exporter.";
            bundleInfo.warnings.Add(warning);
            ModLogger.Warning(warning);
        }
    }

    // Weights assigned to rarities the expansion has no cards for are set to 0, with a warning.
    private void ZeroUnsupportedRarityWeights(ItemInfo item, CardExpansionInfo expansion, BundleInfo bundleInfo)
    {
        // A rarity counts as supported only if at least one card uses it, even if it appears in
        // expansion.Rarities. Matching uses the default string comparison, so it is
        // case-sensitive.
        var supportedRarities = new HashSet<string>(expansion.Cards.Select(c => c.Rarity));
        // Because this is a set, a rarity cleared in several tables still produces only one
        // warning.
        var cleared = new HashSet<string>();

        // The keys are copied to a list first, so values can be overwritten while the loop runs.
        foreach (var rarity in item.NormalWeights.Keys.ToList())
        {
            // Only positive weights are cleared. The zero entries added at 198 and any negative
            // weights are left alone and produce no warning.
            if (item.NormalWeights[rarity] > 0f && !supportedRarities.Contains(rarity))
            {
                item.NormalWeights[rarity] = 0f;
                cleared.Add(rarity);
            }
        }

        foreach (var rarity in item.GodWeights.Keys.ToList())
        {
            if (item.GodWeights[rarity] > 0f && !supportedRarities.Contains(rarity))
            {
                item.GodWeights[rarity] = 0f;
                cleared.Add(rarity);
            }
        }

        // Only the inner slot tables are modified, so the outer enumeration can run directly on
        // SlotWeights.
        foreach (var slot in item.SlotWeights)
        {
            foreach (var rarity in slot.Value.Keys.ToList())
            {
                if (slot.Value[rarity] > 0f && !supportedRarities.Contains(rarity))
                {
                    slot.Value[rarity] = 0f;
                    cleared.Add(rarity);
                }
            }
        }

        // A generation-weight entry is cleared when its rarity has no cards and either its normal
        // weight or its god-pack weight is positive. Both weights are then set to 0.
        foreach (var weight in item.GenerationWeights)
        {
            if (!supportedRarities.Contains(weight.Rarity)
                && (weight.NormalWeight > 0f || weight.GodPackWeight > 0f))
            {
                weight.NormalWeight = 0f;
                weight.GodPackWeight = 0f;
                cleared.Add(weight.Rarity);
            }
        }

        foreach (var rarity in cleared)
        {
            var warning = $"{item.Name} has weight assigned to rarity {rarity} but expansion {expansion.Name} has no cards with that rarity. Weight has been set to 0.";
            bundleInfo.warnings.Add(warning);
            ModLogger.Warning(warning);
        }
    }
}
