/*
 * Turns a bundle's valid prefab entries into runtime furniture and decoration data. Process sends
 * an entry to ProcessFurniture when it asks for a furniture shop item, and to ProcessDeco when any
 * deco flag is set, so one entry can take both paths. Furniture and deco objects need the named
 * GameObject from the bundle's assets; their video players are pointed at files beside the bundle,
 * and the prefab is scanned for script hooks. Results are recorded on the BundleInfo and stored in
 * the shared runtime libraries. Deco results are also paired with empty save data registered under
 * the bundle's id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static BundleAssetsPreloader;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Core.Models.SaveData;
using EnhancedPrefabLoader.Shared.Extensions;
using EnhancedPrefabLoader.Shared.Models;
using UnityEngine;
using static EplRuntimeData;
using StreamingAsset = EnhancedPrefabLoader.API.Models.StreamingAsset<UnityEngine.Sprite>;
using StreamingAssetTexture = EnhancedPrefabLoader.API.Models.StreamingAsset<UnityEngine.Texture>;

namespace EnhancedPrefabLoader.Core.LoadingPipeline.Processors;

internal class PrefabProcessor
{
    internal void Process(List<PrefabInfo> prefabs, BundleInfo bundleInfo, BundleAssets assets)
    {
        // Entries failing IsValid are skipped without any error or log.
        foreach (var prefab in prefabs.Where(p => p.IsValid))
        {
            if (prefab.AddItemToFurnitureShop)
            {
                ProcessFurniture(prefab, bundleInfo, assets);
            }

            if (prefab.IsDecoObject || prefab.IsDecoCeilingTexture || prefab.IsDecoWallTexture ||
                prefab.IsDecoFloorTexture)
            {
                ProcessDeco(prefab, bundleInfo, assets);
            }
        }
    }

    private void ProcessFurniture(PrefabInfo prefab, BundleInfo bundleInfo, BundleAssets assets)
    {
        var prefabObj = assets.GameObjects.GetOrDefault(prefab.PrefabName);
        // A missing prefab is added to the bundle's error list and logged, and nothing for this
        // entry is stored.
        if (prefabObj == null)
        {
            bundleInfo.errors.Add($"Prefab not found for {prefab.Name} in {bundleInfo.Name}");
            ModLogger.Error($"Prefab not found for {prefab.Name} in {bundleInfo.Name}");
            return;
        }

        // Enum.Parse throws for a name that is not a member of EObjectType. The exception leaves
        // Process, so later prefabs in the list are not handled in this call.
        var objectType = System.Enum.Parse<EObjectType>(prefab.ObjectType);
        var newFurnitureData = new ModFurniturePurchaseData
        {
            Icon = new StreamingAsset(bundleInfo.BundlePath, prefab.SpriteName),
            BaseFurniturePurchaseData = new FurniturePurchaseData
            {
                name = prefab.Name,
                description = prefab.Description,
                levelRequirement = prefab.LevelRequirement,
                price = prefab.Price,
                objectType = objectType
            },
            BaseObjectData = new ObjectData
            {
                name = prefab.Name,
                objectType = objectType,
                spawnPrefab = prefabObj.GetComponent<InteractableObject>(),
                decoBonus = prefab.DecoBonus
            }
        };

        ProcessVideoClips(prefabObj, prefab.VideoClips, prefab.Name, bundleInfo.BundlePath);

        EplRuntimeData.Services.ScriptHookService.ScanPrefab(prefabObj, bundleInfo);

        bundleInfo.furnitureTypes.Add(objectType);
        // Indexer assignment means a later prefab with the same object type replaces this entry in
        // the library.
        EplRuntimeData.Assets.FurnitureLibrary.FurnitureData[objectType] = newFurnitureData;
    }

    private void ProcessDeco(PrefabInfo prefab, BundleInfo bundleInfo, BundleAssets assets)
    {
        // Deco objects need a GameObject; wall, floor and ceiling textures are built from
        // streaming textures only.
        if (prefab.IsDecoObject)
        {
            var prefabObj = assets.GameObjects.GetOrDefault(prefab.PrefabName);
            if (prefabObj == null)
            {
                bundleInfo.errors.Add($"Prefab not found for {prefab.Name} in {bundleInfo.Name}");
                ModLogger.Error($"Prefab not found for {prefab.Name} in {bundleInfo.Name}");
                return;
            }

            var data = new ModDecoData
            {
                Icon = new StreamingAsset(bundleInfo.BundlePath, prefab.SpriteName),
                BaseDecoData = new DecoData
                {
                    name = prefab.Name,
                    decoType = System.Enum.Parse<EDecoType>(prefab.DecoType),
                    spawnPrefab = prefabObj.GetComponent<InteractableObject>()
                },
                BasePurchaseData = new DecoPurchaseData
                {
                    name = prefab.Name,
                    mainNameText = prefab.Name,
                    levelRequirement = prefab.LevelRequirement,
                    price = prefab.Price
                }
            };

            ProcessVideoClips(prefabObj, prefab.VideoClips, prefab.Name, bundleInfo.BundlePath);

            EplRuntimeData.Services.ScriptHookService.ScanPrefab(prefabObj, bundleInfo);

            // An unknown DecoObject name throws here, after the prefab has already been scanned
            // but before anything is recorded on the bundle or in the library.
            var decoObject = System.Enum.Parse<EDecoObject>(prefab.DecoObject);
            bundleInfo.decoObjects.Add(decoObject);
            EplRuntimeData.Assets.DecoLibrary.DecoObjectData[decoObject] = data;

            // Registering empty save data here lets the deco count handler read and write counts
            // for this object; without it, those writes are dropped with an error.
            EplRuntimeData.Services.SaveDataManager.RegisterSaveData<EDecoObject, DecoSaveData>(bundleInfo.BundleId, decoObject,
                new DecoSaveData());
        }
        else
        {
            // Roughness and normal maps are optional: blank names give null instead of a streaming
            // texture.
            var data = new ModShopDecoData
            {
                Icon = new StreamingAsset(bundleInfo.BundlePath, prefab.SpriteName),
                MainTexture = new StreamingAssetTexture(bundleInfo.BundlePath, prefab.Texture),
                RoughnessMap = string.IsNullOrWhiteSpace(prefab.RoughnessMap)
                    ? null
                    : new StreamingAssetTexture(bundleInfo.BundlePath, prefab.RoughnessMap),
                NormalMap = string.IsNullOrWhiteSpace(prefab.NormalMap)
                    ? null
                    : new StreamingAssetTexture(bundleInfo.BundlePath, prefab.NormalMap),
                ShopDecoData = new ShopDecoData
                {
                    name = prefab.Name,
                    mainNameText = prefab.Name,
                    price = prefab.Price,
                    color = prefab.Color.ToUnityColor(),
                    smoothness = prefab.Smoothness
                }
            };

            // The three flags are checked separately, so one entry can add the same data object to
            // several texture lists. Each list gets its own save data, registered under the
            // surface name and the prefab name.
            if (prefab.IsDecoWallTexture)
            {
                bundleInfo.wallTextures.Add(prefab.Name);
                EplRuntimeData.Assets.DecoLibrary.DecoWallTextureData.Add(data);

                EplRuntimeData.Services.SaveDataManager.RegisterSaveData<DecoSaveData>(
                    bundleInfo.BundleId, DecoFlags.Wall.ToString(), prefab.Name, new DecoSaveData());
            }

            if (prefab.IsDecoFloorTexture)
            {
                bundleInfo.floorTextures.Add(prefab.Name);
                EplRuntimeData.Assets.DecoLibrary.DecoFloorTextureData.Add(data);

                EplRuntimeData.Services.SaveDataManager.RegisterSaveData<DecoSaveData>(
                    bundleInfo.BundleId, DecoFlags.Floor.ToString(), prefab.Name, new DecoSaveData());
            }

            if (prefab.IsDecoCeilingTexture)
            {
                bundleInfo.ceilingTextures.Add(prefab.Name);
                EplRuntimeData.Assets.DecoLibrary.DecoCeilingTextureData.Add(data);

                EplRuntimeData.Services.SaveDataManager.RegisterSaveData<DecoSaveData>(
                    bundleInfo.BundleId, DecoFlags.Ceiling.ToString(), prefab.Name, new DecoSaveData());
            }
        }
    }

    private void ProcessVideoClips(GameObject gameObject, List<VideoClipInfo> videoClips, string name,
        string bundlePath)
    {
        foreach (var videoClip in videoClips)
        {
            // Searches inactive children too, and takes the first player whose name matches.
            var videoPlayer = gameObject
                .GetComponentsInChildren<UnityEngine.Video.VideoPlayer>(true)
                .FirstOrDefault(v => v.name == videoClip.VideoPlayerName);

            if (videoPlayer == null)
            {
                // A missing player only logs a warning; the other clips are still applied.
                ModLogger.Warning($"Video player {videoClip.VideoPlayerName} not found on prefab {name}");
                continue;
            }

            // Setting the source to Url makes the player use the url set next instead of any
            // assigned clip.
            videoPlayer.source = UnityEngine.Video.VideoSource.Url;
            videoPlayer.url = "file:///" + Path.Combine(Path.GetDirectoryName(bundlePath), videoClip.Name)
                .Replace("\\", "/");
        }
    }
}
