/*
 * Turns each valid item description from a bundle into runtime item data: meshes, materials, shop
 * restock entries, card-pack generation data and save data, all written into shared EplRuntimeData
 * libraries. Work that needs the base game's InventoryBase or restock manager is queued as
 * handlers on OnInventoryBaseAwake or OnRestockManagerAwake. Parts of ItemMeshData and ModItemData
 * are therefore filled in only when those events fire. Bundle materials are rebuilt on a base-game
 * template material, which is found once and cached, with the bundle's textures copied across. For
 * each item, Process handles meshes, then materials, stores the mesh data, then calls ProcessItem,
 * which stores the ModItemData that the mesh handler later looks up.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using static BundleAssetsPreloader;
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Cards.PriceGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Core.Models.SaveData;
using EnhancedPrefabLoader.Core.Packs.PackGenerators;
using EnhancedPrefabLoader.Core.Utils;
using EnhancedPrefabLoader.Shared.Enums;
using EnhancedPrefabLoader.Shared.Extensions;
using EnhancedPrefabLoader.Shared.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.LoadingPipeline.Processors;

internal class ItemProcessor
{
    /// <summary>
    /// Set by FindTemplateMaterial. It stays null while no template has been found, so every later
    /// call scans again.
    /// </summary>
    private Material templateMaterial;

    internal void Process(List<ItemInfo> items, BundleInfo bundleInfo, BundleAssets assets)
    {
        foreach (var item in items.Where(i => i.IsValid))
        {
            // The deferred handlers capture this instance and fill it in after it has already been
            // stored in the library.
            var itemMeshData = new ItemMeshData();
            var itemType = Enum.Parse<EItemType>(item.ItemType);

            // Process meshes
            ProcessItemMeshes(item, assets.Meshes, itemMeshData);

            // Process materials
            ProcessItemMaterials(item, assets.Materials, itemMeshData);

            // Store mesh data
            EplRuntimeData.Assets.ItemLibrary.ItemMeshData[itemType] = itemMeshData;

            // Process the main item data
            ProcessItem(item, bundleInfo);
        }
    }

    private void ProcessItemMeshes(ItemInfo item, Dictionary<string, Mesh> meshes, ItemMeshData itemMeshData)
    {
        // A base-game mesh is copied when InventoryBase wakes, using the base item type's integer
        // value as the index into the stock mesh data list.
        if (item.UsesBaseGameMesh)
        {
            // For base game mesh, we reference the stock mesh
            var baseItemType = Enum.Parse<EItemType>(item.MeshToUse);
            var itemType = Enum.Parse<EItemType>(item.ItemType);

            EplRuntimeData.Events.OnInventoryBaseAwake += () =>
            {
                var stockItemMeshData = InventoryBase.Instance.m_StockItemData_SO.m_ItemMeshDataList[(int)baseItemType];
                itemMeshData.mesh = stockItemMeshData.mesh;
                itemMeshData.meshSecondary = stockItemMeshData.meshSecondary;
                // The ??= fills only material slots that are still null when this handler runs.
                // The lighting-aware material handlers, subscribed after this one in
                // ProcessItemMaterials, assign their own materials when they run.
                itemMeshData.material ??= stockItemMeshData.material;
                itemMeshData.materialSecondary ??= stockItemMeshData.materialSecondary;

                // ProcessItem stores the ModItemData during loading, ahead of the event. The base
                // item's collider, in-box placement, dimension and tall flag then replace the
                // values the bundle gave.
                if (EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(itemType, out var modItemData))
                {
                    var baseItemData = InventoryBase.GetItemData(baseItemType);
                    modItemData.BaseItemData.colliderPosOffset = baseItemData.colliderPosOffset;
                    modItemData.BaseItemData.colliderScale = baseItemData.colliderScale;
                    modItemData.BaseItemData.posYOffsetInBox = baseItemData.posYOffsetInBox;
                    modItemData.BaseItemData.scaleOffsetInBox = baseItemData.scaleOffsetInBox;
                    modItemData.BaseItemData.itemDimension = baseItemData.itemDimension;
                    modItemData.BaseItemData.isTallItem = baseItemData.isTallItem;
                }
            };
        }
        else
        {
            // For custom meshes
            if (meshes.TryGetValue(item.Mesh, out var mesh))
                itemMeshData.mesh = mesh;

            // The secondary mesh is optional: a blank name is skipped, and so is a name that is
            // not among the bundle's meshes.
            if (!string.IsNullOrWhiteSpace(item.MeshSecondary) && meshes.TryGetValue(item.MeshSecondary, out var meshSecondary))
                itemMeshData.meshSecondary = meshSecondary;
        }
    }

    private void ProcessItemMaterials(ItemInfo item, Dictionary<string, Material> materials, ItemMeshData itemMeshData)
    {
        // Process primary material
        if (materials.TryGetValue(item.Material, out var material))
        {
            // needs InventoryBase materials, so defer to the base game's Awake
            CreateLightingAwareMaterial(material, m => itemMeshData.material = m);
        }

        // Process secondary material
        if (materials.TryGetValue(item.MaterialSecondary, out var materialSecondary))
        {
            // The secondary material goes through the same deferred rebuild as the primary
            // material.
            CreateLightingAwareMaterial(materialSecondary, m => itemMeshData.materialSecondary = m);
        }

        // Process material list
        itemMeshData.materialList ??= [];
        // Each list material is appended when its handler runs. Names that are not in the bundle's
        // materials are skipped.
        foreach (var matName in item.MaterialList)
        {
            if (materials.TryGetValue(matName, out var mat))
            {
                CreateLightingAwareMaterial(mat, m => itemMeshData.materialList.Add(m));
            }
        }
    }

    /// <summary>
    /// Subscribes a handler that runs when InventoryBase wakes. It clones the template material,
    /// copies onto it each source texture whose property the template also has, and passes the
    /// result to assign. It then sets _Color and records the material with that colour in
    /// LightingAwareMaterials. When no template is found, the source material is passed on
    /// unchanged and is not recorded.
    /// </summary>
    private void CreateLightingAwareMaterial(Material source, Action<Material> assign)
    {
        EplRuntimeData.Events.OnInventoryBaseAwake += () =>
        {
            var template = FindTemplateMaterial();
            if (!template)
            {
                ModLogger.Error($"No plain-shader base game item material found to template '{source.name}'; using the bundle material as-is.");
                assign(source);
                return;
            }

            var material = new Material(template);
            material.CopyPropertiesFromMaterial(template);
            // Textures whose property name the template lacks are dropped.
            foreach (var textureName in source.GetTexturePropertyNames())
            {
                if (material.HasProperty(textureName))
                    material.SetTexture(textureName, source.GetTexture(textureName));
            }

            // assign stores a reference, so the colour set afterwards still applies to the
            // material it received.
            assign(material);

            var targetColor = new Color(0.885f, 0.885f, 0.885f, 1f);
            material.SetColor("_Color", targetColor);

            EplRuntimeData.Caches.LightingAwareMaterials.Add((material, targetColor));
        };
    }

    /// <summary>
    /// Must run only after InventoryBase.Instance exists, which is why it is called from within the
    /// awake handlers. It returns the cached template if there is one. Otherwise it scans the
    /// base-game item entries and looks for a material with _MainTex and _Color but no
    /// _MainTexArray. The first shader whose name contains StandardOptimized is returned at once;
    /// failing that, the first exact "Standard" match is used, then the first other eligible
    /// material. It returns null when no material qualifies.
    /// </summary>
    private Material FindTemplateMaterial()
    {
        if (templateMaterial)
            return templateMaterial;

        var itemMeshDataList = InventoryBase.Instance.m_StockItemData_SO.m_ItemMeshDataList;
        var scan = Mathf.Min(itemMeshDataList.Count, ItemTypeResolver.BaseItemTypeCount); // base-game item types only, skip mod-registered ones

        Material eligibleStandardFallback = null;
        Material eligibleAnyFallback = null;

        for (var i = 0; i < scan; i++)
        {
            var itemMeshData = itemMeshDataList[i];
            Material material = itemMeshData.material, materialSecondary = itemMeshData.materialSecondary;
            var materialList = itemMeshData.materialList ?? [];

            var candidateCount = 0;
            // Slots are filled in the order primary, secondary, then the list entries, so
            // candidates within each item are checked in that order.
            var materialSlots = new Material[2 + materialList.Count];
            materialSlots[candidateCount++] = material;
            materialSlots[candidateCount++] = materialSecondary;
            foreach (var listMaterial in materialList)
                materialSlots[candidateCount++] = listMaterial;

            foreach (var candidate in materialSlots)
            {
                // Unity's bool conversion on a Material is false for null or destroyed objects, so
                // empty slots are skipped here.
                if (!candidate
                    || !candidate.HasProperty("_MainTex")
                    || !candidate.HasProperty("_Color")
                    || candidate.HasProperty("_MainTexArray"))
                    continue;

                var shaderName = candidate.shader.name;
                // Caches the match and returns it in one step, ending the scan early.
                if (shaderName.Contains("StandardOptimized"))
                    return templateMaterial = candidate;

                if (shaderName == "Standard")
                    eligibleStandardFallback ??= candidate;
                else
                    eligibleAnyFallback ??= candidate;
            }
        }

        // The fallbacks are used only after every base-game entry has been scanned. A null result
        // is cached too, which keeps the next call scanning.
        return templateMaterial = eligibleStandardFallback ?? eligibleAnyFallback;
    }

    /// <summary>
    /// Registers the item in the lookup, restock, shop and item libraries. The item's ItemType is
    /// parsed with Enum.Parse, so an unknown name throws.
    /// </summary>
    private void ProcessItem(ItemInfo item, BundleInfo bundleInfo)
    {
        var itemType = Enum.Parse<EItemType>(item.ItemType);

        // Process spawn pack type
        if (item.IsCardBox)
        {
            // A card box is mapped to the item type of the pack it spawns.
            var spawnPackType = Enum.Parse<EItemType>(item.SpawnsPackType);
            EplRuntimeData.Assets.LookupLibrary.SpawnPackLookup[itemType] = spawnPackType;
        }

        // Process bulk box
        if (item.IsBulkBox)
        {
            var expansionType = Enum.Parse<ECardExpansionType>(item.CardExpansion);
            // Each expansion gets a list of (minimum value, item type) pairs; GetOrAdd creates the
            // list the first time the expansion is seen.
            EplRuntimeData.Assets.ItemLibrary.BulkBoxes
                .GetOrAdd(expansionType, _ => [])
                .Add((item.MinValue, itemType));
        }

        // Process card pack
        if (item.IsCardPack)
        {
            var cardExpansion = Enum.Parse<ECardExpansionType>(item.CardExpansion);
            var packType = Enum.Parse<ECollectionPackType>(item.PackType);
            // Explicit weight maps take priority, and GenerationWeights are used only when those
            // maps are empty. Rarity names that fail to parse are dropped in ToRarityWeights.
            var normalWeights = item.NormalWeights.Count > 0
                ? ToRarityWeights(item.NormalWeights.Select(kvp => (kvp.Key, kvp.Value)))
                : ToRarityWeights(item.GenerationWeights.Select(gw => (gw.Rarity, gw.NormalWeight)));
            var godWeights = item.GodWeights.Count > 0
                ? ToRarityWeights(item.GodWeights.Select(kvp => (kvp.Key, kvp.Value)))
                : ToRarityWeights(item.GenerationWeights.Select(gw => (gw.Rarity, gw.GodPackWeight)));

            // Build per-slot rarity weights from the bundle's slot weights, or else from each rarity's
            // GuaranteedSlots assignment; a slot with none falls back to a copy of the normal weights.
            var slotWeights = new SortedDictionary<PackSlot, Dictionary<ERarity, float>>();
            // Slot weights from the bundle fill only the slots they name. The fallback branch
            // gives every slot an entry. The SortedDictionary keeps slots ordered by their
            // PackSlot value.
            if (item.SlotWeights.Count > 0)
            {
                foreach (var (slotKey, rarityWeights) in item.SlotWeights)
                {
                    // Keys that do not parse as PackSlot are skipped. Enum.TryParse also accepts
                    // comma-separated flag names, so one key can cover several slots.
                    if (!Enum.TryParse<PackSlot>(slotKey, out var bundleSlot))
                        continue;

                    var parsed = ToRarityWeights(rarityWeights.Select(kvp => (kvp.Key, kvp.Value)));
                    // The key is spread across every PackSlot value other than None and All that
                    // shares a bit with it.
                    foreach (var flag in Enum.GetValues(typeof(PackSlot)).Cast<PackSlot>())
                    {
                        if (flag == PackSlot.None || flag == PackSlot.All)
                            continue;
                        if ((bundleSlot & flag) == 0)
                            continue;
                        // Each slot gets its own copy of the dictionary, so slots do not share one
                        // dictionary instance. A later key that covers the same slot replaces the
                        // earlier weights.
                        slotWeights[flag] = new Dictionary<ERarity, float>(parsed);
                    }
                }
            }
            else
            {
                foreach (var slot in Enum.GetValues(typeof(PackSlot)).Cast<PackSlot>())
                {
                    if (slot == PackSlot.None || slot == PackSlot.All)
                        continue;
                    var parsed = new Dictionary<ERarity, float>();
                    // For example, a rarity whose GuaranteedSlots covers this slot and whose
                    // NormalWeight is 5 adds that rarity with weight 5 to this slot. Several
                    // rarities can build up in one slot, and a repeated rarity keeps its last
                    // weight.
                    foreach (var gw in item.GenerationWeights)
                    {
                        if (string.IsNullOrWhiteSpace(gw.GuaranteedSlots))
                            continue;
                        if (!Enum.TryParse<PackSlot>(gw.GuaranteedSlots, out var assigned))
                            continue;
                        if ((assigned & slot) == 0)
                            continue;
                        if (!Enum.TryParse<ERarity>(gw.Rarity, out var rarity))
                            continue;
                        parsed[rarity] = gw.NormalWeight;
                    }
                    // A slot that no rarity covers gets a copy of the normal weights.
                    slotWeights[slot] = parsed.Count > 0 ? parsed : new Dictionary<ERarity, float>(normalWeights);
                }
            }

            var cardGenerationData = new CardGenerationData
            {
                Expansion = cardExpansion,
                PackType = packType,
                CanHaveDuplicates = item.CanHaveDuplicates,
                CanHaveGodPack = item.CanHaveGodPacks,
                GodPackPercentage = item.GodPackPercentage,
                NormalGenerationWeights = normalWeights,
                GodGenerationWeights = godWeights,
                PackSlotWeights = slotWeights,
            };

            // Set pack generators
            if (Enum.TryParse<PackGenerationStrategy>(item.PackGenerationStrategy, out var packGenerationStrategy))
            {
                // Strategy and PackGenerator are set only when the strategy name parses; otherwise
                // they keep their defaults.
                cardGenerationData.Strategy = packGenerationStrategy;
                // The factory receives cardGenerationData after all its weights are set.
                cardGenerationData.PackGenerator = PackGeneratorFactory.For(packGenerationStrategy, cardGenerationData);
            }

            // The god-pack generator is created whether or not a normal strategy parsed.
            cardGenerationData.GodPackGenerator = PackGeneratorFactory.For(PackGenerationStrategy.GodPack, cardGenerationData);
            EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup[itemType] = cardGenerationData;
            // A later pack item with the same pack type replaces the expansion recorded here.
            EplRuntimeData.Assets.LookupLibrary.ExpansionLookup[packType] = cardExpansion;

            // The item list for each expansion is created on first use, and each card-pack item is
            // appended to it.
            if (!EplRuntimeData.Assets.LookupLibrary.ExpansionItemLookup.TryGetValue(
                cardExpansion,
                out var expansionItems))
            {
                expansionItems = [];
                EplRuntimeData.Assets.LookupLibrary.ExpansionItemLookup[cardExpansion] = expansionItems;
            }

            expansionItems.Add(itemType);
        }

        // Build restock data
        var itemFlags = (item.IsCardBox || item.IsCardPack) ? ItemFlags.TCG : (item.AddItemAsBoardGame ? ItemFlags.BoardGame : ItemFlags.None) | (item.AddItemAsAccessory ? ItemFlags.Accessory : ItemFlags.None) | (item.AddItemAsFigurine ? ItemFlags.Figurine : ItemFlags.None);

        // itemFlags is TCG alone for card boxes and packs. Otherwise it ORs the board game,
        // accessory and figurine flags, so an item marked as both board game and figurine carries
        // both flags. The restock list for each item type is created on first use.
        if (!EplRuntimeData.Assets.LookupLibrary.RestockDataLookup.TryGetValue(itemType, out var restockDataList))
        {
            restockDataList = [];
            EplRuntimeData.Assets.LookupLibrary.RestockDataLookup[itemType] = restockDataList;
        }

        // TryAdd keeps the first shop linked to an item type. The shop is linked only when
        // PhoneAppId names a registered custom shop.
        if (!string.IsNullOrWhiteSpace(item.PhoneAppId) && EplRuntimeData.Assets.ShopLibrary.CustomShops.TryGetValue(item.PhoneAppId, out var customShop))
            EplRuntimeData.Assets.ShopLibrary.ItemShopLookup.TryAdd(itemType, customShop);

        // Each box size adds one entry to this item's restock list and one to the global
        // RestockEntries, so an item with both sizes gets two of each.
        if (item.HasSmallBox)
        {
            var smallBox = new RestockData
            {
                name = item.Name,
                isBigBox = false,
                licenseShopLevelRequired = item.SmallBoxLicenseLevelRequirement,
                licensePrice = item.SmallBoxLicensePrice,
                itemType = itemType,
                isHideItemUntilUnlocked = item.SmallBoxHideTillUnlocked,
                ignoreDoubleImage = item.SmallBoxIgnoreDoubleImage
            };

            restockDataList.Add(smallBox);
            EplRuntimeData.Assets.ItemLibrary.RestockEntries.Add(new ModRestockData
            {
                ItemFlags = itemFlags,
                PhoneAppId = item.PhoneAppId,
                RestockData = smallBox
            });
        }

        if (item.HasBigBox)
        {
            var bigBox = new RestockData
            {
                name = item.Name,
                isBigBox = true,
                licenseShopLevelRequired = item.BigBoxLicenseLevelRequirement,
                licensePrice = item.BigBoxLicensePrice,
                itemType = itemType,
                isHideItemUntilUnlocked = item.BigBoxHideTillUnlocked,
                ignoreDoubleImage = item.BigBoxIgnoreDoubleImage
            };

            restockDataList.Add(bigBox);
            EplRuntimeData.Assets.ItemLibrary.RestockEntries.Add(new ModRestockData
            {
                ItemFlags = itemFlags,
                PhoneAppId = item.PhoneAppId,
                RestockData = bigBox
            });
        }

        // The item is hidden until unlocked if either box size asks for it. The box follows a
        // pack's price only for a card box with AutoSetBoxPrice. PriceAffectedBy names that fail
        // to parse are dropped, and a null list gives an empty one.
        var modItemData = new ModItemData
        {
            Icon = new StreamingAsset<Sprite>(bundleInfo.BundlePath, item.SpriteName),
            BaseItemData = new ItemData
            {
                name = item.Name,
                category = Enum.Parse<EItemCategory>(item.ItemCategory),
                iconScale = 1f,
                baseCost = item.BaseCost,
                marketPriceMaxPercent = item.MaxMarketPricePercent,
                marketPriceMinPercent = item.MinMarketPricePercent,
                boxFollowItemPrice = (item.IsCardBox && item.AutoSetBoxPrice) ? Enum.Parse<EItemType>(item.SpawnsPackType) : EItemType.None,
                isNotBoosterPack = !item.IsCardPack,
                isTallItem = item.IsTallItem,
                isHideItemUntilUnlocked = item.BigBoxHideTillUnlocked || item.SmallBoxHideTillUnlocked,
                posYOffsetInBox = item.InBoxOffsetY,
                scaleOffsetInBox = item.InBoxOffsetScale,
                itemDimension = item.ItemDeminsion.ToUnityVector(),
                colliderPosOffset = item.CollidorPosOffset.ToUnityVector(),
                colliderScale = item.ColliderScale.ToUnityVector(),
                affectedPriceChangeType = item.PriceAffectedBy?.Select(price => price.TryParseToEnum<EPriceChangeType>()).Where(x => x.HasValue).Select(x => x.Value).ToList() ?? [],
            }
        };

        // A blank value, or "None" in any letter case, leaves the item's own prices in place.
        if (!string.IsNullOrWhiteSpace(item.FollowItemPrice) && !item.FollowItemPrice.Equals("None", StringComparison.OrdinalIgnoreCase))
        {
            var baseItemType = Enum.Parse<EItemType>(item.FollowItemPrice);
            // Runs when the restock manager wakes. It copies the base item's cost and market
            // percentage bounds onto whichever ModItemData is stored for this item type at that
            // time.
            EplRuntimeData.Events.OnRestockManagerAwake += () =>
            {
                var modItemData = EplRuntimeData.Assets.ItemLibrary.ItemData[itemType];
                var itemData = InventoryBase.GetItemData(baseItemType);
                modItemData.BaseItemData.baseCost = itemData.baseCost;
                modItemData.BaseItemData.marketPriceMaxPercent = itemData.marketPriceMaxPercent;
                modItemData.BaseItemData.marketPriceMinPercent = itemData.marketPriceMinPercent;
            };
        }

        // Track sprayable items
        if (item.IsSprayCan)
        {
            EplRuntimeData.Assets.ItemLibrary.SprayCanList.Add(itemType);
        }

        bundleInfo.itemTypes.Add(itemType);
        // This is stored during loading, before any deferred handler that reads it can run.
        EplRuntimeData.Assets.ItemLibrary.ItemData[itemType] = modItemData;

        // Register save data
        EplRuntimeData.Services.SaveDataManager.RegisterSaveData(
            bundleInfo.BundleId,
            itemType,
            new ItemSaveData());
    }

    /// <summary>
    /// Converts JSON-serialized weights keyed by rarity string into an enum-keyed dictionary.
    /// </summary>
    private Dictionary<ERarity, float> ToRarityWeights(IEnumerable<(string Key, float Weight)> entries)
    {
        // Unparseable keys are dropped, and a repeated rarity keeps its last weight; for example,
        // a rarity listed with weight 1 and then weight 2 ends up with 2.
        var result = new Dictionary<ERarity, float>();
        foreach (var (key, weight) in entries)
        {
            if (Enum.TryParse<ERarity>(key, out var rarity))
                result[rarity] = weight;
        }
        return result;
    }
}
