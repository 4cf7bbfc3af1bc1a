/*
 * Adds an item only when no equal item, by default equality, is already in the list; the check
 * scans the list linearly.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Extensions;

internal static class ListExtensions
{
    public static void AddIfMissing<T>(this List<T> list, T item)
    {
        if (!list.Contains(item))
            list.Add(item);
    }
}
