using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Models;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// Handles card pack generation, item pricing and box licences. The pack members throw
/// <see cref="System.ArgumentException"/> for an item that is not a registered card pack.
/// </summary>
public interface IItemService
{
    /// <summary>
    /// Sets a fully custom generator for the pack's normal (not god) packs.
    /// </summary>
    /// <param name="pack">The pack item to configure.</param>
    /// <param name="generator">The generator implementation.</param>
    void SetPackGenerator(EItemType pack, IPackGenerator generator);

    /// <summary>
    /// Sets the normal rarity weight of a pack. A pack without normal weights is left as it is.
    /// </summary>
    /// <param name="pack">The pack item to configure.</param>
    /// <param name="rarity">The rarity to update.</param>
    /// <param name="weight">The new weight.</param>
    void SetNormalGenerationWeight(EItemType pack, ERarity rarity, float weight);

    /// <summary>
    /// Sets the god-pack rarity weight of a pack. A pack without god weights is left as it is.
    /// </summary>
    /// <param name="pack">The pack item to configure.</param>
    /// <param name="rarity">The rarity to update.</param>
    /// <param name="weight">The new weight.</param>
    void SetGodGenerationWeight(EItemType pack, ERarity rarity, float weight);

    /// <summary>
    /// Sets the weight of a rarity within one pack slot. A slot the pack lacks is ignored.
    /// </summary>
    /// <param name="pack">The pack item to configure.</param>
    /// <param name="slot">The slot to update.</param>
    /// <param name="rarity">The slot rarity.</param>
    /// <param name="weight">The new weight.</param>
    void SetSlotWeight(EItemType pack, PackSlot slot, ERarity rarity, float weight);

    /// <summary>
    /// Sets the price generator for every item of a bundle; it wins over the built-in pricing.
    /// </summary>
    /// <param name="bundleId">The bundle ID whose items should use the generator.</param>
    /// <param name="generator">The generator implementation.</param>
    void SetItemPriceGenerator(string bundleId, IItemPriceGenerator generator);

    /// <summary>
    /// Generates the cards of one pack, firing the before and after pack events.
    /// </summary>
    /// <param name="pack">The pack item to generate content for.</param>
    /// <returns>The generated pack cards.</returns>
    List<CardData> GeneratePackContent(EItemType pack);

    /// <summary>
    /// Generates the purchase cost of an item.
    /// </summary>
    /// <param name="itemType">The item type to price.</param>
    /// <returns>The generated item cost.</returns>
    float GenerateItemCost(EItemType itemType);

    /// <summary>
    /// Generates the market price of an item from its cost and a random markup.
    /// </summary>
    /// <param name="itemType">The item type being stocked.</param>
    /// <param name="costPrice">The cost price of the item.</param>
    /// <param name="minMarkup">The minimum randomized markup.</param>
    /// <param name="maxMarkup">The maximum randomized markup.</param>
    /// <returns>The generated market price.</returns>
    float GenerateItemMarketPrice(EItemType itemType, float costPrice, float minMarkup, float maxMarkup);

    /// <summary>
    /// Sets the god-pack chance of a pack, as a fraction (0.05 is about 5 in 100).
    /// </summary>
    /// <param name="pack">The pack item to configure.</param>
    /// <param name="percentage">The new god-pack chance.</param>
    void SetGodPackPercentage(EItemType pack, float percentage);

    /// <summary>
    /// Enables or disables god packs for a pack and sets their chance.
    /// </summary>
    /// <param name="pack">The pack item to configure.</param>
    /// <param name="enabled">Whether rolling for a god pack is enabled.</param>
    /// <param name="percentage">The new god-pack chance.</param>
    void SetGodPack(EItemType pack, bool enabled, float percentage);

    /// <summary>
    /// Toggles whether a pack can roll god packs.
    /// </summary>
    /// <param name="pack">The pack item to update.</param>
    /// <param name="enabled">Whether god packs should be available.</param>
    void SetCanHaveGodPacks(EItemType pack, bool enabled);

    /// <summary>
    /// Copies another item's base cost and markup range onto an item, once.
    /// </summary>
    /// <param name="itemType">The item to update.</param>
    /// <param name="sourceItemType">The source item to copy pricing from.</param>
    void SetFollowItemPrice(EItemType itemType, EItemType sourceItemType);

    /// <summary>
    /// Sets the market price markup range of an item.
    /// </summary>
    /// <param name="itemType">The item to update.</param>
    /// <param name="min">The minimum markup percentage.</param>
    /// <param name="max">The maximum markup percentage.</param>
    void SetMarketPricePercent(EItemType itemType, float min, float max);

    /// <summary>
    /// Makes a box item cost 8 times another item's price; None returns it to its own pricing.
    /// </summary>
    /// <param name="itemType">The box item to update.</param>
    /// <param name="followItemType">The item whose price the box should follow.</param>
    void SetAutoBoxPrice(EItemType itemType, EItemType followItemType);

    /// <summary>
    /// Sets the licence price of a box item and size.
    /// </summary>
    /// <param name="itemType">The box item to update.</param>
    /// <param name="isBigBox">Whether the update targets the big box license.</param>
    /// <param name="price">The new license price.</param>
    void SetLicensePrice(EItemType itemType, bool isBigBox, float price);

    /// <summary>
    /// Sets the shop level needed to unlock the licence of a box item and size.
    /// </summary>
    /// <param name="itemType">The box item to update.</param>
    /// <param name="isBigBox">Whether the requirement targets the big box license.</param>
    /// <param name="level">The required shop level.</param>
    void SetLicenseLevel(EItemType itemType, bool isBigBox, int level);
}
