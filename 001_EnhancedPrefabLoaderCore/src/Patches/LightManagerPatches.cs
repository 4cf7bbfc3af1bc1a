using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    // Patches for the LightManager class to set lighting aware material colours and baked card grade lighting state enums used by
    // EPL script hooks
    [HarmonyPatch(typeof(LightManager))]
    internal class LightManagerPatches
    {
        // Optimized clock state to avoid allocating strings every frame if the time hasn't changed
        private class ClockState
        {
            /// <summary>
            /// Starting at -1 makes the first call always build the clock string.
            /// </summary>
            public int Hour = -1;
            public int Minute = -1;
        }

        /// <summary>
        /// Property IDs are resolved once instead of per SetColor call.
        /// </summary>
        private static readonly int colorPropertyId = Shader.PropertyToID("_Color");
        private static readonly int emissionColorPropertyId = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// State is kept per LightManager and released with it.
        /// </summary>
        private static readonly ConditionalWeakTable<LightManager, ClockState> clockStates = new();

        // Adds mod added lighting aware materials to the light manager
        [HarmonyPatch(nameof(LightManager.Awake))]
        [HarmonyPostfix]
        private static void AwakePostfix(LightManager __instance)
        {
            // Apply the colours to the mod added materials and fill the internal lists in the original method
            foreach ((Material material, Color color) in EplRuntimeData.Caches.LightingAwareMaterials)
            {
                // Materials and colours are added in pairs, so index i of m_ItemMatList matches
                // index i of m_ItemMatOriginalColorList.
                material.SetColor(colorPropertyId, color);
                __instance.m_ItemMatList.Add(material);
                __instance.m_ItemMatOriginalColorList.Add(color);
            }
        }

        // Patch the update method to allow state enum script hooks to work
        [HarmonyPatch(nameof(LightManager.Update))]
        [HarmonyPostfix]
        private static void UpdatePostfix(LightManager __instance) => EplRuntimeData.Services.ScriptHookService.PollStateHooks(__instance);

        // Scale the emission intensity on the mod added card back materials to match the other cards in the game
        [HarmonyPatch(nameof(LightManager.EvaluateWorldUIBrightness))]
        [HarmonyPostfix]
        private static void EvaluateWorldUIBrightnessPostfix(LightManager __instance)
        {
            // Lerp clamps brightness to 0-1, so a brightness of 0 gives 0.2x the original
            // emission, 0.5 gives 0.6x and 1 gives 1x.
            Color newEmissionColor = __instance.m_CardBackMatOriginalEmissionColor * Mathf.Lerp(0.2f, 1f, __instance.m_GlobalBrightness);
            foreach (Material material in EplRuntimeData.Caches.CardBackMaterials.Values)
                material.SetColor(emissionColorPropertyId, newEmissionColor);
        }

        // Replecement method to reduce the amount of string allocations required to update the clock
        [HarmonyPatch(nameof(LightManager.EvaluateTimeClock))]
        [HarmonyPrefix]
        private static bool EvaluateTimeClockPrefix(LightManager __instance)
        {
            if (!EplRuntimeData.Config.OptimizeClockUpdates) return true;

            // Increment the hour if the minutes roll over
            if (__instance.m_TimeMin >= 60)
            {
                // Each hour rollover adds 60 minutes to every card being graded.
                __instance.m_TimeMinFloat = 0f;
                __instance.m_TimeMin = 0;
                __instance.m_TimeHour++;
                for (int indexCardInProgress = 0; indexCardInProgress < CPlayerData.m_GradeCardInProgressList.Count; indexCardInProgress++)
                    CPlayerData.m_GradeCardInProgressList[indexCardInProgress].m_MinutePassed += 60f;
            }

            // Clamp the time to the end of the day
            if (__instance.m_TimeHour >= 21 && __instance.m_TimeMin >= 0)
            {
                // From 21:00 on, the clock is held at 21:00.
                __instance.m_TimeHour = 21;
                __instance.m_TimeMin = 0;
            }

            ClockState state = clockStates.GetOrCreateValue(__instance);
            // The string is rebuilt only when the hour or minute changed, which avoids per-frame
            // allocations.
            if (state.Hour != __instance.m_TimeHour || state.Minute != __instance.m_TimeMin)
            {
                state.Hour = __instance.m_TimeHour;
                state.Minute = __instance.m_TimeMin;
                string ampm = (__instance.m_TimeHour >= 12) ? "PM" : "AM";
                string minutes = (__instance.m_TimeMin < 10) ? $"0{__instance.m_TimeMin}" : $"{__instance.m_TimeMin}";
                // This is 12-hour formatting, so 9:05 gives "09:05AM" and 21:00 gives "09:00PM".
                int hours = (__instance.m_TimeHour > 12) ? (__instance.m_TimeHour - 12) : __instance.m_TimeHour;
                string hoursString = (hours < 10) ? $"0{hours}" : $"{hours}";
                __instance.m_TimeString = hoursString + ":" + minutes + ampm;
            }

            // Update the day name, clip used, emissions colour, and BGM if the time matches any of these values
            if (__instance.m_TimeHour == 18 && __instance.m_TimeMin == 30)
            {
                __instance.m_TimeOfDayString = "Night";
                __instance.m_TImeOfDayIndex = 3;
                __instance.m_IsLerpingSunIntensity = true;
                __instance.m_LerpStartBrightness = __instance.m_GlobalBrightness;
            }
            else if (__instance.m_TimeHour == 16 && __instance.m_TimeMin == 0)
            {
                __instance.m_TimeOfDayString = "Evening";
                __instance.m_TImeOfDayIndex = 2;
                __instance.m_IsLerpingSunIntensity = true;
                __instance.m_LerpStartBrightness = __instance.m_GlobalBrightness;
                if (__instance.m_CanChangeBGM) SoundManager.BlendToMusic("BGM_ShopNight", 0.1f);
            }
            else if (__instance.m_TimeHour == 12 && __instance.m_TimeMin == 0)
            {
                __instance.m_TimeOfDayString = "Afternoon";
                __instance.m_TImeOfDayIndex = 1;
                __instance.m_IsLerpingSunIntensity = false;
            }
            else if (__instance.m_TimeHour == 8 && __instance.m_TimeMin == 0)
            {
                __instance.m_TimeOfDayString = "Morning";
                __instance.m_TImeOfDayIndex = 0;
                __instance.m_IsLerpingSunIntensity = false;
                __instance.m_HasDayEnded = false;
            }
            else if (__instance.m_TimeHour == 21 && __instance.m_TimeMin == 0 && !__instance.m_HasDayEnded)
            {
                // The clock is held at 21:00 and evaluated every frame, so the day ends only once.
                __instance.m_TimeOfDayString = "Day End";
                __instance.m_HasDayEnded = true;
                __instance.m_TImeOfDayIndex = 4;
                __instance.m_IsLerpingSunIntensity = false;
                __instance.m_SkyboxBlender.rotationSpeed = 0f;
                CEventManager.QueueEvent(new CEventPlayer_OnDayEnded());
            }

            return false;
        }
    }
}
