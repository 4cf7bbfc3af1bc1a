/*
 * Holds registered furniture purchase data keyed by EObjectType and answers icon, prefab and level
 * requirement lookups.
 */
using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Assets
{
    internal class FurnitureLibrary : IFurnitureLibrary
    {
        /// <summary>
        /// The single source for every lookup here.
        /// </summary>
        internal Dictionary<EObjectType, ModFurniturePurchaseData> FurnitureData { get; set; } = [];

        public StreamingAsset<Sprite> GetIcon(EObjectType objectType) => FurnitureData.TryGetValue(objectType, out var furnitureData) ? furnitureData.Icon : null;

        /// <summary>
        /// Builds a new dictionary on each call.
        /// </summary>
        public IReadOnlyDictionary<EObjectType, StreamingAsset<Sprite>> GetIcons() => FurnitureData.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Icon);

        /// <summary>
        /// Returns null for an unregistered type, and otherwise the spawn prefab from
        /// BaseObjectData.
        /// </summary>
        public InteractableObject GetPrefab(EObjectType objectType) => FurnitureData.TryGetValue(objectType, out var furnitureData) ? furnitureData.BaseObjectData.spawnPrefab : null;

        public IReadOnlyDictionary<EObjectType, InteractableObject> GetPrefabs() => FurnitureData.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.BaseObjectData.spawnPrefab);

        /// <summary>
        /// Throws ArgumentException for an unregistered type instead of returning a default level.
        /// </summary>
        public int GetLevelRequirement(EObjectType objectType) => FurnitureData.TryGetValue(objectType, out var furnitureData)
                                                                      ? furnitureData.BaseFurniturePurchaseData.levelRequirement
                                                                      : throw new ArgumentException($"{objectType} is not a registered furniture object.");
    }
}
