/*
 * Adjusts another BepInEx plugin's Harmony postfixes so they skip cards from registered
 * expansions. Each nested class is applied only when that plugin's ID is in the chainloader's
 * plugin table, and it finds its target postfix by type and method name through reflection. Its
 * prefix returns false to skip the postfix for expansion cards, so base cards keep the other
 * plugin's behaviour. The SetCardUI prefix also marks the card UI dirty before letting the postfix
 * run.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System;
using System.Reflection;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    static class TextureReplacerCompatibilityPatches
    {
        private static bool IsTextureReplacerLoaded()
        {
            // Looks the plugin up by GUID in the chainloader's table of loaded plugins.
            return Chainloader.PluginInfos.ContainsKey("jdoe.TextureReplacer");
        }

        [HarmonyPatch]
        internal class SetCardUIPostfixPatch
        {
            /// <summary>
            /// When Prepare returns false, Harmony skips this class, so TargetMethod never resolves
            /// a type that is absent.
            /// </summary>
            private static bool Prepare() => IsTextureReplacerLoaded();

            private static MethodBase TargetMethod()
            {
                // Nested types use '+' in reflection type names.
                Type textureReplacerPatchType = AccessTools.TypeByName("TextureReplacer.BepInExPlugin+CardUI_Patch");
                return AccessTools.Method(textureReplacerPatchType, "Postfix_SetCardUI");
            }

            /// <summary>
            /// __0 binds the target's first parameter by position, while cardData binds by name.
            /// </summary>
            private static bool Prefix(CardUI __0, ref CardData cardData)
            {
                if (EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType))
                {
                    return false;
                }

                // Base-game cards are marked dirty in the card UI service before the other
                // plugin's postfix runs as usual.
                EplRuntimeData.Services.CardUIService.SetDirty(__0);
                return true;
            }
        }

        [HarmonyPatch]
        internal class GetFullCardTypeNamePatch
        {
            private static bool Prepare() => IsTextureReplacerLoaded();

            private static MethodBase TargetMethod()
            {
                Type textureReplacerPatchType = AccessTools.TypeByName("TextureReplacer.BepInExPlugin+Patch_GetFullCardTypeName");
                return AccessTools.Method(textureReplacerPatchType, "Postfix");
            }

            private static bool Prefix(CardData cardData)
            {
                return !EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType);
            }
        }

        [HarmonyPatch]
        internal class OpenSetCardPriceScreenPatch
        {
            private static bool Prepare() => IsTextureReplacerLoaded();

            private static MethodBase TargetMethod()
            {
                Type textureReplacerPatchType = AccessTools.TypeByName("TextureReplacer.BepInExPlugin+Patch_SetItemPriceScreen_OpenSetCardPriceScreen");
                return AccessTools.Method(textureReplacerPatchType, "Postfix");
            }

            private static bool Prefix(ref CardData cardData)
            {
                // Null card data passes through to the postfix without a library lookup.
                return cardData == null || !EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType);
            }
        }

        [HarmonyPatch]
        internal class ShowCardPriceChartPatch
        {
            private static bool Prepare() => IsTextureReplacerLoaded();

            private static MethodBase TargetMethod()
            {
                Type textureReplacerPatchType = AccessTools.TypeByName("TextureReplacer.BepInExPlugin+Patch_ItemPriceGraphScreen_ShowCardPriceChart");
                return AccessTools.Method(textureReplacerPatchType, "Postfix");
            }

            private static bool Prefix(ECardExpansionType expansionType)
            {
                // This target receives only the expansion type, so the check uses it directly.
                return !EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(expansionType);
            }
        }
    }
}
