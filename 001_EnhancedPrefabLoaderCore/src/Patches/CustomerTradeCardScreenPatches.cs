/*
 * Hands every SetCustomer call on the trade-card screen to CardTradeManager; returning false means
 * the game's own method never runs.
 */
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CustomerTradeCardScreen))]
class CustomerTradeCardScreenPatches
{
    #region Methods
    [HarmonyPatch(nameof(CustomerTradeCardScreen.SetCustomer))]
    [HarmonyPrefix]
    private static bool SetCustomerPrefix(CustomerTradeCardScreen __instance, Customer customer, CustomerTradeData customerTradeData)
    {
        EplRuntimeData.Services.CardTradeManager.SetCustomer(__instance, customer, customerTradeData);
        return false;
    }
    #endregion
}
