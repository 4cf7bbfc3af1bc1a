/*
 * Stamps the requested object type onto whatever the shelf manager's two spawn methods return.
 * When the config enables the shelf-visibility optimisation, it also replaces the manager's Update
 * with a cheaper pass. That pass decides each shelf's half-visibility from the player's distance
 * and viewing angle and remembers the last state applied to each shelf. It calls SetHalfVisibility
 * only when that state changes, or on a forced refresh every half second.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(ShelfManager))]
    class ShelfManagerPatches
    {
        /// <summary>
        /// Keyed weakly by shelf, so a remembered state does not keep a destroyed shelf alive and
        /// goes away with it.
        /// </summary>
        private static readonly ConditionalWeakTable<Shelf, ShelfVisibilityState> shelfVisibilityStates = new ConditionalWeakTable<Shelf, ShelfVisibilityState>();
        /// <summary>
        /// Game time at which the next pass reapplies every shelf whatever its cached state; it
        /// starts at zero, so the first pass is forced.
        /// </summary>
        private static float nextForcedRefreshTime;

        [HarmonyPatch(nameof(ShelfManager.SpawnInteractableObject))]
        [HarmonyPostfix]
        private static void SpawnInteractableObjectPostfix(EObjectType objType, ref InteractableObject __result)
        {
            __result.m_ObjectType = objType;
        }

        [HarmonyPatch(nameof(ShelfManager.SpawnDecoObject))]
        [HarmonyPostfix]
        private static void SpawnDecoObjectPostfix(EDecoObject objType, ref InteractableObject __result)
        {
            __result.m_DecoObjectType = objType;
        }

        [HarmonyPatch(nameof(ShelfManager.Update))]
        [HarmonyPrefix]
        private static bool UpdatePrefix(ShelfManager __instance)
        {
            if (!EplRuntimeData.Config.OptimizeShelfVisibilityUpdates)
            {
                return true;
            }

            bool forceRefresh = Time.time >= nextForcedRefreshTime;
            if (forceRefresh)
            {
                // The next forced refresh is half a second later, which bounds how long a shelf
                // can drift from its cached state.
                nextForcedRefreshTime = Time.time + 0.5f;
            }

            Vector3 playerForward = CSingleton<InteractionPlayerController>.Instance.m_Cam.transform.forward;
            Vector3 playerPosition = CSingleton<InteractionPlayerController>.Instance.m_WalkerCtrl.transform.position;

            for (int i = 0; i < __instance.m_ShelfList.Count; i++)
            {
                Shelf shelf = __instance.m_ShelfList[i];
                if (!shelf)
                {
                    continue;
                }

                float facingDot = Vector3.Dot(playerForward, shelf.transform.forward);
                // A shelf is visible within 6 units (36 is that distance squared) or when it faces
                // mostly sideways to the camera; for example, a shelf 10 units away with a dot of
                // 0.9 is hidden.
                bool shouldBeVisible = (shelf.transform.position - playerPosition).sqrMagnitude <= 36f ||
                    Mathf.Abs(facingDot) <= 0.7f;
                // A new entry starts with IsVisible null, which never equals a bool, so a shelf's
                // first state is always applied.
                ShelfVisibilityState visibilityState = shelfVisibilityStates.GetOrCreateValue(shelf);
                if (!forceRefresh && visibilityState.IsVisible == shouldBeVisible)
                {
                    continue;
                }

                visibilityState.IsVisible = shouldBeVisible;
                shelf.SetHalfVisibility(shouldBeVisible);
            }

            // Returning false skips the game's own Update entirely for this frame.
            return false;
        }

        private class ShelfVisibilityState
        {
            public bool? IsVisible;
        }
    }
}
