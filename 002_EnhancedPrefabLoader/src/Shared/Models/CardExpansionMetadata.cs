/*
 * Expansion name and card count, stored per expansion in a ModManifest.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public class CardExpansionMetadata
    {
        public string ExpansionName { get; set; } = string.Empty;
        public int CardCount { get; set; }
    }
}
