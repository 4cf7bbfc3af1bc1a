// Stand-in for the game's scene (the game can't be had here): the card expansion and rarity pickers, the
// collection binder's expansion switcher and the workbench screen that opens the pickers. Each picker keeps
// its hidden screen group with the stock button grid and the template button the menu code finds by path;
// the workbench screen holds its two price sliders and their max labels.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game;

internal sealed partial class GameStart
{
    private void BuildMenuScreens()
    {
        var canvas = GameObject.Find("Canvas").transform;

        var expansionSelect = Child(canvas, "CardExpansionSelectScreen");
        var expansionScreen = expansionSelect.AddComponent(GameType("CardExpansionSelectScreen"));
        Set(expansionScreen, "m_ControllerScreenUIExtension", expansionSelect.AddComponent(GameType("ControllerScreenUIExtension")));
        Set(expansionScreen, "m_ScreenGrp", StockButtons(expansionSelect.transform, "ScreenGrp", "AnimGrp/Mask/UIGroup/Tetramon_Button"));

        var raritySelect = Child(canvas, "CardRaritySelectScreen");
        raritySelect.AddComponent(GameType("ControllerScreenUIExtension"));
        Set(raritySelect.AddComponent(GameType("CardRaritySelectScreen")), "m_ScreenGrp", StockButtons(raritySelect.transform, "ScreenGrp", "AnimGrp/Mask/UIGroup/AnyRarity_Button"));

        var binder = Child(canvas, "CollectionBinderUI");
        binder.AddComponent(GameType("ControllerScreenUIExtension"));
        var binderUI = binder.AddComponent(GameType("CollectionBinderUI"));
        var switcher = StockButtons(binder.transform, "ExpansionSelectScreen", "Mask/UIGroup/Tetramon_Button");
        Set(binderUI, "m_ExpansionSelectScreen", switcher);
        Add(binderUI, "m_ExpansionBtnList", switcher.transform.Find("Mask/UIGroup/Tetramon_Button"));

        var workbench = Child(canvas, "WorkbenchUIScreen").AddComponent(GameType("WorkbenchUIScreen"));
        foreach (var (slider, label) in new[] { ("m_SliderPriceLimit", "m_PriceLimitMaxText"), ("m_SliderPriceMinimum", "m_PriceMinimumMaxText") })
        {
            Set(workbench, slider, Child(workbench.transform, slider[2..]).AddComponent<Slider>());
            Set(workbench, label, Child(workbench.transform, label[2..]).AddComponent<TextMeshProUGUI>());
        }
    }

    /// <summary>A hidden screen group holding a stock menu button: a controller button with its click and its label's term.</summary>
    private GameObject StockButtons(Transform screen, string groupName, string buttonPath)
    {
        var group = Child(screen, groupName);
        var button = Child(group.transform, buttonPath);
        button.AddComponent(GameType("ControllerButton"));
        button.AddComponent<Button>();
        button.AddComponent(GameType("I2.Loc.Localize"));
        group.SetActive(false);
        return group;
    }
}
