using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the interactable play table in the game.
/// </summary>
[HarmonyPatch(typeof(InteractablePlayTable))]
internal class InteractablePlayTablePatches
{
    /// <summary>
    /// Prefix that rolls an expansion type for the pending game.
    /// This must be done in the prefix since the game starts generating votes
    /// and spawning pawns after CustomerHasReached is called.
    /// </summary>
    /// <param name="__instance">The play table instance.</param>
    [HarmonyPatch(nameof(InteractablePlayTable.CustomerHasReached)), HarmonyPrefix]
    private static void CustomerHasReachedPrefix(InteractablePlayTable __instance)
    {
        // Counts are read before the original adds this customer. With 4 seats, a current count of
        // 3 rolls the expansion and a count of 2 returns.
        if (__instance.m_CurrentPlayerCount + 1 < __instance.m_MaxSeatCount)
            return;

        EplRuntimeData.Services.PlayTableService.RollExpansionFor(__instance);
    }

    /// <summary>
    /// Postfix that clears state in the play table service.
    /// </summary>
    /// <param name="__instance">The play table instance.</param>
    [HarmonyPatch(nameof(InteractablePlayTable.StopTableGame)), HarmonyPostfix]
    private static void StopTableGamePostfix(InteractablePlayTable __instance)
    {
        // This runs after the original has stopped the game.
        EplRuntimeData.Services.PlayTableService.ClearTableGame(__instance);
    }
}
