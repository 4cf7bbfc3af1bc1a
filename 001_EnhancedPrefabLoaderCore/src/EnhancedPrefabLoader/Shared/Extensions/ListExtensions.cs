using System.Collections.Generic;

namespace EnhancedPrefabLoader.Shared.Extensions;

public static class ListExtensions
{
    /// <summary>
    /// Fisher-Yates shuffle. Returns the list for chaining.
    /// </summary>
    public static List<T> Shuffle<T>(this List<T> list) where T : class
    {
        var count = list.Count;
        for (var i = count - 1; i > 0; --i)
        {
            // The int overload of Range excludes its maximum, so i + 1 lets element i stay in
            // place and keeps every ordering equally likely.
            var j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        return list;
    }

    /// <summary>
    /// O(1) removal by swapping with last element then popping.
    /// </summary>
    public static List<T> SwapAndRemove<T>(this List<T> list, int index)
    {
        // Order is not kept, because the last element moves into index. An empty list makes last
        // -1, and RemoveAt throws.
        var last = list.Count - 1;

        if (index != last)
            (list[index], list[last]) = (list[last], list[index]);

        list.RemoveAt(last);
        return list;
    }
}
