using EnhancedPrefabLoader.API.Models;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedPrefabLoader.API.Assets;

/// <summary>
/// Decoration objects registered by bundles.
/// </summary>
public interface IDecoLibrary
{
    /// <summary>
    /// The decoration's shop icon, or null when it is not registered.
    /// </summary>
    StreamingAsset<Sprite> GetIcon(EDecoObject decoObject);

    /// <summary>
    /// A snapshot of every registered decoration's icon.
    /// </summary>
    IReadOnlyDictionary<EDecoObject, StreamingAsset<Sprite>> GetIcons();

    /// <summary>
    /// The prefab spawned for the decoration, or null when it is not registered.
    /// </summary>
    InteractableObject GetPrefab(EDecoObject decoObject);

    /// <summary>
    /// A snapshot of every registered decoration's prefab.
    /// </summary>
    IReadOnlyDictionary<EDecoObject, InteractableObject> GetPrefabs();

    /// <summary>
    /// The shop level needed to buy the decoration.
    /// </summary>
    /// <exception cref="System.ArgumentException">Thrown when the decoration is not registered.</exception>
    int GetLevelRequirement(EDecoObject decoObject);
}
