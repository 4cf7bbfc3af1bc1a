using System.Text.RegularExpressions;
using EnhancedPrefabLoader.Tests.EndToEnd;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// The card expansion menus (J33, J34) after the README start: the player opens the game's screens
/// (call), reads the menu the loader built (tree) and presses its buttons (click); J33 also reads the binder's page.
/// </summary>
public sealed class MenuTests
{
    private const string Binder = "Canvas/CollectionBinderUI/ExpansionSelectScreen/Mask/FlowLayoutGroup/FlowContent";
    private const string Expansions = "Canvas/CardExpansionSelectScreen/ScreenGrp/AnimGrp/Mask/FlowLayoutGroup/FlowContent";
    private const string Rarities = "Canvas/CardRaritySelectScreen/ScreenGrp/AnimGrp/Mask/FlowLayoutGroup/FlowContent";

    /// <summary>The labels of the menu buttons each tree showed, in order.</summary>
    private static string[] Labels(string log) => [.. Regex.Matches(log, @"_Button_CLONE '([^']*)'").Select(m => m.Groups[1].Value)];

    [Fact]
    public void J33_SwitchesTheBinderToAModExpansionInItsCategory()
    {
        using var run = new GameRun();
        run.AddSecondBundle();
        string[] page1 = ["call CollectionBinderFlipAnimCtrl.SortByCardRarity", "call CollectionBinderFlipAnimCtrl.UpdateBinderAllCardUI 0 1", "tree Managers/Player/CollectionBinder/BinderPageGrp"];
        var log = run.Play(["call CollectionBinderUI.OpenSortAlbumScreen 0 0 false", $"tree {Binder}",
            $"click {Binder}/Tetramon_Button_CLONE[5]", $"tree {Binder}",
            // Previous goes back to the main menu, where the category is again the sixth entry.
            $"click {Binder}/Tetramon_Button_CLONE[1]", $"click {Binder}/Tetramon_Button_CLONE[5]", $"click {Binder}/Tetramon_Button_CLONE[0]",
            "call CollectionBinderFlipAnimCtrl.m_ExpansionType",
            // Page 1 of each set, sorted rarest first, shows the cards the player has.
            "call CPlayerData.AddCard {\"monsterType\":2,\"expansionType\":\"ExampleSet\"} 1", "call CPlayerData.AddCard {\"monsterType\":3,\"expansionType\":\"SecondSet\"} 1",
            .. page1, "call CollectionBinderUI.OnPressSwitchExpansion 200001", .. page1, "quit"]);

        Assert.Equal(["Tetramon", "Destiny", "Ghost", "Starter", "Graded Cards", "Example", "Second", "Example Set", "Previous"], Labels(log));
        Assert.Contains("=> ExampleSet\n", log);
        Assert.Equal(["3 Tide Crab ExampleCommon", "1 Moss Golem SecondRare"],
            Regex.Matches(log, @"\n  Card3dUI(\d+)\n(?:    .*\n)*? +MonsterNameText \(inactive\) ""([^""]*)""\n +RarityText ""(\w+)""").Select(m => $"{m.Groups[1]} {m.Groups[2]} {m.Groups[3]}"));
    }

    [Fact]
    public void J34_PicksAModExpansionAndItsRarities()
    {
        using var run = new GameRun();
        run.UseExampleCopy(d => d["CardExpansions"]![0]!["MenuCategory"] = "");
        var log = run.Play("call CardExpansionSelectScreen.OpenScreen Tetramon", $"tree {Expansions}", $"click {Expansions}/Tetramon_Button_CLONE[4]",
            "call WorkbenchUIScreen.OnPressChangeRarityButton", $"tree {Rarities}", $"click {Rarities}/AnyRarity_Button_CLONE[2]",
            "call WorkbenchUIScreen.m_CurrentCardExpansionType", "call WorkbenchUIScreen.m_RarityLimitIndex",
            // A new expansion resets the rarity limit; a base expansion offers the game's four rarities.
            "call CardExpansionSelectScreen.OpenScreen ExampleSet", $"click {Expansions}/Tetramon_Button_CLONE[1]",
            "call WorkbenchUIScreen.m_CurrentCardExpansionType", "call WorkbenchUIScreen.m_RarityLimitIndex",
            "call WorkbenchUIScreen.OnPressChangeRarityButton", $"tree {Rarities}", "quit");

        Assert.Equal(["Tetramon", "Destiny", "Ghost", "Starter", "Example Set", "Any Rarity", "Example Common", "Example Rare", "Example Secret",
            "Any Rarity", "Common", "Rare", "Epic", "Legendary"], Labels(log));
        Assert.Equal(["ExampleSet", "200001", "Destiny", "-1"], Regex.Matches(log, @"> call WorkbenchUIScreen\.m_\w+\n=> (\S+)").Select(m => m.Groups[1].Value));
    }
}
