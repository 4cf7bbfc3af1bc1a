/*
 * Settings for one card expansion as read from a bundle descriptor: its cards, rarities, foil
 * options, price strategy parameters and trade unlock level. It is plain data with no logic, and a
 * key left out of the JSON keeps the initializer value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EnhancedPrefabLoader.Shared.Models
{
    public class CardExpansionInfo
    {
        public string Name { get; set; } = string.Empty;
        public string MenuCategory { get; set; } = string.Empty;
        public string CardExpansion { get; set; } = string.Empty;
        /// <summary>
        /// The JSON key is CardbackSprite, so a key named Cardback does not bind to this property.
        /// </summary>
        [JsonProperty("CardbackSprite")]
        public string Cardback { get; set; } = string.Empty;
        public string FoilMask { get; set; } = string.Empty;
        public List<string> Rarities { get; set; } = new();
        public bool HasRandomFoils { get; set; } = false;
        public float FoilChance { get; set; } = 0f;
        public List<CardInfo> Cards { get; set; } = new();
        public string CardPriceStrategy { get; set; } = string.Empty;
        public bool CardPriceStrategySuppliedByApi { get; set; } = false;
        /// <summary>
        /// These float defaults apply whenever the descriptor omits the matching key.
        /// </summary>
        public float DefaultBorderMultiplierBase { get; set; } = 3.15f;
        public float DefaultFoilMultiplier { get; set; } = 2.9f;
        public float RarityDrivenFloor { get; set; } = 4f;
        public float RarityDrivenStepSize { get; set; } = 1026f;
        public float RarityDrivenBorderMultiplierBase { get; set; } = 1.15f;
        public float RarityDrivenFoilMultiplier { get; set; } = 1.4f;
        public List<string> PlayCardMaterials { get; set; } = new();
        public int TradeUnlockLevel { get; set; } = 0;
        public bool IsValid { get; set; } = true;
    }
}
