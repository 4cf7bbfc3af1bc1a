/*
 * One entry in CardExpansionInfo.Cards, holding number, name, element, rarity, art, border, foil
 * mask, cardback and foil flag. String fields default to empty, not null.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public class CardInfo
    {
        public int CardNumber { get; set; }
        public string Name { get; set; } = string.Empty;
        public string ElementType { get; set; } = string.Empty;
        public string Rarity { get; set; } = string.Empty;
        public string Sprite { get; set; } = string.Empty;
        public string BorderType { get; set; } = string.Empty;
        public string FoilMask { get; set; } = string.Empty;
        public string Cardback { get; set; } = string.Empty;
        public bool IsFoil { get; set; } = false;
    }
}
