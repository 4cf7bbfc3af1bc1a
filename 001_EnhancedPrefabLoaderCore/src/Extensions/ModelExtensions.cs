/*
 * Converts the shared colour and vector data models to Unity's Color and Vector3 by copying each
 * component in order.
 */
using EnhancedPrefabLoader.Shared.Models;

using UnityEngine;

namespace EnhancedPrefabLoader.Core.Extensions;

internal static class ModelExtensions
{
    public static Color ToUnityColor(this ColorData colorData)
        => new Color(colorData.R, colorData.G, colorData.B, colorData.A);

    public static Vector3 ToUnityVector(this Vector3Data vectorData)
        => new Vector3(vectorData.X, vectorData.Y, vectorData.Z);
}
