/*
 * One prefab entry of a bundle descriptor, covering the furniture shop listing, video clips and
 * deco settings. BundleDescriptor selects Furniture by AddItemToFurnitureShop and Deco by any of
 * the four IsDeco flags.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Shared.Models
{
    public class PrefabInfo
    {
        public string Name { get; set; } = string.Empty;
        public string PrefabName { get; set; } = string.Empty;
        public string SpriteName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public float Price { get; set; } = 0;
        public int LevelRequirement { get; set; } = 0;
        public bool LevelRequirementSuppliedByApi { get; set; } = false;
        public bool AddItemToFurnitureShop { get; set; } = false;
        /// <summary>
        /// Unlike the other strings, ObjectType has no initializer, so it stays null when the JSON
        /// omits it.
        /// </summary>
        public string ObjectType { get; set; }
        public List<VideoClipInfo> VideoClips { get; set; } = new();
        public string DecoObject { get; set; } = string.Empty;
        public string DecoType { get; set; } = string.Empty;
        /// <summary>
        /// DecoBonus, Smoothness, the IsDeco flags and Color have no initializers, so they default
        /// to zero or false.
        /// </summary>
        public float DecoBonus { get; set; }
        public bool IsDecoWallTexture { get; set; }
        public bool IsDecoFloorTexture { get; set; }
        public bool IsDecoCeilingTexture { get; set; }
        public bool IsDecoObject { get; set; }
        public string Texture { get; set; } = string.Empty;
        public string RoughnessMap { get; set; } = string.Empty;
        public string NormalMap { get; set; } = string.Empty;
        public float Smoothness { get; set; }
        public ColorData Color { get; set; }
        public bool IsValid { get; set; } = true;
    }
}
