/*
 * Checks sanitized bundle descriptors. It marks bundles, expansions and custom shops invalid and
 * records errors and warnings on the BundleInfo. One instance keeps the bundle ids and expansion
 * ids it has seen across every call, so the first bundle to claim an id keeps it and later ones
 * are flagged. A bundle that is already invalid, or whose asset file is missing, skips all content
 * checks. Otherwise the prefab, expansion, expansion-id, item and custom-shop checks run in that
 * fixed order.
 */
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.LoadingPipeline.Validators;
using EnhancedPrefabLoader.Shared.Models;
using System.Collections.Generic;
using System.IO;

namespace EnhancedPrefabLoader.Core.LoadingPipeline;

internal class ValidationService
{
    private readonly PrefabValidator prefabValidator = new();
    private readonly CardExpansionValidator cardExpansionValidator = new();
    private readonly ItemValidator itemValidator = new();

    // Bundle ids seen across every descriptor validated. A duplicate only produces a warning;
    // the bundle still loads.
    private readonly HashSet<string> seenBundleIds = [];

    // CardExpansion ids seen across every descriptor validated. A duplicate marks the
    // expansion invalid.
    private readonly HashSet<string> seenExpansionIds = [];

    internal void Validate(BundleDescriptor descriptor, BundleInfo bundleInfo)
    {
        // HashSet.Add returns false for an id already seen. The id is recorded before the file
        // check, so a bundle that fails below still claims its id.
        if (!seenBundleIds.Add(bundleInfo.BundleId))
        {
            var warning = $"Duplicate BundleId '{bundleInfo.BundleId}' — another loaded bundle already uses this id. BundleIds are meant to be unique; '{bundleInfo.Name}' will still load, but duplicate ids may cause issues in future releases if uniqueness is ever enforced.";
            bundleInfo.warnings.Add(warning);
            ModLogger.Warning(warning);
        }

        if (!File.Exists(bundleInfo.BundlePath))
        {
            bundleInfo.errors.Add($"No asset bundle found for {descriptor.Name}");
            ModLogger.Error($"No asset bundle found for {descriptor.Name}");
            bundleInfo.IsValid = false;
        }

        // This also returns early for a bundle marked invalid before this call, not just one that
        // failed the file check.
        if (!bundleInfo.IsValid)
        {
            return;
        }

        prefabValidator.Validate(descriptor.Prefabs, bundleInfo);
        cardExpansionValidator.Validate(descriptor.CardExpansions, bundleInfo);
        // This runs after the expansion content checks, so only expansions that passed them claim
        // an id. The item check then sees the final list.
        ValidateUniqueExpansionIds(descriptor.CardExpansions, bundleInfo);
        itemValidator.Validate(descriptor.Items, descriptor.CardExpansions, bundleInfo);
        ValidateCustomShops(descriptor.CustomShops, bundleInfo);
    }

    internal void ValidateCustomShops(List<CustomShopInfo> customShops, BundleInfo bundleInfo)
    {
        // A shop with a blank PhoneAppId is marked invalid, but the bundle itself stays valid.
        foreach (var customShopInfo in customShops)
        {
            if (string.IsNullOrWhiteSpace(customShopInfo.PhoneAppId))
            {
                bundleInfo.errors.Add($"{bundleInfo.Name} has a phone app specified with no phone app id.");
                ModLogger.Error($"{bundleInfo.Name} has a phone app specified with no phone app id.");
                customShopInfo.IsValid = false;
            }
        }
    }

    private void ValidateUniqueExpansionIds(List<CardExpansionInfo> cardExpansions, BundleInfo bundleInfo)
    {
        foreach (var cardExpansionInfo in cardExpansions)
        {
            // Expansions that are already invalid are skipped and do not reserve their id. Among
            // valid ones, the first to be validated keeps the id.
            if (cardExpansionInfo.IsValid && !seenExpansionIds.Add(cardExpansionInfo.CardExpansion))
            {
                var error = $"Duplicate CardExpansion id '{cardExpansionInfo.CardExpansion}' in '{bundleInfo.Name}' — another loaded expansion already uses this id, skipping the expansion and any packs that reference it.";
                bundleInfo.errors.Add(error);
                ModLogger.Error(error);
                cardExpansionInfo.IsValid = false;
            }
        }
    }
}
