// Stand-in for the game executable (it can't be had here): the game scene's customer trade screen and a
// placed play table, with the objects and fields the trade and play-table code reads.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game;

internal sealed partial class GameStart
{
    private void BuildTradeScenes()
    {
        BuildTradeScreen();
        BuildPlayTable();
    }

    /// <summary>CustomerTradeCardScreen under the Canvas: texts, card views, groups and buttons.</summary>
    private void BuildTradeScreen()
    {
        var screen = Child(GameObject.Find("Canvas").transform, "CustomerTradeCardScreen");
        var trade = screen.AddComponent(GameType("CustomerTradeCardScreen"));
        var topText = Child(screen.transform, "TopText");
        topText.AddComponent<TextMeshProUGUI>();
        topText.AddComponent<Animation>();
        Set(trade, "m_CustomerTopText", topText.GetComponent<TextMeshProUGUI>());
        Set(trade, "m_CustomerTopTextAnim", topText.GetComponent<Animation>());
        Set(trade, "m_CustomerTradeCardTextList", new List<string> { "TradeOffer" });
        Set(trade, "m_CustomerSellCardTextList", new List<string> { "SellOffer" });
        foreach (var (field, path) in new[] { ("m_CardUI_L", "CardL"), ("m_CardUI_Album_L", "AlbumCardL"), ("m_CardUI_Buying", "SellGrp_R/BuyingCard"), ("m_CardUI_R", "TradeGrp_R/CardR"), ("m_CardUI_Album", "TradeGrp_R/AlbumCard") })
            Set(trade, field, TradeCardUI(Child(screen.transform, path)));
        foreach (var (field, path) in new[] { ("m_AlbumCardCount_L", "AlbumCountL"), ("m_MarketPrice_L", "MarketPriceL"), ("m_AlbumCardCount", "TradeGrp_R/AlbumCount"), ("m_MarketPrice_R", "TradeGrp_R/MarketPriceR") })
            Set(trade, field, Child(screen.transform, path).AddComponent<TextMeshProUGUI>());
        foreach (var (field, path) in new[] { ("m_TradeGrp_R", "TradeGrp_R"), ("m_SellGrp_R", "SellGrp_R"), ("m_CustomerTradingText", "TradingText"), ("m_CustomerSellingText", "SellingText"), ("m_IsNewUI", "IsNew"), ("m_AcceptBtn", "AcceptBtn"), ("m_CancelBtn", "CancelBtn"), ("m_LetMeThinkBtn", "LetMeThinkBtn"), ("m_DoneBtn", "DoneBtn") })
            Set(trade, field, Child(screen.transform, path));
    }

    /// <summary>A card view with the parts a card's drawing switches on and off.</summary>
    private object TradeCardUI(GameObject card)
    {
        var cardUI = card.AddComponent(GameType("CardUI"));
        Set(cardUI, "m_CardBGImage", Child(card.transform, "Border/CardBG").AddComponent<Image>());
        Set(cardUI, "m_CenterFrameImage", Child(card.transform, "CenterFrame").AddComponent<Image>());
        var mask = Child(card.transform, "CenterFrameMaskGrp");
        Set(cardUI, "m_CenterFrameMaskGrp", mask);
        Set(cardUI, "m_CenterFrameMaskImage", mask.AddComponent<Image>());
        Set(cardUI, "m_FoilGrp", Child(mask.transform, "FoilGrp"));
        Set(cardUI, "m_CenterFoilGlitter", Child(mask.transform, "FoilGlitter"));
        foreach (var name in new[] { "m_EvoAndArtistNameGrp", "m_StatGrp" })
            Set(cardUI, name, Child(card.transform, name[2..]));
        Set(cardUI, "m_RarityImage", Child(card.transform, "RarityImage").AddComponent<Image>());
        foreach (var name in new[] { "m_FirstEditionText", "m_NumberText", "m_MonsterNameText", "m_RarityText" })
            Set(cardUI, name, Child(card.transform, name[2..]).AddComponent<TextMeshProUGUI>());
        return cardUI;
    }

    /// <summary>
    /// A placed two-seat play table with a customer's card fan (two fan layouts, two play cards, the
    /// game's play-card material) and the table's game item set (cards on the table, a play mat).
    /// </summary>
    private void BuildPlayTable()
    {
        var table = Child(GameObject.Find("Managers/ShelfManager/ShelfParentGrp").transform, "PlayTable");
        var playTable = table.AddComponent(GameType("InteractablePlayTable"));
        Set(playTable, "m_ObjectType", 4);
        Set(playTable, "m_MaxSeatCount", 2);

        var fan = Child(table.transform, "Seat0/CardFan").AddComponent(GameType("CardFanRandomizer"));
        var basePlayCard = new Material(Shader.Find("Standard")) { name = "PlayCardMat" };
        var groups = new List<GameObject>();
        var renderers = new List<MeshRenderer>();
        foreach (var i in new[] { 3, 5 })
        {
            var group = Child(fan.transform, $"CardFanGrp{i}");
            Child(group.transform, $"Card{i}").AddComponent<MeshFilter>().sharedMesh = new Mesh { name = $"Card{i}Fan" };
            groups.Add(group);
            var renderer = Child(fan.transform, $"PlayCard{renderers.Count}").AddComponent<MeshRenderer>();
            renderer.sharedMaterial = basePlayCard;
            renderers.Add(renderer);
        }
        Set(fan, "m_CardFanGrpList", groups);
        Set(fan, "m_PlayCardMatList", new List<Material> { basePlayCard });
        Set(fan, "m_MeshRendererList", renderers);

        var itemSet = Child(table.transform, "TableGameItemSet").AddComponent(GameType("TableGameItemSet"));
        foreach (var name in new[] { "CardSingle0", "CardDeck0" })
        {
            var card = Child(itemSet.transform, name);
            card.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "CardSingle" };
            card.AddComponent<MeshRenderer>().sharedMaterial = basePlayCard;
        }
        var playMat = Child(itemSet.transform, "PlayMat").AddComponent<MeshRenderer>();
        playMat.sharedMaterial = new Material(Shader.Find("Standard")) { name = "PlayMatMat" };
        Set(itemSet, "m_PlayMatMesh", playMat);
    }
}
