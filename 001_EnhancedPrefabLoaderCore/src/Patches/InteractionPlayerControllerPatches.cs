using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Patches related to the interaction player controller in the game.
/// </summary>
[HarmonyPatch(typeof(InteractionPlayerController))]
internal class InteractionPlayerControllerPatches
{
    /// <summary>
    /// Static, so the capture is shared by every controller and kept across scenes.
    /// </summary>
    private static Mesh vanillaOpenBoxMesh;
    private static Material vanillaOpenBoxMaterial;

    /// <summary>
    /// Prefix to catch opening any booster pack with a different card box model.
    /// </summary>
    [HarmonyPatch(nameof(InteractionPlayerController.EvaluateOpenCardPack)), HarmonyPrefix]
    private static void EvaluateOpenCardPackPrefix(InteractionPlayerController __instance, out EItemType __state)
    {
        // -1 means no card box is being opened. Harmony passes __state from this prefix to the
        // postfix.
        __state = (EItemType)(-1);

        // Recorded before the original runs, and only when a card box is held that is not itself
        // an openable pack.
        if (__instance.m_HoldItemList.Count > 0 && !__instance.CanOpenPack() && __instance.CanOpenCardBox())
            __state = __instance.m_HoldItemList[0].GetItemType();
    }

    /// <summary>
    /// Postfix to change the card box model depending on the item picked up.
    /// </summary>
    [HarmonyPatch(nameof(InteractionPlayerController.EvaluateOpenCardPack)), HarmonyPostfix]
    private static void EvaluateOpenCardPackPostfix(InteractionPlayerController __instance, EItemType __state)
    {
        var meshRenderer = __instance.m_OpenCardBoxMesh;
        var meshFilter = __instance.m_OpenCardBoxMeshFilter;

        // Unity's bool conversion also treats destroyed renderers and filters as missing.
        if (__state == (EItemType)(-1) || !meshRenderer || !meshFilter)
            return;

        // Captured on the first call, before this postfix has assigned any custom mesh.
        if (!vanillaOpenBoxMesh)
        {
            // Keep the vanilla open box mesh and material to restore them for vanilla boxes
            vanillaOpenBoxMesh = meshFilter.sharedMesh;
            vanillaOpenBoxMaterial = meshRenderer.sharedMaterial;
        }

        // Custom boxes with mesh data get their own mesh and material.
        if (EplRuntimeData.Assets.ItemLibrary.ItemMeshData.TryGetValue(__state, out ItemMeshData itemMeshData))
        {
            meshFilter.sharedMesh = itemMeshData.mesh;
            meshRenderer.sharedMaterial = itemMeshData.material;
            return;
        }

        // Every other box restores the vanilla look, so a previously opened custom box does not
        // stay on screen.
        meshFilter.sharedMesh = vanillaOpenBoxMesh;
        meshRenderer.sharedMaterial = vanillaOpenBoxMaterial;
    }

    /// <summary>
    /// Prefix that extends is holding item to allow spray rendering.
    /// </summary>
    /// <param name="__instance">The interaction player controller instance.</param>
    /// <param name="__result">The original method result.</param>
    [HarmonyPatch(nameof(InteractionPlayerController.IsHoldingSpray)), HarmonyPrefix]
    private static bool IsHoldingSprayPrefix(InteractionPlayerController __instance, ref bool __result)
    {
        // An empty hand or a non-mod item is left to the original check.
        if (__instance.m_HoldItemList.Count <= 0 || !EplRuntimeData.Assets.ItemLibrary.ItemData.ContainsKey(__instance.m_HoldItemList[0].GetItemType()))
            return true;

        // A mod item counts as a spray only if it is in SprayCanList.
        __result = EplRuntimeData.Assets.ItemLibrary.SprayCanList.Contains(__instance.m_HoldItemList[0].GetItemType());

        return false;
    }

    /// <summary>
    /// Prefix that extends is holding a card pack to allow special packs.
    /// </summary>
    /// <param name="itemType">The item type held or to be held.</param>
    /// <param name="__result">The original method result.</param>
    [HarmonyPatch(nameof(InteractionPlayerController.IsCardPackType)), HarmonyPrefix]
    private static bool IsCardPackTypePrefix(EItemType itemType, ref bool __result)
    {
        if (!EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(itemType, out ModItemData itemData))
            return true;

        // A mod item counts as a card pack unless its base data marks it as not a booster pack.
        __result = !itemData.BaseItemData.isNotBoosterPack;
        return false;
    }

    /// <summary>
    /// Prefix that lets players open card box item types.
    /// </summary>
    /// <param name="__instance">The interaction player controller instance.</param>
    /// <param name="__result">The original method result.</param>
    [HarmonyPatch(nameof(InteractionPlayerController.CanOpenCardBox)), HarmonyPrefix]
    private static bool CanOpenCardBoxPrefix(InteractionPlayerController __instance, ref bool __result)
    {
        // With an empty hand, the original decides.
        if (__instance.m_HoldItemList.Count == 0)
            return true;

        // Only box types with a pack entry in SpawnPackLookup are allowed to open.
        // CardBoxToCardPack uses the same lookup, so every such box maps to a pack type.
        if (!EplRuntimeData.Assets.LookupLibrary.SpawnPackLookup.ContainsKey(__instance.m_HoldItemList[0].GetItemType()))
            return true;

        __result = true;
        return false;
    }

    /// <summary>
    /// Prefix that extends card box to card pack conversion
    /// </summary>
    /// <param name="cardBoxItemType">The original input variable.</param>
    /// <param name="__result">The original method result.</param>
    [HarmonyPatch(nameof(InteractionPlayerController.CardBoxToCardPack)), HarmonyPrefix]
    private static bool CardBoxToCardPackPrefix(EItemType cardBoxItemType, ref EItemType __result)
    {
        // Box types without an entry keep the vanilla conversion.
        if (!EplRuntimeData.Assets.LookupLibrary.SpawnPackLookup.TryGetValue(cardBoxItemType, out EItemType spawnItemType))
            return true;

        __result = spawnItemType;
        return false;
    }
}
