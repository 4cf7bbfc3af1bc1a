// Stand-in for the game's scene (the game can't be had here): the restock screen's website, as the
// loader's custom phone shop finds it when it clones the screen (top bar and page buttons, address
// bar, sorting screen, scroller, controller extension).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game;

internal sealed partial class GameStart
{
    private void BuildPhoneShopScreen()
    {
        var screen = GameObject.Find("Canvas/RestockItemScreen_Grp");
        screen.AddComponent(GameType("ControllerScreenUIExtension"));
        var animGrp = Child(screen.transform, "ScreenGrp/AnimGrp").transform;
        foreach (var path in new[] { "WebsiteContent_Grp/ScrollerGrp/HorizontalLayout", "ScrollEndComparer", "ScrollEnd" })
            Child(animGrp, path);
        foreach (var image in new[] { "BG", "WebsiteTopBar", "WebsiteTopBar/Logo" })
            Child(animGrp, image).AddComponent<Image>();
        Child(animGrp, "TopWebBar").AddComponent(GameType("ControllerButton"));
        Child(animGrp, "TopWebBar/AddressBar/AddressBarWhite/Text").AddComponent<TextMeshProUGUI>();
        Child(animGrp, "TopWebBar/AddressBar/CloseBtn").AddComponent<Button>();
        foreach (var button in new[] { "PackBtn", "AccessoriesBtn", "FigurineBtn", "AllBtn", "SortBtn" })
        {
            Child(animGrp, $"WebsiteTopBar/{button}").AddComponent(GameType("ControllerButton"));
            Child(animGrp, $"WebsiteTopBar/{button}/AnimGrp/BGBarGrp/BtnRaycast").AddComponent<Button>();
            Child(animGrp, $"WebsiteTopBar/{button}/AnimGrp/BGBarGrp/BGBlack");
        }
        Child(animGrp, "WebsiteTopBar/CheckoutBtn").AddComponent(GameType("ControllerButton"));
        Child(animGrp, "WebsiteTopBar/CheckoutBtn/BtnRaycast").AddComponent<Button>();
        Child(animGrp, "WebsiteTopBar/TotalPriceBG/TotalPrice").AddComponent<TextMeshProUGUI>();
        Child(animGrp, "WebsiteTopBar/NotificationGrp/NotificationText").AddComponent<TextMeshProUGUI>();

        // The sorting screen: one button per sorting type, in the enum's order.
        var sorting = Child(animGrp, "SortingUIScreen");
        sorting.AddComponent(GameType("UIScreenBase"));
        Child(sorting.transform, "Screen_Grp/AnimGrp/CloseButton/ButtonArea").AddComponent<Button>();
        foreach (var sortingType in System.Enum.GetNames(GameType("ERestockSortingType")))
        {
            var sortButton = Child(sorting.transform, $"Screen_Grp/AnimGrp/Mask/UIGroup/{sortingType}");
            sortButton.AddComponent(GameType("ControllerButton"));
            Child(sortButton.transform, "AnimGrp/BGBarGrp/BtnRaycast").AddComponent<Button>();
        }

        // The screen starts closed, as the game's screens do until they are opened.
        animGrp.parent.gameObject.SetActive(false);
    }
}
