/*
 * Before each evaluation of the board game restock panels, the shop service is handed the screen
 * so it can set up its UI. The prefix returns nothing, so the original method always runs
 * afterward.
 */
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(RestockItemBoardGameScreen))]
    internal class RestockItemBoardGameScreenPatches
    {
        #region Methods

        [HarmonyPatch(nameof(RestockItemBoardGameScreen.EvaluateRestockItemPanelUI))]
        [HarmonyPrefix]
        private static void EvaluateRestockItemPanelUIPrefix(RestockItemBoardGameScreen __instance)
        {
            EplRuntimeData.Services.ShopService.SetupBoardgameShopUI(__instance);
        }

        #endregion Methods
    }
}
