using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;

using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Extensions;

/// <summary>
/// Each overload prefers a mod-registered icon, loaded asynchronously. Otherwise it drops any icon
/// load still pending on the image and assigns the game's own icon at once.
/// </summary>
internal static class ImageExtensions
{
    internal static void SetSprite(this Image image, FurniturePurchaseData data)
    {
        if (EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.TryGetValue(data.objectType, out var modData))
            image.SetSpriteAsync(modData.Icon);
        else
        {
            image.CancelPendingSpriteAsync();
            image.sprite = data.icon;
        }
    }

    internal static void SetSprite(this Image image, DecoPurchaseData data, EDecoObject decoObject)
    {
        if (EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(decoObject, out var modData))
            image.SetSpriteAsync(modData.Icon);
        else
        {
            image.CancelPendingSpriteAsync();
            image.sprite = data.icon;
        }
    }

    internal static void SetSprite(this Image image, ItemData data, EItemType itemType)
    {
        if (EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(itemType, out var modData))
            image.SetSpriteAsync(modData.Icon);
        else
        {
            image.CancelPendingSpriteAsync();
            image.sprite = data.icon;
        }
    }
}
