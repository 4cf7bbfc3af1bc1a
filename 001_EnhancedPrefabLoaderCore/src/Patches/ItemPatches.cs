using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    // Patches for the Item class used primarily for assigning item and collider properties to item instances
    [HarmonyPatch(typeof(Item))]
    internal class ItemPatches
    {
        // Replacement set mesh method for mod item types
        [HarmonyPatch(nameof(Item.SetMesh))]
        [HarmonyPrefix]
        private static bool SetMeshPrefix(Item __instance, Mesh mesh, Material material, EItemType itemType , Mesh meshSecondary, Material materialSecondary, List<Material> materialList)
        {
            __instance.m_ItemType = itemType;

            // Set the primary mesh and material properties

            MeshRenderer meshRenderer = __instance.m_Mesh;
            __instance.m_MeshFilter.sharedMesh = mesh;

            // If there is more than one material in the material list and the item type is from one of our asset bundles
            // set the mesh renderers shared materials to an array containing either a material of our choosing, otherwise
            // set the renderers shared materials to the material list
            if (materialList != null && materialList.Count > 0)
            {
                // Bundle items take one random material from the list on each call, so instances
                // can differ. Other items take the whole list.
                if (EplRuntimeData.BundleAssetTracker.GetBundleIdFor(itemType) != null)
                    meshRenderer.sharedMaterials = new[] { materialList[Random.Range(0, materialList.Count)] };
                else meshRenderer.sharedMaterials = materialList.ToArray();
            }
            else meshRenderer.sharedMaterials = new[] { material };

            // Set the secondary mesh and material properties if there is a secondary mesh, otherwise set the mesh
            // renderer to its shared materials
            __instance.m_MeshFilterSecondary.gameObject.SetActive(false);
            // Unity's bool conversion treats a null or destroyed mesh as absent.
            if (meshSecondary)
            {
                __instance.m_MeshFilterSecondary.sharedMesh = meshSecondary;
                __instance.m_MeshSecondary.sharedMaterial = materialSecondary;
                __instance.m_MeshFilterSecondary.gameObject.SetActive(true);
            }
            else if (materialSecondary) meshRenderer.sharedMaterials = new[] { material, materialSecondary };

            __instance.m_OutlineMeshFilter.sharedMesh = mesh;

            // Apply collider size, position offset, item volume, and item hand scale offset from our own item data
            ItemData itemData = InventoryBase.GetItemData(itemType);
            __instance.m_Collider.size = itemData.colliderScale;
            __instance.m_Collider.center = itemData.colliderPosOffset;
            __instance.m_ItemVolume = itemData.GetItemVolume();
            __instance.m_ItemHandScaleOffset = itemData.itemHandScaleOffset;

            // Disable auto scanning and item content filling, then exit original method
            __instance.m_InteractableScanItem.enabled = false;
            __instance.m_ItemContentFill = 1f;
            // Returns false for every item type, so the original SetMesh never runs.
            return false;
        }
    }
}
