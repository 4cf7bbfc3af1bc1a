using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// A mod furniture object: its shop icon, the game purchase data and the object data that spawns it.
/// </summary>
internal class ModFurniturePurchaseData
{
    internal StreamingAsset<Sprite> Icon { get; set; }
    internal FurniturePurchaseData BaseFurniturePurchaseData { get; set; }
    internal ObjectData BaseObjectData { get; set; }
}
