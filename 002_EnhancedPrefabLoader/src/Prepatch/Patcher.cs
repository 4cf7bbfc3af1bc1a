/*
 * Entry point for prepatching: Initialize sets weaver logging and options, creates the weaver,
 * enum patcher and data manager, and loads enum data. Patch then runs for each name in TargetDLLs,
 * doing collection weaving, enum patching and saving in that order. The static fields carry state
 * from Initialize into Patch, so Patch depends on Initialize having run first.
 */
using BepInEx;
using BepInEx.Logging;
using CollectionWeaver.IL;
using EnhancedPrefabLoader.Prepatch.Loggers;
using Mono.Cecil;

namespace EnhancedPrefabLoader.Prepatch;

/// <summary>
/// Entry class for prepatching.
/// </summary>
public class Patcher
{
    /// <summary>
    /// Logs for Prepatch.
    /// </summary>
    public static ManualLogSource Log { get; private set; } = BepInEx.Logging.Logger.CreateLogSource("EnhancedPrefabLoader");

    private static ILWeaver? weaver = null;
    private static EnumPatcher? enumPatcher = null;
    private static PatchDataManager? patchDataManager = null;

    /// <summary>
    /// Targets to patch.
    /// </summary>
    public static IEnumerable<string> TargetDLLs { get; } = ["Assembly-CSharp.dll"];

    /// <summary>
    /// Initialization for prepatching.
    /// </summary>
    public static void Initialize()
    {
        // Sends the weaver library's log output to a BepInEx log source at debug level.
        CollectionWeaver.Core.Log.Logger = new BepInExLogger("CollectionWeaver");
        CollectionWeaver.Core.Log.LogLevel = CollectionWeaver.Core.LogLevel.Debug;

        var options = new WeaverOptions();
        // Each IncludeField call returns the options, so the calls chain; the listed Type.field
        // names are what the weaver is given.
        options.IncludeField("CPlayerData.m_CurrentTotalItemCountList").IncludeField("CPlayerData.m_GeneratedMarketPriceList").IncludeField("CPlayerData.m_GeneratedCostPriceList")
            .IncludeField("CPlayerData.m_ItemPricePercentChangeList").IncludeField("CPlayerData.m_AverageItemCostList").IncludeField("CPlayerData.m_SetItemPriceList")
            .IncludeField("CPlayerData.m_ItemPricePercentPastChangeList").IncludeField("CPlayerData.m_IsItemLicenseUnlocked").IncludeField("CPlayerData.m_DecorationInventoryList")
            .IncludeField("CPlayerData.m_CollectionSortingMethodIndexList").IncludeField("StockItemData_ScriptableObject.m_ItemDataList")
            .IncludeField("StockItemData_ScriptableObject.m_ItemMeshDataList").IncludeField("StockItemData_ScriptableObject.m_RestockDataList")
            .IncludeField("StockItemData_ScriptableObject.m_CardPackItemTypeList").IncludeField("ShelfData_ScriptableObject.m_DecoDataList")
            .IncludeField("ShelfData_ScriptableObject.m_DecoPurchaseDataList").IncludeField("MonsterData_ScriptableObject.m_CardBackImageList")
            .IncludeField("MonsterData_ScriptableObject.m_CardFoilMaskImageList").IncludeField("MonsterData_ScriptableObject.m_CardUISettingList");

        // The ??= assignments keep the first instances if Initialize is called again.
        weaver ??= new ILWeaver(options);

        enumPatcher ??= new EnumPatcher();
        patchDataManager ??= new PatchDataManager();

        // Loads saved and requested enum data now so it is ready before Patch runs.
        patchDataManager.Initialize();
    }

    /// <summary>
    /// Patch method.
    /// </summary>
    /// <param name="assembly">Assembly to patch.</param>
    public static void Patch(AssemblyDefinition assembly)
    {
        // The cast requires the module's resolver to derive from BaseAssemblyResolver; the
        // patcher's own folder and the patcher plugin path are added so referenced assemblies
        // resolve during weaving.
        var resolver = (BaseAssemblyResolver)assembly.MainModule.AssemblyResolver;
        resolver.AddSearchDirectory(Path.GetDirectoryName(typeof(Patcher).Assembly.Location));
        resolver.AddSearchDirectory(Paths.PatcherPluginPath);

        Log.LogInfo("Starting Enhanced Prefab Loader PrePatching");

        // Weave collections first.
        var weaveResult = weaver?.Weave(assembly);
        // Enum patching below gets values from 200000 upward, and the save afterwards writes
        // SavedData as PatchEnums changed it, so newly assigned values persist.
        Log.LogInfo($"Collection weaving complete. Weaved: {weaveResult?.PatchedCount}, Skipped: {weaveResult?.SkippedCount}");

        // Then enums.
        enumPatcher?.PatchEnums(assembly, 200000, patchDataManager!.UserData, patchDataManager.SavedData);

        // Then save.
        patchDataManager!.SaveEnumValues();

        Log.LogInfo("Enhanced Prefab Loader PrePatching complete");
    }
}
