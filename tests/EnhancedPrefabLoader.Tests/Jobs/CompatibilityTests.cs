using EnhancedPrefabLoader.Tests.EndToEnd;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// The bridges to other mods (J63-J65) and the custom phone shop (J39): each other mod's stand-in plugin
/// (stubs/PhoneOverhaul, stubs/FastPackOpening, stubs/TextureReplacer) is copied into the game's plugins
/// before the start, as a player installs it. Without them the start test covers the loader alone.
/// </summary>
public sealed class CompatibilityTests : IDisposable
{
    private const string ShopScreen = "Canvas/CustomShop_SharedScreen_Grp/ScreenGrp/AnimGrp";

    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    private static void AssertNoErrorBesidesMissingPhoneMod(string log) =>
        Assert.DoesNotContain(log.Split('\n'), line => line.StartsWith("[Error") && !line.Contains("Phone Overhaul not found"));

    [Fact]
    public void ExampleShopIsAPhoneAppThatListsAndSellsItsItems()
    {
        // Four figurines and four accessories beside the pack and box: the "all" page lists ten.
        run.UseExampleCopy(d =>
        {
            foreach (var (kind, flag) in new[] { ("Figurine", "AddItemAsFigurine"), ("Sleeve", "AddItemAsAccessory") })
                for (var i = kind == "Figurine" ? 1 : 0; i < 4; i++)
                    ((JArray)d["Items"]!).Add(new JObject { ["Name"] = $"Extra {kind} {i}", ["ItemType"] = $"Extra{kind}{i}", ["ItemCategory"] = "MainProduct",
                        [flag] = true, ["BaseCost"] = 2, ["SpriteName"] = "ExampleFigurineIcon", ["Mesh"] = "ExampleFigurineMesh", ["PhoneAppId"] = "example_shop" });
        });
        run.AddSecondBundle();
        string[] restockShop = ["call RestockItemScreen.Init", "frames 2", "tree Canvas/RestockItemScreen_Grp"];

        // Without the phone mod the shops' items sell in the game's restock shop.
        var log = run.Play([.. restockShop, "quit"]);
        Assert.Contains("Custom shops will not be created and custom items will go to the base game shop", log);
        Assert.Contains("<ExampleSetBoxIcon>", log);
        Assert.Contains("<SecondSetBoxIcon>", log);

        run.Install("PhoneOverhaul");
        log = run.Play([
            "call PhoneOverhaul.API.PhoneOverhaulAPI.OpenApp example_shop", "frames 2",
            $"tree {ShopScreen}/TopWebBar/AddressBar",
            $"tree {ShopScreen}/WebsiteTopBar/Logo",
            "call RestockItemPanelUI.m_ItemType",
            "call RestockItemPanelUI.OnPressPurchaseButton",
            "call CPlayerData.m_SpawnBoxRestockIndexWaitingList",
            $"click {ShopScreen}/WebsiteTopBar/FigurineBtn/AnimGrp/BGBarGrp/BtnRaycast", "frames 2",
            $"tree {ShopScreen}/TopWebBar/AddressBar",
            $"tree {ShopScreen}/WebsiteContent_Grp",
            $"click {ShopScreen}/WebsiteTopBar/AllBtn/AnimGrp/BGBarGrp/BtnRaycast", "frames 2",
            $"tree {ShopScreen}/WebsiteContent_Grp",
            .. restockShop,
            "quit"]);

        Assert.Contains("[Info:Phone Overhaul] Registered app example_shop (Example Shop)", log);
        Assert.Equal(10, System.Text.RegularExpressions.Regex.Matches(log[log.IndexOf("AllBtn", StringComparison.Ordinal)..log.LastIndexOf("> call", StringComparison.Ordinal)], @"RestockItemPanelUI\d+\n").Count);
        Assert.DoesNotContain("[Error", log);
        Assert.Contains("\"www.example-shop.com/shop/cards\"", log);
        Assert.Contains("Logo <ExampleShopLogo>", log);
        // The first panel of the cards page sells the example's box; buying it orders one box.
        Assert.Contains("=> ExampleSetBox\n", log);
        Assert.Matches(@"m_SpawnBoxRestockIndexWaitingList\n=> \[\d+\]\n", log);
        Assert.Contains("\"www.example-shop.com/shop/figurines\"", log);
        Assert.Contains("<ExampleFigurineIcon>", log[log.IndexOf($"> tree {ShopScreen}/WebsiteContent_Grp", StringComparison.Ordinal)..]);
        // With it they sell only in their own shops.
        Assert.DoesNotMatch("<(Example|Second)", log[log.LastIndexOf("> tree", StringComparison.Ordinal)..]);
    }

    [Fact]
    public void FastPackOpeningGivesModPacksTheirMaterialsAndModCardsTheirExp()
    {
        run.Install("FastPackOpening");
        run.UseExampleCopy(d =>
        {
            var pack = d["Items"]!.First(i => (string)i["ItemType"]! == "ExampleSetPack");
            // The list's material is built from the game's first item material (Item0Mat); the
            // pack's borrowed mesh brings Item1Mat.
            pack["MeshToUse"] = "EpicCardPack";
            pack["MaterialList"] = new JArray("ExampleFigurineMat");
            pack["NormalWeights"] = new JObject { ["ExampleRare"] = 100 };
        });

        var log = run.Play(
            "call InteractionPlayerController.HoldItem ExampleSetBox",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "tree Managers/Player/WalkerCtrl/HoldCardPackPos0",
            "call InteractionPlayerController.EvaluateOpenCardPack", "frames 1",
            "call CardOpeningSequence.m_TotalExpGained",
            "quit");

        AssertNoErrorBesidesMissingPhoneMod(log);
        Assert.Contains("HoldCardPackPos0\n  ItemTemplate(Clone) [Item0Mat]", log);
        // Seven rare cards at the loader's EXP each (from their market price, well above 3), not
        // FastPackOpening's per-slot 0 + 1 + ... + 6 = 21.
        var exp = System.Text.RegularExpressions.Regex.Match(log, @"m_TotalExpGained\n=> (\d+)\n");
        Assert.True(exp.Success && int.Parse(exp.Groups[1].Value) > 21, log);
    }

    [Fact]
    public void TextureReplacerLeavesModCardsAlone()
    {
        run.Install("TextureReplacer");

        var log = run.Play(
            "call InteractionPlayerController.HoldItem ExampleSetPack",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "call ItemPriceGraphScreen.ShowCardPriceChart 0 ExampleSet false 0",
            "call ItemPriceGraphScreen.ShowCardPriceChart 0 Tetramon false 0",
            "call CardUI.SetCardUI CardData",
            "quit");

        AssertNoErrorBesidesMissingPhoneMod(log);
        Assert.DoesNotContain("for ExampleSet", log);
        Assert.Contains("[Info:TextureReplacer] Retextured card price chart for Tetramon", log);
        Assert.Contains("[Info:TextureReplacer] Retextured card UI for Tetramon", log);
    }
}
