/*
 * One item entry of a bundle descriptor as read by Newtonsoft.Json, covering shop data, meshes and
 * materials, big and small box options, pricing rules, physical size and card pack generation. A
 * key left out of the JSON keeps the initializer value. Each big box setting accepts two JSON
 * keys: a JsonProperty attribute binds the short key to the public property, and a private
 * write-only alias binds the BigBox-prefixed key to the same property.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EnhancedPrefabLoader.Shared.Models
{
    public class ItemInfo
    {
        public string Name { get; set; } = string.Empty;
        public string ItemCategory { get; set; } = string.Empty;
        public float BaseCost { get; set; } = 0;
        public string SpriteName { get; set; } = string.Empty;
        public string PhoneAppId { get; set; } = string.Empty;
        public bool AddItemAsAccessory { get; set; } = false;
        public bool AddItemAsFigurine { get; set; } = false;
        public bool AddItemAsBoardGame { get; set; } = false;
        public string ItemType { get; set; } = string.Empty;
        public string MeshToUse { get; set; } = string.Empty;
        /// <summary>
        /// Non-blank values are collected into BundleDescriptor.MeshNames.
        /// </summary>
        public string Mesh { get; set; } = string.Empty;
        public bool UsesBaseGameMesh { get; set; } = false;
        public string MeshSecondary { get; set; } = string.Empty;
        public string Material { get; set; } = string.Empty;
        public string MaterialSecondary { get; set; } = string.Empty;

        /// <summary>
        /// Holds a list of names, while Material and MaterialSecondary each hold a single name.
        /// </summary>
        public List<string> MaterialList { get; set; } = new();
        /// <summary>
        /// Only the key IsBigBox binds here directly; the key HasBigBox reaches this property
        /// through HasBigBoxAlias below.
        /// </summary>
        [JsonProperty("IsBigBox")]
        public bool HasBigBox { get; set; } = false;
        public bool HasSmallBox { get; set; } = false;
        [JsonProperty("HideTillUnlocked")]
        public bool BigBoxHideTillUnlocked { get; set; } = false;
        public bool SmallBoxHideTillUnlocked { get; set; } = false;
        /// <summary>
        /// The small box fields have no JsonProperty, so they bind under their own property names.
        /// </summary>
        [JsonProperty("LicensePrice")]
        public float BigBoxLicensePrice { get; set; } = 0;
        public float SmallBoxLicensePrice { get; set; } = 0;
        [JsonProperty("LicenseLevelRequirement")]
        public int BigBoxLicenseLevelRequirement { get; set; } = 0;
        public int SmallBoxLicenseLevelRequirement { get; set; } = 0;

        [JsonProperty("IgnoreDoubleImage")]
        public bool BigBoxIgnoreDoubleImage { get; set; } = false;
        public bool SmallBoxIgnoreDoubleImage { get; set; } = false;

        /// <summary>
        /// If a descriptor holds both IsBigBox and HasBigBox, the key read later overwrites the
        /// earlier one, so the key order in the JSON decides the value.
        /// </summary>
        [JsonProperty("HasBigBox")]
        private bool HasBigBoxAlias { set => HasBigBox = value; }
        [JsonProperty("BigBoxHideTillUnlocked")]
        private bool BigBoxHideTillUnlockedAlias { set => BigBoxHideTillUnlocked = value; }
        [JsonProperty("BigBoxLicensePrice")]
        private float BigBoxLicensePriceAlias { set => BigBoxLicensePrice = value; }
        [JsonProperty("BigBoxLicenseLevelRequirement")]
        private int BigBoxLicenseLevelRequirementAlias { set => BigBoxLicenseLevelRequirement = value; }
        [JsonProperty("BigBoxIgnoreDoubleImage")]
        private bool BigBoxIgnoreDoubleImageAlias { set => BigBoxIgnoreDoubleImage = value; }

        public string FollowItemPrice { get; set; } = string.Empty;
        public float MinMarketPricePercent { get; set; } = 0f;
        public float MaxMarketPricePercent { get; set; } = 0f;
        public bool AutoSetBoxPrice { get; set; } = false;
        public bool MarketPricePercentSuppliedByApi { get; set; } = false;
        public bool FollowItemPriceSuppliedByApi { get; set; } = false;
        public bool AutoBoxPriceSuppliedByApi { get; set; } = false;
        public bool LicensePriceSuppliedByApi { get; set; } = false;
        public bool LicenseLevelSuppliedByApi { get; set; } = false;
        public bool IsTallItem { get; set; } = false;
        public float InBoxOffsetY { get; set; } = 0f;
        public float InBoxOffsetScale { get; set; } = 0f;
        /// <summary>
        /// As structs, these are zero on every axis when the JSON omits them.
        /// </summary>
        public Vector3Data ItemDeminsion { get; set; } = new();
        public Vector3Data CollidorPosOffset { get; set; } = new();
        public Vector3Data ColliderScale { get; set; } = new();
        public List<string> PriceAffectedBy { get; set; } = new();
        public bool IsSprayCan { get; set; } = false;
        public bool IsCardPack { get; set; } = false;
        public bool ApiManaged { get; set; } = false;
        public string CardExpansion { get; set; } = string.Empty;
        public string PackGenerationStrategy { get; set; } = string.Empty;
        public Dictionary<string, float> NormalWeights { get; set; } = new();
        public Dictionary<string, float> GodWeights { get; set; } = new();
        /// <summary>
        /// Each outer key maps to its own string-to-weight map.
        /// </summary>
        public Dictionary<string, Dictionary<string, float>> SlotWeights { get; set; } = new();
        [System.Obsolete("Use NormalWeights, GodWeights, and SlotWeights instead. This field exists for backwards compatibility with older descriptors.")]
        public List<RarityWeightInfo> GenerationWeights { get; set; } = new();
        public bool IsCardBox { get; set; } = false;
        public bool IsBulkBox { get; set; } = false;
        public int MinValue { get; set; } = 0;
        public string SpawnsPackType { get; set; } = string.Empty;
        public string PackType { get; set; } = string.Empty;
        public bool CanHaveDuplicates { get; set; } = false;
        public bool CanHaveGodPacks { get; set; } = false;
        public bool NormalWeightsSuppliedByApi { get; set; } = false;
        public bool GodWeightsSuppliedByApi { get; set; } = false;
        public bool SlotWeightsSuppliedByApi { get; set; } = false;
        public bool CanHaveGodPacksSuppliedByApi { get; set; } = false;
        public bool GodPackPercentageSuppliedByApi { get; set; } = false;
        public float GodPackPercentage { get; set; } = 0f;
        /// <summary>
        /// Starts true and has a public setter, unlike CustomShopInfo.IsValid, so any code can mark
        /// the entry invalid.
        /// </summary>
        public bool IsValid { get; set; } = true;
    }

}
