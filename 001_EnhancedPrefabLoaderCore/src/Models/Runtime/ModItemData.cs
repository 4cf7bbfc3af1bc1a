using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// A mod store item: its icon, loaded on demand, and the game item data handed out for its type.
/// </summary>
internal class ModItemData
{
    internal StreamingAsset<Sprite> Icon { get; set; }
    internal ItemData BaseItemData { get; set; }
}
