/*
 * Plays item, furniture and deco scenarios through the game's own methods and checks the log each
 * run prints. Changes to the example content are made on a copy, and a second bundle or another
 * mod is added, before Play starts the game. Play echoes each command after '> ' and prints a
 * call's result on the next line after '=> '; Number reads that value back with invariant culture.
 * 'tree' prints an object hierarchy, with images in angle brackets and materials in square
 * brackets, which is what most assertions match.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using EnhancedPrefabLoader.Tests.EndToEnd;
using Newtonsoft.Json.Linq;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// The player's item, furniture and deco jobs, each played on the game stand-in with the README example
/// (or a changed copy of it), as the player's actions call the game's methods.
/// </summary>
public sealed class ItemJobTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each fact, so every fact gets its own game run, disposed
    /// afterwards.
    /// </summary>
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    /// <summary>The number a call printed.</summary>
    private static float Number(string log, string call) =>
        float.Parse(Regex.Match(log, $@"> call {Regex.Escape(call)}\n=> (\S+)\n").Groups[1].Value, CultureInfo.InvariantCulture);

    [Fact]
    public void ModEntriesReadAndWriteThroughTheGameListsAndAWriteForAnUnregisteredItemIsDropped()
    {
        // The figurine's invalid category keeps it out of the library, while its enum value stays.
        run.UseExampleCopy(d => d["Items"]![0]!["ItemCategory"] = "NoSuchCategory");

        // Writes and then reads a decoration count and an item price through the game's getters
        // and setters. It then reads settings kept per expansion, and finally writes and reads a
        // price for the figurine that was left out.
        var log = run.Play(
            "call CPlayerData.AddDecorationInventory ExamplePlant 2",
            "call CPlayerData.GetDecorationInventory ExamplePlant",
            "call CPlayerData.SetItemPrice ExampleSetBox 12.5",
            "call CPlayerData.GetItemPrice ExampleSetBox",
            "call CPlayerData.GetCollectionSortingMethodIndex ExampleSet",
            "call InventoryBase.GetCardFoilMaskImage ExampleSet",
            "call InventoryBase.GetCardUISetting ExampleSet",
            "call CPlayerData.SetItemPrice ExampleFigurine 3",
            "call CPlayerData.GetItemPrice ExampleFigurine",
            "quit");

        // Each value read back is the one just written, so mod entries round-trip through the
        // game's lists.
        Assert.Equal(2, Number(log, "CPlayerData.GetDecorationInventory ExamplePlant"));
        Assert.Equal(12.5f, Number(log, "CPlayerData.GetItemPrice ExampleSetBox"));
        Assert.Equal(3, Number(log, "CPlayerData.GetCollectionSortingMethodIndex ExampleSet"));
        Assert.Contains("> call InventoryBase.GetCardFoilMaskImage ExampleSet\n=> null\n", log);
        Assert.Contains("=> CardUISetting { expansionType=Tetramon }", log);
        // The write for the unregistered figurine is logged as dropped.
        Assert.Contains("Dropped save-data write to CPlayerData.m_SetItemPriceList for 'ExampleFigurine'", log);
        // The figurine's price was never stored, so reading it returns 0.
        Assert.Equal(0, Number(log, "CPlayerData.GetItemPrice ExampleFigurine"));
    }

    [Fact]
    public void ModFurnitureDecoAndWallsAreListedPlacedAndApplied()
    {
        // Adds the second bundle's counter, which fills the second panel of the loader's row.
        run.AddSecondBundle();

        // Spawns the mod counter and plant, and changes the wall material. The two frames let the
        // screens build before their trees are printed.
        var log = run.Play(
            "call FurnitureShopUIScreen.Init",
            "call ShopDecoPanelUI.InitDecoObject null ExamplePlant",
            "call ShelfManager.SpawnInteractableObject ExampleCounter",
            "call ShelfManager.SpawnDecoObject ExamplePlant",
            "call ShopCustomizationManager.ChangeWallMaterial 2 false",
            "frames 2",
            "tree Canvas/FurnitureShopUIScreen_Grp",
            "tree Canvas/ShopBuyDecoUIScreen_Grp",
            "tree Managers/ShopCustomizationManager",
            "quit");

        // The game has a panel per base entry; the loader's row below them holds each bundle's counter.
        Assert.Contains("HorizontalLayout(Clone)\n            FurnitureShopPanelUI0\n              Image <ExampleCounterIcon>\n" +
            "            FurnitureShopPanelUI1\n              Image <SecondCounterIcon>", log);
        // The deco panel shows the plant's icon.
        Assert.Contains("Image <ExamplePlantIcon>", log);
        // Spawned mod objects carry the game's interactable components.
        Assert.Contains("=> ExampleCounter(Clone) (InteractableObject)", log);
        Assert.Contains("=> ExamplePlant(Clone) (InteractableDecoration)", log);
        // After the change, two wall objects are active and two inactive.
        Assert.Contains("ShopWall_WithBar (inactive)\n  ShopWall_WithBarB\n  ShopWall_NoBar\n  ShopWall_NoBarB (inactive)", log);
    }

    [Fact]
    public void ModItemsAreStockedInTheRestockShop()
    {
        // Marking the figurine as a board game also lists it on the board-game restock screen.
        run.UseExampleCopy(d => d["Items"]![0]!["AddItemAsBoardGame"] = true);

        // Each restock screen is built and then refreshed. The box's restock data is read, and a
        // figurine package box is spawned and listed before the trees are printed.
        var log = run.Play(
            "call RestockItemScreen.Init", "frames 2",
            "tree Canvas/RestockItemScreen_Grp",
            "call RestockItemScreen.EvaluateRestockItemPanelUI 2",
            "call RestockItemBoardGameScreen.EvaluateRestockItemPanelUI",
            "call InventoryBase.GetRestockDataUsingItemType ExampleSetBox",
            "call RestockManager.SpawnPackageBoxItem ExampleFigurine 4 false",
            "call RestockManager.GetItemPackagingBoxList",
            "frames 2",
            "tree Canvas/RestockItemScreen_Grp",
            "tree Canvas/RestockItemBoardGameScreen_Grp",
            "quit");

        // Each tab lists its shown items: the cards tab the pack and box, the figurine tab the figurine, which is also a board game.
        Assert.Contains("RestockItemPanelUI0\n              Image <ExampleSetPackIcon>\n            RestockItemPanelUI1\n              Image <ExampleSetBoxIcon>", log);
        // The second panel on the figurine tab is inactive, since that tab shows only one item.
        Assert.Contains("RestockItemPanelUI0\n              Image <ExampleFigurineIcon>\n            RestockItemPanelUI1 (inactive)", log);
        Assert.Contains("RestockItemBoardGameScreen_Grp\n  ScreenGrp (inactive)\n    AnimGrp\n      WebsiteContent_Grp\n        ScrollerGrp\n" +
            "          HorizontalLayout\n            RestockItemPanelUI0\n              Image <ExampleFigurineIcon>", log);
        // The box's restock data carries the licence price 200 and level 2 from the example.
        Assert.Contains("itemType=ExampleSetBox, isBigBox=True, ignoreDoubleImage=False, isHideItemUntilUnlocked=False, licensePrice=200, licenseShopLevelRequired=2", log);
        // The spawned package box takes the figurine's name and the item box component.
        Assert.Contains("=> [PackagingBox_ExampleFigurine (InteractablePackagingBox_Item)]", log);
    }

    [Fact]
    public void ModItemPricesFollowTheirBaseCostTheFollowedItemAndTheBoxesPack()
    {
        // The pack follows a base item's price settings (its base cost 5); the box follows the pack.
        run.UseExampleCopy(d => d["Items"]![1]!["FollowItemPrice"] = "DestinyRareCardPack");

        // Reads costs and the market price. Their exact values are random, so the checks below use
        // ranges.
        var log = run.Play(
            "call CPlayerData.GetItemCost ExampleFigurine",
            "call CPlayerData.GetItemMarketPrice ExampleFigurine",
            "call CPlayerData.GetItemCost ExampleSetPack",
            "call CPlayerData.GetItemCost ExampleSetBox",
            "call InventoryBase.GetUnlockItemLevelRequired ExampleSetBox",
            "quit");

        // The figurine's cost lies between 8 and 10.4, which is base 8 plus up to 30%.
        var figurineCost = Number(log, "CPlayerData.GetItemCost ExampleFigurine");
        Assert.InRange(figurineCost, 8f, 8f * 1.3f);
        // Its market price is 1.5 to 2 times the cost actually drawn.
        Assert.InRange(Number(log, "CPlayerData.GetItemMarketPrice ExampleFigurine"), figurineCost * 1.5f, figurineCost * 2f);
        var packCost = Number(log, "CPlayerData.GetItemCost ExampleSetPack");
        // The pack uses the followed base item's cost of 5, plus up to 30%.
        Assert.InRange(packCost, 5f, 5f * 1.3f);
        // The box costs eight packs plus up to 15%. For example, a pack at 5.5 puts the box
        // between 44 and 50.6.
        Assert.InRange(Number(log, "CPlayerData.GetItemCost ExampleSetBox"), packCost * 8f, packCost * 8f * 1.15f);
        // The unlock level matches the licence level 2 from the example.
        Assert.Equal(2, Number(log, "InventoryBase.GetUnlockItemLevelRequired ExampleSetBox"));
    }

    [Fact]
    public void ModItemsShowTheirMeshDataAndActAsPacksOrNot()
    {
        // The first OpenCardBox and CardPackMesh trees, taken before any box is held, show the
        // game's own materials. After HoldItem and two EvaluateOpenCardPack calls, the same trees
        // are printed again.
        var log = run.Play(
            "call ShelfCompartment.SpawnItem ExampleFigurine",
            "call InteractionPlayerController.IsCardPackType ExampleSetPack",
            "call InteractionPlayerController.IsCardPackType ExampleFigurine",
            "tree Managers/ShelfManager/ShelfParentGrp/Shelf/Compartment",
            // An opened mod box and a readied mod pack take the item's material.
            "tree Managers/Player/WalkerCtrl/OpenCardBox",
            "tree Canvas/CardOpeningSequence/CardPackMesh",
            "call InteractionPlayerController.HoldItem ExampleSetBox",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "call InteractionPlayerController.EvaluateOpenCardPack",
            "tree Managers/Player/WalkerCtrl/OpenCardBox",
            "tree Canvas/CardOpeningSequence/CardPackMesh",
            "quit");

        // The bundle material is carried over onto a copy of the game's item material.
        Assert.Contains("ItemTemplate(Clone) [Item0Mat]\n    Secondary (inactive) []", log);
        // These are the materials before the mod box is held.
        Assert.Contains("> tree Managers/Player/WalkerCtrl/OpenCardBox\nOpenCardBox [OpenCardBoxMat]\n> tree Canvas/CardOpeningSequence/CardPackMesh\nCardPackMesh [CardPackMat]\n", log);
        // These are the materials after opening, when both take Item0Mat.
        Assert.Contains("> tree Managers/Player/WalkerCtrl/OpenCardBox\nOpenCardBox [Item0Mat]\n> tree Canvas/CardOpeningSequence/CardPackMesh\nCardPackMesh [Item0Mat]\n", log);
        // Only the mod pack counts as a card pack type, while the figurine does not.
        Assert.Contains("> call InteractionPlayerController.IsCardPackType ExampleSetPack\n=> True", log);
        Assert.Contains("> call InteractionPlayerController.IsCardPackType ExampleFigurine\n=> False", log);
    }

    [Fact]
    public void ModIconsShowOnTheGameItemScreens()
    {
        // With the phone mod the example's items sell in its shop; the check-price screen lists them after the page's base items.
        run.Install("PhoneOverhaul");

        // Each screen is opened or refreshed for a mod item. After two frames every screen's tree
        // is printed and checked for the mod icon.
        var log = run.Play(
            // A base item shown in the same frame keeps its own icon: the mod icon's load is dropped.
            "call SetItemPriceScreen.OpenScreen ExampleFigurine",
            "call SetItemPriceScreen.OpenScreen BasicCardPack",
            "frames 2",
            "tree Canvas/SetItemPriceScreen_Grp",
            "call SetItemPriceScreen.OpenScreen ExampleFigurine",
            "call ItemPriceGraphScreen.ShowItemPriceChart ExampleSetBox",
            "call CheckPriceScreen.Init",
            "call CheckPriceScreen.EvaluateItemPanelUI 2",
            "call FurnitureShopUIScreen.OnPressPanelUIButton 5",
            "call HostTournamentScreen.OnPressAddSideReward ExampleSetPack",
            "call TournamentPrizeUIGrp.UpdatePrizeData {\"m_PrizeDataList\":[{\"m_ItemType\":\"ExampleFigurine\"}]}",
            "call TournamentPrizePanelUI.InitItem ExampleSetBox",
            "call UI_BarcodeScannerScreen.UpdateScannerUI ExampleFigurine",
            "frames 2",
            "tree Canvas/SetItemPriceScreen_Grp",
            "tree Canvas/ItemPriceGraphScreen_Grp",
            "tree Canvas/CheckPriceScreen_Grp/ScreenGrp/AnimGrp/WebsiteContent_Grp/ScrollerGrp/HorizontalLayout",
            "tree Canvas/FurnitureShopConfirmPurchaseScreen_Grp",
            "tree Canvas/HostTournamentScreen_Grp",
            "tree Canvas/TournamentPrizeUIGrp",
            "tree Canvas/TournamentPrizePanelUI",
            "tree Canvas/UI_BarcodeScannerScreen_Grp",
            "quit");

        // This match is the later tree, after the figurine screen was opened again by itself.
        Assert.Contains("SetItemPriceScreen_Grp\n  ItemImage <ExampleFigurineIcon>", log);
        Assert.Contains("ItemPriceGraphScreen_Grp\n  ItemImage <ExampleSetBoxIcon>", log);
        Assert.Contains("CheckPricePanelUI0\n    Image <ExampleFigurineIcon>", log);
        Assert.Contains("FurnitureShopConfirmPurchaseScreen_Grp\n  Image <ExampleCounterIcon>", log);
        Assert.Contains("ItemImage0 <ExampleFigurineIcon>", log);
        Assert.Contains("SideRewardImage0 <ExampleSetPackIcon>", log);
        Assert.Contains("TournamentPrizePanelUI\n  ItemImage <ExampleSetBoxIcon>", log);
        Assert.Contains("UI_BarcodeScannerScreen_Grp\n  ItemImage <ExampleFigurineIcon>", log);
        // The earlier tree, taken after BasicCardPack replaced the figurine in the same frame,
        // shows the base item's image rather than the figurine's icon.
        Assert.Contains("SetItemPriceScreen_Grp\n  ItemImage <>\n", log);
        // No error may be logged anywhere in the run.
        Assert.DoesNotContain("[Error", log);
    }

    [Fact]
    public void ModIconsGetCellsOnThePriceTagAtlas()
    {
        // The probe plugin is installed because the PriceTags call lives there.
        var log = run.Install("ApiTestPlugin").Play(
            "call UI_PriceTag.SetItemImage ExampleFigurine",
            "call UI_PriceTag.SetObjectImage ExampleCounter",
            "frames 2",
            // Tags with two atlas maps take turns: each map keeps its own entries once.
            "call ApiTestPlugin.ApiProbe.PriceTags ExampleSetPack",
            "quit");

        Assert.Contains("Price tag atlas extended to a 8x8 grid with 3 item and 1 furniture icon cells.", log);
        // Eleven item values map to the eleven consecutive cells 27 to 37.
        Assert.Contains("=> items [0, 1, 2, 3, 4, 5, 6, 7, 200000, 200001, 200002] at [27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37]\n", log);
        // Errors are checked only from the first price tag call on, so messages logged earlier in
        // the start do not count.
        Assert.DoesNotContain("[Error", log[log.IndexOf("> call UI_PriceTag")..]);
    }

    [Fact]
    public void PlacedModFurnitureAndDecoRaiseTheCustomerCap()
    {
        // A deco adds its price / 20000, furniture its deco bonus (the counter's is 1).
        run.UseExampleCopy(d => d["Prefabs"]![1]!["Price"] = 20000);
        // The second bundle's counter is also placed, so furniture from two bundles adds to the
        // cap. The plant, priced 20000, adds 20000 / 20000 = 1.
        run.AddSecondBundle();

        // The cap is evaluated and read twice. The object lists are then read to see that the mod
        // objects are back in them.
        var log = run.Play(
            "call ShelfManager.SpawnInteractableObject ExampleCounter",
            "call ShelfManager.SpawnInteractableObject SecondCounter",
            "call ShelfManager.SpawnDecoObject ExamplePlant",
            "call CustomerManager.EvaluateMaxCustomerCount",
            "call CustomerManager.m_CustomerCountMax",
            "call CustomerManager.EvaluateMaxCustomerCount",
            "call CustomerManager.m_CustomerCountMax",
            "call ShelfManager.m_InteractableObjectList",
            "call ShelfManager.m_DecoObjectList",
            "quit");

        // The game counts its own objects afresh each time, so the bonus is not added twice.
        Assert.Equal(["3", "3"], Regex.Matches(log, @"m_CustomerCountMax\n=> (\S+)\n").Select(m => m.Groups[1].Value));
        // The finalizer puts the objects hidden from the game's count back.
        Assert.Matches(@"> call ShelfManager.m_InteractableObjectList\n=> \[[^\n]*ExampleCounter\(Clone\)", log);
        // The same holds for the deco list, which must again hold the placed plant.
        Assert.Matches(@"> call ShelfManager.m_DecoObjectList\n=> \[[^\n]*ExamplePlant\(Clone\)", log);
    }
}
