/*
 * Keeps the per-bundle BundleInfo records and answers ownership questions about enum assets and
 * deco textures by delegating to a BundleAssetTracker. RegisterBundle first writes every item,
 * furniture, deco, expansion and texture entry into the tracker, then stores or merges the
 * BundleInfo, so one call updates both. The DecoFlags overloads turn the flag into its name to
 * match the category strings RegisterBundle uses, while the string overloads expect that name
 * already. Restock checks read the lookup library rather than the tracker.
 */
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.API.Registry;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Registry
{
    internal class BundleRegistry : IBundleRegistry
    {
        /// <summary>
        /// Every registration and ownership lookup goes through this one instance, which the
        /// constructor supplies.
        /// </summary>
        private BundleAssetTracker assetTracker;
        /// <summary>
        /// Keyed by bundle id and holds at most one record per id; later scans of the same id are
        /// merged into it.
        /// </summary>
        private readonly Dictionary<string, BundleInfo> bundleInfo;
        public BundleRegistry(BundleAssetTracker assetTracker)
        {
            this.assetTracker = assetTracker;
            this.bundleInfo = new Dictionary<string, BundleInfo>();
        }

        internal void RegisterBundle(BundleInfo bundleInfo)
        {
            // The tracker overwrites by value, so if two bundles list the same item type, the one
            // registered last owns it, even though both records still list it.
            foreach (EItemType itemType in bundleInfo.itemTypes)
            {
                this.assetTracker.Register(bundleInfo.BundleId, itemType);
            }

            foreach (EObjectType objectType in bundleInfo.furnitureTypes)
            {
                this.assetTracker.Register(bundleInfo.BundleId, objectType);
            }

            foreach (EDecoObject decoObject in bundleInfo.decoObjects)
            {
                this.assetTracker.Register(bundleInfo.BundleId, decoObject);
            }

            foreach (ECardExpansionType expansionType in bundleInfo.expansionTypes)
            {
                this.assetTracker.Register(bundleInfo.BundleId, expansionType);
            }

            // Texture names are filed under the DecoFlags member name as their category, so a wall
            // texture is stored under "Wall". GetBundleIdFor(DecoFlags, ...) converts the flag the
            // same way, so the keys agree.
            foreach (string wallTexture in bundleInfo.wallTextures)
            {
                this.assetTracker.Register(bundleInfo.BundleId, DecoFlags.Wall.ToString(), wallTexture);
            }

            foreach (string ceilingTexture in bundleInfo.ceilingTextures)
            {
                this.assetTracker.Register(bundleInfo.BundleId, DecoFlags.Ceiling.ToString(), ceilingTexture);
            }

            foreach (string floorTexture in bundleInfo.floorTextures)
            {
                this.assetTracker.Register(bundleInfo.BundleId, DecoFlags.Floor.ToString(), floorTexture);
            }

            // A bundle (and its id) may be scanned and registered more than once during one load.
            // Merge into the existing record rather than silently overwriting it, which would drop
            // the earlier scan's content and warnings.
            if (this.bundleInfo.TryGetValue(bundleInfo.BundleId, out BundleInfo existingInfo))
            {
                MergeBundleInfo(existingInfo, bundleInfo);
            }
            else
            {
                this.bundleInfo[bundleInfo.BundleId] = bundleInfo;
            }
        }

        /// <summary>
        /// Exposes the live dictionary through a read-only interface, so later registrations and
        /// merges show up through it.
        /// </summary>
        public IReadOnlyDictionary<string, BundleInfo> BundleInfo => this.bundleInfo;

        public string GetBundleIdFor<TEnum>(TEnum enumValue) where TEnum : Enum
        {
            return this.assetTracker.GetBundleIdFor(enumValue);
        }

        public string GetBundleIdFor(DecoFlags category, string assetName)
        {
            return this.assetTracker.GetBundleIdFor(category.ToString(), assetName);
        }

        public bool IsEplAsset<TEnum>(TEnum enumValue) where TEnum : Enum
        {
            return this.assetTracker.GetBundleIdFor(enumValue) != null;
        }

        /// <summary>
        /// The category is a raw string and has to equal the DecoFlags name used at registration to
        /// find anything.
        /// </summary>
        public bool IsEplAsset(string category, string assetName)
        {
            return this.assetTracker.GetBundleIdFor(category, assetName) != null;
        }

        public bool HasRegisteredRestockData(EItemType itemType)
        {
            // True only when a restock list exists for the item and holds at least one entry; an
            // empty list counts as no data.
            return EplRuntimeData.Assets.LookupLibrary.RestockDataLookup.TryGetValue(itemType, out var restockData)
                   && restockData.Count > 0;
        }

        public IReadOnlyCollection<TEnum> GetEnumValuesForBundle<TEnum>(string bundleId) where TEnum : Enum
        {
            return this.assetTracker.GetEnumValuesForBundle<TEnum>(bundleId);
        }

        public IReadOnlyCollection<string> GetNamedAssetsForBundle(string bundleId, DecoFlags category)
        {
            return this.assetTracker.GetNamedAssetsForBundle(bundleId, category.ToString());
        }

        /// <summary>
        /// Folds a later scan's BundleInfo for the same bundle id into the existing record:
        /// flags stay sticky (any scan may have loaded content) and lists merge without duplicates.
        /// </summary>
        private static void MergeBundleInfo(BundleInfo existing, BundleInfo incoming)
        {
            existing.IsLoaded |= incoming.IsLoaded;
            existing.IsValid |= incoming.IsValid;

            MergeUnique(existing.itemTypes, incoming.itemTypes);
            MergeUnique(existing.furnitureTypes, incoming.furnitureTypes);
            MergeUnique(existing.decoObjects, incoming.decoObjects);
            MergeUnique(existing.expansionTypes, incoming.expansionTypes);
            MergeUnique(existing.wallTextures, incoming.wallTextures);
            MergeUnique(existing.ceilingTextures, incoming.ceilingTextures);
            MergeUnique(existing.floorTextures, incoming.floorTextures);

            // Errors and warnings are appended as they are, so identical messages from repeated
            // scans of one bundle appear more than once.
            existing.errors.AddRange(incoming.errors);
            existing.warnings.AddRange(incoming.warnings);
        }

        /// <summary>
        /// Keeps the target's order and appends only items not already present. Contains is a
        /// linear search, so the cost grows with the product of both list lengths.
        /// </summary>
        private static void MergeUnique<T>(List<T> target, List<T> source)
        {
            foreach (T item in source)
            {
                if (!target.Contains(item))
                {
                    target.Add(item);
                }
            }
        }
    }
}
