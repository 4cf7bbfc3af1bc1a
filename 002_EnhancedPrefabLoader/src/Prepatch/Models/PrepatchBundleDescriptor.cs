namespace EnhancedPrefabLoader.Prepatch.Models;
#pragma warning disable CS8618, CS9264

/// <summary>
/// Bundle Descriptor class.
/// </summary>
internal class PrepatchBundleDescriptor
{
    /// <summary>
    /// Prefab info class for the various data stored per item.
    /// </summary>
    internal class PrepatchPrefabInfo
    {
        /// <summary>
        /// Defaults to empty so that an absent JSON property is filtered out by HasValue instead of
        /// becoming an enum name.
        /// </summary>
        public string ObjectType { get; set; } = string.Empty;

        public string DecoObject { get; set; } = string.Empty;

        /// <summary>
        /// Only prefabs with this flag contribute to EObjectType.
        /// </summary>
        public bool AddItemToFurnitureShop { get; set; }

        public bool IsDecoWallTexture { get; set; }

        public bool IsDecoFloorTexture { get; set; }

        public bool IsDecoCeilingTexture { get; set; }

        public bool IsDecoObject { get; set; }
    }

    /// <summary>
    /// Item info class for the various data stored per item.
    /// </summary>
    internal class PrepatchItemInfo
    {
        public string ItemType { get; set; } = string.Empty;

        public string PackType { get; set; } = string.Empty;

        public bool IsCardPack { get; set; }
    }

    /// <summary>
    /// Card expansion info class for the various data stored per item.
    /// </summary>
    internal class PrepatchCardExpansionInfo
    {
        public string CardExpansion { get; set; } = string.Empty;

        private List<string> rarities = [];

        public List<string> Rarities
        {
            get => this.rarities;
            // A JSON null becomes an empty list, so SelectMany over Rarities never meets null.
            set => this.rarities = value ?? [];
        }
    }

    // Private backing fields for properties that need null handling
    private List<PrepatchItemInfo> items = [];
    private List<PrepatchPrefabInfo> prefabs = [];
    private List<PrepatchCardExpansionInfo> cardExpansions = [];

    /// <summary>
    /// Gets or sets data for items.
    /// </summary>
    public List<PrepatchItemInfo> Items
    {
        get => this.items;
        // Newtonsoft passes null here for "Items": null, and the empty list lets callers enumerate
        // without checks.
        set => this.items = value ?? [];
    }

    /// <summary>
    /// Gets or sets data for Prefabs.
    /// </summary>
    public List<PrepatchPrefabInfo> Prefabs
    {
        get => this.prefabs;
        set => this.prefabs = value ?? [];
    }

    /// <summary>
    /// Gets or sets data for card expansions.
    /// </summary>
    public List<PrepatchCardExpansionInfo> CardExpansions
    {
        get => this.cardExpansions;
        set => this.cardExpansions = value ?? [];
    }
}
