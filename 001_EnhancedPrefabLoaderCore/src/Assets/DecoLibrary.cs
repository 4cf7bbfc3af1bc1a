/*
 * Holds registered decoration objects and the wall, floor and ceiling texture lists for the shop,
 * and answers icon, prefab and level lookups by EDecoObject. Single lookups return null for
 * unknown keys, except the level requirement, which throws.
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
    internal class DecoLibrary : IDecoLibrary
    {
        internal Dictionary<EDecoObject, ModDecoData> DecoObjectData { get; set; } = [];
        internal List<ModShopDecoData> DecoWallTextureData { get; set; } = [];
        internal List<ModShopDecoData> DecoFloorTextureData { get; set; } = [];
        internal List<ModShopDecoData> DecoCeilingTextureData { get; set; } = [];
        /// <summary>
        /// Nullable, so null means no index has been recorded for that texture kind yet.
        /// </summary>
        internal int? firstInsertedWallTexture;
        internal int? firstInsertedCeilingTexture;
        internal int? firstInsertedFloorTexture;

        public StreamingAsset<Sprite> GetIcon(EDecoObject decoObject) => DecoObjectData.TryGetValue(decoObject, out var decoData) ? decoData.Icon : null;

        /// <summary>
        /// Builds a new dictionary on each call, so callers get a snapshot.
        /// </summary>
        public IReadOnlyDictionary<EDecoObject, StreamingAsset<Sprite>> GetIcons() => DecoObjectData.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Icon);

        public InteractableObject GetPrefab(EDecoObject decoObject) => DecoObjectData.TryGetValue(decoObject, out var decoData) ? decoData.BaseDecoData.spawnPrefab : null;

        public IReadOnlyDictionary<EDecoObject, InteractableObject> GetPrefabs() => DecoObjectData.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.BaseDecoData.spawnPrefab);

        /// <summary>
        /// Throws ArgumentException for an unregistered object instead of returning a default
        /// level.
        /// </summary>
        public int GetLevelRequirement(EDecoObject decoObject) => DecoObjectData.TryGetValue(decoObject, out var decoData)
                                                                      ? decoData.BasePurchaseData.levelRequirement
                                                                      : throw new ArgumentException($"{decoObject} is not a registered decoration object.");
    }
}
