/*
 * Per-mod summary record: id, name and paths, validity and load state, error list, counts of
 * items, furniture, custom shops and deco, and per-expansion card counts. IsValid and IsLoaded
 * both start true, so a new manifest counts as valid and loaded until code clears them.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Shared.Models
{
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
        public int ItemCount { get; set; } = 0;
        public int FurnitureCount { get; set; } = 0;
        public int CustomShopCount { get; set; } = 0;
        public int DecoCount { get; set; } = 0;
        public List<CardExpansionMetadata> CardExpansions { get; set; } = new();
    }
}
