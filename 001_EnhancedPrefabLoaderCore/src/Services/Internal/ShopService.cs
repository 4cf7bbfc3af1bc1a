using System.Linq;
using EnhancedPrefabLoader.Core.Shops;
using EnhancedPrefabLoader.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;
using EnhancedPrefabLoader.Core.ExternalBridges;
using EnhancedPrefabLoader.Core.Models.Runtime;

namespace EnhancedPrefabLoader.Core.Services.Internal;

/// <summary>
/// Builds the base game and custom shops, and tracks which shop UIs have already been constructed.
/// </summary>
internal class ShopService
{
    private bool IsFurnitureUILoaded { get; set; }
    private bool IsItemUILoaded { get; set; }
    private bool IsBoardGameUILoaded { get; set; }
    private bool IsCheckPriceUILoaded { get; set; }

    /// <summary>
    /// Creates the shop screens for all app shops, copying items into the correct item type lists
    /// and registering phone apps with shared screens. Called once during late game initialization.
    /// </summary>
    internal void CreateAndRegisterCustomShops()
    {
        // Custom shops open only through phone apps, so nothing is built without the phone bridge
        // or without shops.
        if (!PhoneOverhaulBridge.Instance.IsLoaded || EplRuntimeData.Assets.ShopLibrary.CustomShops.Count == 0)
            return;

        // The lists are cleared first so that repeated calls do not add the same restock entries
        // twice.
        ClearShopItemLists();

        int maxItemsPerShop = 0;

        foreach (var (_, shopData) in EplRuntimeData.Assets.ShopLibrary.CustomShops)
        {
            var shopItems = EplRuntimeData.Assets.ItemLibrary.RestockEntries.Where(m => m.PhoneAppId == shopData.PhoneAppId);

            foreach (var item in shopItems)
            {
                // The flags are not exclusive. An item with several flags is added to each
                // matching list.
                if ((item.ItemFlags & ItemFlags.TCG) != 0)
                    shopData.TCG.Add(item.RestockData);

                if ((item.ItemFlags & ItemFlags.Accessory) != 0)
                    shopData.Accessories.Add(item.RestockData);

                if ((item.ItemFlags & ItemFlags.Figurine) != 0)
                    shopData.Figurines.Add(item.RestockData);
            }

            // One shared screen serves every shop, so its panel count is sized for the largest
            // "all" page, the shop's lists merged without repeats, in any shop. For example, with
            // TCG 1, Accessories 4 and Figurines 4 in one shop, the size is 9, which gives 3 rows of 4.
            int maxTypeCount = shopData.TCG.Concat(shopData.Accessories).Concat(shopData.Figurines).Distinct().Count();

            if (maxTypeCount > maxItemsPerShop)
                maxItemsPerShop = maxTypeCount;
        }

        var defaultScreen = GameObject.Find("Canvas/RestockItemScreen_Grp");
        var sharedShopScreen = Object.Instantiate(defaultScreen, defaultScreen.transform.parent);

        // The base restock logic is removed from the clone and replaced by CustomShopScreen.
        Object.Destroy(sharedShopScreen.GetComponent<RestockItemScreen>());

        var restockItemScreen = sharedShopScreen.AddComponent<CustomShopScreen>();

        restockItemScreen.name = "CustomShop_SharedScreen_Grp";
        // The shared screen takes the default screen's index, which places it just before that
        // screen.
        restockItemScreen.transform.SetSiblingIndex(defaultScreen.transform.GetSiblingIndex());

        SetupShopPanels<CustomShopScreen>(
            restockItemScreen, maxItemsPerShop, 4,
            (s, panel) => s.m_RestockItemPanelUIList.Add(panel.GetComponent<RestockItemPanelUI>()));

        restockItemScreen.InitializeControllerExtension();

        foreach (var (_, shopData) in EplRuntimeData.Assets.ShopLibrary.CustomShops)
        {
            var capturedData = shopData;

            PhoneOverhaulBridge.Instance.RegisterApp(
                shopData.PhoneAppId, shopData.AppDisplayName,
                shopData.AppIcon, shopData.AppInnerBGImage, shopData.AppOuterBGImage,
                onClick: () =>
                {
                    // Taps are ignored while the screen is open, so the shop shown is not swapped
                    // mid-view.
                    if (restockItemScreen.IsOpen) return;

                    restockItemScreen.SwapTo(capturedData);

                    var uiPhoneScreen = GameObject.Find("CanvasWorldspaceFixedFOV/CanvasGrp/UI_PhoneScreen_Grp").GetComponent<UI_PhoneScreen>();

                    SoundManager.PlayAudio("SFX_ButtonLightTap", 0.15f);
                    uiPhoneScreen.OpenChildScreen(restockItemScreen);
                    // The phone and its buttons are locked while the shop child screen is open.
                    PhoneManager.SetCanClosePhone(false);
                    uiPhoneScreen.SetPhoneButtonRaycastEnable(false);
                }
            );
        }

        // This event fires only after every app has been registered.
        EplRuntimeData.Events.ShopEvents.FireShopsReady();
    }

    /// <summary>
    /// Sets all custom shop data item type list contents to empty.
    /// </summary>
    internal void ClearShopItemLists()
    {
        foreach (var (_, shopData) in EplRuntimeData.Assets.ShopLibrary.CustomShops)
        {
            shopData.TCG.Clear();
            shopData.Accessories.Clear();
            shopData.Figurines.Clear();
        }
    }

    /// <summary>
    /// Resets the state of the shop UI builder.
    /// </summary>
    internal void ResetUIState()
    {
        // Clearing the flags lets the next screen instances get their panels built again.
        ClearShopItemLists();

        IsFurnitureUILoaded = false;
        IsItemUILoaded = false;
        IsBoardGameUILoaded = false;
        IsCheckPriceUILoaded = false;
    }

    /// <summary>
    /// Builds and assigns furniture panels to the furniture screen UI if required.
    /// </summary>
    /// <param name="furnitureItemScreen">The furniture screen to setup.</param>
    internal void SetupFurnitureShopUI(FurnitureShopUIScreen furnitureItemScreen)
    {
        // Panels are appended on every call, so this flag stops a second build onto the same
        // screen.
        if (!IsFurnitureUILoaded)
        {
            SetupShopPanels<FurnitureShopUIScreen>(
                furnitureItemScreen, EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.Count, 3,
                (s, panel) => s.m_FurnitureShopPanelUIList.Add(panel.GetComponent<FurnitureShopPanelUI>()));

            IsFurnitureUILoaded = true;
        }
    }

    /// <summary>
    /// Builds and assigns item panels to the item screen UI if required.
    /// </summary>
    /// <param name="restockItemScreen">The item screen.</param>
    internal void SetupItemShopUI(RestockItemScreen restockItemScreen)
    {
        if (!IsItemUILoaded)
        {
            SetupShopPanels<RestockItemScreen>(
                restockItemScreen, EplRuntimeData.Assets.ItemLibrary.ItemData.Count, 4,
                (s, panel) => s.m_RestockItemPanelUIList.Add(panel.GetComponent<RestockItemPanelUI>()));

            IsItemUILoaded = true;
        }
    }

    /// <summary>
    /// Builds and assigns check price panels to UI if required.
    /// </summary>
    /// <param name="checkPriceScreen">The check price screen.</param>
    internal void SetupCheckPriceScreenUI(CheckPriceScreen checkPriceScreen)
    {
        if(!IsCheckPriceUILoaded)
        {
            var invMgr = EplRuntimeData.Services.ShopInventoryManager;

            // Only the shortfall beyond the existing panels is added. For example, 40 base items
            // plus 10 custom items minus 32 existing panels gives 18, which becomes 5 rows of 4.
            // Nothing is added when the result is zero or less.
            int itemCount = invMgr.GetBaseGameItemCountForCheckPricePage(3) + invMgr.GetCustomShopItemsForCheckPricePage(3).Count - checkPriceScreen.m_CheckPricePanelUIList.Count;

            if(itemCount > 0)
            {
                SetupShopPanels<CheckPriceScreen>(
                    checkPriceScreen, itemCount, 4,
                    (s, panel) => s.m_CheckPricePanelUIList.Add(panel.GetComponent<CheckPricePanelUI>()));
            }

            IsCheckPriceUILoaded = true;
        }
    }

    /// <summary>
    /// Builds and assigns item panels to the item screen UI if required.
    /// </summary>
    /// <param name="boardgameItemScreen">The item screen.</param>
    internal void SetupBoardgameShopUI(RestockItemBoardGameScreen boardgameItemScreen)
    {
        if (!IsBoardGameUILoaded)
        {
            SetupShopPanels<RestockItemBoardGameScreen>(
                boardgameItemScreen, EplRuntimeData.Assets.ItemLibrary.ItemData.Count, 4,
                (s, panel) => s.m_RestockItemPanelUIList.Add(panel.GetComponent<RestockItemPanelUI>()));

            IsBoardGameUILoaded = true;
        }
    }

    /// <summary>
    /// Create all necessary shop screen content to allow for given number of items in game shops.
    /// </summary>
    /// <typeparam name="T">The type of shop screen being built.</typeparam>
    /// <param name="shopUI">The shop screen being built.</param>
    /// <param name="itemCount">The number of items in the shop.</param>
    /// <param name="itemsPerRow">The maximum number of items per row.</param>
    /// <param name="addPanel">A callback to register the new panels with a screen.</param>
    internal static void SetupShopPanels<T>(T shopUI, int itemCount, int itemsPerRow, System.Action<T, Transform> addPanel) where T : GenericSliderScreen
    {
        var content = shopUI.transform.Find("ScreenGrp/AnimGrp/WebsiteContent_Grp/ScrollerGrp");
        var row = content.Find("HorizontalLayout");
        // This is ceiling division. For example, 10 items at 4 per row gives 2 remainder 2, which
        // becomes 3 rows. Zero items give no rows.
        var rowCount = System.Math.DivRem(itemCount, itemsPerRow, out int remainder);

        if (remainder != 0)
            rowCount += 1;

        var controllerExtension = shopUI.GetComponent<ControllerScreenUIExtension>();

        for (int i = 0; i < rowCount; i++)
        {
            // Each row is cloned from the template row with all its panels. The panels per row
            // come from the template's children, and itemsPerRow only sets the row count, so the
            // last row can hold more panels than there are items.
            var newRow = Object.Instantiate(row, content);

            var newBtnList = new ControllerBtnList { rowList = [] };

            foreach (Transform child in newRow)
            {
                addPanel(shopUI, child);
                newBtnList.rowList.Add(child.GetComponent<ControllerButton>());
            }

            // Each new row gets its own controller navigation row, using the Constant method.
            if (controllerExtension != null)
            {
                controllerExtension.m_ControllerBtnColumnList.Add(newBtnList);
                controllerExtension.m_CtrlBtnXChangeMethodList.Add(ECtrlBtnXChangeMethod.Constant);
            }
        }
    }
}
