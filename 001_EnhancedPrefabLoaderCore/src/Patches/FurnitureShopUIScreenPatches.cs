using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the furniture shop UI screen in the game.
/// </summary>
[HarmonyPatch(typeof(FurnitureShopUIScreen))]
internal class FurnitureShopUIScreenPatches
{
    /// <summary>
    /// Prefix that sets up the shop service for the selected furniture shop UI screen.
    /// </summary>
    /// <param name="__instance">The furniture shop UI screen instance.</param>
    [HarmonyPatch(nameof(FurnitureShopUIScreen.Init)), HarmonyPrefix]
    private static void InitPrefix(FurnitureShopUIScreen __instance)
    {
        // This runs before the original Init on every call.
        EplRuntimeData.Services.ShopService.SetupFurnitureShopUI(__instance);
    }

    /// <summary>
    /// Prefix that checks if a furniture purchase can be made.
    /// </summary>
    /// <param name="index">The index of the furniture purchase data.</param>
    /// <returns>Whether a purchase is allowed.</returns>
    [HarmonyPatch(nameof(FurnitureShopUIScreen.OnPressPanelUIButton)), HarmonyPrefix]
    private static bool OnPressPanelUIButtonPrefix(int index)
    {
        var furniturePurchaseData = InventoryBase.GetFurniturePurchaseData(index);

        // An index with no purchase data is left to the original handler.
        if (furniturePurchaseData is null)
            return true;

        // When TryBlockPurchase returns true, the original press handler is skipped.
        return !EplRuntimeData.Services.BundleMaintenanceService.TryBlockPurchase(furniturePurchaseData.objectType);
    }
}
