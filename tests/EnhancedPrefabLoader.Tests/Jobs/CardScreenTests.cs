using EnhancedPrefabLoader.Tests.EndToEnd;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// J32: the example set's cards on the game's other screens (the check-price card panel, the card price
/// graph, the cash counter, the binder's rarity sort and up-close view, a tournament prize, a card shelf and
/// the bulk functions), played in the game stand-in on the README
/// example. The set's card numbers 1-3 are also the game's own monsters, so a lookup that misses the
/// set shows their names.
/// </summary>
public sealed class CardScreenTests : IDisposable
{
    private readonly GameRun run = new();

    public void Dispose() => run.Dispose();

    [Fact]
    public void ModCardsShowTheirNamesOnOtherScreens()
    {
        var log = run.Play(
            "call CheckPricePanelUI.InitCard null 0 ExampleSet false 0",
            "call ItemPriceGraphScreen.ShowCardPriceChart 3 ExampleSet false 0",
            "call UI_CashCounterScreen.OnCardScanned 2 ExampleSet",
            "call CollectionBinderUI.OnPressSwitchExpansion 200000",
            "call CollectionBinderFlipAnimCtrl.SortByCardRarity",
            "call CollectionBinderFlipAnimCtrl.m_SortedIndexList",
            "call CollectionBinderFlipAnimCtrl.EnterViewUpCloseState",
            "tree Managers/Player/CollectionBinder/ViewUpCloseName",
            "call TournamentPrizePanelUI.InitCard " + Card(2),
            "tree Canvas/TournamentPrizePanelUI/Name",
            // Volt Hawk (4) is no monster of the game's own, so only the plugin's branch puts it on the shelf.
            "call CardShelf.LoadCardCompartment [" + Card(4) + "]",
            "tree Managers/ShelfManager/ShelfParentGrp/CardShelf/Compartment0",
            // Bulk functions up to the set's own rarities: the workbench's up to rare, the donation box's up to secret.
            "call CPlayerData.AddCard " + Card(3) + " 2", "call CPlayerData.AddCard " + Card(4) + " 1",
            "call InteractableWorkbench.UseWorkbench",
            "call WorkbenchUIScreen.OnCardExpansionUpdated {\"m_CardExpansionTypeIndex\":200000}",
            "call WorkbenchUIScreen.OnRarityLimitUpdated {\"m_CardRarityIndex\":200001}",
            "call WorkbenchUIScreen.RunBundleCardBulkFunction", "call CPlayerData.GetCardCollectedList ExampleSet",
            "call BulkDonationBoxQuickFillScreen.OnCardExpansionUpdated {\"m_CardExpansionTypeIndex\":200000}",
            "call BulkDonationBoxQuickFillScreen.OnRarityLimitUpdated {\"m_CardRarityIndex\":200002}",
            "call BulkDonationBoxQuickFillScreen.RunBundleCardBulkFunction", "call CPlayerData.GetCardCollectedList ExampleSet",
            "tree Canvas/CheckPriceScreen_Grp/CheckPricePanelUI/Name",
            "tree Canvas/ItemPriceGraphScreen_Grp/Name",
            "tree Canvas/UI_CashCounterScreen_Grp/CardName",
            // A card of the game's own expansion keeps the game's lookup.
            "call ItemPriceGraphScreen.ShowCardPriceChart 0 Tetramon false 0",
            "tree Canvas/ItemPriceGraphScreen_Grp/Name",
            // The card these screens make for a save index keeps the destiny flag they are given.
            "call EnhancedPrefabLoader.Core.Cards.CardDataFactory.Create 3 ExampleSet true 2",
            "quit");

        Assert.Contains("\nName \"Ember Fox\"\n", log);
        Assert.Contains("\nName \"Volt Hawk\"\n", log);
        Assert.Contains("\nCardName \"Moss Golem\"\n", log);
        // The binder sorts the set by its own rarities: Volt Hawk (secret), Moss Golem (rare), then the commons.
        Assert.Contains("m_SortedIndexList\n=> [3, 2, 0, 1]\n", log);
        Assert.Contains("\nName \"Monster1\"\n", log);
        Assert.Contains("ViewUpCloseName \"Volt Hawk\"\n", log);
        Assert.Contains("\nName \"Tide Crab\"\n", log);
        Assert.Contains("Compartment0\n  Card3dUI\n", log);
        Assert.Contains("ExampleSet\n=> [0, 0, 0, 1]\n", log);
        Assert.Contains("ExampleSet\n=> [0, 0, 0, 0]\n", log);
        Assert.Matches(@"CardDataFactory.Create 3 ExampleSet true 2\n=> CardData \{ isDestiny=True,[^\n]*monsterType=4, cardGrade=2,", log);
    }

    /// <summary>A card of the example set as the start's JSON argument.</summary>
    private static string Card(int monsterType) => $"{{\"monsterType\":{monsterType},\"expansionType\":\"ExampleSet\"}}";
}
