/*
 * Ties the loader's settings screen service to the game's settings screen. Once bundle loading is
 * complete, opening the screen initializes the service with the screen singleton and the title
 * screen flag. Each of the four tab handlers shown hides the mod screen after its original handler
 * runs.
 */
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(SettingScreen))]
    internal class SettingScreenPatches
    {
        #region Methods

        [HarmonyPatch(nameof(SettingScreen.OpenScreen))]
        [HarmonyPostfix]
        private static void OpenScreenPostfix(bool isTitleScreen)
        {
            // Before bundle loading completes, the service is neither initialized nor asked to
            // hide the mod screen.
            if(!EplRuntimeData.IsBundleLoadingComplete)
            {
                return;
            }

            EplRuntimeData.Services.SettingsScreenService.Initialize(CSingleton<SettingScreen>.Instance, isTitleScreen);
            // The mod screen starts hidden after each opening, even right after initialization.
            EplRuntimeData.Services.SettingsScreenService.HideModScreen();
        }

        [HarmonyPatch(nameof(SettingScreen.OnPressGameSetting))]
        [HarmonyPostfix]
        private static void OnPressGameSettingPostfix()
        {
            EplRuntimeData.Services.SettingsScreenService.HideModScreen();
        }

        [HarmonyPatch(nameof(SettingScreen.OnPressDisplaySetting))]
        [HarmonyPostfix]
        private static void OnPressDisplaySettingPostfix()
        {
            EplRuntimeData.Services.SettingsScreenService.HideModScreen();
        }

        [HarmonyPatch(nameof(SettingScreen.OnPressLanguage))]
        [HarmonyPostfix]
        private static void OnPressLanguagePostfix()
        {
            EplRuntimeData.Services.SettingsScreenService.HideModScreen();
        }

        [HarmonyPatch(nameof(SettingScreen.OnPressKeybindSetting))]
        [HarmonyPostfix]
        private static void OnPressKeybindSettingPostfix()
        {
            EplRuntimeData.Services.SettingsScreenService.HideModScreen();
        }

        #endregion Methods
    }
}
