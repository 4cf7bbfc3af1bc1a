using BepInEx;
using CollectionWeaver.Core;
using EnhancedPrefabLoader.API;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Events;
using EnhancedPrefabLoader.Core.Registry;
using EnhancedPrefabLoader.Core.Services;
using EnhancedPrefabLoader.Core.Services.Internal;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core;

/// <summary>
/// The BepInEx entry. Awake builds the runtime root in the order its readers need, publishes the
/// API, and patches the game last, because the patches run against everything above.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("munch.PhoneOverhaul", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("FastPackOpening", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("jdoe.TextureReplacer", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "EnhancedPrefabLoader";
    public const string PluginName = "Enhanced Prefab Loader";
    public const string PluginVersion = "1.0.0";

    private void Awake()
    {
        ModLogger.Info($"{PluginName} {PluginVersion} starting");
        EplRuntimeData.Config = new EplConfig(Config);

        // One tracker: the registry, the save data and maintenance must all see the same ownership.
        var tracker = new BundleAssetTracker();
        EplRuntimeData.BundleAssetTracker = tracker;
        EplRuntimeData.Assets = new EplAssets(new BundleRegistry(tracker));
        EplRuntimeData.Services = new EplServices(new SaveDataService(tracker));
        EplRuntimeData.Events = new EplEvents();
        EplRuntimeData.Caches = new EplCaches();

        Epl.Api = new EplApi();

        EplRuntimeData.Services.ScriptHookService.SubscribeGameEvents();
        InterceptorRegistry.RegisterFromAssembly(typeof(Plugin).Assembly);

        new Harmony(PluginGuid).PatchAll(typeof(Plugin).Assembly);
        ModLogger.Info($"{PluginName} loaded");
    }
}
