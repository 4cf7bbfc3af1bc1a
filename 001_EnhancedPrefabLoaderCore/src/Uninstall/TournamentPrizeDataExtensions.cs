/*
 * A prize counts as removed content if it is a card from one of the given expansions or an item of
 * one of the given types.
 */
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Uninstall;

internal static class TournamentPrizeDataExtensions
{
	internal static bool IsBundleContent(this TournamentPrizeData prize, HashSet<ECardExpansionType> cardExpansions, HashSet<EItemType> items)
	{
		return (prize.IsCard() && cardExpansions.Contains(prize.m_CardData.expansionType)) || (prize.IsItem() && items.Contains(prize.m_ItemType));
	}
}
