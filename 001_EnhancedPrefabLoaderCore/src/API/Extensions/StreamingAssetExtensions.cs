using EnhancedPrefabLoader.API.Models;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.API.Extensions;

/// <summary>
/// Assigns StreamingAssets to images and materials once they have loaded. On one image (or one
/// material property) the last call wins: a load that an earlier call started is dropped when it
/// finishes.
/// </summary>
public static class StreamingAssetExtensions
{
    /// <summary>
    /// The latest request per image; an entry is removed once it is applied or cancelled.
    /// </summary>
    private static readonly ConditionalWeakTable<Image, object> pendingSprites = new();
    /// <summary>
    /// The latest request per material and texture property.
    /// </summary>
    private static readonly ConditionalWeakTable<Material, Dictionary<string, object>> pendingTextures = new();

    /// <summary>
    /// Sets the image's sprite to the asset once it has loaded (to null when it fails). A null
    /// asset clears the sprite at once. A later call on the same image supersedes this one, and
    /// nothing is set on an image destroyed meanwhile.
    /// </summary>
    /// <param name="image">The image to set.</param>
    /// <param name="asset">The sprite to show, or null for none.</param>
    public static void SetSpriteAsync(this Image image, StreamingAsset<Sprite>? asset)
    {
        if (!image)
            return;

        if (asset == null)
        {
            pendingSprites.Remove(image);
            image.sprite = null;
            return;
        }

        var request = new object();
        pendingSprites.AddOrUpdate(image, request);
        asset.GetAsync(sprite =>
        {
            if (!image || !pendingSprites.TryGetValue(image, out var latest) || latest != request)
                return;
            pendingSprites.Remove(image);
            image.sprite = sprite;
        });
    }

    /// <summary>
    /// Drops any sprite load still pending for the image, leaving its current sprite as it is.
    /// </summary>
    /// <param name="image">The image whose pending load to drop.</param>
    public static void CancelPendingSpriteAsync(this Image image)
    {
        if (image is null)
            return;
        pendingSprites.Remove(image);
    }

    /// <summary>
    /// Sets a texture property of the material to the asset once it has loaded (to null when it
    /// fails). A null asset clears the property at once. A later call for the same material and
    /// property supersedes this one.
    /// </summary>
    /// <param name="material">The material to set.</param>
    /// <param name="propertyName">The shader's texture property, e.g. "_MainTex".</param>
    /// <param name="asset">The texture to set, or null for none.</param>
    public static void SetTextureAsync(this Material material, string propertyName, StreamingAsset<Texture>? asset)
    {
        if (!material)
            return;

        var pending = pendingTextures.GetOrCreateValue(material);
        if (asset == null)
        {
            pending.Remove(propertyName);
            material.SetTexture(propertyName, null);
            return;
        }

        var request = new object();
        pending[propertyName] = request;
        asset.GetAsync(texture =>
        {
            if (!material || !pending.TryGetValue(propertyName, out var latest) || latest != request)
                return;
            pending.Remove(propertyName);
            material.SetTexture(propertyName, texture);
        });
    }
}
