using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Utils;

/// <summary>
/// The registered values of one mod library in ascending order, so that every woven list which
/// appends one slot per registered value puts the same value at the same slot. The order is rebuilt
/// when the library's key collection is replaced or its count changes.
/// </summary>
internal sealed class RegisteredEnumOrder<TEnum> where TEnum : struct, Enum
{
    /// <summary>
    /// The patcher numbers mod enum values from here up, so an index at or above it is the value
    /// itself rather than a list slot.
    /// </summary>
    internal const int ModEnumBase = 200000;

    private ICollection<TEnum> source;
    private List<TEnum> sorted;

    /// <summary>
    /// Gets the registered value at the given position past the game's own entries. False when the
    /// position lies outside the registered values.
    /// </summary>
    internal bool TryGetAt(int position, ICollection<TEnum> registered, out TEnum value)
    {
        if (sorted == null || !ReferenceEquals(source, registered) || sorted.Count != registered.Count)
        {
            sorted = [.. registered.OrderBy(key => key)];
            source = registered;
        }

        if (position < 0 || position >= sorted.Count)
        {
            value = default;
            return false;
        }

        value = sorted[position];
        return true;
    }
}
