/*
 * Checks prefab definitions from one bundle in a single pass, running every check on each prefab.
 * Errors go to the bundle's error list and the log and set the prefab's IsValid to false. Warnings
 * are only recorded and logged, so the prefab stays valid.
 */
using System;
using System.Collections.Generic;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Shared.Models;
using Logger = ModLogger;

namespace EnhancedPrefabLoader.Core.LoadingPipeline.Validators;

internal class PrefabValidator
{
        internal void Validate(List<PrefabInfo> prefabs, BundleInfo bundleInfo)
    {
        foreach (var prefab in prefabs)
        {
            // A blank name doesn't stop the remaining checks, so later messages print an empty
            // name.
            if (string.IsNullOrWhiteSpace(prefab.Name))
            {
                bundleInfo.errors.Add($"A prefab in {bundleInfo.Name} is missing a Name and will not be processed");
                Logger.Error($"A prefab in {bundleInfo.Name} is missing a Name and will not be processed");
                prefab.IsValid = false;
            }

            if (string.IsNullOrWhiteSpace(prefab.SpriteName))
            {
                bundleInfo.warnings.Add($"{prefab.Name} does not specify a sprite");
                Logger.Warning($"{prefab.Name} does not specify a sprite");
            }

            // This warns only when none of the five placement flags is set; the prefab is still
            // kept valid.
            if (!prefab.AddItemToFurnitureShop && !prefab.IsDecoObject && !prefab.IsDecoWallTexture &&
                !prefab.IsDecoFloorTexture && !prefab.IsDecoCeilingTexture)
            {
                bundleInfo.warnings.Add(
                    $"{prefab.Name} does not specify if it is a Deco or Furniture item and will not be placed in any shop");
                Logger.Warning(
                    $"{prefab.Name} does not specify if it is a Deco or Furniture item and will not be placed in any shop");
            }

            // if a prefab is a texture, we need to check for the existence of normal map, roughness map, and texture and warn if any are missing
            if (prefab.IsDecoWallTexture || prefab.IsDecoFloorTexture || prefab.IsDecoCeilingTexture)
            {
                // The three texture maps are checked independently, and each missing one adds its
                // own warning while the prefab stays valid.
                if (string.IsNullOrWhiteSpace(prefab.NormalMap))
                {
                    bundleInfo.warnings.Add($"{prefab.Name} is missing a normal map.");
                    Logger.Warning($"{prefab.Name} is missing a normal map.");
                }

                if (string.IsNullOrWhiteSpace(prefab.RoughnessMap))
                {
                    bundleInfo.warnings.Add($"{prefab.Name} is missing a roughness map.");
                    Logger.Warning($"{prefab.Name} is missing a roughness map.");
                }

                if (string.IsNullOrWhiteSpace(prefab.Texture))
                {
                    bundleInfo.warnings.Add($"{prefab.Name} is missing a texture.");
                    Logger.Warning($"{prefab.Name} is missing a texture.");
                }
            }

            if (prefab.IsDecoObject)
            {
                // Parsing is case-sensitive and also accepts any integer string. DecoObject and
                // DecoType are checked separately, so both can add errors.
                if (!Enum.TryParse(prefab.DecoObject, out EDecoObject _))
                {
                    bundleInfo.errors.Add(
                        $"{prefab.Name} has an invalid Deco Object value set and will not be processed");
                    Logger.Error(
                        $"{prefab.Name} has an invalid Deco Object value set and will not be processed");
                    prefab.IsValid = false;
                }

                if (!Enum.TryParse(prefab.DecoType, out EDecoType _))
                {
                    bundleInfo.errors.Add(
                        $"{prefab.Name} has an invalid Deco Type value set and will not be processed");
                    Logger.Error(
                        $"{prefab.Name} has an invalid Deco Type value set and will not be processed");
                    prefab.IsValid = false;
                }
            }

            // A prefab can be both a deco object and a furniture shop item, in which case both
            // sets of checks apply.
            if (prefab.AddItemToFurnitureShop)
            {
                if (!Enum.TryParse(prefab.ObjectType, out EObjectType _))
                {
                    bundleInfo.errors.Add(
                        $"{prefab.Name} has an invalid Object type set and will not be processed");
                    Logger.Error(
                        $"{prefab.Name} has an invalid Object type set and will not be processed");
                    prefab.IsValid = false;
                }
            }
        }
    }
}
