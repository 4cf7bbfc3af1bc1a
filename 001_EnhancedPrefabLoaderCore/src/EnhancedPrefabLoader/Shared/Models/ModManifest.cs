/*
 * Summary record for one mod descriptor: its id, name and file paths, IsValid and IsLoaded flags
 * that both start true, the errors collected for it, counts of items, furniture, custom shops and
 * deco, and its card expansion metadata.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Shared.Models;

public class ModManifest
{
    public string ModId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Directory { get; set; } = string.Empty;
    public string BundlePath { get; set; } = string.Empty;
    public string JsonPath { get; set; } = string.Empty;
    public bool IsValid { get; set; } = true;
    public bool IsLoaded { get; set; } = true;
    public List<string> Errors { get; set; } = new();
    public int ItemCount { get; set; }
    public int FurnitureCount { get; set; }
    public int CustomShopCount { get; set; }
    public int DecoCount { get; set; }
    public List<CardExpansionMetadata> CardExpansions { get; set; } = new();
}
