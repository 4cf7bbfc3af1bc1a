using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches;
/// <summary>
/// Patches related to the deck edit screen in the game.
/// </summary>
[HarmonyPatch(typeof(DeckEditScreen))]
internal class DeckEditScreenPatches
{
    private const string UnsupportedCardText = "Cards from custom expansions can't be used in decks";

    /// <summary>
    /// Prefix that stops cards from custom expansions from being selected in a deck.
    /// If the selected card's expansion is in our custom expansion library, a popup is shown instead.
    /// </summary>
    /// <param name="__instance">The DeckEditScreen instance.</param>
    /// <param name="cardData">The selected card data.</param>
    /// <returns>Whether to run the original method.</returns>
    [HarmonyPatch(nameof(DeckEditScreen.UpdateSelectedCardData)), HarmonyPrefix]
    private static bool UpdateSelectedCardDataPrefix(DeckEditScreen __instance, CardData cardData)
    {
        // A null card, or a card from a built-in expansion, goes to the original method unchanged.
        if (cardData is null || !EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType))
            return true;

        // The original method is skipped, so one copy of the selected card is added to the player
        // data here.
        CPlayerData.AddCard(cardData, 1);

        NotEnoughResourceTextPopup popup = CSingleton<NotEnoughResourceTextPopup>.Instance;

        // A missing or destroyed popup only skips the message; the card is still added and the
        // controller UI still reactivated.
        if (popup)
            popup.ShowRawText(UnsupportedCardText);

        __instance.m_ControllerScreenUIExtension.SetControllerUIActive(true);

        return false; // Skip original method
    }
}
