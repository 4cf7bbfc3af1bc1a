/*
 * Lets the shop service prepare the item restock screen before Init runs, and stops an item from
 * being added to the cart when the bundle maintenance service blocks that item type.
 */
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(RestockItemScreen))]
    internal class RestockItemScreenPatches
    {
        #region Methods

        [HarmonyPatch(nameof(RestockItemScreen.Init))]
        [HarmonyPrefix]
        private static void InitPrefix(RestockItemScreen __instance)
        {
            EplRuntimeData.Services.ShopService.SetupItemShopUI(__instance);
        }

        [HarmonyPatch(nameof(RestockItemScreen.OnPressAddToCartButton))]
        [HarmonyPrefix]
        private static bool OnPressAddToCartButtonPrefix(int index)
        {
            var restockData = InventoryBase.GetRestockData(index);
            // When no restock data exists for the index, the original handler runs unchanged.
            return restockData is null || !EplRuntimeData.Services.BundleMaintenanceService.TryBlockPurchase(restockData.itemType);
        }

        #endregion Methods
    }
}
