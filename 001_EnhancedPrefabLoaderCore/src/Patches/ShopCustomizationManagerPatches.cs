/*
 * Redirects floor, ceiling and wall material changes to modded decoration textures when the
 * requested index falls in the range inserted after the game's own entries. Each prefix subtracts
 * the library's first inserted index for that surface. An in-range result applies the mod texture
 * data to the lot A or lot B material and skips the original method; any other index falls through
 * to the game. Wall changes also switch the chosen lot to its no-bar wall object and hide the wall
 * bar.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(ShopCustomizationManager))]
    class ShopCustomizationManagerPatches
    {
        [HarmonyPatch(nameof(ShopCustomizationManager.ChangeFloorMaterial))]
        [HarmonyPrefix]
        private static bool ChangeFloorMaterialPrefix(int index, bool isShopLotB)
        {
            DecoLibrary decoLibrary = EplRuntimeData.Assets.DecoLibrary;
            // Example: with firstInsertedFloorTexture 20 and three inserted entries, index 22 maps
            // to entry 2, while 19 gives -1 and 23 equals the count; both of those are left to the
            // game.
            int? textureDataIndex = index - decoLibrary.firstInsertedFloorTexture;
            if (textureDataIndex == null ||
                textureDataIndex < 0 ||
                textureDataIndex >= decoLibrary.DecoFloorTextureData.Count)
            {
                return true;
            }

            ShopCustomizationManager instance = CSingleton<ShopCustomizationManager>.Instance;

            // isShopLotB selects which lot's material object receives the textures, so the two
            // lots can be decorated independently.
            ApplyModTextures(isShopLotB ? instance.m_FloorMatB : instance.m_FloorMat, decoLibrary.DecoFloorTextureData[textureDataIndex.Value]);

            return false;
        }

        [HarmonyPatch(nameof(ShopCustomizationManager.ChangeCeilingMaterial))]
        [HarmonyPrefix]
        private static bool ChangeCeilingMaterialPrefix(int index, bool isShopLotB)
        {
            DecoLibrary decoLibrary = EplRuntimeData.Assets.DecoLibrary;
            // Same mapping as the floor, but offset by the ceiling's own first inserted index and
            // bounded by the ceiling list.
            int? textureDataIndex = index - decoLibrary.firstInsertedCeilingTexture;
            if (textureDataIndex == null ||
                textureDataIndex < 0 ||
                textureDataIndex >= decoLibrary.DecoCeilingTextureData.Count)
            {
                return true;
            }

            ShopCustomizationManager instance = CSingleton<ShopCustomizationManager>.Instance;

            ApplyModTextures(isShopLotB ? instance.m_CeilingMatB : instance.m_CeilingMat, decoLibrary.DecoCeilingTextureData[textureDataIndex.Value]);

            return false;
        }

        [HarmonyPatch(nameof(ShopCustomizationManager.ChangeWallMaterial))]
        [HarmonyPrefix]
        private static bool ChangeWallMaterialPrefix(int index, bool isShopLotB)
        {
            DecoLibrary decoLibrary = EplRuntimeData.Assets.DecoLibrary;
            // Walls use their own offset and list, so an index valid for floors is not assumed
            // valid here.
            int? textureDataIndex = index - decoLibrary.firstInsertedWallTexture;
            if (textureDataIndex == null ||
                textureDataIndex < 0 ||
                textureDataIndex >= decoLibrary.DecoWallTextureData.Count)
            {
                return true;
            }

            ShopCustomizationManager instance = CSingleton<ShopCustomizationManager>.Instance;

            ApplyModTextures(isShopLotB ? instance.m_WallMatB : instance.m_WallMat, decoLibrary.DecoWallTextureData[textureDataIndex.Value]);
            // The modded texture is shown on the no-bar wall variant, so the with-bar object is
            // hidden for the same lot.
            if (isShopLotB)
            {
                instance.m_ShopWall_WithBarB.SetActive(false);
                instance.m_ShopWall_NoBarB.SetActive(true);
            }
            else
            {
                instance.m_ShopWall_WithBar.SetActive(false);
                instance.m_ShopWall_NoBar.SetActive(true);
            }

            // The bar visibility is also turned off through the room unlock manager for the
            // matching lot.
            CSingleton<UnlockRoomManager>.Instance.SetWallBarVisibility(false, isShopLotB);

            return false;
        }

        // Applies dynamic texture/colour overrides so modded decorations are not 100% White
        private static void ApplyModTextures(Material material, ModShopDecoData modShopDecoData)
        {
            // Property names follow Unity's Standard shader: albedo, metallic/gloss and normal
            // maps, then the gloss scale and tint from the wrapped ShopDecoData.
            material.SetTextureAsync("_MainTex", modShopDecoData.MainTexture);
            material.SetTextureAsync("_MetallicGlossMap", modShopDecoData.RoughnessMap);
            material.SetTextureAsync("_BumpMap", modShopDecoData.NormalMap);
            material.SetFloat("_GlossMapScale", modShopDecoData.ShopDecoData.smoothness);
            material.SetColor("_Color", modShopDecoData.ShopDecoData.color);
        }
    }
}
