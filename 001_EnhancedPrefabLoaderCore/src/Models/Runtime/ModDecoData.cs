using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// A mod decoration object. The deco and purchase data are replaced when the game writes to its
/// woven deco lists.
/// </summary>
internal class ModDecoData
{
    internal StreamingAsset<Sprite> Icon { get; set; }
    internal DecoData BaseDecoData { get; set; }
    internal DecoPurchaseData BasePurchaseData { get; set; }
}
