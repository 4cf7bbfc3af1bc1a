// Stand-in for the FastPackOpening mod (outside code that can't be had here), written from the loader's
// compatibility patches: the plugin under its GUID and FastPackOpening.Patches, whose methods the loader
// resolves by name and transpiles. Each holds the IL the loader's matchers look for: a SetMesh call passing
// the mesh data's materialSecondary and a null material list, and a per-slot EXP sum over the opened cards.
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace FastPackOpening
{
    [BepInPlugin("FastPackOpening", "FastPackOpening", "1.0.0")]
    public class FastPackOpeningPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // The game stand-in has no OnGameDataFinishLoaded, so that postfix is not applied here.
            var harmony = new Harmony("FastPackOpening");
            harmony.Patch(AccessTools.Method(typeof(InteractionPlayerController), nameof(InteractionPlayerController.EvaluateOpenCardPack)),
                prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.InteractionPlayerController_EvaluateOpenCardPack_Prefix)));
            harmony.Patch(AccessTools.Method(typeof(CardOpeningSequence), nameof(CardOpeningSequence.Update)),
                prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.CardOpeningSequence_Update_Prefix)));
        }
    }

    public static class Patches
    {
        /// <summary>Opens a held card box straight into its packs, one in each pack hold position.</summary>
        public static bool InteractionPlayerController_EvaluateOpenCardPack_Prefix(InteractionPlayerController __instance)
        {
            if (!__instance.CanOpenCardBox())
                return true;

            Item box = __instance.m_HoldItemList[0];
            EItemType packType = InteractionPlayerController.CardBoxToCardPack(box.GetItemType());
            int packCount = __instance.m_HoldCardPackPosList.Count;
            ItemSpawnManager.DisableItem(box);
            __instance.m_HoldItemList.RemoveAt(0);
            for (int i = 0; i < packCount; i++)
            {
                Transform holdPos = __instance.m_HoldCardPackPosList[i];
                ItemMeshData meshData = InventoryBase.GetItemMeshData(packType);
                Item pack = ItemSpawnManager.GetItem(holdPos);
                pack.SetMesh(meshData.mesh, meshData.material, packType, meshData.meshSecondary, meshData.materialSecondary, null);
                __instance.m_HoldItemList.Add(pack);
            }
            return false;
        }

        /// <summary>Gives the held items their meshes again once the game data has loaded.</summary>
        public static void InteractionPlayerController_OnGameDataFinishLoaded_Postfix(InteractionPlayerController __instance)
        {
            int itemCount = __instance.m_HoldItemList.Count;
            for (int i = 0; i < itemCount; i++)
            {
                Item item = __instance.m_HoldItemList[i];
                EItemType itemType = item.GetItemType();
                ItemMeshData meshData = InventoryBase.GetItemMeshData(itemType);
                item.SetMesh(meshData.mesh, meshData.material, itemType, meshData.meshSecondary, meshData.materialSecondary, null);
            }
        }

        /// <summary>Reveals all the opened pack's cards at once, adding one EXP step per slot, and closes the screen.</summary>
        public static bool CardOpeningSequence_Update_Prefix(ref CardOpeningSequence __instance)
        {
            if (!__instance.m_IsScreenActive)
                return true;

            int cardCount = __instance.m_ManualOpenCardDataList.Count;
            int slotCount = __instance.m_Card3dUIList.Count;
            int itemCount = cardCount < slotCount ? cardCount : slotCount;
            for (int i = 0; i < itemCount; i++)
            {
                __instance.m_Card3dUIList[i].m_CardUI.SetCardUI(__instance.m_ManualOpenCardDataList[i]);
                __instance.m_Card3dUIList[i].gameObject.SetActive(true);
                __instance.m_TotalExpGained += i;
            }
            __instance.m_CurrentOpenedCardIndex = itemCount;
            __instance.m_IsScreenActive = false;
            return false;
        }
    }
}
