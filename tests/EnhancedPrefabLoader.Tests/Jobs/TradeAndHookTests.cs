using EnhancedPrefabLoader.Tests.EndToEnd;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// Players' jobs at the trade screen, the play tables and on author scripts (J37, J38, J42), each
/// played in the game stand-in on the README example.
/// </summary>
public sealed class TradeAndHookTests : IDisposable
{
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    /// <summary>Writes the plugin's config file before the first start, as a player edits it.</summary>
    private void Configure(string settings)
    {
        var folder = Directory.CreateDirectory(Path.Combine(run.Game, "BepInEx", "config")).FullName;
        File.WriteAllText(Path.Combine(folder, "EnhancedPrefabLoader.cfg"), settings);
    }

    [Fact]
    public void CustomerSellsAnExampleCardAndFallsBackToBaseCardsWhileTheSetIsLocked()
    {
        Configure("[Trading]\nExcludeBaseGameCardsFromTrade = true\n");
        // The seed keeps the customer's card ungraded.
        string[] customerArrives = ["call UnityEngine.Random.InitState 1", "call CustomerTradeCardScreen.SetCustomer null null", "tree Canvas/CustomerTradeCardScreen", "quit"];

        // At shop level 0 the trade chance is 0 %, so the customer sells; the card is the example
        // set's, drawn in the mod card layout (foil mask, no stats), and the player has two of each.
        var log = run.Play([.. Enumerable.Range(1, 4).Select(m => $"call CPlayerData.AddCard {{\"monsterType\":{m},\"expansionType\":\"ExampleSet\"}} 2"), .. customerArrives]);
        Assert.Contains("TopText \"CustomerTrade/SellOffer\"", log);
        Assert.Contains("TradeGrp_R (inactive)", log);
        Assert.Contains("MarketPriceL \"Ask Price : $", log);
        Assert.Matches(@"\n +FoilMask", log);
        Assert.Contains("  StatGrp (inactive)\n", log);
        Assert.Contains("AlbumCountL \"X2\"", log);
        Assert.Contains("  IsNew (inactive)\n", log);

        run.UseExampleCopy(d => d["CardExpansions"]![0]!["TradeUnlockLevel"] = 1);
        log = run.Play(customerArrives);
        Assert.Contains("No unlocked EPL expansions available for trading, falling back to base game expansions", log);
        Assert.DoesNotMatch(@"\n +FoilMask", log);
        Assert.Contains("AlbumCountL \"X0\"", log);
        Assert.Contains("  IsNew\n", log);
    }

    [Fact]
    public void PlayTableShowsTheExampleSetsPlayCardsAndPicksModTableItems()
    {
        Configure("[Play Tables]\nDisableBaseGamePlayCards = true\nPreferEplTableItemsChance = 100\n");
        run.UseExampleCopy(d =>
        {
            d["Items"]![0]!["ItemCategory"] = "PlayMat";
            d["Items"]![0]!["MaterialList"] = new JArray("ExampleFigurineMat");
        });

        var log = run.Play(
            "call InteractablePlayTable.CustomerHasReached",
            "call InteractablePlayTable.CustomerHasReached",
            "call CardFanRandomizer.RandomizePlayCard",
            "call TableGameItemSet.RandomizeSetup",
            "call TableGameItemSet.m_TableGameItemSetData",
            "tree Managers/ShelfManager/ShelfParentGrp/PlayTable",
            "call InventoryBase.GetRandomItemTypeFromCategory MainProduct False",
            "call InventoryBase.GetRandomItemTypeFromCategory MainProduct True",
            "quit");

        foreach (var card in new[] { "PlayCard0", "PlayCard1", "CardSingle0", "CardDeck0" })
            Assert.Contains($"{card} [ExamplePlayCard]", log);
        // The table's play mat is the example's: it wears its list's material, built on the game's first
        // item material (Item0Mat); no deck box or comic book is to be had.
        Assert.Contains("TableGameItemSetData { playMatType=ExampleFigurine, deckBoxType=None, comicBookType=None }", log);
        Assert.Contains("PlayMat [Item0Mat]", log);
        Assert.Matches(@"=> Example(SetPack|SetBox)\n", log);
        // No item of the category is licensed yet.
        Assert.Contains("=> None\n", log);
    }

    [Fact]
    public void ScriptOnAPlacedDecorationHearsTheGameEvents()
    {
        var content = run.UseExampleCopy(d => d["Assemblies"] = new JArray("ScriptHookSample.dll"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ScriptHookSample.dll"), Path.Combine(content, "ScriptHookSample.dll"));
        var bundle = Path.Combine(content, "example");
        File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("ExamplePlant InteractableDecoration", "ExamplePlant InteractableDecoration ShopSign"));

        var log = run.Play(
            "call ShelfManager.SpawnDecoObject ExamplePlant",
            "call CEventManager.QueueEvent CEventPlayer_OnDayStarted",
            "call CEventManager.QueueEvent CEventPlayer_OnDayEnded",
            "frames 1",
            "quit");

        Assert.Contains("Script ShopSign on prefab 'ExamplePlant' declares OnDayEnded with an unexpected signature — expected OnDayEnded(int day)", log);
        Assert.Contains("0 errors, 1 warnings", log);
        // Placing it replays the current state; a failing hook does not stop the others.
        var placed = log[log.IndexOf("> call ShelfManager")..log.IndexOf("> call CEventManager")];
        Assert.Contains("ShopSign: shop open False", placed);
        Assert.Contains("Script hook OnShopLevelChanged on ShopSign threw: System.InvalidOperationException: no sign for level 0", placed);
        Assert.Contains("ShopSign: money 0", placed);
        Assert.Contains("ShopSign: day 0 started", log);
        Assert.Contains("ShopSign: lights on True", log);
        Assert.DoesNotContain("ShopSign: day 0 ended", log);
    }
}
