using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace EnhancedPrefabLoader.Core;

/// <summary>
/// Loads and owns Unity AssetBundles. Assets are resolved per bundle, so identical asset names
/// from different JSON descriptors never collide in a global cache.
/// </summary>
internal class BundleManager
{
    /// <summary>
    /// Keyed by the exact path string, so two spellings of one file get separate handles.
    /// </summary>
    private readonly Dictionary<string, BundleHandle> bundleHandles = new();

    /// <summary>
    /// The returned handle may still be loading. Callers must run WaitForLoadAsync to completion
    /// before requesting assets.
    /// </summary>
    internal BundleHandle GetOrOpen(string bundlePath)
    {
        if (bundleHandles.TryGetValue(bundlePath, out var handle))
        {
            if (!handle.HasError) return handle;
            // A failed load must not poison every later request for that descriptor.
            bundleHandles.Remove(bundlePath);
        }

        handle = BundleHandle.Create(bundlePath);
        bundleHandles[bundlePath] = handle;
        return handle;
    }

    internal class BundleHandle
    {
        private AssetBundle? assetBundle;
        private AssetBundleCreateRequest? loadRequest;
        private bool isLoading;

        public bool HasError { get; private set; }
        public bool IsLoaded { get; private set; }

        public static BundleHandle Create(string bundlePath)
        {
            var bundleName = Path.GetFileNameWithoutExtension(bundlePath);
            // Matched only by file name without extension, so any resident bundle with that name
            // is reused in place of this file.
            var preloaded = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == bundleName);

            if (preloaded is not null)
            {
                // Already resident (e.g. loaded by the host application). Reusing it avoids a second
                // LoadFromFile call, which would fail.
                ModLogger.Debug($"Bundle '{bundleName}' already loaded externally, reusing.");
                return new BundleHandle { assetBundle = preloaded, IsLoaded = true };
            }

            // Only starts the load. IsLoaded stays false until WaitForLoadAsync observes the
            // result.
            return new BundleHandle { loadRequest = AssetBundle.LoadFromFileAsync(bundlePath) };
        }

        internal IEnumerator WaitForLoadAsync()
        {
            // Also covers the preloaded case, which never has a request to wait on.
            if (IsLoaded) yield break;

            if (!isLoading)
            {
                isLoading = true;
                // loadRequest is cleared after the first wait, so later calls on a failed handle
                // do nothing and HasError stays set.
                if (loadRequest != null)
                {
                    yield return loadRequest;
                    assetBundle = loadRequest.assetBundle;
                    loadRequest = null;
                    IsLoaded = assetBundle is not null;
                    HasError = assetBundle is null;
                }
                isLoading = false;
            }
            else
            {
                // Another coroutine is already loading this bundle - wait for it rather than
                // issuing a second LoadFromFileAsync, which Unity can reject.
                while (isLoading)
                {
                    // Logged once per frame while the other coroutine is still loading.
                    ModLogger.Debug("Waiting for another coroutine to finish loading bundle.");
                    yield return null;
                }
            }
        }

        internal AssetBundleRequest? LoadAssetAsync<T>(string assetName) where T : UnityEngine.Object
        {
            // Returns null for an empty name or an unloaded bundle. Callers must check for null
            // before yielding.
            return string.IsNullOrEmpty(assetName) ? null : assetBundle?.LoadAssetAsync<T>(assetName);
        }

        internal AssetBundleRequest? LoadAssetAsync(string assetName, Type type)
        {
            return string.IsNullOrEmpty(assetName) ? null : assetBundle?.LoadAssetAsync(assetName, type);
        }

        internal AssetBundleRequest? LoadAllAsync<T>() where T : UnityEngine.Object
        {
            // Returns null while the bundle is unloaded or failed.
            return assetBundle?.LoadAllAssetsAsync<T>();
        }
    }
}
