/*
 * Records which bundle id owns each asset, keyed either by enum type and value or by category and
 * asset name, and answers lookups in both directions. Registration creates the per-type or
 * per-category map on first use. Forward lookups return null for anything never registered.
 * Reverse lookups scan a whole map and return a new set on every call.
 */
using System;
using System.Collections.Generic;
using EnhancedPrefabLoader.Shared.Extensions;

namespace EnhancedPrefabLoader.Core.Registry
{
    /// <summary>
    /// The single, authoritative bookkeeping for which bundle owns which content.
    /// Generic in both directions: works for any enum asset type (item, decoration, card expansion)
    /// and any named asset category, with no per-type fields to keep in sync.
    /// </summary>
    internal class BundleAssetTracker
    {
        /// <summary>
        /// Keyed by typeof(TEnum), so equal numeric values from different enum types stay apart.
        /// Values are stored boxed as object and still compare by enum value.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<object, string>> enumTrackers = new();
        private readonly Dictionary<string, Dictionary<string, string>> nameTrackers = new();

        internal void Register<TEnum>(string modId, TEnum enumValue) where TEnum : Enum
        {
            var trackerType = typeof(TEnum);
            if (!this.enumTrackers.TryGetValue(trackerType, out var tracker))
            {
                tracker = new Dictionary<object, string>();
                this.enumTrackers[trackerType] = tracker;
            }

            // Registering the same value again replaces its owner, so the bundle registered last
            // wins. Named assets follow the same rule.
            tracker[enumValue] = modId;
        }

        internal void Register(string modId, string category, string assetName)
        {
            if (!this.nameTrackers.TryGetValue(category, out var categoryTracker))
            {
                categoryTracker = new Dictionary<string, string>();
                this.nameTrackers[category] = categoryTracker;
            }

            categoryTracker[assetName] = modId;
        }

        internal string GetBundleIdFor<TEnum>(TEnum enumValue) where TEnum : Enum
        {
            if (!this.enumTrackers.TryGetValue(typeof(TEnum), out var tracker))
            {
                return null;
            }

            // Null means the value has no owner; IsEplAsset in the registry relies on that.
            return tracker.TryGetValue(enumValue, out string bundleId) ? bundleId : null;
        }

        internal string GetBundleIdFor(string category, string assetName)
        {
            if (!this.nameTrackers.TryGetValue(category, out var tracker))
            {
                return null;
            }

            return tracker.TryGetValue(assetName, out string bundleId) ? bundleId : null;
        }

        internal HashSet<T> GetEnumValuesForBundle<T>(string bundleId) where T : Enum
        {
            if (!this.enumTrackers.TryGetValue(typeof(T), out var tracker))
            {
                return new HashSet<T>();
            }

            HashSet<T> result = new HashSet<T>();
            // Scans every value of this enum type. The cast back to T holds because entries in
            // this map are only added through Register<T> under the same type key.
            foreach ((object enumValue, string owner) in tracker)
            {
                if (owner == bundleId)
                {
                    result.Add((T)enumValue);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty set both when the category was never registered and when the bundle
        /// owns nothing in it, so callers cannot tell those two cases apart.
        /// </summary>
        internal HashSet<string> GetNamedAssetsForBundle(string bundleId, string category)
        {
            if (!this.nameTrackers.TryGetValue(category, out var tracker))
            {
                return new HashSet<string>();
            }

            HashSet<string> result = new HashSet<string>();
            foreach ((string assetName, string owner) in tracker)
            {
                if (owner == bundleId)
                {
                    result.Add(assetName);
                }
            }

            return result;
        }
    }
}
