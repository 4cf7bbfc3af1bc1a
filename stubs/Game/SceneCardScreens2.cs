// Stand-in for the game's scene (the game can't be had here): more places that show a card's data, the
// tournament prize panel's name text, the binder's up-close name text, the bulk donation box's quick fill
// screen, and a placed card shelf with two compartments and the card view spawner it takes its cards from.
using TMPro;
using UnityEngine;

namespace Game;

internal sealed partial class GameStart
{
    private void BuildCardScreens2()
    {
        var canvas = GameObject.Find("Canvas").transform;
        var prizePanel = canvas.Find("TournamentPrizePanelUI").GetComponent(GameType("TournamentPrizePanelUI"));
        Set(prizePanel, "m_NameText", Child(prizePanel.transform, "Name").AddComponent<TextMeshProUGUI>());
        var binder = GameObject.Find("Managers/Player/CollectionBinder").GetComponent(GameType("CollectionBinderFlipAnimCtrl"));
        Set(binder, "m_ViewUpCloseNameText", Child(binder.transform, "ViewUpCloseName").AddComponent<TextMeshProUGUI>());
        Child(canvas, "BulkDonationBoxQuickFillScreen").AddComponent(GameType("BulkDonationBoxQuickFillScreen"));

        Child(GameObject.Find("Managers").transform, "Card3dUISpawner").AddComponent(GameType("Card3dUISpawner"));
        var shelf = Child(GameObject.Find("Managers/ShelfManager/ShelfParentGrp").transform, "CardShelf").AddComponent(GameType("CardShelf"));
        for (var i = 0; i < 2; i++)
            Add(shelf, "m_CardCompartmentList", Child(shelf.transform, $"Compartment{i}").AddComponent(GameType("InteractableCardCompartment")));
    }
}
