/*
 * Describes one furniture or deco entry from a JSON descriptor: shop name, prefab, price, level
 * requirement, description and video clips, plus the deco flags, bonus, texture maps and
 * smoothness used for wall, floor, ceiling or object decorations.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Shared.Models;

public class PrefabInfo
{
    public string Name { get; set; } = string.Empty;
    public string PrefabName { get; set; } = string.Empty;
    public float Price { get; set; }
    public string SpriteName { get; set; } = string.Empty;
    public int LevelRequirement { get; set; }
    public bool LevelRequirementSuppliedByApi { get; set; }
    public bool AddItemToFurnitureShop { get; set; }
    public string Description { get; set; } = string.Empty;
    public List<VideoClipInfo> VideoClips { get; set; } = new();
    public string DecoObject { get; set; } = string.Empty;
    /// <summary>
    /// Unlike the other strings, ObjectType has no default, and Color below is a nullable
    /// ColorData. A value left out of the JSON stays null, so check for null before use.
    /// </summary>
    public string? ObjectType { get; set; }
    public string DecoType { get; set; } = string.Empty;
    public float DecoBonus { get; set; }
    public bool IsDecoWallTexture { get; set; }
    public bool IsDecoFloorTexture { get; set; }
    public bool IsDecoCeilingTexture { get; set; }
    public bool IsDecoObject { get; set; }
    public string Texture { get; set; } = string.Empty;
    public string RoughnessMap { get; set; } = string.Empty;
    public string NormalMap { get; set; } = string.Empty;
    public float Smoothness { get; set; }
    public ColorData? Color { get; set; }
    public bool IsValid { get; set; } = true;
}
