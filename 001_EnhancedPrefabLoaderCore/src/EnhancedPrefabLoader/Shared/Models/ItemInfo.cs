/*
 * Describes one shop item read from a JSON descriptor with Newtonsoft.Json: price and market
 * settings, big-box and small-box license options, meshes and materials, in-box placement and
 * collider geometry, and card-pack generation weights. Each big-box setting has two JSON names:
 * the one in its JsonProperty attribute and an older BigBox-prefixed name read through a private
 * alias setter. Both names set the same property, so if a descriptor has both, the one that comes
 * later in the JSON wins.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EnhancedPrefabLoader.Shared.Models;

public class ItemInfo
{
    /// <summary>
    /// String fields start empty, so a field left out of the JSON reads as "" rather than null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string ItemCategory { get; set; } = string.Empty;
    public float BaseCost { get; set; }
    public string SpriteName { get; set; } = string.Empty;
    public bool AddItemAsAccessory { get; set; }
    public bool AddItemAsFigurine { get; set; }
    public bool AddItemAsBoardGame { get; set; }
    public string PhoneAppId { get; set; } = string.Empty;
    public string ItemType { get; set; } = string.Empty;
    public string MeshToUse { get; set; } = string.Empty;

    public string Mesh { get; set; } = string.Empty;
    public string MeshSecondary { get; set; } = string.Empty;
    public string Material { get; set; } = string.Empty;
    public string MaterialSecondary { get; set; } = string.Empty;
    public List<string> MaterialList { get; set; } = new();
    public bool UsesBaseGameMesh { get; set; }
    /// <summary>
    /// Read from the JSON name IsBigBox. The older name HasBigBox reaches this property through
    /// HasBigBoxAlias further down.
    /// </summary>
    [JsonProperty("IsBigBox")]
    public bool HasBigBox { get; set; }
    /// <summary>
    /// The small-box settings carry no attribute, so their JSON names are the property names
    /// unchanged.
    /// </summary>
    public bool HasSmallBox { get; set; }
    [JsonProperty("HideTillUnlocked")]
    public bool BigBoxHideTillUnlocked { get; set; }
    public bool SmallBoxHideTillUnlocked { get; set; }
    [JsonProperty("LicensePrice")]
    public float BigBoxLicensePrice { get; set; }
    public float SmallBoxLicensePrice { get; set; }
    [JsonProperty("LicenseLevelRequirement")]
    public int BigBoxLicenseLevelRequirement { get; set; }
    public int SmallBoxLicenseLevelRequirement { get; set; }
    [JsonProperty("IgnoreDoubleImage")]
    public bool BigBoxIgnoreDoubleImage { get; set; }
    public bool SmallBoxIgnoreDoubleImage { get; set; }

    /// <summary>Obsolete legacy property names.</summary>
    [JsonProperty("HasBigBox")]
    private bool HasBigBoxAlias { set => HasBigBox = value; }
    /// <summary>
    /// Each alias has only a setter. It is filled when JSON is read, but it can't be read back, so
    /// serialization writes only the attributed names.
    /// </summary>
    [JsonProperty("BigBoxHideTillUnlocked")]
    private bool BigBoxHideTillUnlockedAlias { set => BigBoxHideTillUnlocked = value; }
    [JsonProperty("BigBoxLicensePrice")]
    private float BigBoxLicensePriceAlias { set => BigBoxLicensePrice = value; }
    [JsonProperty("BigBoxLicenseLevelRequirement")]
    private int BigBoxLicenseLevelRequirementAlias { set => BigBoxLicenseLevelRequirement = value; }
    [JsonProperty("BigBoxIgnoreDoubleImage")]
    private bool BigBoxIgnoreDoubleImageAlias { set => BigBoxIgnoreDoubleImage = value; }
    public float MinMarketPricePercent { get; set; }
    public float MaxMarketPricePercent { get; set; }
    public bool AutoSetBoxPrice { get; set; }
    public string FollowItemPrice { get; set; } = string.Empty;
    public bool IsTallItem { get; set; }
    public float InBoxOffsetY { get; set; }
    public float InBoxOffsetScale { get; set; }
    /// <summary>
    /// Vector3Data is a struct, so a vector left out of the JSON has X, Y and Z all zero rather
    /// than null.
    /// </summary>
    public Vector3Data ItemDeminsion { get; set; }
    public Vector3Data CollidorPosOffset { get; set; }
    public Vector3Data ColliderScale { get; set; }
    public bool IsSprayCan { get; set; }
    public bool IsCardPack { get; set; }
    public List<string> PriceAffectedBy { get; set; } = new();
    public bool MarketPricePercentSuppliedByApi { get; set; }
    public bool FollowItemPriceSuppliedByApi { get; set; }
    public bool AutoBoxPriceSuppliedByApi { get; set; }
    public bool LicensePriceSuppliedByApi { get; set; }
    public bool LicenseLevelSuppliedByApi { get; set; }
    public bool ApiManaged { get; set; }
    public bool IsCardBox { get; set; }
    public bool IsBulkBox { get; set; }
    public int MinValue { get; set; }
    public bool CanHaveDuplicates { get; set; }
    public string CardExpansion { get; set; } = string.Empty;
    public string PackGenerationStrategy { get; set; } = string.Empty;

    public bool CanHaveGodPacks { get; set; }
    public bool NormalWeightsSuppliedByApi { get; set; }
    public bool GodWeightsSuppliedByApi { get; set; }
    public bool SlotWeightsSuppliedByApi { get; set; }
    public bool CanHaveGodPacksSuppliedByApi { get; set; }
    public bool GodPackPercentageSuppliedByApi { get; set; }

    /// <summary>
    /// Weights map a string key to a float weight. An empty dictionary stands for a descriptor that
    /// supplied none.
    /// </summary>
    public Dictionary<string, float> NormalWeights { get; set; } = new();

    public float GodPackPercentage { get; set; }

    public Dictionary<string, float> GodWeights { get; set; } = new();

    /// <summary>
    /// Two levels deep: each outer key holds its own key-to-weight table, shaped like
    /// NormalWeights.
    /// </summary>
    public Dictionary<string, Dictionary<string, float>> SlotWeights { get; set; } = new();

    /// <summary>
    /// Obsolete weight format, retained for older descriptors. New packs write NormalWeights/GodWeights/SlotWeights.
    /// </summary>
    [Obsolete("Use NormalWeights, GodWeights, and SlotWeights instead. This field exists for backwards compatibility with older descriptors.")]
    public List<RarityWeightInfo> GenerationWeights { get; set; } = new();

    public string SpawnsPackType { get; set; } = string.Empty;
    public string PackType { get; set; } = string.Empty;
    /// <summary>
    /// Starts true, so a descriptor that leaves out IsValid is read as valid.
    /// </summary>
    public bool IsValid { get; set; } = true;
}
