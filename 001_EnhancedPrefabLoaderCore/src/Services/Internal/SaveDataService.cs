/*
 * Holds save data per bundle id, each bundle's SaveData storing entries under "Category:Name" keys
 * built from an enum type and value or from a category and asset name. Writes go straight to a
 * bundle id the caller supplies, while reads first ask the BundleAssetTracker which bundle owns
 * the enum value or named asset. Loading a file hands the loaded data and the live map to the
 * reconciler and keeps what it returns as orphaned data. Orphaned data is written back on save
 * next to live data and is trimmed when a bundle is purged or all data is reset.
 */
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Registry;
using EnhancedPrefabLoader.Core.Models.SaveData;
using EnhancedPrefabLoader.Core.Saves;
using EnhancedPrefabLoader.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace EnhancedPrefabLoader.Core.Services.Internal;

internal class SaveDataService
{
    /// <summary>
    /// Maps enum values and category/asset names to the bundle that owns them; used for lookups and
    /// to list a bundle's keys when purging.
    /// </summary>
    private readonly BundleAssetTracker bundleAssetTracker;
    private readonly SaveDataReconciler saveDataReconciler;
    private readonly SaveDataSerialization saveDataSerializationService;
      /// <summary>
      /// Live data by bundle id; the reference never changes, so the reconciler and every method
      /// work on the same instance.
      /// </summary>
      private readonly Dictionary<string, SaveData> saveData;

      /// <summary>
      /// Replaced by the reconciler's result on each successful load and cleared on reset; kept
      /// apart from live data but still written out by SaveToFile.
      /// </summary>
      private Dictionary<string, SaveData> orphanedSaveData;

    public SaveDataService(BundleAssetTracker assetTracker)
    {
        bundleAssetTracker = assetTracker;
        saveDataReconciler = new SaveDataReconciler();
        saveDataSerializationService = new SaveDataSerialization();
        saveData = new Dictionary<string, SaveData>();
        orphanedSaveData = new Dictionary<string, SaveData>();
    }

    internal void RegisterSaveData<TEnum, TData>(string bundleId, TEnum enumValue, TData data) where TEnum : Enum where TData : EplBaseSaveData
        => SetSaveData(bundleId, enumValue, data);

    internal void RegisterSaveData<TData>(string bundleId, string category, string assetName, TData data) where TData : EplBaseSaveData
        => SetSaveData(bundleId, category, assetName, data);

    /// <summary>
    /// Returns false when the tracker gives a blank bundle id, when that bundle has no SaveData, or
    /// when GetData yields null for the key; for a value X of type EItemType the key is
    /// "EItemType:X".
    /// </summary>
    internal bool TryGetSaveData<TEnum, TData>(TEnum enumValue, [NotNullWhen(true)] out TData? data)
        where TEnum : Enum
        where TData : EplBaseSaveData
    {
        string bundleId = bundleAssetTracker.GetBundleIdFor(enumValue);
        if (string.IsNullOrWhiteSpace(bundleId))
        {
            data = default;
            return false;
        }

        string key = GenerateKey(enumValue);
        data = saveData.TryGetValue(bundleId, out SaveData? sdMod) ? sdMod.GetData<TData>(key) : default;
        return data is not null;
    }

    /// <summary>
    /// Same lookup as the enum overload, but the key is "category:assetName" and the owning bundle
    /// is found by category and asset name.
    /// </summary>
    internal bool TryGetSaveData<TData>(string category, string assetName, [NotNullWhen(true)] out TData? data)
        where TData : EplBaseSaveData
    {
        string bundleId = bundleAssetTracker.GetBundleIdFor(category, assetName);
        if (string.IsNullOrWhiteSpace(bundleId))
        {
            data = default;
            return false;
        }

        string key = GenerateKey(category, assetName);
        data = saveData.TryGetValue(bundleId, out SaveData? sdMod) ? sdMod.GetData<TData>(key) : default;
        return data is not null;
    }

    /// <summary>
    /// A blank bundle id only logs a warning and the data is dropped; otherwise the bundle's
    /// SaveData is created on first use and the key is set, with the same key replaced through
    /// SetData.
    /// </summary>
    private void SetSaveData<TEnum, TData>(string bundleId, TEnum enumValue, TData data) 
        where TEnum : Enum
        where TData : EplBaseSaveData
    {
        if (string.IsNullOrWhiteSpace(bundleId))
        {
            ModLogger.Warning($"Registration of save data for item {enumValue} failed. Mod id is not defined", 
                nameof(SetSaveData));
            return;
        }

        string key = GenerateKey(enumValue);
        saveData
            .GetOrAdd(bundleId, _ => new SaveData())
            .SetData(key, data);
    }

    private void SetSaveData<TData>(string bundleId, string category, string assetName, TData data)
        where TData : EplBaseSaveData
    {
        if (string.IsNullOrWhiteSpace(bundleId))
        {
            ModLogger.Warning($"Registration of save data for item {assetName} failed. Mod id is not defined", 
                nameof(SetSaveData));
            return;
        }

        string key = GenerateKey(category, assetName);
        saveData
            .GetOrAdd(bundleId, _ => new SaveData())
            .SetData(key, data);
    }

    /// <summary>
    /// A null result from the serializer returns early and leaves both live and orphaned data as
    /// they were, including orphans from an earlier load.
    /// </summary>
    internal void LoadFromFile(string filePath)
    {
        var loadedSaveData = saveDataSerializationService.LoadFromFile(filePath);
        if (loadedSaveData == null)
        {
            return;
        }

        orphanedSaveData = saveDataReconciler.Reconcile(loadedSaveData, saveData);

        // Runs after reconciliation so each entry now in live data that implements
        // IPostLoadNormalizer gets its key and can adjust itself.
        foreach (var sd in saveData.Values)
        {
            foreach (var key in sd.GetKeys())
            {
                if (sd.GetData<EplBaseSaveData>(key) is IPostLoadNormalizer normalizer)
                {
                    normalizer.NormalizeAfterLoad(key);
                }
            }
        }
    }

    /// <summary>
    /// Builds the union of keys the bundle had in live data and every key the tracker attributes to
    /// it (four enum types and three texture categories), so its entries are also removed when they
    /// sit in orphaned data under other bundle ids.
    /// </summary>
    internal void PurgeBundleSaveData(string bundleId)
    {
        var keys = new HashSet<string>();

        if (saveData.Remove(bundleId, out var bundleData))
        {
            keys.UnionWith(bundleData.GetKeys());
        }

        keys.UnionWith(bundleAssetTracker.GetEnumValuesForBundle<EItemType>(bundleId).Select(v => GenerateKey(v)));
        keys.UnionWith(bundleAssetTracker.GetEnumValuesForBundle<EObjectType>(bundleId).Select(v => GenerateKey(v)));
        keys.UnionWith(bundleAssetTracker.GetEnumValuesForBundle<EDecoObject>(bundleId).Select(v => GenerateKey(v)));
        keys.UnionWith(bundleAssetTracker.GetEnumValuesForBundle<ECardExpansionType>(bundleId).Select(v => GenerateKey(v)));
        keys.UnionWith(GetTextureKeys(bundleId, DecoFlags.Wall));
        keys.UnionWith(GetTextureKeys(bundleId, DecoFlags.Floor));
        // The category is the flag's ToString(), e.g. "Ceiling:MyAsset".
        keys.UnionWith(GetTextureKeys(bundleId, DecoFlags.Ceiling));

        orphanedSaveData.Remove(bundleId);

        // ToList takes a snapshot because removing empty bundles while enumerating the dictionary
        // itself would throw.
        foreach (var orphanedBundleId in orphanedSaveData.Keys.ToList())
        {
            var orphanedBundleData = orphanedSaveData[orphanedBundleId];
            orphanedBundleData.RemoveKeys(keys);
            if (orphanedBundleData.IsEmpty)
            {
                orphanedSaveData.Remove(orphanedBundleId);
            }
        }

        ModLogger.Info($"Purged save data for bundle '{bundleId}' ({keys.Count} keys)", nameof(PurgeBundleSaveData));
    }

    /// <summary>
    /// Bundle ids stay in the live map; each bundle's SaveData decides what ResetData clears, while
    /// orphans are discarded entirely.
    /// </summary>
    internal void ResetAllSaveData()
    {
        orphanedSaveData.Clear();
        foreach (var bundleSaveData in saveData.Values)
        {
            bundleSaveData.ResetData();
        }
    }

    /// <summary>
    /// Builds a fresh map so neither source is merged into; for a bundle id present in both,
    /// orphaned entries are merged first and live entries second.
    /// </summary>
    internal void SaveToFile(string filePath)
    {
        var dataToSave = new Dictionary<string, SaveData>();

        foreach (var (modId, orphanedBundleData) in orphanedSaveData)
        {
            dataToSave.GetOrAdd(modId, _ => new SaveData()).MergeFrom(orphanedBundleData);
        }

        foreach (var (modId, bundleSaveData) in saveData)
        {
            dataToSave.GetOrAdd(modId, _ => new SaveData()).MergeFrom(bundleSaveData);
        }
        
        saveDataSerializationService.SaveToFile(dataToSave, filePath);
    }

    /// <summary>
    /// DecoFlags.Wall with an asset named "Brick" gives "Wall:Brick".
    /// </summary>
    private IEnumerable<string> GetTextureKeys(string bundleId, DecoFlags category)
    {
        string categoryName = category.ToString();
        return bundleAssetTracker.GetNamedAssetsForBundle(bundleId, categoryName)
            .Select(assetName => GenerateKey(categoryName, assetName));
    }

    /// <summary>
    /// Uses the enum type's short Name, not its full name, as the category.
    /// </summary>
    private string GenerateKey<TEnum>(TEnum enumValue) where TEnum : Enum
        => $"{typeof(TEnum).Name}:{enumValue}";

    private string GenerateKey(string category, string assetName)
        => $"{category}:{assetName}";
}
