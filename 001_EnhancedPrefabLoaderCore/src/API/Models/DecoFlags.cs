using System;

namespace EnhancedPrefabLoader.API.Models;

/// <summary>
/// Categories of named shop-decoration assets (wall, floor and ceiling textures). A member's name
/// is the category string under which the registry and the save data key an asset.
/// </summary>
[Flags]
public enum DecoFlags
{
    /// <summary>Wall textures.</summary>
    Wall = 1 << 0,
    /// <summary>Floor textures.</summary>
    Floor = 1 << 1,
    /// <summary>Ceiling textures.</summary>
    Ceiling = 1 << 2,
    /// <summary>Floor textures, under the name the registry tracks them by.</summary>
    Ground = 1 << 3,
    /// <summary>Wall textures, under the name their save data is registered by.</summary>
    WallTexture = 1 << 4,
    /// <summary>Floor textures, under the name their save data is registered by.</summary>
    FloorTexture = 1 << 5,
    /// <summary>Ceiling textures, under the name their save data is registered by.</summary>
    CeilingTexture = 1 << 6,
    /// <summary>Wall textures, under the name purchase blocking looks them up by.</summary>
    WallType = 1 << 7,
    /// <summary>Floor textures, under the name purchase blocking looks them up by.</summary>
    FloorType = 1 << 8,
    /// <summary>Ceiling textures, under the name purchase blocking looks them up by.</summary>
    CeilingType = 1 << 9,
    /// <summary>A name the save-data purge collects texture keys under.</summary>
    Font = 1 << 10,
    /// <summary>A name the save-data purge collects texture keys under.</summary>
    Decoration = 1 << 11,
    /// <summary>Font and Decoration together; also a name the save-data purge collects texture keys under.</summary>
    Both = Font | Decoration
}
