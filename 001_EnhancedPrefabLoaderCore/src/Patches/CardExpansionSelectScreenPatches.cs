using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(CardExpansionSelectScreen))]
    internal class CardExpansionSelectScreenPatches
    {
        /// <summary>
        /// Replaces the base method: EPL prepares the expansion selection through its own
        /// service first, then plays the menu sound and activates the screen root.
        /// </summary>
        [HarmonyPatch("OpenScreen")]
        [HarmonyPrefix]
        private static bool OpenScreenPrefix(ECardExpansionType initCardExpansion)
        {
            EplRuntimeData.Services.CardExpansionSelectService.OpenScreen();

            SoundManager.GenericMenuOpen(1f, 1f);
            CSingleton<CardExpansionSelectScreen>.Instance.m_ScreenGrp.SetActive(true);
            ControllerScreenUIExtManager.OnOpenScreen(
                CSingleton<CardExpansionSelectScreen>.Instance.m_ControllerScreenUIExtension);
            return false;
        }

        [HarmonyPatch("OpenScreen")]
        [HarmonyPostfix]
        private static void OpenScreenPostfix(ECardExpansionType initCardExpansion)
        {
            // forces current frame to draw to ensure usability with the controller
            Canvas.ForceUpdateCanvases();
        }
    }
}
