/*
 * Each public static method configures or reads one part of Epl.Api and folds what comes back into
 * one line, while the handlers installed in Awake write matching log lines as the loader raises
 * its events. The static fields carry state between the two: log is set in Awake and every later
 * logging call needs it, and Watch switches on onlyRarity and makeFoil only while it generates a
 * pack, for the handlers to act on. Some methods generate packs and discard them, so that the
 * Before and After log lines record each configuration step. The Text helpers give weight tables
 * and card lists the compact form that both logs and return values use.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using EnhancedPrefabLoader.API;
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ApiTestPlugin;

/// <summary>
/// Another mod using the loader through Epl.Api, as the API job tests run it: Awake subscribes to
/// the loader's events (and the game's day end) and logs them; the public static methods (run with the game's `call`
/// command) use the API and return what came back. Mod enum values come in as arguments, because
/// they exist only in the patched game.
/// </summary>
[BepInPlugin("ApiTestPlugin", "Api Test Plugin", "1.0.0")]
[BepInDependency("EnhancedPrefabLoader")]
public class ApiProbe : BaseUnityPlugin
{
    /// <summary>
    /// Set only in Awake. The static methods, the menu button callbacks and LogWhenLoaded all write
    /// through it, so Awake must have run before any of them, or the write dereferences null.
    /// </summary>
    private static ManualLogSource log;
    /// <summary>
    /// Non-null only while Watch runs. During that time the before-pack handler sets this rarity's
    /// normal weight to 1 and every other rarity's to 0.
    /// </summary>
    private static ERarity? onlyRarity;
    /// <summary>
    /// True only while Watch runs; during that time the after-pack handler marks every card of the
    /// generated pack foil.
    /// </summary>
    private static bool makeFoil;

    /// <summary>
    /// Read from Epl.Api on every use, never cached in a field.
    /// </summary>
    private static IEplApi Api => Epl.Api;

    private void Awake()
    {
        log = Logger;
        log.LogInfo($"Awake: API set {Api != null}, loading complete {Api.IsBundleLoadingComplete}");
        // The loading flag is logged again when completion is raised, together with the ids of
        // every registered bundle, so the log records both as they stand at that moment.
        Api.Events.OnBundleLoadingComplete += () => log.LogInfo($"Loading complete {Api.IsBundleLoadingComplete}: bundles [{string.Join(", ", Api.BundleRegistry.BundleInfo.Keys)}]");
        Api.Events.Items.OnBeforePackGenerated += e =>
        {
            // The weights handed over are the pack's own: changing them changes this and later packs.
            if (onlyRarity is { } only && e.NormalWeights != null)
                foreach (var rarity in e.NormalWeights.Keys.ToList())
                    e.NormalWeights[rarity] = rarity == only ? 1f : 0f;
            // Slot 1's weights print as null when the pack has no slot table or no Slot1 entry.
            log.LogInfo($"Before {e.Pack}: god {e.IsGodPack}, normal {Text(e.NormalWeights)}, god {Text(e.GodWeights)}, slot 1 {Text(e.SlotWeights != null && e.SlotWeights.TryGetValue(PackSlot.Slot1, out var slot) ? slot : null)}");
        };
        Api.Events.Items.OnAfterPackGenerated += e =>
        {
            // Sets isFoil on each card the event carries before the log line below prints them, so
            // the logged cards already show foil.
            if (makeFoil)
                e.Cards.ForEach(card => card.isFoil = true);
            log.LogInfo($"After {e.Pack}: god {e.IsGodPack}, cards {Text(e.Cards)}");
        };
        Api.Events.Bundles.OnBundleUninstalled += id => log.LogInfo($"Uninstalled {id}");
        Api.Events.Shops.OnShopsReady += () => log.LogInfo("Shops ready");
        CEventManager.AddListener<CEventPlayer_OnDayEnded>(_ => log.LogInfo("Day ended"));
    }

    public static string LateSubscriber()
    {
        var calls = 0;
        // calls is read right after subscribing, so the result shows whether subscribing after
        // loading has finished invokes the handler at once. Every call leaves one more handler
        // subscribed, each with its own counter.
        Api.Events.OnBundleLoadingComplete += () => calls++;
        return $"complete {Api.IsBundleLoadingComplete}, late subscriber called {calls} time(s)";
    }

    public static string Owners(EItemType item, EObjectType furniture, EDecoObject deco, ECardExpansionType expansion, string bundleId)
    {
        var registry = Api.BundleRegistry;
        // A bundle id missing from BundleInfo gives "no info" rather than failing.
        var info = registry.BundleInfo.TryGetValue(bundleId, out var found) ? $"{found.Name} loaded {found.IsLoaded}" : "no info";
        // Each floor name is paired with the bundle that owns it and with whether the loader
        // counts it as its own. Here IsEplAsset takes the flag's name as a string, through nameof.
        var floors = registry.GetNamedAssetsForBundle(bundleId, DecoFlags.Floor).Select(name => $"{name}={registry.GetBundleIdFor(DecoFlags.Floor, name)} mod {registry.IsEplAsset(nameof(DecoFlags.Floor), name)}");
        // A missing owner prints as null through ??. The item ids are sorted, so the same bundle
        // gives the same line each time.
        return $"item {registry.GetBundleIdFor(item) ?? "null"}, furniture {registry.GetBundleIdFor(furniture) ?? "null"}, deco {registry.GetBundleIdFor(deco) ?? "null"}, "
            + $"expansion {registry.GetBundleIdFor(expansion) ?? "null"}, mod item {registry.IsEplAsset(item)}, restock {registry.HasRegisteredRestockData(item)}; "
            + $"{bundleId}: {info}, items [{string.Join(", ", registry.GetEnumValuesForBundle<EItemType>(bundleId).OrderBy(t => t))}], floors [{string.Join(", ", floors)}]";
    }

    /// <summary>Returns what the libraries hold; the art is logged once it has loaded.</summary>
    public static string Content(ECardExpansionType expansion, EMonsterType card, EObjectType furniture, EDecoObject deco)
    {
        var assets = Api.Assets;
        // Each asset is requested asynchronously and logged when it arrives, so these log lines
        // may come after the method has returned.
        LogWhenLoaded("card back", assets.CardExpansions.GetCardBack(expansion, card));
        LogWhenLoaded("foil mask", assets.CardExpansions.GetCardFoilMask(expansion, card));
        LogWhenLoaded("card art", assets.CardExpansions.GetCardSprite(expansion, card));
        LogWhenLoaded("furniture icon", assets.Furniture.GetIcon(furniture));
        LogWhenLoaded("deco icon", assets.Deco.GetIcon(deco));
        // Missing monster data or a missing prefab prints as empty text through ?., not as null.
        return $"card {assets.CardExpansions.GetMonsterData(expansion, card)?.Name} foil {assets.CardExpansions.IsCardFoil(expansion, card)} of {assets.CardExpansions.GetCardSprites(expansion).Count}, "
            + $"unlocked {assets.CardExpansions.IsCardExpansionUnlocked(expansion)}, "
            + $"furniture {assets.Furniture.GetPrefab(furniture)?.name} level {assets.Furniture.GetLevelRequirement(furniture)} of {assets.Furniture.GetPrefabs().Count}, "
            + $"deco {assets.Deco.GetPrefab(deco)?.name} level {assets.Deco.GetLevelRequirement(deco)} of {assets.Deco.GetIcons().Count}";
    }

    /// <summary>Configures the pack step by step and returns each generated pack.</summary>
    public static string Packs(EItemType pack, ERarity rarity)
    {
        var items = Api.Services.ItemService;
        // The order matters. Weights of 5 are set first, then OneRarityGenerator is installed, so
        // the first pack shows what that generator returned after the weights were changed.
        items.SetNormalGenerationWeight(pack, rarity, 5f);
        items.SetSlotWeight(pack, PackSlot.Slot1, rarity, 5f);
        items.SetPackGenerator(pack, new OneRarityGenerator(rarity));
        var custom = Text(items.GeneratePackContent(pack));
        // Only the god pack's size is kept. The next two packs are generated first with god packs
        // off and then on at a percentage of 0, and their content appears only in the Before and
        // After log lines.
        items.SetGodPack(pack, true, 1f);
        var god = items.GeneratePackContent(pack).Count;
        items.SetCanHaveGodPacks(pack, false);
        items.GeneratePackContent(pack);
        items.SetCanHaveGodPacks(pack, true);
        items.SetGodPackPercentage(pack, 0f);
        items.GeneratePackContent(pack);
        return $"custom {custom}, god pack of {god}";
    }

    /// <summary>Generates one pack while the event handlers keep one rarity and make every card foil.</summary>
    public static string Watch(EItemType pack, ERarity only)
    {
        (onlyRarity, makeFoil) = (only, true);
        // Both flags are set together before generating and cleared in finally, so a generation
        // that throws doesn't leave the handlers filtering later packs. Weights the handler
        // already changed stay changed, because they belong to the pack.
        try
        {
            return Text(Api.Services.ItemService.GeneratePackContent(pack));
        }
        finally
        {
            (onlyRarity, makeFoil) = (null, false);
        }
    }

    /// <summary>
    /// Not an API use: shows an item's icon on the shelf's price tag, on a copy of the tag with its
    /// own atlas map, then on the shelf's tag again; returns the shelf map's item entries.
    /// </summary>
    public static string PriceTags(EItemType item)
    {
        var tag = Object.FindObjectOfType<UI_PriceTag>();
        // The copy gets its own instance of the map, so SetItemImage on the copy can't write into
        // the shelf tag's map. The tag is shown twice, so the returned entries reveal what a
        // repeated call leaves in its map.
        var copy = Object.Instantiate(tag);
        copy.m_AtlasMap = Object.Instantiate(tag.m_AtlasMap);
        foreach (var shown in new[] { tag, copy, tag })
            shown.SetItemImage(item);
        // Only the shelf tag's map is reported; the copy's map is left out.
        return $"items [{string.Join(", ", tag.m_AtlasMap.itemTypeValues)}] at [{string.Join(", ", tag.m_AtlasMap.itemCellIndices)}]";
    }

    public static string Prices(EItemType item, EItemType source, EItemType box, string bundleId)
    {
        var items = Api.Services.ItemService;
        var data = InventoryBase.GetItemData(item);
        // The built-in cost and market price are taken before any setter runs, as the baseline for
        // the rest of the line.
        var builtIn = $"cost {items.GenerateItemCost(item)} of base {data.baseCost}, market {items.GenerateItemMarketPrice(item, 10f, 1.5f, 1.5f)}";
        items.SetFollowItemPrice(item, source);
        items.SetMarketPricePercent(item, 0.5f, 0.7f);
        items.SetAutoBoxPrice(box, item);
        // The licence price and level are set for the big box, then only the price for the small
        // box. The restock entries print as isBigBox:price/level.
        items.SetLicensePrice(box, true, 250f);
        items.SetLicenseLevel(box, true, 3);
        items.SetLicensePrice(box, false, 1f);
        items.SetItemPriceGenerator(bundleId, new TenfoldPrices());
        var licences = InventoryBase.GetRestockDataUsingItemType(box).Select(r => $"{r.isBigBox}:{r.licensePrice}/{r.licenseShopLevelRequired}");
        return $"{builtIn}; followed base {data.baseCost}, markup {data.marketPriceMinPercent}..{data.marketPriceMaxPercent}, box follows {InventoryBase.GetItemData(box).boxFollowItemPrice}, "
            + $"licences [{string.Join(", ", licences)}], generator cost {items.GenerateItemCost(item)} market {items.GenerateItemMarketPrice(item, 1f, 2f, 3f)}";
    }

    public static string CardPrices(ECardExpansionType expansion, EMonsterType card, EItemType pack, float foilChance)
    {
        var cards = Api.Services.CardExpansionService;
        // Only whether the built-in price is positive is printed, so the line doesn't depend on
        // the game's own price figures.
        var builtIn = cards.GenerateCardMarketPrice(expansion, card, false);
        cards.SetCardPriceGenerator(expansion, new RarityIndexPrices());
        cards.SetCardExpGenerator(expansion, new TenfoldExp());
        cards.SetFoilChance(expansion, foilChance);
        // A foil card of the same monster, used for both the foil price and the exp.
        var data = new CardData { expansionType = expansion, monsterType = card, isFoil = true };
        return $"built-in {builtIn > 0}, generator {cards.GenerateCardMarketPrice(expansion, card, false)} foil {cards.GenerateCardMarketPrice(data)}, "
            + $"exp {cards.GenerateCardExp(data)}, pack {Text(Api.Services.ItemService.GeneratePackContent(pack))}";
    }

    /// <summary>Draws the mod card in a CardUI this mod built, then restores the card.</summary>
    public static string CardUI(ECardExpansionType expansion, EMonsterType card)
    {
        // The card is built here instead of taken from the game, so the printed foil parent, name
        // visibility and mask reflect only what ApplyEplCardUI and RestoreOriginalCardUI did to
        // it.
        var cardUI = NewCardUI();
        var data = new CardData { expansionType = expansion, monsterType = card };
        Api.Services.CardUIService.ApplyEplCardUI(cardUI, data);
        var applied = $"foil under {cardUI.m_FoilGrp.transform.parent.name}, name shown {cardUI.m_MonsterNameText.gameObject.activeSelf}, mask set {cardUI.m_CenterFrameMaskImage.sprite != null}";
        Api.Services.CardUIService.RestoreOriginalCardUI(cardUI, data);
        return $"applied: {applied}; restored: foil under {cardUI.m_FoilGrp.transform.parent.name}, name shown {cardUI.m_MonsterNameText.gameObject.activeSelf}";
    }

    public static string MenuButtons()
    {
        Api.Services.MenuService.AddGenericExpansionButton("Api Generic", () => log.LogInfo("Generic button clicked"));
        Api.Services.MenuService.AddBinderExpansionButton("Api Binder", () => log.LogInfo("Binder button clicked"));
        return "added";
    }

    public static string FurnitureAndDeco(EObjectType furniture, EDecoObject deco)
    {
        Api.Services.FurnitureService.SetPrice(furniture, 99f);
        Api.Services.FurnitureService.SetLevelRequirement(furniture, 4);
        Api.Services.DecoService.SetPrice(deco, 7f);
        Api.Services.DecoService.SetLevelRequirement(deco, 5);
        // First throws InvalidOperationException when the furniture has no purchase entry. The
        // entries are read back so they can be compared with the level the asset library reports.
        var shop = InventoryBase.Instance.m_ObjectData_SO.m_FurniturePurchaseDataList.First(f => f.objectType == furniture);
        var decoShop = InventoryBase.GetItemDecoPurchaseData(deco);
        return $"furniture {shop.price} level {shop.levelRequirement}/{Api.Assets.Furniture.GetLevelRequirement(furniture)}, "
            + $"deco {decoShop.price} level {decoShop.levelRequirement}/{Api.Assets.Deco.GetLevelRequirement(deco)}";
    }

    public static string Maintenance(string bundleId)
    {
        var maintenance = Api.Services.BundleMaintenanceService;
        return $"uninstalled {maintenance.IsUninstalled(bundleId)}, prices reset {maintenance.ResetPrices(bundleId)}";
    }

    private static CardUI NewCardUI()
    {
        // Child makes a GameObject with a RectTransform and parents it in the object initializer,
        // which sets parent on the new object's transform.
        GameObject Child(string name, Transform parent) => new GameObject(name, typeof(RectTransform)) { transform = { parent = parent } };
        var cardUI = new GameObject("OtherModCard", typeof(RectTransform)).AddComponent<CardUI>();
        var mask = Child("CenterFrameMaskGrp", cardUI.transform);
        cardUI.m_CenterFrameMaskGrp = mask;
        cardUI.m_CenterFrameMaskImage = mask.AddComponent<Image>();
        // Glitter and CenterFrame sit under the mask group and CardBG under a Border object, so
        // the card has nested parents as well as direct children.
        cardUI.m_CenterFoilGlitter = Child("Glitter", mask.transform);
        cardUI.m_FoilGrp = Child("FoilGrp", cardUI.transform);
        cardUI.m_CenterFrameImage = Child("CenterFrame", mask.transform).AddComponent<Image>();
        cardUI.m_CardBGImage = Child("CardBG", Child("Border", cardUI.transform).transform).AddComponent<Image>();
        cardUI.m_RarityImage = Child("Rarity", cardUI.transform).AddComponent<Image>();
        cardUI.m_EvoAndArtistNameGrp = Child("EvoAndArtist", cardUI.transform);
        cardUI.m_StatGrp = Child("Stats", cardUI.transform);
        cardUI.m_FirstEditionText = Child("FirstEdition", cardUI.transform).AddComponent<TextMeshProUGUI>();
        cardUI.m_NumberText = Child("Number", cardUI.transform).AddComponent<TextMeshProUGUI>();
        cardUI.m_MonsterNameText = Child("MonsterName", cardUI.transform).AddComponent<TextMeshProUGUI>();
        return cardUI;
    }

    private static void LogWhenLoaded<T>(string what, StreamingAsset<T> asset) where T : Object =>
        asset?.GetAsync(loaded => log.LogInfo($"{what}: {(loaded ? loaded.name : "null")}"));

    private static string Text<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> pairs) =>
        pairs == null ? "null" : $"{{{string.Join(", ", pairs.Select(p => $"{p.Key}={p.Value}"))}}}";

    private static string Text(List<CardData> cards) =>
        $"[{string.Join(", ", cards.Select(c => $"{(int)c.monsterType}{(c.isFoil ? " foil" : "")}"))}]";

    /// <summary>Draws every card of one rarity.</summary>
    private sealed class OneRarityGenerator(ERarity rarity) : IPackGenerator
    {
        /// <summary>
        /// The expansion and the foil flag are ignored, so the pack is every pool card of the
        /// rarity, of whatever size, and is empty when none match.
        /// </summary>
        public List<MonsterData> GeneratePack(ECardExpansionType cardExpansion, List<MonsterData> cardPool, bool hasRandomFoils) =>
            cardPool.Where(m => m.Rarity == rarity).ToList();
    }

    private sealed class TenfoldPrices : IItemPriceGenerator
    {
        /// <summary>
        /// Example: a base cost of 4 gives 40. A cost of 1 with markups 2 and 3 gives 1 × 10 × 3 =
        /// 30; the minimum markup is never read.
        /// </summary>
        public float GenerateItemCost(EItemType itemType, float baseCost) => baseCost * 10f;

        public float GenerateItemMarketPrice(EItemType itemType, float costPrice, float minMarkup, float maxMarkup) => costPrice * 10f * maxMarkup;
    }

    /// <summary>Prices a card by its rarity's place in the expansion, a hundred times that when foil.</summary>
    private sealed class RarityIndexPrices : ICardPriceGenerator
    {
        /// <summary>
        /// The first rarity in the list gives 1 and the third, when foil, gives 300. A rarity
        /// missing from the list has IndexOf −1, so its price is 0.
        /// </summary>
        public float GenerateCardMarketPrice(ECardExpansionType expansionType, EMonsterType monsterType, ECardBorderType borderType, ERarity rarity, List<ERarity> expansionRarities, bool isFoil) =>
            (expansionRarities.IndexOf(rarity) + 1) * (isFoil ? 100f : 1f);
    }

    private sealed class TenfoldExp : ICardExpGenerator
    {
        /// <summary>
        /// Example: monster number 7 gives 70.
        /// </summary>
        public float CalculateExp(CardData cardData) => (int)cardData.monsterType * 10f;
    }
}
