using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the interactable auto pack opener in the game.
/// </summary>
[HarmonyPatch(typeof(InteractableAutoPackOpener))]
internal class InteractableAutoPackOpenerPatches
{
    /// <summary>
    /// Prefix that opens a pack from a custom expansion if one is available.
    /// </summary>
    /// <param name="__instance">The interactable auto pack opener instance.</param>
    /// <returns>Whether to run the original method.</returns>
    [HarmonyPatch(nameof(InteractableAutoPackOpener.OpenPack)), HarmonyPrefix]
    private static bool OpenPackPrefix(InteractableAutoPackOpener __instance)
    {
        // Only the first stored item decides the pack type. Packs without generation data use the
        // vanilla opener.
        if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(__instance.m_StoredItemList[0].GetItemType(), out CardGenerationData _))
            return true; // If GenerationData does not exist then we don't need to change anything

        // Counted once per opened pack, whatever number of cards is generated.
        __instance.m_PackOpenedCount++;

        foreach (CardData cardData in EplRuntimeData.Services.ItemService.GeneratePackContent(__instance.m_StoredItemList[0].GetItemType()))
        {
            // Entries are merged only when the save index and the expansion both match, because
            // the same save index can occur in different expansions.
            int cardSaveIndex = CPlayerData.GetCardSaveIndex(cardData);

            bool alreadyContainsCard = false;
            for (int j = 0; j < __instance.m_CompactCardDataAmountList.Count; j++)
            {
                // Increment amount instead
                if (__instance.m_CompactCardDataAmountList[j].cardSaveIndex == cardSaveIndex && __instance.m_CompactCardDataAmountList[j].expansionType == cardData.expansionType)
                {
                    alreadyContainsCard = true;
                    __instance.m_CompactCardDataAmountList[j].amount++;
                    break;
                }
            }

            // If doesn't contain card
            if (!alreadyContainsCard)
            {
                // Add card
                CompactCardDataAmount item = new()
                {
                    expansionType = cardData.expansionType,
                    isDestiny = false,
                    cardSaveIndex = cardSaveIndex,
                    amount = 1
                };
                // For example, a pack yielding A, A, B with an empty list adds entries with
                // amounts 2 and 1. Cards already listed are incremented instead.
                __instance.m_CompactCardDataAmountList.Add(item);
            }
        }

        // The original is skipped, so no vanilla pack content is generated for custom packs.
        return false; // Skip original method
    }
}
