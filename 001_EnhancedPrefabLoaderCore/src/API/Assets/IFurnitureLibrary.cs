using EnhancedPrefabLoader.API.Models;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedPrefabLoader.API.Assets;

/// <summary>
/// Furniture objects registered by bundles.
/// </summary>
public interface IFurnitureLibrary
{
    /// <summary>
    /// The furniture's shop icon, or null when it is not registered.
    /// </summary>
    StreamingAsset<Sprite> GetIcon(EObjectType objectType);

    /// <summary>
    /// A snapshot of every registered furniture object's icon.
    /// </summary>
    IReadOnlyDictionary<EObjectType, StreamingAsset<Sprite>> GetIcons();

    /// <summary>
    /// The prefab spawned for the furniture, or null when it is not registered.
    /// </summary>
    InteractableObject GetPrefab(EObjectType objectType);

    /// <summary>
    /// A snapshot of every registered furniture object's prefab.
    /// </summary>
    IReadOnlyDictionary<EObjectType, InteractableObject> GetPrefabs();

    /// <summary>
    /// The shop level needed to buy the furniture.
    /// </summary>
    /// <exception cref="System.ArgumentException">Thrown when the object is not registered.</exception>
    int GetLevelRequirement(EObjectType objectType);
}
