/*
 * Harmony patches on CheckPriceScreen: before Init runs, the screen is handed to the shop service
 * for UI setup, and after EvaluateItemPanelUI has filled a page with base-game items, the
 * remaining panels on that page are filled with the page's custom shop items.
 */
using System.Linq;
using EnhancedPrefabLoader.Core.Shops;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CheckPriceScreen))]
internal class CheckPriceScreenPatches {
    [HarmonyPatch(nameof(CheckPriceScreen.Init))]
    [HarmonyPrefix]
    private static void InitPrefix(CheckPriceScreen __instance) {
        EplRuntimeData.Services.ShopService.SetupCheckPriceScreenUI(__instance);
    }

    [HarmonyPatch(nameof(CheckPriceScreen.EvaluateItemPanelUI))]
    [HarmonyPostfix]
    private static void EvaluateItemPanelUIPostfix(CheckPriceScreen __instance, int pageIndex) {
        var shopInventoryManager = EplRuntimeData.Services.ShopInventoryManager;
        var customItems = shopInventoryManager.GetCustomShopItemsForCheckPricePage(pageIndex);
        if (customItems.Count == 0) return;

        var baseIndex = shopInventoryManager.GetBaseGameItemCountForCheckPricePage(pageIndex);

        for (var i = 0; i < customItems.Count; i++) {
            // Custom items take the panel slots right after the base-game ones, e.g. 5 base items
            // and 3 custom items fill panels 5, 6 and 7.
            var panelUIIndex = baseIndex + i;

            // Once the panel list runs out, any further custom items on this page are not shown.
            if (panelUIIndex >= __instance.m_CheckPricePanelUIList.Count) break;
            var panelUI = __instance.m_CheckPricePanelUIList[panelUIIndex];
            panelUI.InitItem(__instance, customItems[i]);
            panelUI.SetActive(true);
            // The scroll end marker is moved onto each filled panel in turn, so it ends up under
            // the last one.
            __instance.m_ScrollEndParent.transform.parent = panelUI.transform;
            __instance.m_ScrollEndParent.transform.position = panelUI.transform.position;
            __instance.m_ScrollEndPosParent = __instance.m_ScrollEndParent;
        }
    }
}
