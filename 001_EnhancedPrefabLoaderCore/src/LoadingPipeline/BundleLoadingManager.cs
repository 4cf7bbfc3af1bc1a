using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Shared.Helpers;
using EnhancedPrefabLoader.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EnhancedPrefabLoader.Core.LoadingPipeline;

/// <summary>
/// Loads every bundle descriptor under the plugins folder, one bundle at a time: sanitize,
/// validate, process, then register. It owns the three pipeline services, so one validator sees
/// every bundle of the load.
/// </summary>
internal class BundleLoadingManager
{
    private readonly SanitizerService sanitizerService = new();
    private readonly ValidationService validationService = new();
    private readonly ProcessingService processingService = new();

    /// <summary>
    /// Set once the load has ended, whether it succeeded or failed; the loading screen waits on it.
    /// </summary>
    internal bool isLoadingComplete { get; private set; }

    /// <summary>
    /// The share of descriptors handled so far, from 0 to 1.
    /// </summary>
    internal float LoadingProgress { get; private set; }

    internal IEnumerator LoadBundlesAsync(string basePath)
    {
        // Content is added to lists, so a second load would add every bundle's content again.
        if (EplRuntimeData.IsBundleLoadingComplete)
        {
            LoadingProgress = 1f;
            isLoadingComplete = true;
            yield break;
        }

        var descriptorPaths = FindDescriptors(basePath);
        for (int i = 0; i < descriptorPaths.Count; i++)
        {
            var descriptorPath = descriptorPaths[i];
            var descriptor = ReadDescriptor(descriptorPath);
            if (descriptor != null)
            {
                var bundleInfo = new BundleInfo
                {
                    BundleId = descriptor.BundleId,
                    Name = descriptor.Name,
                    // The bundle file sits beside its descriptor: shelves.json describes shelves.
                    BundlePath = Path.Combine(Path.GetDirectoryName(descriptorPath) ?? string.Empty,
                        Path.GetFileNameWithoutExtension(descriptorPath)),
                    IsValid = true
                };

                Prepare(descriptor, bundleInfo);
                if (bundleInfo.IsValid)
                {
                    yield return RunGuarded(processingService.ProcessAsync(descriptor, bundleInfo), bundleInfo);
                    bundleInfo.IsLoaded = bundleInfo.IsValid;
                }

                // Invalid bundles are registered too, so the settings tab can list them and their
                // errors.
                Register(bundleInfo);
            }

            LoadingProgress = (float)(i + 1) / descriptorPaths.Count;
        }

        // Shop inventories take the loaded content once InventoryBase wakes in the game scene,
        // after the processors' own InventoryBase handlers.
        EplRuntimeData.Events.OnInventoryBaseAwake += EplRuntimeData.Services.ShopInventoryManager.PopulateAllShopInventories;

        try
        {
            EplRuntimeData.Events.FireOnBundleLoadingComplete();
        }
        catch (Exception ex)
        {
            ModLogger.Error($"A bundle loading complete handler threw: {ex}");
        }
        finally
        {
            LoadingProgress = 1f;
            isLoadingComplete = true;
        }
    }

    /// <summary>
    /// A missing plugins folder gives no descriptors. A descriptor found through two nested
    /// bundle folders is loaded once.
    /// </summary>
    private static List<string> FindDescriptors(string basePath)
    {
        try
        {
            return FileHelper.GetAllBundleDescriptorsIn(basePath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (Exception ex)
        {
            ModLogger.Error($"Failed to find bundle descriptors in {basePath}: {ex.Message}");
            return [];
        }
    }

    private static BundleDescriptor? ReadDescriptor(string path)
    {
        try
        {
            var descriptor = JsonConvert.DeserializeObject<BundleDescriptor>(File.ReadAllText(path));
            if (descriptor == null)
            {
                ModLogger.Error($"Failed to load bundle descriptor from {path}: the file is empty");
            }

            return descriptor;
        }
        catch (Exception ex)
        {
            // A bad descriptor is skipped so that the others still load.
            ModLogger.Error($"Failed to load bundle descriptor from {path}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Sanitizing comes first: it fills a missing name and id and normalises the values the
    /// validators compare.
    /// </summary>
    private void Prepare(BundleDescriptor descriptor, BundleInfo bundleInfo)
    {
        try
        {
            sanitizerService.Sanitize(descriptor, bundleInfo);
            validationService.Validate(descriptor, bundleInfo);
        }
        catch (Exception ex)
        {
            Fail(bundleInfo, "Preparing", ex);
        }
    }

    private static void Register(BundleInfo bundleInfo)
    {
        try
        {
            EplRuntimeData.Assets.BundleRegistry.RegisterBundle(bundleInfo);
            if (bundleInfo.IsLoaded)
            {
                ModLogger.Info($"Loaded bundle {bundleInfo.Name} ({bundleInfo.BundleId}): {bundleInfo.itemTypes.Count} items, " +
                    $"{bundleInfo.furnitureTypes.Count} furniture, {bundleInfo.decoObjects.Count} deco objects, " +
                    $"{bundleInfo.expansionTypes.Count} card expansions, {bundleInfo.wallTextures.Count} wall, " +
                    $"{bundleInfo.floorTextures.Count} floor and {bundleInfo.ceilingTextures.Count} ceiling textures, " +
                    $"{bundleInfo.errors.Count} errors, {bundleInfo.warnings.Count} warnings");
            }
        }
        catch (Exception ex)
        {
            ModLogger.Error($"[{bundleInfo.Name}] Registering the bundle failed: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
        }
    }

    /// <summary>
    /// Runs a coroutine and every coroutine it yields, catching what any of them throws, so one
    /// broken bundle fails alone and the load still ends. Anything else yielded (requests, null)
    /// is handed to Unity to wait on.
    /// </summary>
    private static IEnumerator RunGuarded(IEnumerator routine, BundleInfo bundleInfo)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            var current = stack.Peek();
            bool hasNext;
            try
            {
                hasNext = current.MoveNext();
            }
            catch (Exception ex)
            {
                Fail(bundleInfo, "Processing", ex);
                yield break;
            }

            if (!hasNext)
            {
                stack.Pop();
            }
            else if (current.Current is IEnumerator nested)
            {
                stack.Push(nested);
            }
            else
            {
                yield return current.Current;
            }
        }
    }

    private static void Fail(BundleInfo bundleInfo, string step, Exception ex)
    {
        bundleInfo.errors.Add($"{step} failed: {ex.GetType().Name}: {ex.Message}");
        ModLogger.Error($"[{bundleInfo.Name}] {step} failed: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
        bundleInfo.IsValid = false;
    }
}
