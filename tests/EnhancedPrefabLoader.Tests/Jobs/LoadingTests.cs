using EnhancedPrefabLoader.Tests.EndToEnd;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// Content authors' loading jobs (J5-J18): a *_prefabloader folder in the plugins folder, loaded
/// at start by the game stand-in, with the log and the game's own lookups read back.
/// </summary>
public sealed class LoadingTests : IDisposable
{
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    /// <summary>J5, J10-J18: every kind of the example lands in its library under its patched value, owned by its bundle.</summary>
    [Fact]
    public void EveryBundleLoadsBeforeTheSceneIntoItsLibrariesAndRegistry()
    {
        var copy = run.UseExampleCopy(d =>
        {
            d["Prefabs"]![0]!["VideoClips"] = JArray.Parse("""[{ "Name": "counter.mp4", "VideoPlayerName": "ExampleCounter" }]""");
            d["Prefabs"]![1]!["VideoClips"] = JArray.Parse("""[{ "Name": "plant.mp4", "VideoPlayerName": "Screen" }]""");
        });
        var bundle = Path.Combine(copy, "example");
        File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("ExampleCounter InteractableObject", "ExampleCounter InteractableObject VideoPlayer"));

        var log = run.Play(
            "call LoadingScreen.get_PercentDone",
            "call EplRuntimeData.get_IsBundleLoadingComplete",
            "call InventoryBase.GetFurniturePurchaseData 5",
            "call InventoryBase.GetRestockDataUsingItemType ExampleFigurine",
            "call InventoryBase.GetCardExpansionType ExampleSetPack",
            "call CPlayerData.AddDecorationInventory ExamplePlant 2",
            "call CPlayerData.GetDecorationInventory ExamplePlant",
            "call CPlayerData.SetCollectionSortingMethodIndex ExampleSet 3",
            "call CPlayerData.GetCollectionSortingMethodIndex ExampleSet",
            "call ShelfManager.SpawnInteractableObject ExampleCounter",
            "call UnityEngine.Video.VideoPlayer.get_source",
            "call UnityEngine.Video.VideoPlayer.get_url",
            "quit");

        var loaded = log.IndexOf("[Info:EnhancedPrefabLoader] Loaded bundle Example Content (example.content): 3 items, 1 furniture, 1 deco objects, " +
            "1 card expansions, 1 wall, 1 floor and 1 ceiling textures, 0 errors, 0 warnings", StringComparison.Ordinal);
        Assert.InRange(loaded, 0, log.IndexOf("Scene Start built", StringComparison.Ordinal));
        Assert.Contains("Video player Screen not found on prefab Example Plant", log);
        Assert.DoesNotContain("Video player ExampleCounter not found", log);
        // The placed counter plays the file beside the bundle.
        var video = Path.Combine(run.Game, "BepInEx", "plugins", "Example_prefabloader", "counter.mp4");
        Assert.Contains($"get_source\n=> Url\n> call UnityEngine.Video.VideoPlayer.get_url\n=> file:///{video}\n", log);
        Assert.Contains("=> 100\n> call EplRuntimeData.get_IsBundleLoadingComplete\n=> True\n", log);
        Assert.Contains("=> FurniturePurchaseData { objectType=ExampleCounter, price=120, levelRequirement=1,", log);
        Assert.Contains("=> [RestockData { name=Example Figurine,", log);
        Assert.Contains("=> ExampleSet\n", log);
        // Deco and expansion progress is found through the registry's owner of each value.
        Assert.Contains("GetDecorationInventory ExamplePlant\n=> 2\n", log);
        Assert.Contains("GetCollectionSortingMethodIndex ExampleSet\n=> 3\n", log);
        Assert.DoesNotContain("Dropped save-data write", log);
    }

    /// <summary>J6, J7, J17: defaults fill what the author left out; every mistake is reported and the rest loads.</summary>
    [Fact]
    public void MistakesAreReportedAndDefaultsFilledWhileTheRestLoads()
    {
        var copy = run.UseExampleCopy(d =>
        {
            d.Remove("Name");
            var items = (JArray)d["Items"]!;
            items.Add(JObject.Parse("""{ "Name": "", "ItemType": "ExampleNameless", "ItemCategory": "MainProduct", "SpriteName": "ExampleFigurineIcon" }"""));
            items.Add(JObject.Parse("""{ "Name": "Example Odd Mesh", "ItemType": "ExampleOddMesh", "ItemCategory": "MainProduct", "SpriteName": "ExampleFigurineIcon", "UsesBaseGameMesh": true, "MeshToUse": "UndeclaredMesh" }"""));
            ((JArray)d["CustomShops"]!).Add(JObject.Parse("""{ "AppDisplayName": "Nameless Shop" }"""));
            items.Add(JObject.Parse("""{ "Name": "Example Bulk Box", "ItemType": "ExampleBulkBox", "ItemCategory": "MainProduct", "SpriteName": "ExampleFigurineIcon", "IsBulkBox": true, "CardExpansion": "ExampleSet", "MinValue": 5, "FollowItemPrice": "Nope" }"""));
        });
        File.WriteAllText(Path.Combine(copy, "missing.json"), """{ "BundleId": "missing.content", "Name": "Missing Content" }""");

        var log = run.Play("call InventoryBase.GetItemMeshData ExampleBulkBox", "call InventoryBase.GetRestockDataUsingItemType ExampleBulkBox", "quit");

        Assert.Contains("[Error:EnhancedPrefabLoader] An item in example is missing a name and will not be processed", log);
        Assert.Contains("[Error:EnhancedPrefabLoader] Example Odd Mesh specifies an invalid item type UndeclaredMesh for mesh to use and will not be processed", log);
        Assert.Contains("[Warning:EnhancedPrefabLoader] Example Bulk Box specifies an invalid item type Nope for FollowItemPrice. Defaulting to None.", log);
        Assert.Contains("[Error:EnhancedPrefabLoader] example has a phone app specified with no phone app id.", log);
        Assert.Contains("[Error:EnhancedPrefabLoader] No asset bundle found for Missing Content", log);
        // The unnamed bundle takes its file's name; its errors and warnings are its own.
        Assert.Contains("Loaded bundle example (example.content): 4 items, 1 furniture, 1 deco objects, 1 card expansions, 1 wall, 1 floor and 1 ceiling textures, 3 errors, 1 warnings", log);
        Assert.DoesNotContain("Loaded bundle Missing Content", log);
        // A bulk box without a mesh takes the base bulk box's, and a single small box.
        Assert.Contains("=> ItemMeshData { mesh=, meshSecondary=, material=Item12Mat", log);
        Assert.Contains("=> [RestockData { name=Example Bulk Box, index=", log);
    }

    /// <summary>J8, J9: helper assemblies beside a bundle load; a missing or broken one and an unreadable bundle are reported.</summary>
    [Fact]
    public void HelperAssembliesLoadAndUnreadableBundlesFailToOpen()
    {
        var copy = run.UseExampleCopy(d => d["Assemblies"] = new JArray("WeaverSample.dll", "Absent.dll", "Broken.dll"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "WeaverSample.dll"), Path.Combine(copy, "WeaverSample.dll"));
        File.WriteAllText(Path.Combine(copy, "Broken.dll"), "not an assembly");
        File.WriteAllText(Path.Combine(copy, "unreadable.json"), """{ "BundleId": "unreadable.content", "Name": "Unreadable Content" }""");
        File.WriteAllBytes(Path.Combine(copy, "unreadable"), [0x47, 0x00, 0x01]);

        var log = run.Play("call EplRuntimeData.get_Assemblies", "quit");

        Assert.Matches(@"\[Error:EnhancedPrefabLoader\] Absent\.dll not found in directory .*Example_prefabloader", log);
        Assert.Matches(@"\[Error:EnhancedPrefabLoader\] Failed to load .*Broken\.dll: ", log);
        Assert.Matches(@"\[Error:EnhancedPrefabLoader\] Bundle failed to open .*unreadable\n", log);
        Assert.Contains("Loaded bundle Example Content (example.content): 3 items,", log);
        Assert.DoesNotContain("Loaded bundle Unreadable Content", log);
        Assert.Matches(@"=> \[WeaverSample, Version=[^,\]]*, Culture=neutral, PublicKeyToken=null\]", log);
    }
}
