using EnhancedPrefabLoader.Core.Models.SaveData;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Saves;

/// <summary>
/// A container object for all EPL mod save data to be written out during save and read during load from file.
/// </summary>
internal class SaveData
{
    /// <summary>
    /// The private field is serialized through this attribute. "Data" is the on-disk key, so
    /// renaming the field does not change the file format.
    /// </summary>
    [JsonProperty("Data")]
    private Dictionary<string, EplBaseSaveData> data = new();

    /// <summary>
    /// Whether the container currently holds no data at all.
    /// </summary>
    internal bool IsEmpty => data.Count == 0;

    /// <summary>
    /// Gets the save data stored under the given key, cast to a specific store type.
    /// </summary>
    /// <typeparam name="T">The type to treat the data as.</typeparam>
    /// <param name="key">The key to retrieve.</param>
    /// <returns>The cast data, or null if absent or of an incompatible type.</returns>
    internal T GetData<T>(string key) where T : EplBaseSaveData
    {
        if (!data.TryGetValue(key, out var value))
            return default;

        // A type mismatch yields null just as a missing key does, so callers cannot tell the two
        // cases apart.
        return value as T;
    }

    /// <summary>
    /// Stores save data under the given key, replacing any existing value.
    /// </summary>
    /// <typeparam name="T">The runtime type derived from <see cref="EplBaseSaveData"/>.</typeparam>
    /// <param name="key">The key to store the data under.</param>
    /// <param name="value">The save data to store.</param>
    internal void SetData<T>(string key, T value) where T : EplBaseSaveData
    {
        data[key] = value;
    }

    /// <summary>
    /// Every key currently stored, for callers that need to fan data out into per-entry keys.
    /// </summary>
    internal IEnumerable<string> GetKeys() => data.Keys;

    /// <summary>
    /// Whether a block is stored under the given key, regardless of its type.
    /// </summary>
    internal bool ContainsKey(string key) => data.ContainsKey(key);

    /// <summary>
    /// Removes the given keys, silently ignoring any that are not present.
    /// </summary>
    /// <param name="keys">The keys to remove.</param>
    internal void RemoveKeys(IEnumerable<string> keys)
    {
        // Dictionary.Remove returns false for a missing key rather than throwing.
        foreach (var key in keys)
            data.Remove(key);
    }

    /// <summary>
    /// Merges another container on top of this one, with the other's blocks winning on any shared key.
    /// </summary>
    internal void MergeFrom(SaveData other)
    {
        // The blocks are stored by reference, not copied. After the merge, both containers share
        // the same block objects.
        foreach (var entry in other.data)
            data[entry.Key] = entry.Value;
    }

    /// <summary>
    /// Resets all save data stores that implement the IResettable interface.
    /// </summary>
    internal void ResetData()
    {
        // Blocks are reset in place and no keys are removed, so IsEmpty is unchanged. Blocks that
        // are not IResettable keep their values.
        foreach (var entry in data)
        {
            if (entry.Value is IResettable resettable)
            {
                resettable.Reset();
            }
        }
    }
}
