/*
 * Guards the two deco-shop buy buttons. Each prefix cancels the game's handler when the bundle
 * maintenance service reports it blocked the purchase. Item purchases are checked by deco object
 * type, and texture purchases by the screen's current category index and the pressed entry index.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(ShopBuyDecoUIScreen))]
    class ShopBuyDecoUIScreenPatches
    {
        [HarmonyPatch(nameof(ShopBuyDecoUIScreen.OnPressBuyShopDecoItem))]
        [HarmonyPrefix]
        private static bool OnPressBuyShopDecoItemPrefix(EDecoObject itemType)
        {
            // A false return from a Harmony prefix skips the game's buy logic.
            return !EplRuntimeData.Services.BundleMaintenanceService.TryBlockPurchase(itemType);
        }

        [HarmonyPatch(nameof(ShopBuyDecoUIScreen.OnPressBuyShopDeco))]
        [HarmonyPrefix]
        private static bool OnPressBuyShopDecoPrefix(ShopBuyDecoUIScreen __instance, int shopDecoIndex)
        {
            return !EplRuntimeData.Services.BundleMaintenanceService.TryBlockTexturePurchase(
                __instance.m_CategoryIndex,
                shopDecoIndex);
        }
    }
}
