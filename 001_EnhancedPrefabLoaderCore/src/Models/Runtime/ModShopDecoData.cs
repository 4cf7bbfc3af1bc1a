using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// A mod wall, floor or ceiling texture. RoughnessMap and NormalMap are null when the bundle names
/// none.
/// </summary>
internal class ModShopDecoData
{
    internal StreamingAsset<Sprite> Icon { get; set; }
    internal StreamingAsset<Texture> MainTexture { get; set; }
    internal StreamingAsset<Texture> RoughnessMap { get; set; }
    internal StreamingAsset<Texture> NormalMap { get; set; }
    internal ShopDecoData ShopDecoData { get; set; }
}
