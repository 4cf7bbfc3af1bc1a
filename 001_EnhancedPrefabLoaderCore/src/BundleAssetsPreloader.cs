using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.Core;
using EnhancedPrefabLoader.Shared.Models;
using UnityEngine;

/// <summary>
/// Loads, from an open bundle, the game objects, meshes and materials that the valid entries of a
/// descriptor name, so the processing stages can look them up by name without waiting.
/// </summary>
internal static class BundleAssetsPreloader
{
    /// <summary>
    /// Loaded assets keyed by asset name. A name the bundle does not hold is absent.
    /// </summary>
    internal class BundleAssets
    {
        internal Dictionary<string, GameObject> GameObjects { get; } = new();
        internal Dictionary<string, Mesh> Meshes { get; } = new();
        internal Dictionary<string, Material> Materials { get; } = new();
    }

    /// <summary>
    /// Yield it from a coroutine; Result is complete once it has run to its end.
    /// </summary>
    internal sealed class BundleAssetsRequest : IEnumerator
    {
        private readonly IEnumerator loading;

        internal BundleAssetsRequest(IEnumerator loading, BundleAssets result)
        {
            this.loading = loading;
            Result = result;
        }

        internal BundleAssets Result { get; }

        public object Current => loading.Current;

        public bool MoveNext() => loading.MoveNext();

        public void Reset() => loading.Reset();
    }

    /// <summary>
    /// The handle must have finished loading. Only entries still valid are looked at, since the
    /// processors skip the others.
    /// </summary>
    internal static BundleAssetsRequest LoadFromAsync(BundleDescriptor descriptor, BundleManager.BundleHandle bundleHandle)
    {
        var assets = new BundleAssets();

        // Only furniture and deco objects are spawned from a prefab; textures need none.
        var gameObjectNames = descriptor.Prefabs
            .Where(p => p.IsValid && (p.AddItemToFurnitureShop || p.IsDecoObject))
            .Select(p => p.PrefabName);

        // MeshSecondary is looked up as well as Mesh. Items using a base game mesh load none.
        var meshNames = descriptor.Items
            .Where(i => i.IsValid && !i.UsesBaseGameMesh)
            .SelectMany(i => new[] { i.Mesh, i.MeshSecondary });

        var materialNames = descriptor.Items
            .Where(i => i.IsValid)
            .SelectMany(i => new[] { i.Material, i.MaterialSecondary }.Concat(i.MaterialList))
            .Concat(descriptor.CardExpansions.Where(c => c.IsValid).SelectMany(c => c.PlayCardMaterials));

        return new BundleAssetsRequest(LoadAll(bundleHandle, assets, gameObjectNames, meshNames, materialNames), assets);
    }

    private static IEnumerator LoadAll(BundleManager.BundleHandle bundleHandle, BundleAssets assets,
        IEnumerable<string> gameObjectNames, IEnumerable<string> meshNames, IEnumerable<string> materialNames)
    {
        yield return LoadInto(bundleHandle, gameObjectNames, assets.GameObjects);
        yield return LoadInto(bundleHandle, meshNames, assets.Meshes);
        yield return LoadInto(bundleHandle, materialNames, assets.Materials);
    }

    private static IEnumerator LoadInto<T>(BundleManager.BundleHandle bundleHandle, IEnumerable<string> names,
        Dictionary<string, T> target) where T : Object
    {
        // All requests of one kind are started before waiting, so the bundle loads them together.
        // Blank and repeated names are requested once at most.
        var requests = names
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct()
            .Select(name => (name, request: bundleHandle.LoadAssetAsync<T>(name)))
            .Where(pair => pair.request != null)
            .ToList();

        foreach (var (name, request) in requests)
        {
            yield return request;

            if (request.asset is T asset)
            {
                target[name] = asset;
            }
        }
    }
}
