/*
 * Configures and queries registered card expansions that live in the shared runtime asset library,
 * keyed by expansion type. The setters look up the expansion and overwrite its price generator,
 * exp generator or foil chance on the stored expansion object. The generate methods look up the
 * expansion, and for prices also the card, then delegate to whichever generator is stored at that
 * moment. Every method throws ArgumentException for an unregistered expansion type, so a setter
 * only works once its expansion has been registered.
 */
using System;
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.Core.Models.Runtime;

namespace EnhancedPrefabLoader.Core.Services;

internal class CardExpansionService : ICardExpansionService
{
	/// <summary>
	/// Replaces the generator on the stored expansion object, so every later price request for this
	/// expansion goes through it.
	/// </summary>
	public void SetCardPriceGenerator(ECardExpansionType expansionType, ICardPriceGenerator generator)
	{
		if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData expansion))
		{
			throw new ArgumentException($"{expansionType} is not a registered card expansion.");
		}
		expansion.CardPriceGenerator = generator;
	}

	public void SetCardExpGenerator(ECardExpansionType expansionType, ICardExpGenerator generator)
	{
		if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData expansion))
		{
			throw new ArgumentException($"{expansionType} is not a registered card expansion.");
		}
		expansion.CardExpGenerator = generator;
	}

	/// <summary>
	/// The value is stored as given, with no clamping to any range.
	/// </summary>
	public void SetFoilChance(ECardExpansionType expansionType, float foilChance)
	{
		if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData expansion))
		{
			throw new ArgumentException($"{expansionType} is not a registered card expansion.");
		}
		expansion.FoilChance = foilChance;
	}

	/// <summary>
	/// The generator gets the card's border type, the monster's rarity and the expansion's rarity
	/// data, which are all read from the registered card. The caller supplies only the foil flag.
	/// </summary>
	public float GenerateCardMarketPrice(ECardExpansionType cardExpansionType, EMonsterType monsterType, bool isFoil)
	{
		if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardExpansionType, out ModCardExpansionData expansion))
		{
			throw new ArgumentException($"{cardExpansionType} is not a registered card expansion.");
		}
		// A monster type that is unknown to this expansion throws here, before the generator is
		// called.
		if (!expansion.Cards.TryGetValue(monsterType, out ModCardData card))
		{
			throw new ArgumentException($"{monsterType} is not a registered card in expansion {cardExpansionType}.");
		}
		return expansion.CardPriceGenerator.GenerateCardMarketPrice(cardExpansionType, monsterType, card.BorderType, card.MonsterData.Rarity, expansion.Rarities, isFoil);
	}

	/// <summary>
	/// Does the same lookup and delegation as the overload above, but takes the expansion, monster
	/// and foil flag from the CardData.
	/// </summary>
	public float GenerateCardMarketPrice(CardData cardData)
	{
		if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType, out ModCardExpansionData expansion))
		{
			throw new ArgumentException($"{cardData.expansionType} is not a registered card expansion.");
		}
		if (!expansion.Cards.TryGetValue(cardData.monsterType, out ModCardData card))
		{
			throw new ArgumentException($"{cardData.monsterType} is not a registered card in expansion {cardData.expansionType}.");
		}
		return expansion.CardPriceGenerator.GenerateCardMarketPrice(cardData.expansionType, cardData.monsterType, card.BorderType, card.MonsterData.Rarity, expansion.Rarities, cardData.isFoil);
	}

	/// <summary>
	/// Unlike the price methods, this never checks that the card is registered in the expansion. It
	/// passes the whole CardData to the exp generator.
	/// </summary>
	public float GenerateCardExp(CardData cardData)
	{
		if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType, out ModCardExpansionData expansion))
		{
			throw new ArgumentException($"{cardData.expansionType} is not a registered card expansion.");
		}
		return expansion.CardExpGenerator.CalculateExp(cardData);
	}
}
