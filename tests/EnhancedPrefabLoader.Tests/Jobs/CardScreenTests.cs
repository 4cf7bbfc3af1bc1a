using EnhancedPrefabLoader.Tests.EndToEnd;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// J32: the example set's cards on the game's other screens (the check-price card panel, the card price
/// graph, the cash counter and the binder's rarity sort), played in the game stand-in on the README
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
            "tree Canvas/CheckPriceScreen_Grp/CheckPricePanelUI/Name",
            "tree Canvas/ItemPriceGraphScreen_Grp/Name",
            "tree Canvas/UI_CashCounterScreen_Grp/CardName",
            // A card of the game's own expansion keeps the game's lookup.
            "call ItemPriceGraphScreen.ShowCardPriceChart 0 Tetramon false 0",
            "tree Canvas/ItemPriceGraphScreen_Grp/Name",
            "quit");

        Assert.Contains("\nName \"Ember Fox\"\n", log);
        Assert.Contains("\nName \"Volt Hawk\"\n", log);
        Assert.Contains("\nCardName \"Moss Golem\"\n", log);
        // The binder sorts the set by its own rarities: Volt Hawk (secret), Moss Golem (rare), then the commons.
        Assert.Contains("m_SortedIndexList\n=> [3, 2, 0, 1]\n", log);
        Assert.Contains("\nName \"Monster1\"\n", log);
    }
}
