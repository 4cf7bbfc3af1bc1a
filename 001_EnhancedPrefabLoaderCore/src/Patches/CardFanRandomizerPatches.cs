/*
 * Replaces the card fan randomizer with a prefix that returns false, so the original method is
 * skipped. The prefix caches fan assets through PlayTableService, shows one randomly chosen fan
 * group, and paints the fan's cards with materials that the same service resolves.
 */
using System.Collections.Generic;
using HarmonyLib;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(CardFanRandomizer))]
    internal class CardFanRandomizerPatches
    {
        [HarmonyPatch(nameof(CardFanRandomizer.RandomizePlayCard))]
        [HarmonyPrefix]
        private static bool RandomizePlayCardPrefix(CardFanRandomizer __instance)
        {
            EplRuntimeData.Services.PlayTableService.CacheFanAssets(__instance);

            // Deactivates all card fan groups
            foreach (var go in __instance.m_CardFanGrpList)
            {
                go.SetActive(false);
            }

            // Sets a random card fan group active
            __instance.m_CardFanGrpList[Random.Range(0, __instance.m_CardFanGrpList.Count)].SetActive(true);

            List<Material> materials =
                EplRuntimeData.Services.PlayTableService.ResolvePlayCardMaterials(__instance);

            // Random.Range with ints excludes its upper bound, so indices run from 0 to Count-1,
            // and at least one material is needed. The two picks are independent and can land on
            // the same material.
            Material card1Material = materials[Random.Range(0, materials.Count)];
            Material card2Material = materials[Random.Range(0, materials.Count)];
            foreach (var playCard in __instance.m_MeshRendererList)
            {
                playCard.material = card1Material;
            }

            // Only the first renderer is overridden after the loop, so with three renderers the
            // result is card2, card1, card1.
            __instance.m_MeshRendererList[0].material = card2Material;
            return false;
        }
    }
}
