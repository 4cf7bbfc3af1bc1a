/*
 * Before the game sets a price tag's item or object image, asks PriceTagAtlasService to ensure an
 * icon for that type; both prefixes return void, so the original method always runs afterwards.
 */
using EnhancedPrefabLoader.Core.Models;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(UI_PriceTag))]
internal class UI_PriceTagPatches
{
    [HarmonyPatch(nameof(UI_PriceTag.SetItemImage))]
    [HarmonyPrefix]
    static void SetItemImagePrefix(UI_PriceTag __instance, EItemType itemType)
    {
        EplRuntimeData.Services.PriceTagAtlasService.EnsureIcon(__instance, itemType);
    }

    [HarmonyPatch(nameof(UI_PriceTag.SetObjectImage))]
    [HarmonyPrefix]
    static void SetObjectImagePrefix(UI_PriceTag __instance, EObjectType objectType)
    {
        EplRuntimeData.Services.PriceTagAtlasService.EnsureIcon(__instance, objectType);
    }
}
