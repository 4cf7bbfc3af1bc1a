/*
 * Binds every plugin setting to a BepInEx ConfigFile once, in the constructor, under seven
 * sections whose names become the file's headers. The three button screens each get a size plus a
 * horizontal and a vertical spacing, all starting from the same defaults. The play table, trading,
 * card and performance switches sit behind private entries and are exposed through read-only
 * properties. Keys such as ButtonSize repeat from section to section, which works because an entry
 * is identified by its section and key together.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace EnhancedPrefabLoader.Core;

/// <summary>
/// The plugin's settings, bound in the plugin's own config file. Layout entries are handed out as
/// entries so screens can follow SettingChanged; every other setting is read as a plain value on
/// each access, so a changed setting applies from the next read.
/// </summary>
internal class EplConfig
{
    /// <summary>
    /// These strings are written as the config file's section headers and, together with each key,
    /// identify the stored value. Renaming one leaves values saved under the old name unread, so
    /// that section falls back to its defaults.
    /// </summary>
    private const string ExpansionSelectSection = "Card Expansion Select";
    private const string RaritySelectSection = "Card Rarity Select";
    private const string CollectionBinderSection = "Collection Binder";
    private const string PlayTablesSection = "Play Tables";
    private const string CardsSection = "Cards";
    private const string TradingSection = "Trading";
    private const string PerformanceSection = "Performance";

    // The layout defaults are FlowLayoutGroup's own, so an untouched config keeps its stock layout.
    private static readonly Vector2 DefaultButtonSize = new Vector2(325f, 184.5f);
    private const float DefaultSpacingX = 30f;
    private const float DefaultSpacingY = -45f;

    /// <summary>
    /// These are get-only and assigned once in the constructor, so each property always returns the
    /// same entry object. A handler hooked onto its SettingChanged stays with it for the life of
    /// this EplConfig.
    /// </summary>
    internal ConfigEntry<Vector2> CardExpansionSelectButtonSizeEntry { get; }
    internal ConfigEntry<float> CardExpansionSelectSpacingXEntry { get; }
    internal ConfigEntry<float> CardExpansionSelectSpacingYEntry { get; }

    internal ConfigEntry<Vector2> RaritySelectButtonSizeEntry { get; }
    internal ConfigEntry<float> RaritySelectSpacingXEntry { get; }
    internal ConfigEntry<float> RaritySelectSpacingYEntry { get; }

    internal ConfigEntry<Vector2> CollectionBinderButtonSizeEntry { get; }
    internal ConfigEntry<float> CollectionBinderSpacingXEntry { get; }
    internal ConfigEntry<float> CollectionBinderSpacingYEntry { get; }

    /// <summary>
    /// These are kept private so only their values leave the class: no caller can assign these
    /// settings or subscribe to their changes through EplConfig.
    /// </summary>
    private readonly ConfigEntry<bool> disableBaseGamePlayCardsEntry;
    private readonly ConfigEntry<bool> flipTableCardsEntry;
    private readonly ConfigEntry<int> facedownCardChanceEntry;
    private readonly ConfigEntry<int> tappedCardChanceEntry;
    private readonly ConfigEntry<float> tappedCardAngleEntry;
    private readonly ConfigEntry<int> preferEplTableItemsChanceEntry;
    private readonly ConfigEntry<bool> excludeBaseGameCardsFromTradeEntry;
    private readonly ConfigEntry<bool> sparkleFoilEnabledEntry;
    private readonly ConfigEntry<bool> useCustomExpForBaseEntry;
    private readonly ConfigEntry<bool> optimizeCardBorderTypeLookupsEntry;
    private readonly ConfigEntry<bool> optimizeCardSaveIndexLookupsEntry;
    private readonly ConfigEntry<bool> optimizeClockUpdatesEntry;
    private readonly ConfigEntry<bool> optimizeMonsterDataLookupsEntry;
    private readonly ConfigEntry<bool> optimizeRestockDataLookupsEntry;
    private readonly ConfigEntry<bool> optimizeShelfVisibilityUpdatesEntry;
    private readonly ConfigEntry<bool> reduceStreamedTextureMemoryEntry;

    /// <summary>
    /// Nothing is cached here. A caller that stores the returned value keeps the old one after the
    /// setting changes, and only a fresh read picks up the new value.
    /// </summary>
    internal bool DisableBaseGamePlayCards => disableBaseGamePlayCardsEntry.Value;
    internal bool FlipTableCards => flipTableCardsEntry.Value;
    /// <summary>
    /// Percent, 0 to 100.
    /// </summary>
    internal int FacedownCardChance => facedownCardChanceEntry.Value;
    /// <summary>
    /// Percent, 0 to 100.
    /// </summary>
    internal int TappedCardChance => tappedCardChanceEntry.Value;
    /// <summary>
    /// Degrees.
    /// </summary>
    internal float TappedCardAngle => tappedCardAngleEntry.Value;
    /// <summary>
    /// Percent, 0 to 100.
    /// </summary>
    internal int PreferEplTableItemsChance => preferEplTableItemsChanceEntry.Value;
    internal bool ExcludeBaseGameCardsFromTrade => excludeBaseGameCardsFromTradeEntry.Value;
    internal bool SparkleFoilEnabled => sparkleFoilEnabledEntry.Value;
    internal bool UseCustomExpForBase => useCustomExpForBaseEntry.Value;
    internal bool OptimizeCardBorderTypeLookups => optimizeCardBorderTypeLookupsEntry.Value;
    internal bool OptimizeCardSaveIndexLookups => optimizeCardSaveIndexLookupsEntry.Value;
    internal bool OptimizeClockUpdates => optimizeClockUpdatesEntry.Value;
    internal bool OptimizeMonsterDataLookups => optimizeMonsterDataLookupsEntry.Value;
    internal bool OptimizeRestockDataLookups => optimizeRestockDataLookupsEntry.Value;
    internal bool OptimizeShelfVisibilityUpdates => optimizeShelfVisibilityUpdatesEntry.Value;
    internal bool ReduceStreamedTextureMemory => reduceStreamedTextureMemoryEntry.Value;

    /// <summary>
    /// Bind uses the value already stored for a section and key when the file has one, and the
    /// given default only otherwise. So changing a default here reaches only configs that lack that
    /// key.
    /// </summary>
    internal EplConfig(ConfigFile config)
    {
        // Vector2 is a struct, so the three screens start from the same DefaultButtonSize while
        // each entry holds its own copy. Resizing one screen's buttons never moves the others.
        CardExpansionSelectButtonSizeEntry = config.Bind(ExpansionSelectSection, "ButtonSize", DefaultButtonSize,
            "Width and height of each expansion button on the card expansion select screen.");
        CardExpansionSelectSpacingXEntry = config.Bind(ExpansionSelectSection, "SpacingX", DefaultSpacingX,
            "Horizontal gap between expansion buttons.");
        CardExpansionSelectSpacingYEntry = config.Bind(ExpansionSelectSection, "SpacingY", DefaultSpacingY,
            "Vertical gap between rows of expansion buttons. A negative value makes rows overlap.");

        RaritySelectButtonSizeEntry = config.Bind(RaritySelectSection, "ButtonSize", DefaultButtonSize,
            "Width and height of each button on the card rarity select screen.");
        RaritySelectSpacingXEntry = config.Bind(RaritySelectSection, "SpacingX", DefaultSpacingX,
            "Horizontal gap between rarity buttons.");
        RaritySelectSpacingYEntry = config.Bind(RaritySelectSection, "SpacingY", DefaultSpacingY,
            "Vertical gap between rows of rarity buttons. A negative value makes rows overlap.");

        CollectionBinderButtonSizeEntry = config.Bind(CollectionBinderSection, "ButtonSize", DefaultButtonSize,
            "Width and height of each expansion button in the collection binder's sort menu.");
        CollectionBinderSpacingXEntry = config.Bind(CollectionBinderSection, "SpacingX", DefaultSpacingX,
            "Horizontal gap between collection binder buttons.");
        CollectionBinderSpacingYEntry = config.Bind(CollectionBinderSection, "SpacingY", DefaultSpacingY,
            "Vertical gap between rows of collection binder buttons. A negative value makes rows overlap.");

        // This class stores only the flag. The condition in the description, that some mod
        // expansion offers play cards, is not checked here.
        disableBaseGamePlayCardsEntry = config.Bind(PlayTablesSection, "DisableBaseGamePlayCards", false,
            "Play tables use only mod expansion cards, never the base game's, while any mod expansion offers play cards.");
        // Nothing in this class links FacedownCardChance and TappedCardChance to this switch. The
        // dependency their descriptions state has to be kept wherever they are read.
        flipTableCardsEntry = config.Bind(PlayTablesSection, "FlipTableCards", true,
            "Vary the single cards laid on play tables: random card meshes, some face down, some tapped.");
        // The description is a plain string with no acceptable-value range, so the 0 to 100 limit
        // is only documented. A value such as 150 or -5 typed into the file reaches
        // FacedownCardChance unchanged, and the same holds for the other two percentages.
        facedownCardChanceEntry = config.Bind(PlayTablesSection, "FacedownCardChance", 25,
            "Percent chance (0-100) that a card on a play table lies face down. Needs FlipTableCards.");
        tappedCardChanceEntry = config.Bind(PlayTablesSection, "TappedCardChance", 25,
            "Percent chance (0-100) that a card on a play table is tapped (turned). Needs FlipTableCards.");
        // This float has no range either, so any angle, negative or beyond 360, is passed through
        // as written.
        tappedCardAngleEntry = config.Bind(PlayTablesSection, "TappedCardAngle", 90f,
            "Angle in degrees by which a tapped card is turned.");
        // With the default of 30, about three tables in ten pick a mod item outright when mod
        // items exist. The other seven choose from all items, which still include the mod ones.
        preferEplTableItemsChanceEntry = config.Bind(PlayTablesSection, "PreferEplTableItemsChance", 30,
            "Percent chance (0-100) that a play table picks a mod item outright when mod items are available; otherwise it picks from all items.");

        excludeBaseGameCardsFromTradeEntry = config.Bind(TradingSection, "ExcludeBaseGameCardsFromTrade", false,
            "Customers offer only mod expansion cards for trade. Base game cards are still used when no mod cards are available.");

        sparkleFoilEnabledEntry = config.Bind(CardsSection, "SparkleFoilEnabled", true,
            "Show the sparkle glitter on foil mod cards.");
        useCustomExpForBaseEntry = config.Bind(CardsSection, "UseCustomExpForBase", false,
            "Award EXP for base game cards with the plugin's EXP calculation instead of the game's.");

        // Each performance switch is read through its property on every access. Whether turning
        // one off mid-session takes effect therefore depends on when its reader asks, not on this
        // class.
        optimizeCardBorderTypeLookupsEntry = config.Bind(PerformanceSection, "OptimizeCardBorderTypeLookups", true,
            "Replace the game's card border type lookup for base game cards with a faster one.");
        optimizeCardSaveIndexLookupsEntry = config.Bind(PerformanceSection, "OptimizeCardSaveIndexLookups", true,
            "Replace the game's card save index lookup for base game cards with a faster one.");
        optimizeClockUpdatesEntry = config.Bind(PerformanceSection, "OptimizeClockUpdates", true,
            "Replace the game's clock update with one that allocates fewer strings.");
        optimizeMonsterDataLookupsEntry = config.Bind(PerformanceSection, "OptimizeMonsterDataLookups", true,
            "Replace the game's monster data lookup with a faster one.");
        optimizeRestockDataLookupsEntry = config.Bind(PerformanceSection, "OptimizeRestockDataLookups", true,
            "Replace the game's restock data lookups with cached ones.");
        optimizeShelfVisibilityUpdatesEntry = config.Bind(PerformanceSection, "OptimizeShelfVisibilityUpdates", true,
            "Update shelf visibility only when it changes, plus a full pass every half second, instead of every frame.");
        // This is the only performance switch that defaults to off, since it trades the saved
        // memory for failing pixel reads on streamed textures.
        reduceStreamedTextureMemoryEntry = config.Bind(PerformanceSection, "ReduceStreamedTextureMemory", false,
            "Drop the CPU copy of textures the game streams from disk. Saves memory, but pixel reads on those textures fail.");
    }
}
