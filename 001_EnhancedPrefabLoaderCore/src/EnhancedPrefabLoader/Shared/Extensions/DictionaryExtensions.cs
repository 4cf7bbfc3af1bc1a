/*
 * Small helpers over Dictionary: a lookup that yields the type's default on a miss, a
 * get-or-create that stores what the factory returns, an additive counter merge and an overwriting
 * bulk copy.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Shared.Extensions;

public static class DictionaryExtensions
{
    public static TValue? GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key) where TKey : notnull
    {
        return dict.TryGetValue(key, out var value) ? value : default;
    }

    public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, System.Func<TKey, TValue> factory) where TKey : notnull
    {
        if (!dict.TryGetValue(key, out var value))
        {
            value = factory(key);
            dict[key] = value;
        }
        return value;
    }

    /// <summary>
    /// Missing keys count as zero, and repeated keys in items add up; e.g. {a:2} merged with
    /// (a,3),(a,1),(b,4) gives {a:6,b:4}.
    /// </summary>
    public static void MergeAdd<TKey>(this Dictionary<TKey, int> dict, IEnumerable<(TKey Key, int Value)> items) where TKey : notnull
    {
        foreach (var (key, value) in items)
            dict[key] = dict.GetOrAdd(key, _ => 0) + value;
    }

    /// <summary>
    /// The indexer overwrites instead of throwing on an existing key, so later items win over
    /// earlier ones and over existing entries.
    /// </summary>
    public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> items) where TKey : notnull
    {
        foreach (var kvp in items)
            dict[kvp.Key] = kvp.Value;
    }
}
