// Stand-in for the game's scene (the game can't be had here): the card opening screen with its card slots,
// the player's pack hold positions, opened card box and binder page, a placed auto pack opener, worker,
// workbench, the deck edit screen, the worker's pack choice and the card obtained page, with the objects
// and fields the card jobs read.
using UnityEngine;
using UnityEngine.UI;

namespace Game;

internal sealed partial class GameStart
{
    private const int CardSlotCount = 7;

    private void BuildCardScenes()
    {
        // The card opening screen: one card view a slot, as the pack's cards are revealed, and the pack's mesh.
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
        var packMesh = Child(opening.transform, "CardPackMesh").AddComponent<SkinnedMeshRenderer>();
        packMesh.sharedMaterial = new Material(Shader.Find("Standard")) { name = "CardPackMat" };
        Set(sequence, "m_CardPackMesh", packMesh);

        // The player opens packs on that screen, holds the packs of an opened box (and the box, shown open) and keeps a binder.
        var player = GameObject.Find("Managers/Player");
        var controller = player.GetComponent(GameType("InteractionPlayerController"));
        Set(controller, "m_CardOpeningSequence", sequence);
        var binder = Child(player.transform, "CollectionBinder").AddComponent(GameType("CollectionBinderFlipAnimCtrl"));
        Set(controller, "m_CollectionBinderFlipAnimCtrl", binder);
        for (var i = 0; i < 4; i++)
            Add(controller, "m_HoldCardPackPosList", Child(player.transform, $"WalkerCtrl/HoldCardPackPos{i}").transform);
        var openBox = Child(player.transform, "WalkerCtrl/OpenCardBox");
        openBox.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "OpenCardBox" };
        openBox.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "OpenCardBoxMat" };
        Set(controller, "m_OpenCardBoxMeshFilter", openBox.GetComponent<MeshFilter>());
        Set(controller, "m_OpenCardBoxMesh", openBox.GetComponent<MeshRenderer>());

        // The binder's page of twelve card slots.
        var page = Child(binder.transform, "BinderPageGrp").AddComponent(GameType("BinderPageGrp"));
        for (var i = 0; i < 12; i++)
        {
            var slot = Child(page.transform, $"Card3dUI{i}");
            var group = slot.AddComponent(GameType("Card3dUIGroup"));
            Set(group, "m_CardUI", TradeCardUI(Child(slot.transform, "CardUI")));
            Add(page, "m_CardList", group);
        }
        Add(binder, "m_BinderPageGrpList", page);

        // Placed in the shop: an auto pack opener, a worker and a workbench.
        var shelfParent = GameObject.Find("Managers/ShelfManager/ShelfParentGrp").transform;
        Child(shelfParent, "AutoPackOpener").AddComponent(GameType("InteractableAutoPackOpener"));
        Child(shelfParent, "Worker").AddComponent(GameType("Worker"));
        Child(shelfParent, "Workbench").AddComponent(GameType("InteractableWorkbench"));

        // The deck edit screen.
        var deckEdit = Child(GameObject.Find("Canvas").transform, "DeckEditScreen");
        Set(deckEdit.AddComponent(GameType("DeckEditScreen")), "m_ControllerScreenUIExtension", deckEdit.AddComponent(GameType("ControllerScreenUIExtension")));

        // The worker's pack choice: a page of six pack panels, each with its image; and the card obtained page.
        var workerScreen = Child(GameObject.Find("Canvas").transform, "WorkerSetPackOpenerTypeOptionScreen").AddComponent(GameType("WorkerSetPackOpenerTypeOptionScreen"));
        for (var i = 0; i < 6; i++)
        {
            var panel = Child(workerScreen.transform, $"PackPanel{i}").AddComponent(GameType("WorkerPackTypeOptionPanelUI"));
            Set(panel, "m_Image", Child(panel.transform, "Image").AddComponent<Image>());
            Add(workerScreen, "m_WorkerPackTypeOptionPanelUIList", panel);
        }
        Child(GameObject.Find("Canvas").transform, "ShowCardObtainedPage").AddComponent(GameType("ShowCardObtainedPage"));
    }
}
