namespace EnhancedPrefabLoader.Tests.EndToEnd;

/// <summary>
/// Runs the game stand-in (stubs/Game) on the README example as a new user would: two starts on one
/// game folder, each a separate process, as two launches of the game are.
/// </summary>
public sealed class GameStartTests : IDisposable
{
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    [Fact]
    public void ExampleLoadsAndItsProgressSurvivesASecondStart()
    {
        var first = run.Start(
            "call InventoryBase.GetCardExpansionName ExampleSet",
            "call InventoryBase.GetItemData ExampleSetBox",
            "call InventoryBase.GetItemDecoPurchaseData ExamplePlant",
            "call CPlayerData.SetAverageItemCost ExampleFigurine 4.5",
            "save",
            "quit");

        Assert.True(first.ExitCode == 0, first.Log);
        Assert.Contains("Added field ExampleFigurine with value 200000 to enum EItemType", first.Log);
        Assert.Contains("Added field ExampleSet with value 200000 to enum ECardExpansionType", first.Log);
        Assert.Matches(@"Collection weaving complete\. Weaved: [1-9]", first.Log);
        Assert.Contains("[Info:EnhancedPrefabLoader] Enhanced Prefab Loader loaded", first.Log);
        Assert.Contains("[Info:EnhancedPrefabLoader] Loaded bundle Example Content (example.content): 3 items, 1 furniture, 1 deco objects,", first.Log);
        Assert.Contains("[Info:Game] Scene Start up", first.Log);
        Assert.Contains("=> Example Set\n", first.Log);
        Assert.Contains("=> ItemData { name=Example Set Box,", first.Log);
        Assert.Contains("=> DecoPurchaseData { price=15, levelRequirement=1, icon=, mainNameText=Example Plant,", first.Log);
        // The bundle loads between the title scene and the game scene coming up. The phone mod the
        // custom shop needs is not installed, which the plugin reports as an error of its own.
        var loading = first.Log[first.Log.IndexOf("Title scene up")..first.Log.IndexOf("Scene Start up")];
        Assert.DoesNotContain(loading.Split('\n'), line =>
            (line.StartsWith("[Error") || line.StartsWith("Error") || line.StartsWith("Exception")) && !line.Contains("Phone Overhaul not found"));
        Assert.True(File.Exists(Path.Combine(run.Game, "UserData", "save_0.json")));
        Assert.True(File.Exists(Path.Combine(run.Game, "UserData", "PrefabLoader", "EnhancedPrefabLoader_0")));

        var second = run.Start("call CPlayerData.GetAverageItemCost ExampleFigurine", "quit");

        Assert.True(second.ExitCode == 0, second.Log);
        Assert.Contains("Added field ExampleFigurine with value 200000 to enum EItemType", second.Log);
        Assert.Contains("Added field ExampleSet with value 200000 to enum ECardExpansionType", second.Log);
        Assert.Contains("CSaveLoad.Load(0)", second.Log);
        Assert.Contains("=> 4.5\n", second.Log);
    }
}
