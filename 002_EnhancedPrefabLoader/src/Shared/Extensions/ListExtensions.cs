/*
 * List helpers that reorder in place and return the same list for chaining.
 */
using System.Collections.Generic;


namespace EnhancedPrefabLoader.Shared.Extensions
{
    public static class ListExtensions
    {
        public static List<T> Shuffle<T>(this List<T> list) where T : class
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // This is a Fisher–Yates shuffle. k runs from 0 to n inclusive because Unity's
                // integer Range excludes its max.
                int k = UnityEngine.Random.Range(0, n + 1);
                (list[n], list[k]) = (list[k], list[n]);
            }
            return list;
        }

        public static List<T> SwapAndRemove<T>(this List<T> list, int index)
        {
            // Order is not kept: the last element moves into index, so removing the tail needs no
            // shift.
            var lastIndex = list.Count - 1;
            if (index != lastIndex)
            {
                (list[index], list[lastIndex]) = (list[lastIndex], list[index]);
            }
            list.RemoveAt(lastIndex);
            return list;
        }
    }
}
