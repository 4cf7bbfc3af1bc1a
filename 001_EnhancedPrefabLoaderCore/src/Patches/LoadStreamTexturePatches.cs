/*
 * When the ReduceStreamedTextureMemory setting is on, the texture returned by LoadPNG and the
 * texture passed to WriteImageOnDisk are applied again after the original runs. Mipmap updates are
 * off and makeNoLongerReadable is set, so Unity drops the CPU-side copy of the pixels.
 */
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(LoadStreamTexture))]
    internal class LoadStreamTexturePatches
    {
        #region Methods

        [HarmonyPatch(nameof(LoadStreamTexture.LoadPNG))]
        [HarmonyPostfix]
        private static void LoadPNGPostfix(Texture2D __result)
        {
            // A null result from LoadPNG is passed through untouched.
            if (EplRuntimeData.Config.ReduceStreamedTextureMemory && __result is not null)
            {
                __result.Apply(false, true);
            }
        }

        [HarmonyPatch(nameof(LoadStreamTexture.WriteImageOnDisk))]
        [HarmonyPostfix]
        private static void WriteImageOnDiskPostfix(Texture2D texture)
        {
            if(EplRuntimeData.Config.ReduceStreamedTextureMemory)
            {
                texture.Apply(false, true);
            }
        }

        #endregion
    }
}
