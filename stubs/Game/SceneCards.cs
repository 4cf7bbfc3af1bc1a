// Stand-in for the game's scene (the game can't be had here): the card opening screen with its card slots,
// the player's pack hold positions and binder, a placed auto pack opener, worker, workbench and the deck
// edit screen, with the objects and fields the card jobs read.
using UnityEngine;

namespace Game;

internal sealed partial class GameStart
{
    private const int CardSlotCount = 7;

    private void BuildCardScenes()
    {
        // The card opening screen: one card view a slot, as the pack's cards are revealed.
        var opening = Child(GameObject.Find("Canvas").transform, "CardOpeningSequence");
        var sequence = opening.AddComponent(GameType("CardOpeningSequence"));
        for (var i = 0; i < CardSlotCount; i++)
        {
            var slot = Child(opening.transform, $"Card3dUI{i}");
            var group = slot.AddComponent(GameType("Card3dUIGroup"));
            var cardUI = TradeCardUI(Child(slot.transform, "CardUI"));
            Set(group, "m_CardUI", cardUI);
            Set(cardUI, "m_Card3dUIGroup", group);
            var cardBack = Child(slot.transform, "CardBackMesh");
            cardBack.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "CardBackMat" };
            Set(group, "m_CardBackMesh", cardBack);
            Add(sequence, "m_Card3dUIList", group);
        }

        // The player opens packs on that screen, holds the packs of an opened box and keeps a binder.
        var player = GameObject.Find("Managers/Player");
        var controller = player.GetComponent(GameType("InteractionPlayerController"));
        Set(controller, "m_CardOpeningSequence", sequence);
        Set(controller, "m_CollectionBinderFlipAnimCtrl", Child(player.transform, "CollectionBinder").AddComponent(GameType("CollectionBinderFlipAnimCtrl")));
        for (var i = 0; i < 4; i++)
            Add(controller, "m_HoldCardPackPosList", Child(player.transform, $"WalkerCtrl/HoldCardPackPos{i}").transform);

        // Placed in the shop: an auto pack opener, a worker and a workbench.
        var shelfParent = GameObject.Find("Managers/ShelfManager/ShelfParentGrp").transform;
        Child(shelfParent, "AutoPackOpener").AddComponent(GameType("InteractableAutoPackOpener"));
        Child(shelfParent, "Worker").AddComponent(GameType("Worker"));
        Child(shelfParent, "Workbench").AddComponent(GameType("InteractableWorkbench"));

        // The deck edit screen.
        var deckEdit = Child(GameObject.Find("Canvas").transform, "DeckEditScreen");
        Set(deckEdit.AddComponent(GameType("DeckEditScreen")), "m_ControllerScreenUIExtension", deckEdit.AddComponent(GameType("ControllerScreenUIExtension")));
    }
}
