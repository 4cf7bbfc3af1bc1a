/*
 * Strips prizes from the given card expansions and item types out of the main tournament prize
 * lists, every play table's customer tournament data and the player's own tournament data. Only
 * prizes in the main prize lists are counted and valued. Elsewhere matching prizes are just
 * dropped, and a matching target prize is cleared.
 */
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Uninstall;

internal class TournamentRemovalStrategy : IAssetRemovalStrategy
{
	public TournamentRemovalStrategy(HashSet<ECardExpansionType> cardExpansions, HashSet<EItemType> items)
	{
		this.cardExpansions = cardExpansions;
		this.items = items;
	}

	public RemovalResult RemoveAssets()
	{
		int removed = 0;
		float value = 0f;
		TournamentData tournamentData = CPlayerData.m_TournamentData;
		if (tournamentData != null)
		{
			foreach (TournamentPrizeDataList tournamentPrizeDataList in tournamentData.m_PrizeDataList)
			{
				foreach (TournamentPrizeData prize in tournamentPrizeDataList.m_PrizeDataList.Where(p => p.IsBundleContent(this.cardExpansions, this.items)))
				{
					// The count adds the prize's m_Count, not one per prize.
					removed += prize.m_Count;
					value += GetPrizeValue(prize);
				}
				// Removal waits until after the valuing loop, because that loop still enumerates
				// this list through Where.
				tournamentPrizeDataList.m_PrizeDataList.RemoveAll(p => p.IsBundleContent(this.cardExpansions, this.items));
			}
		}
		// The player's own data is appended to the table data, and null entries from either source
		// are skipped.
		foreach (CustomerTournamentData customerTournamentData in CSingleton<ShelfManager>.Instance.m_PlayTableList.SelectMany(t => t.m_CustomerTournamentDataList).Append(CPlayerData.m_PlayerTournamentData).Where(d => d != null))
		{
			customerTournamentData.m_PrizeDataList.RemoveAll(p => p.IsBundleContent(this.cardExpansions, this.items));
			if (customerTournamentData.m_TargetPrizeData != null && customerTournamentData.m_TargetPrizeData.IsBundleContent(this.cardExpansions, this.items))
			{
				// A target prize that matches is cleared, as it can no longer be awarded.
				customerTournamentData.m_TargetPrizeData = null;
			}
		}
		return RemovalResult.Success(removed, value);
	}

	/// <summary>
	/// Cards are priced by card market price and all other prizes by item market price, each
	/// multiplied by the prize count.
	/// </summary>
	private static float GetPrizeValue(TournamentPrizeData prize)
	{
		if (!prize.IsCard())
		{
			return RestockManager.GetItemMarketPrice(prize.m_ItemType) * prize.m_Count;
		}
		return CPlayerData.GetCardMarketPrice(prize.m_CardData) * prize.m_Count;
	}

	private HashSet<ECardExpansionType> cardExpansions;

	private HashSet<EItemType> items;
}
