/*
 * Runs as a coroutine that turns one bundle descriptor into registered runtime content. It first
 * loads the listed assemblies from the bundle's folder, then opens the bundle through
 * EplRuntimeData's bundle manager and waits for it. If the open fails, the bundle is marked
 * invalid and processing ends. Otherwise it preloads the bundle's assets and runs card expansion,
 * prefab, shop and item processing, in that order. Problems are collected as strings in
 * bundleInfo.errors, and each stage is wrapped so that a failing stage does not stop the stages
 * after it.
 */
using CollectionWeaver.Core;
using CollectionWeaver.Core.Bindings;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.LoadingPipeline.Processors;
using EnhancedPrefabLoader.Core.Models;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using EnhancedPrefabLoader.Shared.Models;
using I2.Loc;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace EnhancedPrefabLoader.Core.LoadingPipeline
{
    internal class ProcessingService
    {
        private readonly CardExpansionProcessor cardExpansionProcessor = new CardExpansionProcessor();
        private readonly ItemProcessor itemProcessor = new ItemProcessor();
        private readonly PrefabProcessor prefabProcessor = new PrefabProcessor();

        /// <summary>
        /// Assemblies load before the bundle opens. A failed assembly load is only recorded, so
        /// processing continues and IsValid is left unchanged.
        /// </summary>
        internal IEnumerator ProcessAsync(BundleDescriptor descriptor, BundleInfo bundleInfo)
        {
            ProcessAssemblies(descriptor.Assemblies, bundleInfo);
            var bundleHandle = EplRuntimeData.Services.BundleManager.GetOrOpen(bundleInfo.BundlePath);
            yield return bundleHandle.WaitForLoadAsync();
            if (bundleHandle.HasError)
            {
                bundleInfo.errors.Add($"Bundle failed to open {bundleInfo.BundlePath}");
                ModLogger.Error($"Bundle failed to open {bundleInfo.BundlePath}");
                
                bundleInfo.IsValid = false;
                yield break;
            }

            var assetRequest = BundleAssetsPreloader.LoadFromAsync(descriptor, bundleHandle);
            yield return assetRequest;

            var assets = assetRequest.Result;

            // The stage name given here begins any error text that RunStage records for this
            // stage.
            RunStage("CardExpansions Processing", () => cardExpansionProcessor.Process(descriptor.CardExpansions, bundleInfo, assets), bundleInfo);
            RunStage("Prefabs Processing", () => prefabProcessor.Process(descriptor.Prefabs, bundleInfo, assets), bundleInfo);
            RunStage("Shops Processing", () => ProcessShops(descriptor.CustomShops, bundleInfo, assets), bundleInfo);
            RunStage("Items Processing", () => itemProcessor.Process(descriptor.Items, bundleInfo, assets), bundleInfo);
        }

        /// <summary>
        /// Catches any exception from the stage and adds its type and message to bundleInfo.errors.
        /// It also logs them with the bundle name and stack trace, but does not set IsValid to
        /// false.
        /// </summary>
        private static void RunStage(string stageName, Action stage, BundleInfo bundleInfo)
        {
            try
            {
                stage();
            }
            catch (Exception ex)
            {
                bundleInfo.errors.Add($"{stageName} stage failed: {ex.GetType().Name}: {ex.Message}");
                ModLogger.Error($"[{bundleInfo.Name}] {stageName} stage failed: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Each name is resolved against the bundle's directory; for example, BundlePath
        /// Mods/Foo/foo.bundle with name Foo.dll gives Mods/Foo/Foo.dll. A missing file or a load
        /// exception is recorded and the loop moves on to the next name. Loaded assemblies are
        /// added to EplRuntimeData.Assemblies.
        /// </summary>
        private void ProcessAssemblies(List<string> assemblies, BundleInfo bundleInfo)
        {
            foreach (var assemblyName in assemblies)
            {
                var dir = Path.GetDirectoryName(bundleInfo.BundlePath);
                var path = Path.Combine(dir, assemblyName);
                if (File.Exists(path))
                {
                    try
                    {
                        var assembly = Assembly.LoadFrom(path);
                        EplRuntimeData.Assemblies.Add(assembly);
                    }
                    catch (Exception e)
                    {
                        bundleInfo.errors.Add($"Failed to load {path}" + ": " + e.Message);
                        ModLogger.Error($"Failed to load {path}" + ": " + e.Message);
                    }
                }
                else
                {
                    bundleInfo.errors.Add($"{assemblyName} not found in directory {dir}");
                    ModLogger.Error($"{assemblyName} not found in directory {dir}");
                }
            }
        }
        
        /// <summary>
        /// Only entries whose IsValid is true are registered. Entries are keyed by PhoneAppId, so a
        /// later entry with the same id, from this bundle or another, replaces the earlier one.
        /// </summary>
        private void ProcessShops(List<CustomShopInfo> customShops, BundleInfo bundleInfo, BundleAssetsPreloader.BundleAssets assets)
        {
            foreach (var entry in customShops.Where(s => s.IsValid))
            {
                EplRuntimeData.Assets.ShopLibrary.CustomShops[entry.PhoneAppId] = new CustomShopData
                {
                    PhoneAppId = entry.PhoneAppId,
                    AppDisplayName = entry.AppDisplayName,
                    AppIcon = entry.AppIcon,
                    AppInnerBGImage = entry.AppInnerBGImage,
                    AppOuterBGImage = entry.AppOuterBGImage,
                    SiteLogo = string.IsNullOrWhiteSpace(entry.SiteLogo) ? null : new StreamingAsset<Sprite>(bundleInfo.BundlePath, entry.SiteLogo),
                    SiteHeader = string.IsNullOrWhiteSpace(entry.SiteHeader) ? null : new StreamingAsset<Sprite>(bundleInfo.BundlePath, entry.SiteHeader),
                    SiteBackground = string.IsNullOrWhiteSpace(entry.SiteBackground) ? null : new StreamingAsset<Sprite>(bundleInfo.BundlePath, entry.SiteBackground)
                };
            }
        }
    }
}
