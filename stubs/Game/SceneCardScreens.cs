// Stand-in for the game's scene (the game can't be had here): the screens that show a card's data, the
// check-price card panel, the card price graph and the cash counter, with the name texts they fill.
using TMPro;
using UnityEngine;

namespace Game;

internal sealed partial class GameStart
{
    private void BuildCardScreens()
    {
        var canvas = GameObject.Find("Canvas").transform;
        var panel = Child(canvas, "CheckPriceScreen_Grp/CheckPricePanelUI").AddComponent(GameType("CheckPricePanelUI"));
        Set(panel, "m_NameText", Child(panel.transform, "Name").AddComponent<TextMeshProUGUI>());
        var graph = canvas.Find("ItemPriceGraphScreen_Grp").GetComponent(GameType("ItemPriceGraphScreen"));
        Set(graph, "m_NameText", Child(graph.transform, "Name").AddComponent<TextMeshProUGUI>());
        var cashCounter = Child(canvas, "UI_CashCounterScreen_Grp").AddComponent(GameType("UI_CashCounterScreen"));
        Set(cashCounter, "m_CardNameText", Child(cashCounter.transform, "CardName").AddComponent<TextMeshProUGUI>());
    }
}
