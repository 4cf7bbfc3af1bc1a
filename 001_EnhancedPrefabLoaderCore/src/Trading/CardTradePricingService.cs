/*
 * Gives the customer's card a market price and an asking price. Saved trade data is copied back
 * unchanged. Otherwise the asking price is a random markup that grows with how many price tiers
 * the card's market price passes.
 */
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Trading;

internal class CardTradePricingService
{
	public void CalculateAskingPrice(CustomerTradeCardScreen screen, CardData customerCard, CustomerTradeData customerTradeData)
	{
		screen.m_SellCardMarketPrice = CPlayerData.GetCardMarketPrice(customerCard);
		if (customerTradeData != null)
		{
			screen.m_SellCardAskPrice = customerTradeData.m_SellCardAskPrice;
			screen.m_MaxDeclineCount = customerTradeData.m_MaxDeclineCount;
			screen.m_DeclineCount = customerTradeData.m_DeclineCount;
			return;
		}
		screen.m_SellCardAskPrice = this.CalculateInitialAskingPrice(screen.m_SellCardMarketPrice);
		// The integer overload excludes the maximum, so a customer tolerates 0 to 4 declines.
		screen.m_MaxDeclineCount = Random.Range(0, 5);
		screen.m_DeclineCount = 0;
	}

	private float CalculateInitialAskingPrice(float marketPrice)
	{
		float multiplier = Random.Range(0.7f, 1.2f);
		// Tiers add up: every threshold passed adds its own extra. A card worth 150 passes 10, 20
		// and 100, so its multiplier is 0.7–1.2 plus up to 0.03 + 0.04 + 0.05.
		foreach (var (threshold, minExtra, maxExtra) in PriceTiers)
		{
			if (marketPrice > threshold)
			{
				multiplier += Random.Range(minExtra, maxExtra);
			}
		}
		return multiplier * marketPrice;
	}

	/// <summary>
	/// The comparison is strictly greater, so a card worth exactly 10 gets no extra from the first
	/// tier.
	/// </summary>
	private static readonly (float Threshold, float MinExtra, float MaxExtra)[] PriceTiers = new (float Threshold, float MinExtra, float MaxExtra)[]
	{
		(10f, 0f, 0.03f),
		(20f, 0f, 0.04f),
		(100f, 0.01f, 0.05f),
		(300f, 0.01f, 0.06f),
		(500f, 0.01f, 0.08f),
		(1000f, 0.01f, 0.1f),
		(2000f, 0.02f, 0.11f),
		(5000f, 0.03f, 0.12f),
		(8000f, 0.03f, 0.12f)
	};
}
