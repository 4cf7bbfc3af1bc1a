/*
 * Picks a key at random with probability proportional to its weight, and throws on an empty table.
 */
using System;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Extensions;

internal static class DictionaryExtensions
{
    public static T GetWeightedRandom<T>(this Dictionary<T, float> weights)
    {
        if (weights.Count == 0)
            throw new ArgumentException("Cannot select from an empty weight table", nameof(weights));

        var total = 0f;
        foreach (var pair in weights)
            total += pair.Value;

        // Walks the weights, subtracting each from a point in [0, total]. Example: {A: 1, B: 3}
        // with Random.value 0.5 gives 2; after A it is 1 and after B it is -2, so B is returned.
        var random = UnityEngine.Random.value * total;
        var last = default(T);

        foreach (var pair in weights)
        {
            random -= pair.Value;
            if (random <= 0f)
                return pair.Key;

            // last covers rounding that leaves a small positive remainder after every key.
            last = pair.Key;
        }

        return last;
    }
}
