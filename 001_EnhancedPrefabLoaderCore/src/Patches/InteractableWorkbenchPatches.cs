using HarmonyLib;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the interactable workbench in the game.
/// </summary>
[HarmonyPatch(typeof(InteractableWorkbench))]
internal class InteractableWorkbenchPatches
{
    /// <summary>
    /// Postfix that collects bulk box items from the loaded data once at startup.
    /// </summary>
    /// <param name="__instance">The interactable workbench instance.</param>
    [HarmonyPatch(nameof(InteractableWorkbench.Awake)), HarmonyPostfix]
    private static void AwakePostfix(InteractableWorkbench __instance)
    {
        // This appends to each workbench's list on every Awake. Empty box lists add nothing.
        foreach (var (_, boxes) in EplRuntimeData.Assets.ItemLibrary.BulkBoxes)
        {
            if (boxes.Count > 0)
            {
                __instance.m_ValidStoreItemTypeList.AddRange(boxes.Select(b => b.ItemType));
            }
        }
    }

    /// <summary>
    /// Prefix that gets the item type of the bulk box from the given loaded data thresholds.
    /// </summary>
    /// <param name="cardExpansionType">The expansion to get a bulk box item type for.</param>
    /// <param name="totalPrice">The total price.</param>
    /// <param name="__result">The original return variable.</param>
    /// <returns>Whether to call the original method.</returns>
    [HarmonyPatch(nameof(InteractableWorkbench.GetBulkBoxItemType)), HarmonyPrefix]
    private static bool GetBulkBoxItemTypePrefix(ECardExpansionType cardExpansionType, float totalPrice, ref EItemType __result)
    {
        if (!EplRuntimeData.Assets.ItemLibrary.BulkBoxes.TryGetValue(cardExpansionType, out var boxes) || boxes.Count == 0)
            return true;

        // The first threshold that totalPrice strictly exceeds wins, so boxes are taken in stored
        // order. For example, with thresholds 100 then 50, a price of 75 or 100 gives the 50 box
        // and a price of 150 gives the 100 box.
        foreach (var (threshold, itemType) in boxes)
        {
            if (totalPrice > threshold)
            {
                __result = itemType;
                return false;
            }
        }

        // No threshold was exceeded, so the vanilla box type is used.
        return true;
    }
}
