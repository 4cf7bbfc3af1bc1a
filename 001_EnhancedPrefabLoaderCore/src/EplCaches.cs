/*
 * Holds shared material state: the original card-back material, card-back materials by name, and
 * materials paired with colors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedPrefabLoader.Core;

internal class EplCaches
{
    internal Material? OriginalCardBackMaterial { get; set; }
    internal Dictionary<string, Material> CardBackMaterials { get; } = new();
    internal List<(Material, Color)> LightingAwareMaterials { get; } = new();
}
