using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using EnhancedPrefabLoader.Core.LoadingPipeline;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// CGameManager patches to handle the custom loading process
    /// </summary>
    [HarmonyPatch(typeof(CGameManager))]
    class CGameManagerPatches
    {
        /// <summary>
        /// A custom loading process to allow mods loading and progress bar
        /// </summary>
        [HarmonyPatch("LoadLobbySceneAsync")]
        [HarmonyPostfix]
        private static IEnumerator LoadLobbySceneAsyncPostfix(IEnumerator __result, string sceneName, CGameManager __instance)
        {
            // The original coroutine is advanced one step only. Its later steps never run, and the
            // scene load below is done here.
            __result.MoveNext();
            yield return __result.Current;
            LoadingScreenMessageService loadingScreenMessages = new LoadingScreenMessageService();
            loadingScreenMessages.Initialize();
            loadingScreenMessages.Start(__instance);

            BundleLoadingManager loadManager = new BundleLoadingManager();
            __instance.StartCoroutine(loadManager.LoadBundlesAsync(BepInEx.Paths.PluginPath));

            //Displayed progress is eased toward the bundle loading progress and fills the first half
            //of the bar, the scene load fills the second half
            float displayedProgress = 0f;
            while (!loadManager.isLoadingComplete)
            {
                // The bar moves at most 0.4 per second, so filling the first half takes at least
                // 2.5 seconds. The loop still ends as soon as loading completes.
                displayedProgress = Mathf.MoveTowards(displayedProgress, loadManager.LoadingProgress, Time.deltaTime * 0.4f);
                LoadingScreen.SetPercentDone((int)(displayedProgress * 50));
                yield return null;
            }

            // Snaps to 50 in case easing had not caught up when bundle loading finished.
            LoadingScreen.SetPercentDone(50);

            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
            while (!asyncLoad.isDone)
            {
                // Unity's progress stops at 0.9 until the scene activates, so 0.9 maps to 100. For
                // example, 0.45 becomes 0.5, which shows 75 percent.
                float loadProgress = asyncLoad.progress / 0.9f;
                LoadingScreen.SetPercentDone(50 + (int)(loadProgress * 50));
                yield return null;
            }

            // The custom shops clone the game scene's screens, so they are built once it is up.
            EplRuntimeData.Services.ShopService.CreateAndRegisterCustomShops();

            // Messages stop only after the scene load reports done.
            loadingScreenMessages.Stop(__instance);
        }
    }
}
