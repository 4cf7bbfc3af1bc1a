using EnhancedPrefabLoader.Core.Models.SaveData;
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.Shared.Extensions;

namespace EnhancedPrefabLoader.Core.Saves
{
    /// <summary>
    /// Merges loaded saves into the current bundle scan. It writes matched entries into
    /// currentBundleData in place and returns only the unclaimed ones.
    /// </summary>
    internal class SaveDataReconciler
    {
        /// <summary>
        /// Merges a freshly loaded save file into a fresh scan of the installed bundles.
        /// Loaded entries are routed to the bundle that currently owns their key, so content
        /// uninstalled since the last save (or newly owning that key) is handled correctly.
        /// Entries that no loaded content claims are preserved under their original bundle id,
        /// so a player who removes a mod does not lose that mod's progress.
        /// </summary>
        internal Dictionary<string, SaveData> Reconcile(
            Dictionary<string, SaveData> loadedData,
            Dictionary<string, SaveData> currentBundleData)
        {
            Dictionary<string, SaveData> orphaned = new Dictionary<string, SaveData>();

            foreach ((string bundleId, SaveData saveData) in loadedData)
            {
                foreach (string key in saveData.GetKeys())
                {
                    EplBaseSaveData entry = saveData.GetData<EplBaseSaveData>(key);
                    // The exact-type check also catches entries whose "$type" was dropped or
                    // unknown. Those deserialize as the bare base class with no subclass fields.
                    if (entry == null || entry.GetType() == typeof(EplBaseSaveData))
                    {
                        ModLogger.Warning($"Discarding save entry '{key}' under bundle id '{bundleId}' — it carries no usable data (missing or unrecognized type annotation).");
                        continue;
                    }

                    // The first bundle in dictionary order that holds the key wins. If two bundles
                    // claim the same key, enumeration order decides.
                    string targetModId = FindTargetModId(key, currentBundleData);
                    if (targetModId == null)
                    {
                        // No installed content claims this key — preserve it untouched for when that content returns.
                        orphaned.GetOrAdd(bundleId, _ => new SaveData()).SetData(key, entry);
                        continue;
                    }

                    // Only serve the loaded entry into the slot when its deserialization type agrees with
                    // the type currently registered for that key. On a mismatch, storing it under the current
                    // bundle would later fail every cast the consumers perform
                    // (e.g. GetData<ItemSaveData> on an EplBaseSaveData), so it is kept as orphaned instead.
                    EplBaseSaveData registered = currentBundleData[targetModId].GetData<EplBaseSaveData>(key);
                    // A null registered value for a claimed key is not treated as a mismatch, so
                    // the loaded entry fills that slot.
                    if (registered != null && registered.GetType() != entry.GetType())
                    {
                        ModLogger.Warning($"Preserving save entry '{key}' under bundle id '{bundleId}' as orphaned — loaded type {entry.GetType().Name} does not match registered type {registered.GetType().Name}.");
                        orphaned.GetOrAdd(bundleId, _ => new SaveData()).SetData(key, entry);
                        continue;
                    }

                    // Replaces the default entry from the fresh scan with the player's loaded
                    // progress.
                    currentBundleData[targetModId].SetData(key, entry);
                }
            }

            foreach ((string bundleId, SaveData saveData) in orphaned)
            {
                ModLogger.Warning($"Preserving {saveData.GetKeys().Count()} save entries under bundle id '{bundleId}' that match no loaded content — they will be written back to the save file untouched.");
            }

            return orphaned;
        }

        /// <summary>
        /// Linear scan over all bundles for every key. Returns null when no bundle holds the key.
        /// </summary>
        private string FindTargetModId(string key, Dictionary<string, SaveData> currentBundleData)
        {
            foreach ((string modId, SaveData saveData) in currentBundleData)
            {
                if (saveData.ContainsKey(key))
                {
                    return modId;
                }
            }

            return null;
        }
    }
}
