/*
 * Checks each card expansion in a bundle and marks it invalid on any error. Missing foil masks,
 * card backs and card sprites only produce warnings. The checks are independent and none of them
 * stops early, so one expansion can report several errors in a single pass. IsValid is only ever
 * set to false here, never back to true.
 */
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Cards.PriceGenerators;
using EnhancedPrefabLoader.Shared.Models;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.LoadingPipeline.Validators;

internal class CardExpansionValidator
{
    internal void Validate(List<CardExpansionInfo> cardExpansions, BundleInfo bundleInfo)
    {
        foreach (var cardExpansionInfo in cardExpansions)
        {
            if (string.IsNullOrWhiteSpace(cardExpansionInfo.Name))
            {
                // A blank Name does not stop the remaining checks, and their messages then contain
                // the blank name.
                bundleInfo.errors.Add($"A card expansion in {bundleInfo.Name} is missing a Name and will not be processed");
                ModLogger.Error($"A card expansion in {bundleInfo.Name} is missing a Name and will not be processed");
                cardExpansionInfo.IsValid = false;
            }
            
            if (string.IsNullOrWhiteSpace(cardExpansionInfo.FoilMask))
            {
                bundleInfo.warnings.Add($"{cardExpansionInfo.Name} is missing a foil mask");
                ModLogger.Warning($"{cardExpansionInfo.Name} is missing a foil mask");
            }

            if (string.IsNullOrWhiteSpace(cardExpansionInfo.Cardback))
            {
                bundleInfo.warnings.Add($"{cardExpansionInfo.Name} is missing a card back");
                ModLogger.Warning($"{cardExpansionInfo.Name} is missing a card back");
            }

            // CardExpansion must parse as an ECardExpansionType name. Enum.TryParse compares
            // case-sensitively here.
            if (!System.Enum.TryParse(cardExpansionInfo.CardExpansion, out ECardExpansionType _))
            {
                bundleInfo.errors.Add($"{cardExpansionInfo.Name} has an invalid expansion type and will not be processed");
                ModLogger.Error($"{cardExpansionInfo.Name} has an invalid expansion type and will not be processed");
                cardExpansionInfo.IsValid = false;
            }

            // This catches strategies the sanitizer did not reset, meaning values not flagged as
            // API-supplied that do not parse as a CardPriceGenerationStrategy.
            if (!System.Enum.TryParse(cardExpansionInfo.CardPriceStrategy, out CardPriceGenerationStrategy _))
            {
                bundleInfo.errors.Add($"{cardExpansionInfo.Name} has an invalid card price strategy '{cardExpansionInfo.CardPriceStrategy}' and will not be processed");
                ModLogger.Error($"{cardExpansionInfo.Name} has an invalid card price strategy '{cardExpansionInfo.CardPriceStrategy}' and will not be processed");
                cardExpansionInfo.IsValid = false;
            }

            // An empty rarity list is an error. Otherwise, each entry must parse as an ERarity,
            // and every bad entry gets its own error.
            if (cardExpansionInfo.Rarities.Count == 0)
            {
                bundleInfo.errors.Add($"{cardExpansionInfo.Name} has no rarities asigned to it and will not be processed.");
                ModLogger.Error($"{cardExpansionInfo.Name} has no rarities asigned to it and will not be processed.");
                cardExpansionInfo.IsValid = false;
            }
            else
            {
                foreach (var rarity in cardExpansionInfo.Rarities)
                {
                    if (!System.Enum.TryParse(rarity, out ERarity _))
                    {
                        bundleInfo.errors.Add($"The rarity {rarity} in {cardExpansionInfo.Name} is invalid");
                        ModLogger.Error($"The rarity {rarity} in {cardExpansionInfo.Name} is invalid");
                        cardExpansionInfo.IsValid = false;
                    }
                }
            }

            // An empty card list is an error. Otherwise, each card is checked for a name, sprite,
            // rarity, border type and element type.
            if (cardExpansionInfo.Cards.Count == 0)
            {
                bundleInfo.errors.Add($"{cardExpansionInfo.Name} has no cards assigned to it and will not be processed.");
                ModLogger.Error($"{cardExpansionInfo.Name} has no cards assigned to it and will not be processed.");
                cardExpansionInfo.IsValid = false;
            }
            else
            {
                foreach (var card in cardExpansionInfo.Cards)
                {
                    if (string.IsNullOrWhiteSpace(card.Name))
                    {
                        bundleInfo.errors.Add($"A card in {cardExpansionInfo.Name} is missing a name. Expansion will not be processed");
                        ModLogger.Error($"A card in {cardExpansionInfo.Name} is missing a name. Expansion will not be processed");
                        cardExpansionInfo.IsValid = false;
                    }

                    if (string.IsNullOrWhiteSpace(card.Sprite))
                    {
                        bundleInfo.warnings.Add($"{card.Name} in expansion {cardExpansionInfo.Name} is missing a sprite");
                        ModLogger.Warning($"{card.Name} in expansion {cardExpansionInfo.Name} is missing a sprite");
                    }

                    // The card's rarity must be a valid ERarity and also appear in this
                    // expansion's Rarities list. For example, a Rare card in an expansion listing
                    // only [Common] is an error, even though Rare is a valid ERarity.
                    if (!System.Enum.TryParse(card.Rarity, out ERarity _) || !cardExpansionInfo.Rarities.Contains(card.Rarity))
                    {
                        bundleInfo.errors.Add($"{card.Name} in expansion {cardExpansionInfo.Name} has an invalid rarity. Expansion will not be processed");
                        ModLogger.Error($"{card.Name} in expansion {cardExpansionInfo.Name} has an invalid rarity. Expansion will not be processed");
                        cardExpansionInfo.IsValid = false;
                    }

                    if (!System.Enum.TryParse(card.BorderType, out ECardBorderType _))
                    {
                        bundleInfo.errors.Add($"{card.Name} in expansion {cardExpansionInfo.Name} has an invalid border type. Expansion will not be processed");
                        ModLogger.Error($"{card.Name} in expansion {cardExpansionInfo.Name} has an invalid border type. Expansion will not be processed");
                        cardExpansionInfo.IsValid = false;
                    }

                    // The element type must parse as an EElementIndex name.
                    if (!System.Enum.TryParse(card.ElementType, out EElementIndex _))
                    {
                        bundleInfo.errors.Add($"{card.Name} in expansion {cardExpansionInfo.Name} has an invalid element type. Expansion will not be processed");
                        ModLogger.Error($"{card.Name} in expansion {cardExpansionInfo.Name} has an invalid element type. Expansion will not be processed");
                        cardExpansionInfo.IsValid = false;
                    }
                }
            }
        }
    }
}
