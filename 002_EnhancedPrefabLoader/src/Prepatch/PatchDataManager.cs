/*
 * Gathers the enum data used at patch time and persists assigned values. Initialize must run
 * before SaveEnumValues. It merges saved name/value maps from the current save file and from
 * legacy files, renaming old enum keys and deleting the migrated files. It then scans bundle
 * descriptor JSON under the plugin folder for requested names grouped by enum. EnumPatcher reads
 * UserData and mutates SavedData, and SaveEnumValues writes SavedData back.
 */
using BepInEx;
using EnhancedPrefabLoader.Prepatch.Models;
using EnhancedPrefabLoader.Shared.Extensions;
using EnhancedPrefabLoader.Shared.Helpers;
using Newtonsoft.Json;

namespace EnhancedPrefabLoader.Prepatch;

/// <summary>
/// Manages save data for the Enhanced Prefab Loader.
/// </summary>
public class PatchDataManager
{
    /// <summary>
    /// Per-user folder under local application data; both saving and loading use enum_values.json
    /// inside it.
    /// </summary>
    private static readonly string SaveDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low", "OPNeonGames", "Card Shop Simulator", "PrefabLoader");

    /// <summary>
    /// Set only after both loads run; SaveEnumValues refuses to write while it is false, so an
    /// unloaded, empty SavedData never overwrites the save file.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Saved data for enums.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> SavedData { get; private set; } = [];

    /// <summary>
    /// User data for enums.
    /// </summary>
    public Dictionary<string, HashSet<string>> UserData { get; private set; } = [];

    // Legacy enum keys mapped for migration.
    private readonly Dictionary<string, string> keyMapping = new()
    {
        { "FurnitureObjectTypes", "EObjectType" },
        { "ItemTypes", "EItemType" },
        { "FurnitureTypes", "EObjectType" },
        { "DecoTypes", "EDecoObject" },
        { "DecoObject", "EDecoObject" },
        { "PackType", "ECollectionPackType" },
        { "Rarity", "ERarity" },
        { "CardExpansions", "ECardExpansionType" }
    };

    #region Public Methods

    /// <summary>
    /// Initialization method for Patcher.Initialize().
    /// </summary>
    public void Initialize()
    {
        // A repeated call returns here, so saved data is not merged a second time.
        if (initialized)
        {
            return;
        }

        LoadSavedEnumValues();
        LoadNewEnumEntries();

        initialized = true;
    }

    /// <summary>
    /// Save method to save enum values.
    /// </summary>
    public void SaveEnumValues()
    {
        if (!initialized)
        {
            Patcher.Log.LogError("Cannot save - not initialized");
            return;
        }

        try
        {
            // The folder may not exist on a first run.
            if (!Directory.Exists(SaveDirectory))
            {
                Directory.CreateDirectory(SaveDirectory);
            }

            // Writes the whole dictionary, so entries EnumPatcher removed as conflicting vanish
            // from the file.
            var json = JsonConvert.SerializeObject(SavedData, Formatting.Indented);
            File.WriteAllText(Path.Combine(SaveDirectory, "enum_values.json"), json);
            Patcher.Log.LogInfo($"Saved values for {SavedData.Count} enums");
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so patching still finishes.
            Patcher.Log.LogError($"Error saving values: {ex.Message}");
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Renames an old save key to its current enum name, e.g. "FurnitureTypes" becomes
    /// "EObjectType"; unknown keys pass through unchanged.
    /// </summary>
    private string MapLegacyKey(string key) => this.keyMapping.TryGetValue(key, out var newKey) ? newKey : key;

    private void LoadSavedEnumValues()
    {
        var newSavePath = Path.Combine(SaveDirectory, "enum_values.json");

        // Files are read in this order so the current save file is applied last. Each read
        // merges into the dictionary for an enum key, so later files win for a name they share.
        // This includes the case where two legacy keys map to EObjectType.
        List<string> legacyPaths =
        [
            Paths.PatcherPluginPath + "/EnhancedPrefabLoader/savedTypes",
            Paths.PatcherPluginPath + "/EnhancedPrefabLoader/enum_values.json",
            newSavePath,
        ];

        foreach (var path in legacyPaths)
        {
            if (!File.Exists(path))
            {
                continue;
            }

            try
            {
                var json = File.ReadAllText(path);
                // A file holding only JSON null yields an empty map instead of failing.
                var data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(json) ?? [];

                foreach (var pair in data)
                {
                    // Mapping keys first lets legacy and current entries for the same enum merge
                    // into one inner dictionary.
                    var values = this.SavedData.GetOrAdd(this.MapLegacyKey(pair.Key), _ => []);
                    foreach (var value in pair.Value)
                    {
                        values[value.Key] = value.Value;
                    }
                }

                // A legacy file is deleted only after a successful read; if reading throws, the
                // file stays for a later attempt.
                if (path != newSavePath)
                {
                    File.Delete(path);
                    Patcher.Log.LogInfo($"Migrated and removed legacy enum values from {path}");
                }
            }
            catch (Exception ex)
            {
                // Caught per file so one unreadable file does not stop the others from loading.
                Patcher.Log.LogError($"Failed to load saved enum values from {path}: {ex.Message}.");
            }
        }
    }

    private void LoadNewEnumEntries()
    {
        // Descriptor file paths are looked up under the plugin directory.
        var bundleDescriptors = FileHelper.GetAllBundleDescriptorsIn(Paths.PluginPath);

        // Prealloc user data
        this.UserData["EObjectType"] = [];
        // All six keys exist before any descriptor is read, so the UnionWith calls never miss a
        // key and EnumPatcher visits each enum even when nothing requests it.
        this.UserData["EDecoObject"] = [];
        this.UserData["EItemType"] = [];
        this.UserData["ECardExpansionType"] = [];
        this.UserData["ERarity"] = [];
        this.UserData["ECollectionPackType"] = [];

        // Add user data
        foreach (var file in bundleDescriptors)
        {
            try
            {
                // Lists missing from the JSON stay empty through the descriptor's null-coalescing
                // setters.
                var descriptor = JsonConvert.DeserializeObject<PrepatchBundleDescriptor>(File.ReadAllText(file));
                if (descriptor == null)
                {
                    continue;
                }

                // Only prefabs flagged for the furniture shop contribute object types, and blank
                // names are dropped.
                this.UserData["EObjectType"].UnionWith(descriptor.Prefabs.Where(p => p.AddItemToFurnitureShop)
                    .Select(p => p.ObjectType).Where(HasValue));

                // Any one of the four deco flags makes a prefab contribute its deco name.
                this.UserData["EDecoObject"].UnionWith(descriptor.Prefabs
                    .Where(p => p.IsDecoObject || p.IsDecoFloorTexture || p.IsDecoCeilingTexture || p.IsDecoWallTexture).Select(p => p.DecoObject).Where(HasValue));

                this.UserData["EItemType"].UnionWith(descriptor.Items.Select(i => i.ItemType).Where(HasValue));
                this.UserData["ECardExpansionType"].UnionWith(descriptor.CardExpansions.Select(c => c.CardExpansion).Where(HasValue));
                this.UserData["ERarity"].UnionWith(descriptor.CardExpansions.SelectMany(c => c.Rarities).Where(HasValue));
                // A card pack with a blank PackType falls back to its ItemType: PackType "" with
                // ItemType "X" adds "X".
                this.UserData["ECollectionPackType"].UnionWith(descriptor.Items.Where(i => i.IsCardPack).Select(i => HasValue(i.PackType) ? i.PackType : i.ItemType).Where(HasValue));
            }
            catch (Exception ex)
            {
                // Caught per file, so a malformed descriptor only skips that file.
                Patcher.Log.LogError($"Failed to load bundle descriptor from {file}: {ex.Message}");
            }
        }
    }

    private static bool HasValue(string value) => !string.IsNullOrWhiteSpace(value);

    #endregion
}
