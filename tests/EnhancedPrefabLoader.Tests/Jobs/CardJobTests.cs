using System.Globalization;
using System.Text.RegularExpressions;
using EnhancedPrefabLoader.Tests.EndToEnd;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// Players' card jobs (J25-J36), each played in the game stand-in on the README example: the player
/// holds boxes and packs, opens them, and uses the opener, workbench, deck editor and price days.
/// </summary>
public sealed class CardJobTests : IDisposable
{
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    /// <summary>J25.</summary>
    [Fact]
    public void ModCardBoxOpensIntoItsPacks()
    {
        var log = run.Play(
            "call InteractionPlayerController.HoldItem ExampleSetBox",
            "call InteractionPlayerController.CanOpenCardBox",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "call InteractionPlayerController.m_HoldItemList",
            "call InteractionPlayerController.CanOpenPack",
            "call InteractionPlayerController.CardBoxToCardPack ExampleSetBox",
            "quit");

        Assert.Contains("> call InteractionPlayerController.CanOpenCardBox\n=> True\n", log);
        Assert.Contains("=> [ItemTemplate(Clone) (Item), ItemTemplate(Clone) (Item), ItemTemplate(Clone) (Item), ItemTemplate(Clone) (Item)]\n", log);
        Assert.Contains("> call InteractionPlayerController.CanOpenPack\n=> True\n", log);
        Assert.Contains("=> ExampleSetPack\n", log);
    }

    /// <summary>J26, J28 and J31: the pack's cards are drawn, collected, drawn with the set's art, name and rarity and give EXP, on the card obtained page too.</summary>
    [Fact]
    public void ModPackOpensIntoDrawnCollectedCardsThatGiveExp()
    {
        var log = run.Play(
            "call InteractionPlayerController.HoldItem ExampleSetPack",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "call CardOpeningSequence.m_ManualOpenCardDataList",
            "frames 10",
            "call CardOpeningSequence.m_CardValueList",
            "call CardOpeningSequence.m_TotalExpGained",
            "call CPlayerData.GetTotalCardCollectedAmount",
            "tree Canvas/CardOpeningSequence/Card3dUI0",
            "call CPlayerData.GetCardMarketPrice 1 ExampleSet",
            // A base card keeps the game's EXP: (Silver + 1) x ceil((Silver + 1) / 2) = 6.
            "call ShowCardObtainedPage.OpenScreen [{\"monsterType\":2,\"expansionType\":\"ExampleSet\"},{\"monsterType\":2,\"borderType\":\"Silver\"}]",
            "call ShowCardObtainedPage.m_TotalExpGained",
            "quit");

        Assert.DoesNotContain("UpdateTranspiler", log);
        Assert.DoesNotContain("ShowCardObtainedTranspiler", log);
        Assert.Equal(7, Regex.Matches(log, "expansionType=ExampleSet, monsterType=[1-4],").Count);
        Assert.Contains("> call CPlayerData.GetTotalCardCollectedAmount\n=> 7\n", log);
        Assert.Matches(@"CenterFrame <(EmberFox|TideCrab|MossGolem|VoltHawk)>", log);
        Assert.Contains("FoilMask <ExampleFoilMask>", log);
        // The card's monster data is the set's own, not the game's monster of the same number.
        Assert.Matches(@"MonsterNameText \(inactive\) ""(Ember Fox|Tide Crab|Moss Golem|Volt Hawk)""\n +RarityText ""Example(Common|Rare|Secret)""", log);
        // The patched loops give each mod card the set's EXP for its market price.
        static int Exp(float p) => Math.Clamp((int)MathF.Round(p < 10 ? 2 + 8 * (p / 10) : 10 + (MathF.Log10(p) - 1) * 47.1831f), 2, 150);
        var prices = Regex.Match(log, @"m_CardValueList\n=> \[(.*)\]").Groups[1].Value.Split(", ").Select(p => float.Parse(p, CultureInfo.InvariantCulture));
        Assert.Contains($"> call CardOpeningSequence.m_TotalExpGained\n=> {prices.Sum(Exp)}\n", log);
        var price = float.Parse(Regex.Match(log, @"GetCardMarketPrice 1 ExampleSet\n=> (\S+)").Groups[1].Value, CultureInfo.InvariantCulture);
        Assert.Contains($"> call ShowCardObtainedPage.m_TotalExpGained\n=> {Exp(price) + 6}\n", log);
    }

    /// <summary>J27.</summary>
    [Fact]
    public void AutoPackOpenerAndWorkersOpenModPacks()
    {
        run.AddSecondBundle();
        var log = run.Play(
            "call InteractionPlayerController.HoldItem ExampleSetPack",
            "call InteractableAutoPackOpener.StoreHeldItems",
            "call InteractableAutoPackOpener.OpenPack",
            "call InteractableAutoPackOpener.m_CompactCardDataAmountList",
            "call InteractableAutoPackOpener.m_PackOpenedCount",
            "call Worker.LoadWorkerSaveData",
            "call Worker.m_CardPackItemTypeList",
            "call Worker.GetCardPackItemTypeEnabledList",
            // The worker's pack choice, page 2 of 6 packs: two game packs, then the two sets' packs.
            "call WorkerSetPackOpenerTypeOptionScreen.EvaluatePanelUIPage 1",
            "frames 1",
            "tree Canvas/WorkerSetPackOpenerTypeOptionScreen",
            "quit");

        var amounts = Regex.Matches(log, @"expansionType=ExampleSet, amount=(\d+), cardSaveIndex=(\d)");
        Assert.Equal(7, amounts.Sum(m => int.Parse(m.Groups[1].Value)));
        Assert.Equal(amounts.Count, amounts.Select(m => m.Groups[2].Value).Distinct().Count());
        Assert.Contains("> call InteractableAutoPackOpener.m_PackOpenedCount\n=> 1\n", log);
        Assert.Contains("BasicCardPack, ExampleSetPack, SecondSetPack]\n", log);
        Assert.Contains("=> [True, True, True, True, True, True, True, True, True, True]\n", log);
        Assert.Contains("PackPanel1\n    Image <>\n  PackPanel2\n    Image <ExampleSetPackIcon>\n  PackPanel3\n    Image <SecondSetPackIcon>\n  PackPanel4 (inactive)", log);
    }

    /// <summary>J29: the save index round trip, names, and the collection and graded cards kept across a save.</summary>
    [Fact]
    public void ModCardCollectionKeepsCountsAcrossASave()
    {
        var log = run.Play(
            "call InteractionPlayerController.HoldItem ExampleSetPack",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "call CPlayerData.GetCardCollectedList ExampleSet False",
            "call CPlayerData.GetCardData 2 ExampleSet False",
            "call CPlayerData.AddCard {\"monsterType\":3,\"expansionType\":\"ExampleSet\",\"cardGrade\":9} 1",
            "save",
            "quit");
        var counts = Regex.Match(log, @"GetCardCollectedList ExampleSet False\n=> (\[.*\])").Groups[1].Value;
        Assert.Contains("CardData { isDestiny=False, isFoil=False, isNew=False, borderType=Silver, expansionType=ExampleSet, monsterType=3,", log);

        log = run.Play("call CPlayerData.GetCardCollectedList ExampleSet False", "call CPlayerData.GetTotalCardCollectedAmount", "call CPlayerData.m_GradedCardInventoryList", "quit");
        Assert.Contains($"=> {counts}\n", log);
        Assert.Contains("> call CPlayerData.GetTotalCardCollectedAmount\n=> 7\n", log);
        Assert.Contains("=> [CompactCardDataAmount { isDestiny=False, expansionType=ExampleSet, amount=9, cardSaveIndex=2, gradedCardIndex=1 }]\n", log);
    }

    /// <summary>J30.</summary>
    [Fact]
    public void ModCardPricesAreGeneratedAndMoveWithTheDay()
    {
        var log = run.Play(
            "call CPlayerData.GetCardMarketPrice 0 ExampleSet",
            "call CPlayerData.GetCardPricePercentChange 0 ExampleSet False",
            // A day can leave a card's price as it was; the seed picks days that move it.
            "call UnityEngine.Random.InitState 1",
            "call PriceChangeManager.EvaluatePriceChange",
            "call PriceChangeManager.EvaluatePriceChange",
            "call CPlayerData.GetCardPricePercentChange 0 ExampleSet False",
            "quit");

        Assert.Matches(@"GetCardMarketPrice 0 ExampleSet\n=> [0-9.]*[1-9]", log);
        Assert.Contains("GetCardPricePercentChange 0 ExampleSet False\n=> 0\n", log);
        Assert.Matches(@"GetCardPricePercentChange 0 ExampleSet False\n=> -?[0-9.]*[1-9][0-9.]*\n> quit", log);
    }

    /// <summary>J30 with random foils: each card's normal and foil slot moves on its own.</summary>
    [Fact]
    public void RandomFoilCardsMoveInBothTheirSlots()
    {
        run.UseExampleCopy(d => d["CardExpansions"]![0]!["HasRandomFoils"] = true);
        var log = run.Play(new[] { "call UnityEngine.Random.InitState 1" }
            .Concat(Enumerable.Repeat("call PriceChangeManager.EvaluatePriceChange", 12))
            .Concat(Enumerable.Range(0, 8).Select(i => $"call CPlayerData.GetCardPricePercentChange {i} ExampleSet False"))
            .Append("quit").ToArray());

        Assert.Equal(8, Regex.Matches(log, @"GetCardPricePercentChange \d ExampleSet False\n=> -?[0-9.]*[1-9]").Count);
    }

    /// <summary>J35: the price sliders go to 9999.99; a bundle gives the first bulk box whose value its total exceeds, below it the stock box.</summary>
    [Fact]
    public void WorkbenchBundlesCardsIntoModBulkBoxes()
    {
        run.UseExampleCopy(d => ((JArray)d["Items"]!).Add(JObject.FromObject(new
        {
            Name = "Example Bulk Box", ItemType = "ExampleBulkBox", ItemCategory = "MainProduct", BaseCost = 5, SpriteName = "ExampleSetBoxIcon",
            UsesBaseGameMesh = true, MeshToUse = "BulkBox_TetramonBase", IsBulkBox = true, CardExpansion = "ExampleSet", MinValue = 50
        })));
        var log = run.Play(
            "call InteractableWorkbench.m_ValidStoreItemTypeList",
            "call InteractableWorkbench.GetBulkBoxItemType ExampleSet 80",
            "call InteractableWorkbench.GetBulkBoxItemType ExampleSet 50",
            "call InteractableWorkbench.UseWorkbench",
            "tree Canvas/WorkbenchUIScreen",
            "call WorkbenchUIScreen.OnCardExpansionUpdated {\"m_CardExpansionTypeIndex\":200000}",
            // Volt Hawk (secret, gold, foil) is worth far more than 50, Ember Fox (common, base) far less.
            "call CPlayerData.AddCard {\"monsterType\":4,\"expansionType\":\"ExampleSet\"} 1",
            "call WorkbenchUIScreen.RunBundleCardBulkFunction",
            "call CPlayerData.AddCard {\"monsterType\":1,\"expansionType\":\"ExampleSet\"} 1",
            "call WorkbenchUIScreen.RunBundleCardBulkFunction",
            "call RestockManager.GetItemPackagingBoxList",
            "quit");

        Assert.Contains("m_ValidStoreItemTypeList\n=> [ExampleBulkBox]\n", log);
        Assert.Contains("ExampleSet 80\n=> ExampleBulkBox\n", log);
        Assert.Contains("ExampleSet 50\n=> BulkBox_TetramonBase\n", log);
        Assert.Contains("PriceLimitMaxText \"$9999.99\"\n  SliderPriceMinimum\n  PriceMinimumMaxText \"$9999.99\"", log);
        Assert.Contains("=> [PackagingBox_ExampleBulkBox (InteractablePackagingBox_Item), PackagingBox_BulkBox_TetramonBase (InteractablePackagingBox_Item)]\n", log);
    }

    /// <summary>J36: a picked mod card goes back to the collection; a base card goes into the deck.</summary>
    [Fact]
    public void ModCardsStayOutOfDecks()
    {
        var log = run.Play(
            "call CPlayerData.AddCard {\"monsterType\":2,\"expansionType\":\"ExampleSet\"} 2",
            "call DeckEditScreen.OnPressCardPanel 1 ExampleSet",
            "call DeckEditScreen.OnPressCardPanel 1 Tetramon",
            "call CPlayerData.GetCardCollectedList ExampleSet False",
            "tree Managers/NotEnoughResourceTextPopup",
            "quit");

        Assert.Contains("GetCardCollectedList ExampleSet False\n=> [0, 2, 0, 0]\n", log);
        Assert.Contains("ShowText0 \"Cards from custom expansions can't be used in decks\"\n  ShowText1 (inactive)", log);
    }
}
