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
    Ceiling = 1 << 2
}
