/*
 * Dictionary helpers for lookup with a fallback, lazy insertion, count accumulation and bulk
 * overwrite. MergeAdd builds on GetOrAdd.
 */
using System;
using System.Collections.Generic;


namespace EnhancedPrefabLoader.Shared.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
        {

            // A missing key yields default(TValue) and is not added.
            return dict.TryGetValue(key, out var value) ? value : default;
        }

        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, Func<TKey, TValue> factory)
        {
            if (!dict.TryGetValue(key, out var value))
            {
                // The factory runs only on a miss, and its result is stored for later calls.
                value = factory(key);
                dict[key] = value;
            }
            return value;
        }

        public static void MergeAdd<TKey>(this Dictionary<TKey, int> dict, IEnumerable<(TKey, int)> items)
        {
            foreach (var (key, count) in items)
            {
                // Repeated keys accumulate: adding (a,2) and (a,3) to an empty dictionary leaves
                // a=5.
                dict[key] = dict.GetOrAdd(key, _ => 0) + count;
            }
        }

        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var kvp in items)
            {
                // An existing key is overwritten, so the last pair wins.
                dict[kvp.Key] = kvp.Value;
            }
        }
    }
}
