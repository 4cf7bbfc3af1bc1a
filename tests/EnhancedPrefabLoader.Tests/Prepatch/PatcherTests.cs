/*
 * Runs the preloader patcher on a fresh copy of the game assembly inside a temporary BepInEx
 * folder. The tests check the enum fields it adds, the values it saves, the legacy files it
 * migrates and the list calls it weaves. The constructor points BepInEx's Paths and XDG_DATA_HOME
 * into the temporary root and copies two assemblies there, and Dispose undoes both. StartGame
 * loads the patcher in a new load context on each call, captures console output as the log, and
 * restores the console and logger afterwards. Successive starts therefore share only the files on
 * disk.
 */
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using BepInEx;
using CollectionWeaver;
using CollectionWeaver.Core;
using Mono.Cecil;
using Newtonsoft.Json;

namespace EnhancedPrefabLoader.Tests.Prepatch;

/// <summary>
/// The tests here change process-wide state (Console.Out, XDG_DATA_HOME, the interceptor
/// registry), so they run alone.
/// </summary>
[CollectionDefinition(nameof(PrepatchCollection), DisableParallelization = true)]
public class PrepatchCollection;

/// <summary>
/// Runs the preloader patcher on a copy of the stand-in Assembly-CSharp as BepInEx does on each game
/// start. Paths point into a temporary game folder, and so does the user data folder: on Linux the
/// patcher's local-app-data save folder derives from XDG_DATA_HOME.
/// </summary>
[Collection(nameof(PrepatchCollection))]
public sealed class PatcherTests : IDisposable
{
    /// <summary>
    /// The source name that the patcher's log lines carry, as in [Warning:EnhancedPrefabLoader].
    /// </summary>
    private const string LogSource = "EnhancedPrefabLoader";

    /// <summary>
    /// A new temporary folder for each test instance; it becomes BepInEx's root.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("epl-prepatch-").FullName;
    /// <summary>
    /// The caller's XDG_DATA_HOME, which may be null, is put back in Dispose.
    /// </summary>
    private readonly string? dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public PatcherTests()
    {
        // BepInEx derives PluginPath, ManagedPath and PatcherPluginPath from this root, so all of
        // them lie beneath it.
        Paths.SetPaths(root);
        // The folder must exist, or the runtime ignores it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "data")).FullName);
        Directory.CreateDirectory(Paths.PluginPath);
        Directory.CreateDirectory(Paths.ManagedPath);
        // Only these two assemblies are copied; the resolver in StartGame looks for the game's
        // references in ManagedPath.
        foreach (var dll in new[] { "Assembly-CSharp.dll", "UnityEngine.dll" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, dll), Path.Combine(Paths.ManagedPath, dll));
        }
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        // Deletes the whole tree, saved enum values included, so no later test sees this one's
        // files.
        Directory.Delete(root, true);
    }

    /// <summary>
    /// The patched module as it stands in memory, and everything written to the console during the
    /// start.
    /// </summary>
    private sealed record Launch(AssemblyDefinition Game, string Output);

    /// <summary>
    /// One game start: the patcher assembly is loaded afresh (its statics are those of a new
    /// process), then Initialize and Patch are called by reflection on Managed/Assembly-CSharp.dll.
    /// </summary>
    private static Launch StartGame()
    {
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Paths.ManagedPath);
        // InMemory reads the whole file at once, so the patched module can be inspected after the
        // call without holding the file open.
        var game = AssemblyDefinition.ReadAssembly(Path.Combine(Paths.ManagedPath, "Assembly-CSharp.dll"),
            new ReaderParameters { AssemblyResolver = resolver, InMemory = true });
        // The context has no name and is not collectible, so each start's patcher copy stays
        // loaded with its own statics.
        var patcher = new AssemblyLoadContext(null)
            .LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "EnhancedPrefabLoader.Prepatch.dll"))
            .GetType("EnhancedPrefabLoader.Prepatch.Patcher")!;

        var output = new StringWriter();
        // Saves the console and BepInEx Log's logger and level, so that whatever the patcher sets
        // on them is undone in finally, even when a call throws.
        var (stdout, logger, level) = (Console.Out, Log.Logger, Log.LogLevel);
        Console.SetOut(output);
        try
        {
            // Initialize runs before Patch; both are static, so the invoke target is null.
            patcher.GetMethod("Initialize")!.Invoke(null, null);
            patcher.GetMethod("Patch")!.Invoke(null, [game]);
        }
        finally
        {
            (Log.Logger, Log.LogLevel) = (logger, level);
            Console.SetOut(stdout);
        }

        // The captured text is taken only after the console has been restored.
        return new Launch(game, output.ToString());
    }

    private static void WriteFile(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Counts only fields whose constant is 200000 or more, the range the expected dictionaries use
    /// for names added from descriptors.
    /// </summary>
    private static Dictionary<string, int> AddedFields(AssemblyDefinition game, string enumName) =>
        game.MainModule.GetType(enumName).Fields.Where(f => f.HasConstant && (int)f.Constant >= 200000)
            .ToDictionary(f => f.Name, f => (int)f.Constant);

    /// <summary>
    /// Searches root's dataLow folder at any depth; Single fails if it finds no enum_values.json or
    /// more than one.
    /// </summary>
    private Dictionary<string, Dictionary<string, int>> SavedValues() =>
        JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(File.ReadAllText(
            Directory.GetFiles(Path.Combine(root, "dataLow"), "enum_values.json", SearchOption.AllDirectories).Single()))!;

    [Fact]
    public void DeclaredNamesGetStableEnumValues()
    {
        // The ITEMS marker is replaced before writing: with nothing for the first start, and with
        // a ModBox item for the second.
        const string descriptor = """
            {
              "Prefabs": [
                { "ObjectType": "Mod Counter", "AddItemToFurnitureShop": true },
                { "ObjectType": "Shelf", "AddItemToFurnitureShop": true },
                { "DecoObject": "ModRug", "IsDecoObject": true }
              ],
              "Items": [ ITEMS{ "ItemType": "ModPack", "PackType": "ModPackType", "IsCardPack": true } ],
              "CardExpansions": [ { "CardExpansion": "ModSet", "Rarities": [ "Shiny" ] } ]
            }
            """;
        var descriptorPath = Path.Combine(Paths.PluginPath, "Author", "Example_prefabloader", "content.json");
        WriteFile(descriptorPath, descriptor.Replace("ITEMS", ""));
        // A truncated JSON descriptor: the patcher logs an error for it and still patches the
        // rest.
        WriteFile(Path.Combine(Paths.PluginPath, "Broken_prefabloader", "broken.json"), "{ \"Items\": [");

        var first = StartGame();

        // Each new name takes 200000 in its own enum. Shelf is skipped because EObjectType already
        // has it, and "Mod Counter" becomes ModCounter.
        var expected = new Dictionary<string, Dictionary<string, int>>
        {
            ["EObjectType"] = new() { ["ModCounter"] = 200000 },
            ["EDecoObject"] = new() { ["ModRug"] = 200000 },
            ["EItemType"] = new() { ["ModPack"] = 200000 },
            ["ECardExpansionType"] = new() { ["ModSet"] = 200000 },
            ["ERarity"] = new() { ["Shiny"] = 200000 },
            ["ECollectionPackType"] = new() { ["ModPackType"] = 200000 },
        };
        Assert.Equal(expected, expected.Keys.ToDictionary(e => e, e => AddedFields(first.Game, e)));
        // The saved file holds exactly the added values, per enum.
        Assert.Equal(expected, SavedValues());
        Assert.Contains($"[Warning:{LogSource}] Field name 'Shelf' already exists in enum EObjectType. Skipping.", first.Output);
        Assert.Matches($@"\[Error:{LogSource}\] Failed to load bundle descriptor from .*broken\.json", first.Output);

        // Declared before ModPack, the new name would take 200000 were the saved values not kept.
        WriteFile(descriptorPath, descriptor.Replace("ITEMS", """{ "ItemType": "ModBox" }, """));

        var second = StartGame();

        // ModBox takes the next free value, 200001, while ModPack keeps 200000 from the saved
        // file.
        expected["EItemType"]["ModBox"] = 200001;
        Assert.Equal(expected, expected.Keys.ToDictionary(e => e, e => AddedFields(second.Game, e)));
        Assert.Equal(expected, SavedValues());
    }

    [Fact]
    public void LegacyFilesInPatcherFolderAreMigrated()
    {
        var legacyFolder = Path.Combine(Paths.PatcherPluginPath, "EnhancedPrefabLoader");
        // Old savedTypes keys map to the new enums: ItemTypes to EItemType, and both furniture
        // keys to EObjectType, with their values kept.
        WriteFile(Path.Combine(legacyFolder, "savedTypes"), """{ "ItemTypes": { "OldPack": 200003 }, "FurnitureTypes": { "OldTable": 200001 }, "FurnitureObjectTypes": { "OldShelf": 200002 } }""");
        // The old enum_values.json names its enums without the E prefix; the expected result files
        // DecoObject under EDecoObject.
        WriteFile(Path.Combine(legacyFolder, "enum_values.json"), """{ "DecoObject": { "OldRug": 200007 } }""");

        var launch = StartGame();

        var expected = new Dictionary<string, Dictionary<string, int>>
        {
            ["EItemType"] = new() { ["OldPack"] = 200003 },
            ["EObjectType"] = new() { ["OldTable"] = 200001, ["OldShelf"] = 200002 },
            ["EDecoObject"] = new() { ["OldRug"] = 200007 },
        };
        // Migrated values are saved and added even though no descriptor declares them.
        Assert.Equal(expected, SavedValues());
        Assert.Equal(expected, expected.Keys.ToDictionary(e => e, e => AddedFields(launch.Game, e)));
        // The legacy files are gone after migration; only their folder may remain.
        Assert.Empty(Directory.GetFiles(legacyFolder));
    }

    /// <summary>
    /// Keeps prices of item types beyond the game's list, as the plugin's price handler does.
    /// </summary>
    private sealed class PriceProbe : ListInterceptorHandler<float>
    {
        /// <summary>
        /// Prices for indices past the end of the game's list, keyed by index.
        /// </summary>
        public Dictionary<int, float> Prices { get; } = new();

        public override bool ShouldHandleCall(string fieldName) => fieldName == "CPlayerData.m_SetItemPriceList";

        /// <summary>
        /// An index inside the list reads the list; past the end it reads Prices, which throws if
        /// nothing was set there.
        /// </summary>
        public override float GetItem(List<float> list, int index, string fieldName) => index < list.Count ? list[index] : Prices[index];

        /// <summary>
        /// Every set goes to Prices, even for an index inside the list.
        /// </summary>
        public override void SetItem(List<float> list, int index, float value, string fieldName) => Prices[index] = value;
    }

    [Fact]
    public void WovenGameCodeReachesListInterceptor()
    {
        var launch = StartGame();

        // The log reports how many call sites were woven and how many skipped; at least one must
        // have been woven.
        var counts = Regex.Match(launch.Output, $@"\[Info:{LogSource}\] Collection weaving complete\. Weaved: (\d+), Skipped: (\d+)");
        Assert.True(counts.Success);
        Assert.True(int.Parse(counts.Groups[1].Value) > 0);

        // Writes the patched module to memory and loads it in a fresh context, so the woven code
        // actually runs.
        var image = new MemoryStream();
        launch.Game.Write(image);
        image.Position = 0;
        var game = new AssemblyLoadContext(null).LoadFromStream(image);
        var playerData = game.GetType("CPlayerData")!;
        // 200000 is the first value given to added items, so it lies past the end of the price
        // list.
        var modItem = Enum.ToObject(game.GetType("EItemType")!, 200000);

        // Put first so that no handler registered by other tests takes the field; registering
        // clears the handler cache, and the copy it appends is never reached.
        var probe = new PriceProbe();
        ListInterceptor<float>.Handlers.Insert(0, probe);
        ListInterceptor<float>.RegisterHandler(probe);
        try
        {
            // The woven list access inside SetItemPrice hands the set to the probe's SetItem.
            playerData.GetMethod("SetItemPrice")!.Invoke(null, [modItem, 4.5f]);

            Assert.Equal(4.5f, probe.Prices[200000]);
            // GetItemPrice reads the value back through GetItem's fallback to Prices.
            Assert.Equal(4.5f, playerData.GetMethod("GetItemPrice")!.Invoke(null, [modItem]));
        }
        finally
        {
            // Takes out every copy of the probe, registers it once more for its effect on the
            // handler cache, then removes the copy that registering appended.
            ListInterceptor<float>.Handlers.RemoveAll(h => h == probe);
            ListInterceptor<float>.RegisterHandler(probe);
            ListInterceptor<float>.Handlers.Remove(probe);
        }
    }
}
