/*
 * Drives the game through GameRun.Play with text commands, then checks the returned log, the
 * loader's slot file and the plugin's config file for each save and settings job. Each test gets
 * its own GameRun, which Dispose releases. SlotFile and SavedData read the run's game folder
 * between runs, so they show only what the last run saved. OpenTab and Uninstall are shared
 * command sequences. OpenTab opens the in-game settings screen on the bundle tab, and Uninstall
 * plays the day out before clicking and confirming, because uninstalling waits for the day's end.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using EnhancedPrefabLoader.Tests.EndToEnd;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// The players' save and settings jobs (census J43-J50), each played through the game stand-in as a
/// player does: saving and loading the slot, the settings screen's bundle tab and the config file.
/// </summary>
public sealed class SaveAndSettingsTests : IDisposable
{
    /// <summary>
    /// Path of the settings screen's group in the scene; Tab, Confirm and every dialog path in the
    /// tests build on it.
    /// </summary>
    private const string Screen = "Canvas/SettingScreen/ScreenGrp";
    private const string Tab = Screen + "/Settings Content(Clone)";
    /// <summary>
    /// A whole command, not a path: it clicks the confirm button of the plugin's settings dialog,
    /// both to answer the uninstall question and to close the refusal message.
    /// </summary>
    private const string Confirm = "click " + Screen + "/EplSettingsDialog/ConfirmBtnGrp/ConfirmBtn";
    /// <summary>
    /// The false argument opens the screen in game, where the reset and uninstall buttons are
    /// active; the settings test shows that with true they are inactive. It is internal so other
    /// test classes can replay it.
    /// </summary>
    internal static readonly string[] OpenTab = ["call SettingScreen.OpenScreen false", $"click {Screen}/KeybindSettingBtn(Clone)"];
    /// <summary>Plays the day to its end (uninstalling waits for it) and uninstalls the example.</summary>
    internal static readonly string[] Uninstall =
        ["call CPlayerData.SetShopOpen true", "call UnityEngine.Time.set_timeScale 60", "frames 800", $"click {Tab}/UninstallBtn", Confirm];

    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets a fresh GameRun.
    /// </summary>
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    /// <summary>
    /// The loader's own save file, kept apart from the game's save_0.json in UserData; tests read
    /// and rewrite it between runs.
    /// </summary>
    private string SlotFile => Path.Combine(run.Game, "UserData", "PrefabLoader", "EnhancedPrefabLoader_0");

    /// <summary>
    /// Collects, in log order, each item type printed by a MainProduct false call by matching the
    /// echoed command's tail and its "=&gt; " result line; \w+ stops at the newline.
    /// </summary>
    private static List<string> Picked(string log) =>
        Regex.Matches(log, @"MainProduct false\n=> (\w+)\n").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Parses the file anew on each read and gives the example bundle's Data object, or null when
    /// the file has no example.content entry, which the uninstall test checks.
    /// </summary>
    private JToken SavedData => JObject.Parse(File.ReadAllText(SlotFile))["example.content"]?["Data"];

    /// <summary>
    /// Builds a card's JSON argument; for example, Card("SecondSet") gives
    /// {"monsterType":2,"expansionType":"SecondSet"}, and the uninstall test appends an amount
    /// after it.
    /// </summary>
    private static string Card(string expansion) => $"{{\"monsterType\":2,\"expansionType\":\"{expansion}\"}}";

    [Fact]
    public void SaveWritesEachBundlesProgressToTheSlotFile()
    {
        // Sets one value of each kind the bundle owns, then saves and quits so that the slot file
        // holds all of them.
        run.Play("call CPlayerData.SetAverageItemCost ExampleFigurine 4.5", "call CPlayerData.AddDecorationInventory ExamplePlant 2",
            "call CPlayerData.SetCardGeneratedMarketPrice 1 ExampleSet false 2.5", "save", "quit");

        var data = SavedData;
        // Entries are keyed as enum type:name, for example EItemType:ExampleFigurine, and each
        // holds that asset's saved fields.
        Assert.Equal(4.5f, (float)data["EItemType:ExampleFigurine"]["AverageItemCost"]);
        Assert.Equal(2, (int)data["EDecoObject:ExamplePlant"]["ItemCount"]);
        Assert.Equal(2.5f, (float)data["ECardExpansionType:ExampleSet"]["CardMarketPriceList"][1]["generatedMarketPrice"]);
        // The wall, floor and ceiling textures are saved even though no command above touched
        // them, and each is tagged with the short $type name deco.
        foreach (var texture in new[] { "Wall:Example Brick Wall", "Floor:Example Oak Floor", "Ceiling:Example Tile Ceiling" })
            Assert.Equal("deco", (string)data[texture]["$type"]);
    }

    [Fact]
    public void LoadRestoresProgressAndKeepsThatOfARemovedBundleUntilItReturns()
    {
        // Saves progress while the bundle is installed, so the later runs start from a slot file
        // that holds it.
        run.Play("call CPlayerData.SetAverageItemCost ExampleFigurine 4.5", "call CPlayerData.AddDecorationInventory ExamplePlant 2", "save", "quit");
        // A copy of the content list is kept so the bundle can be put back after its folder is
        // deleted.
        var example = run.Content.ToList();

        // The player removes the bundle's folder, plays and saves.
        Directory.Delete(Path.Combine(run.Game, "BepInEx", "plugins", "Example_prefabloader"), true);
        // The content list is emptied along with the folder and is refilled when the bundle
        // returns.
        run.Content.Clear();
        var removed = run.Play("save", "quit");
        // Saving without the bundle keeps its entries instead of dropping them, and the log counts
        // them.
        Assert.Contains("Preserving 8 save entries under bundle id 'example.content' that match no loaded content", removed);
        // The value saved before the removal survives a save made without the bundle.
        Assert.Equal(4.5f, (float)SavedData["EItemType:ExampleFigurine"]["AverageItemCost"]);

        // The bundle returns, and its entries' types are named in full, as older builds wrote them.
        File.WriteAllText(SlotFile, File.ReadAllText(SlotFile)
            .Replace("\"item\"", "\"EnhancedPrefabLoader.Models.SaveData.ItemSaveData, EnhancedPrefabLoader\"")
            .Replace("\"deco\"", "\"EnhancedPrefabLoader.Models.SaveData.DecoSaveData, EnhancedPrefabLoader\""));
        // Puts back the content list kept earlier, so the bundle is installed again for this run.
        run.Content.AddRange(example);
        // Reads both values at start-up, then again after loading slot 1 in game, so the log shows
        // both the restored progress and what a slot without loader data gives.
        var returned = run.Play("call CPlayerData.GetAverageItemCost ExampleFigurine", "call CPlayerData.GetDecorationInventory ExamplePlant",
            "call CSaveLoad.Load 1", "call CPlayerData.GetAverageItemCost ExampleFigurine", "call CPlayerData.GetDecorationInventory ExamplePlant", "quit");
        // The first reads show that entries whose types are named in full still load: 4.5 and 2
        // are the values saved before the removal.
        Assert.Contains("=> 4.5\n", returned);
        Assert.Contains("=> 2\n", returned);
        // A slot that holds no loader data starts the bundle afresh.
        Assert.Contains("Load 1\n=> (void)\n> call CPlayerData.GetAverageItemCost ExampleFigurine\n=> 0\n> call CPlayerData.GetDecorationInventory ExamplePlant\n=> 0\n", returned);

        // An unreadable slot file is backed up and the game plays on with fresh progress.
        File.WriteAllText(SlotFile, "{ not json");
        // One read at start-up; the broken file is met while the run loads.
        var unreadable = run.Play("call CPlayerData.GetAverageItemCost ExampleFigurine", "quit");
        Assert.Contains($"[Error:EnhancedPrefabLoader] Failed to load save file {SlotFile}", unreadable);
        Assert.Contains("The unreadable save file was backed up to", unreadable);
        // Exactly one backup exists, named after the slot file with an extra part before .bak.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(SlotFile), "EnhancedPrefabLoader_0.*.bak"));
        // Fresh progress: the figurine's average cost reads 0.
        Assert.Contains("=> 0\n", unreadable);
    }

    [Fact]
    public void LoadTrimsPaddedBaseItemListsToStockSize()
    {
        // The game's own save, not the loader's slot file; it is written before the run, so the
        // run meets it when it loads.
        var save = Path.Combine(run.Game, "UserData", "save_0.json");
        Directory.CreateDirectory(Path.GetDirectoryName(save));
        // A stock-sold list of 620 zeros, longer than the list the run keeps.
        File.WriteAllText(save, new JObject { ["m_StockSoldList"] = new JArray(Enumerable.Repeat(0, 620)) }.ToString());

        var log = run.Play("save", "quit");

        // 120 is 620 minus the 500 entries that the next line finds left after the save.
        Assert.Contains("Removed 120 redundant pad entries from base game item lists", log);
        Assert.Equal(500, JObject.Parse(File.ReadAllText(save))["m_StockSoldList"].Count());
    }

    [Fact]
    public void SettingsTabShowsEachBundlesStatusContentAndMessages()
    {
        // Uses a copy of the example's descriptor with two faults: an empty Name on the first
        // prefab and no NormalMap on the third, which the tab lists as an error and a warning.
        run.UseExampleCopy(d =>
        {
            d["Prefabs"][0]["Name"] = "";
            ((JObject)d["Prefabs"][2]).Remove("NormalMap");
        });

        // Opens the screen with true and trees the tab, then opens it in game through OpenTab and
        // trees it again; the slices below split the log at OpenTab's first command.
        var log = run.Play(["call SettingScreen.OpenScreen true", $"click {Screen}/KeybindSettingBtn(Clone)", $"tree {Tab}", .. OpenTab, $"tree {Tab}", "quit"]);

        // The first tree runs from its command up to OpenTab's OpenScreen false call.
        var title = log[log.IndexOf($"> tree {Tab}")..log.IndexOf("> call SettingScreen.OpenScreen false")];
        Assert.Contains("ResetPricesBtn (inactive)", title);
        Assert.Contains("UninstallBtn (inactive)", title);
        // The second tree runs from the last tree command to the end of the log.
        var game = log[log.LastIndexOf($"> tree {Tab}")..];
        Assert.Contains("Label \"Example Content\"", game);
        // A prefab error marks the bundle Loaded with errors; the bundle is still listed with its
        // content.
        Assert.Contains("Status: \"Status:\"\n    ValueText \"Loaded with errors\"", game);
        Assert.Contains("Furniture: \"Furniture:\"\n    ValueText \"0\"", game);
        // Textures are counted together and by kind: 1 + 1 + 1 = 3.
        Assert.Contains("ValueText \"3 (Wall: 1, Floor: 1, Ceiling: 1)\"", game);
        Assert.Contains("Label \"Example Set\"", game);
        Assert.Contains("Cards: \"Cards:\"\n    ValueText \"4\"", game);
        Assert.Contains("\"[Error] A prefab in Example Content is missing a Name and will not be processed\"", game);
        Assert.Contains("\"[Warning] Example Brick Wall is missing a normal map.\"", game);
        // In game the reset button appears without the (inactive) mark it has in the first tree.
        Assert.Contains("\n  ResetPricesBtn\n", game);
    }

    [Fact]
    public void ForcePriceResetRegeneratesTheBundlesPrices()
    {
        // Reads the figurine's price before and after the reset, with the dialog's message tree in
        // between.
        var log = run.Play(["call CPlayerData.GetItemMarketPrice ExampleFigurine", .. OpenTab, $"click {Tab}/ResetPricesBtn",
            $"tree {Screen}/EplSettingsDialog/Message", "call CPlayerData.GetItemMarketPrice ExampleFigurine", "quit"]);

        Assert.Contains("[Info:EnhancedPrefabLoader] Reset prices for 4 assets in bundle 'example.content'", log);
        Assert.Contains("Message \"Prices have been reset. New prices will be generated for this bundle's content.\"", log);
        // Pulls the two reads out of the log in order.
        var prices = Regex.Matches(log, @"> call CPlayerData.GetItemMarketPrice ExampleFigurine\n=> ([\d.]+)\n").Select(m => float.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(2, prices.Count);
        // The regenerated price is positive and differs from the first; the log is the assertion's
        // failure message.
        Assert.True(prices[1] > 0 && prices[1] != prices[0], log);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UninstallRemovesTheBundlesContentFromTheSaveAfterTheDaysEnd(bool phoneOverhaul)
    {
        // Two of the example's cards in the binder, and one of the second bundle's.
        run.AddSecondBundle();
        // With the PhoneOverhaul plugin installed as well, the same uninstall must give the same
        // results.
        if (phoneOverhaul)
            run.Install("PhoneOverhaul");
        // Each command argument is the card JSON followed by an amount: two ExampleSet cards and
        // one SecondSet card.
        string[] cards = [Card("ExampleSet") + " 2", Card("SecondSet") + " 1"];
        // Order matters. The first uninstall click and its Confirm come before the day ends, so
        // the second message tree shows the refusal. Coins are read before Uninstall plays the day
        // out and confirms, and again afterwards.
        var log = run.Play(["call CPlayerData.AddDecorationInventory ExamplePlant 2", .. cards.Select(c => "call CPlayerData.AddCard " + c),
            "call CPlayerData.GetCardMarketPrice 1 ExampleSet", .. OpenTab, $"click {Tab}/UninstallBtn",
            $"tree {Screen}/EplSettingsDialog/Message", Confirm, $"tree {Screen}/EplSettingsDialog/Message", Confirm,
            "call CPlayerData.m_CoinAmountDouble", .. Uninstall, $"tree {Screen}/EplSettingsDialog/Message", $"tree {Tab}/Status:",
            "call CPlayerData.GetDecorationInventory ExamplePlant", "call CPlayerData.GetCardAmount " + Card("SecondSet"), "call CPlayerData.m_CoinAmountDouble", "save", "quit"]);
        // Half the deco's 2 x 15 and the cards' 2 x their price.
        var price = float.Parse(Regex.Match(log, @"GetCardMarketPrice 1 ExampleSet\n=> (\S+)").Groups[1].Value, CultureInfo.InvariantCulture);
        // Half of 2 plants at 15 is 15, and half of 2 cards at price is price; for example, a card
        // price of 3.2 gives a refund of 18.20. F2 with invariant culture matches the log's dotted
        // two decimals.
        var refund = (15 + price).ToString("F2", CultureInfo.InvariantCulture);

        Assert.Contains("Message \"Uninstall 'Example Content'?\n\nAll of its cards, items, furniture and deco will be removed from this save and 50% of their value refunded.\"", log);
        Assert.Contains("Message \"Uninstall failed.\n\nCannot uninstall until end of day or while pack openers are running.\"", log);
        // The bundle's entries are purged from the loader's save data once the uninstall goes
        // through.
        Assert.Contains("Purged save data for bundle 'example.content' (9 keys)", log);
        Assert.Contains($"Uninstalled bundle 'example.content': removed 4 assets, refunded {refund} coins", log);
        Assert.Contains($"Message \"Uninstall complete - removed 4 assets and refunded ${refund}.", log);
        // The refund reaches the player's coins.
        var coins = Regex.Matches(log, @"m_CoinAmountDouble\n=> (\S+)\n").Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToList();
        // Coins start at 0 and rise only by the refund; the comparer allows 0.01 for float
        // rounding of the card price.
        Assert.Equal([0, 15 + price], coins, (a, b) => Math.Abs(a - b) < 0.01);
        // The status shows the bundle as uninstalled while it stays loaded for the rest of the
        // run.
        Assert.Contains("ValueText \"Loaded (uninstalled)\"", log);
        // The plant's inventory now reads 0.
        Assert.Contains("=> 0\n", log);
        // The second bundle's card stays: the tail of its JSON is followed by an amount of 1.
        Assert.Contains("SecondSet\"}\n=> 1\n", log);
        // After the save, the slot file has no example.content entry, so SavedData is null.
        Assert.Null(SavedData);
    }

    [Fact]
    public void BuyingUninstalledContentIsBlockedForTheRun()
    {
        // Uninstalls first, so every later attempt in this run to buy the example's content is
        // refused.
        var log = run.Play([.. OpenTab, .. Uninstall,
            // The item, then the deco within the toast's cooldown, then furniture, a wall texture and the deco again.
            "call RestockItemScreen.OnPressAddToCartButton 13", "call ShopBuyDecoUIScreen.OnPressBuyShopDecoItem ExamplePlant", "frames 3",
            "call FurnitureShopUIScreen.OnPressPanelUIButton 5", "frames 3", "call ShopBuyDecoUIScreen.OnPressBuyShopDeco 2", "frames 3",
            "call ShopBuyDecoUIScreen.OnPressBuyShopDecoItem ExamplePlant", "frames 3",
            // A base game item and a base game wall texture are not blocked.
            "call RestockItemScreen.OnPressAddToCartButton 0", "call ShopBuyDecoUIScreen.OnPressBuyShopDeco 1",
            "tree Managers/NotEnoughResourceTextPopup", "quit"]);

        // Only the popup tree at the end is checked; it holds the texts shown so far.
        var popup = log[log.IndexOf("> tree Managers/NotEnoughResourceTextPopup")..];
        // Five blocked attempts give four texts, because the deco pressed within the toast's
        // cooldown adds none; the base-game item and wall add none either.
        Assert.Equal(4, Regex.Matches(popup, "ShowText\\d \"Uninstalled - restart the game to remove it from the shop\"").Count);
        // The fifth text slot stays inactive and empty, so no further text was shown.
        Assert.Contains("ShowText4 (inactive) \"\"", popup);
    }

    [Fact]
    public void ConfigIsWrittenToThePluginsConfigFileAndReadBack()
    {
        // The plugin's BepInEx config file, which the first run writes.
        var config = Path.Combine(run.Game, "BepInEx", "config", "EnhancedPrefabLoader.cfg");
        // Twenty random picks from the main-product category, then quit; the same commands are
        // played in both runs.
        var picks = Enumerable.Repeat("call InventoryBase.GetRandomItemTypeFromCategory MainProduct false", 20).Append("quit").ToArray();
        var picked = Picked(run.Play(picks));
        Assert.Contains("PreferEplTableItemsChance = 30", File.ReadAllText(config));
        // At the default 30, at least one of the 20 picks is a base-game item.
        Assert.Contains(picked, p => !p.StartsWith("Example"));

        // Edits the value between runs as a player would; the second run must read it back.
        File.WriteAllText(config, File.ReadAllText(config).Replace("PreferEplTableItemsChance = 30", "PreferEplTableItemsChance = 100"));
        picked = Picked(run.Play(picks));

        // All 20 calls printed a pick, so the regex missed none.
        Assert.Equal(20, picked.Count);
        Assert.All(picked, p => Assert.StartsWith("Example", p));
        // The run keeps the edited value instead of writing the default back.
        Assert.Contains("PreferEplTableItemsChance = 100", File.ReadAllText(config));
    }

    [Fact]
    public void ConfigEntriesSizeAndSpaceEachMenusButtonsAndHideTheFoilSparkle()
    {
        // A run that only quits, so the config file is written with its defaults before it is
        // edited.
        run.Play("quit");
        var config = Path.Combine(run.Game, "BepInEx", "config", "EnhancedPrefabLoader.cfg");
        var text = File.ReadAllText(config);
        // The player edits a key of one section.
        void Set(string section, string key, string value) => text = Regex.Replace(text, $@"(\[{section}\][^\[]*?\n{key} = ).*", "${1}" + value);
        // Set's pattern finds the section header, moves lazily to the first line that starts with
        // the key without passing a '[', and replaces the rest of that line, keeping the key and "
        // = " through ${1}. Each tuple gives one menu's button size and its X and Y spacing.
        foreach (var (section, size, x, y) in new[] { ("Collection Binder", "{\"x\":20, \"y\":50}", "10", "5"),
            ("Card Expansion Select", "{\"x\":30, \"y\":40}", "5", "0"), ("Card Rarity Select", "{\"x\":15, \"y\":60}", "10", "-10") })
        {
            Set(section, "ButtonSize", size);
            Set(section, "SpacingX", x);
            Set(section, "SpacingY", y);
        }
        // Turns off the foil sparkle, which the CardL tree below shows as an inactive FoilGlitter.
        Set("Cards", "SparkleFoilEnabled", "False");
        Set("Trading", "ExcludeBaseGameCardsFromTrade", "True");
        File.WriteAllText(config, text);
        // Shared path of the expansion and rarity select menus; the rarity path is made by
        // replacing CardExpansion with CardRarity.
        const string Menus = "Canvas/CardExpansionSelectScreen/ScreenGrp/AnimGrp/Mask/FlowLayoutGroup/FlowContent";

        // Opens the binder's sort screen, the expansion select and the rarity select, trees their
        // flow layouts in that order, then opens a trade screen with null arguments and trees its
        // left card.
        var log = run.Play("call CollectionBinderUI.OpenSortAlbumScreen 0 0 false", "call CardExpansionSelectScreen.OpenScreen Tetramon",
            "call WorkbenchUIScreen.OnPressChangeRarityButton", "tree Canvas/CollectionBinderUI/ExpansionSelectScreen/Mask/FlowLayoutGroup/FlowContent",
            $"tree {Menus}", $"tree {Menus.Replace("CardExpansion", "CardRarity")}", "call CustomerTradeCardScreen.SetCustomer null null",
            "tree Canvas/CustomerTradeCardScreen/CardL", "quit");

        // The binder's, the expansion select's and the rarity select's layouts, in that order.
        Assert.Equal(["ChildWidth=20 ChildHeight=50 SpacingX=10 SpacingY=5", "ChildWidth=30 ChildHeight=40 SpacingX=5 SpacingY=0",
            "ChildWidth=15 ChildHeight=60 SpacingX=10 SpacingY=-10"], Regex.Matches(log, @"\nFlowContent \{(.*)\}").Select(m => m.Groups[1].Value));
        // FoilGlitter is inactive under the card's FoilMask, so the sparkle setting was read.
        Assert.Contains("FoilMask <>\n      FoilGlitter (inactive)", log);
    }
}
