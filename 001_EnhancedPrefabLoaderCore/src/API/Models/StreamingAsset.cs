using EnhancedPrefabLoader.Core;
using System;
using System.Collections;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// An asset named in a bundle. Creating one loads nothing: the first request loads the asset
/// through the loader's bundle manager, and the loaded asset is then kept and shared by every
/// later request.
/// </summary>
/// <typeparam name="T">The asset's type, e.g. Sprite or Texture.</typeparam>
public class StreamingAsset<T> where T : UnityEngine.Object
{
    private readonly string bundlePath;
    private readonly string assetName;
    private T asset;
    /// <summary>
    /// Non-null while a load runs; requests made meanwhile wait here for that one load.
    /// </summary>
    private List<Action<T>> pendingCallbacks;

    /// <summary>
    /// Names the asset without loading it.
    /// </summary>
    /// <param name="bundlePath">The path of the bundle file that holds the asset.</param>
    /// <param name="assetName">The asset's name in the bundle; an empty name never loads.</param>
    public StreamingAsset(string bundlePath, string assetName)
    {
        this.bundlePath = bundlePath;
        this.assetName = assetName;
    }

    /// <summary>
    /// Calls back on Unity's main thread with the asset, or with null when it cannot be loaded.
    /// Once loaded, the callback runs at once, before this method returns.
    /// </summary>
    /// <param name="callback">Receives the asset, or null.</param>
    public void GetAsync(Action<T> callback)
    {
        if (asset)
        {
            callback?.Invoke(asset);
            return;
        }

        if (string.IsNullOrEmpty(assetName))
        {
            callback?.Invoke(null);
            return;
        }

        if (pendingCallbacks != null)
        {
            pendingCallbacks.Add(callback);
            return;
        }

        BundleManager.BundleHandle handle;
        try
        {
            handle = EplRuntimeData.Services.BundleManager.GetOrOpen(bundlePath);
        }
        catch (Exception e)
        {
            ModLogger.Error($"Could not open bundle '{bundlePath}' for asset '{assetName}': {e.Message}");
            callback?.Invoke(null);
            return;
        }

        pendingCallbacks = [callback];
        StreamingAssetRunner.Run(Load(handle));
    }

    private IEnumerator Load(BundleManager.BundleHandle handle)
    {
        // An already open bundle is reused; one still opening is waited for.
        yield return handle.WaitForLoadAsync();

        T loaded = null;
        var request = handle.LoadAssetAsync(assetName, typeof(T));
        if (request != null)
        {
            yield return request;
            loaded = request.asset as T;
        }

        // A failure is not kept, so a later request tries again.
        if (!loaded)
        {
            ModLogger.Warning($"Asset '{assetName}' of type {typeof(T).Name} could not be loaded from bundle '{bundlePath}'.");
        }

        asset = loaded;
        var callbacks = pendingCallbacks;
        pendingCallbacks = null;
        foreach (var callback in callbacks)
        {
            // One failing callback must not keep the others from their asset.
            try
            {
                callback?.Invoke(loaded);
            }
            catch (Exception e)
            {
                ModLogger.Error($"A callback for asset '{assetName}' threw: {e}");
            }
        }
    }
}
