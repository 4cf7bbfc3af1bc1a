// Stand-in for the game's scene (the game can't be had here): the screens that show an item's or a
// furniture's image and that no other scene file builds: the check-price item panels, the furniture
// purchase confirmation, the hosted tournament's side rewards, a tournament's prize group and prize panel,
// and the barcode scanner.
using UnityEngine;
using UnityEngine.UI;

namespace Game;

internal sealed partial class GameStart
{
    private void BuildIconScreens()
    {
        var canvas = GameObject.Find("Canvas").transform;
        var checkPriceGroup = Child(canvas, "CheckPriceScreen_Grp");
        var checkPrice = checkPriceGroup.AddComponent(GameType("CheckPriceScreen"));
        ShopRow(checkPrice, "m_CheckPricePanelUIList", "CheckPricePanelUI", "m_ItemImage", 4);
        Set(checkPrice, "m_ScrollEndParent", Child(checkPriceGroup.transform, "ScreenGrp/AnimGrp/ScrollEnd"));

        var confirm = Child(canvas, "FurnitureShopConfirmPurchaseScreen_Grp").AddComponent(GameType("FurnitureShopConfirmPurchaseScreen"));
        Set(confirm, "m_Image", Child(confirm.transform, "Image").AddComponent<Image>());
        Set(canvas.Find("FurnitureShopUIScreen_Grp").GetComponent(GameType("FurnitureShopUIScreen")), "m_FurnitureShopConfirmPurchaseScreen", confirm);

        // The hosted tournament's two side reward images, and a group of two prize images.
        var host = Child(canvas, "HostTournamentScreen_Grp").AddComponent(GameType("HostTournamentScreen"));
        var prizeGroup = Child(canvas, "TournamentPrizeUIGrp").AddComponent(GameType("TournamentPrizeUIGrp"));
        for (var i = 0; i < 2; i++)
        {
            Add(host, "m_RewardSideItemImageList", Child(host.transform, $"SideRewardImage{i}").AddComponent<Image>());
            Add(prizeGroup, "m_ItemImageList", Child(prizeGroup.transform, $"ItemImage{i}").AddComponent<Image>());
        }

        foreach (var (screen, type) in new[] { ("TournamentPrizePanelUI", "TournamentPrizePanelUI"), ("UI_BarcodeScannerScreen_Grp", "UI_BarcodeScannerScreen") })
            Set(Child(canvas, screen).AddComponent(GameType(type)), "m_ItemImage", Child(canvas, screen + "/ItemImage").AddComponent<Image>());
    }
}
