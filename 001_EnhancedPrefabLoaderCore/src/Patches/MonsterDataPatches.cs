/*
 * Overrides monster name, rarity name and icon lookups. Entries whose MonsterType value is 200000
 * or more take their names from the monster data itself, and cards of expansions in the loader's
 * card expansion library get no icon. Monster types below that value keep the game's name logic,
 * and expansions outside the library keep the game's icon logic.
 */
using EnhancedPrefabLoader.API.Extensions;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(MonsterData))]
    internal class MonsterDataPatches
    {
        #region Fields

        /// <summary>
        /// Caches one display name per rarity, so the split and Prettierize run only once for each
        /// rarity value.
        /// </summary>
        private static readonly Dictionary<ERarity, string> rarityNames = new();

        #endregion Fields

        #region Methods

        [HarmonyPatch(nameof(MonsterData.GetName))]
        [HarmonyPrefix]
        private static bool GetNamePrefix(MonsterData __instance, ref string __result)
        {
            if ((int)__instance.MonsterType < 200000)
            {
                return true;
            }

            __result = __instance.Name;
            return false;
        }

        [HarmonyPatch(nameof(MonsterData.GetRarityName))]
        [HarmonyPostfix]
        private static void GetRarityNamePostfix(MonsterData __instance, ref string __result)
        {
            if ((int)__instance.MonsterType < 200000)
            {
                return;
            }

            if (!rarityNames.TryGetValue(__instance.Rarity, out var rarityName))
            {
                // Uses the text after the last underscore of the enum name, so a value named A_B
                // yields Prettierize("B"). A name with no underscore is used whole.
                rarityName = __instance.Rarity.ToString().Split("_").Last().Prettierize();
                rarityNames[__instance.Rarity] = rarityName;
            }

            __result = rarityName;
        }

        [HarmonyPatch(nameof(MonsterData.GetIcon))]
        [HarmonyPrefix]
        private static bool GetIconPrefix(ECardExpansionType cardExpansionType, MonsterData __instance, ref Sprite __result)
        {
            if(!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardExpansionType))
            {
                return true;
            }

            __result = null;

            return false;
        }

        #endregion Methods
    }
}
