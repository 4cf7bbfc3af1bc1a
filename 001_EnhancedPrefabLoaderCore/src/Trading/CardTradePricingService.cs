using System;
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
		// The integer Range excludes its maximum, so 0 to 4 declines are allowed.
		screen.m_MaxDeclineCount = UnityEngine.Random.Range(0, 5);
		screen.m_DeclineCount = 0;
	}

	private float CalculateInitialAskingPrice(float marketPrice)
	{
		// The base multiplier is 0.7 to 1.2. Every tier whose threshold the market price exceeds
		// adds more. Example: a price of 150 passes 10, 20 and 100, giving 0.71 to 1.32, so an ask
		// of about 106.5 to 198.
		float num = UnityEngine.Random.Range(0.7f, 1.2f);
		foreach (ValueTuple<float, float, float> valueTuple in CardTradePricingService.PriceTiers)
		{
			if (marketPrice > valueTuple.Item1)
			{
				num += UnityEngine.Random.Range(valueTuple.Item2, valueTuple.Item3);
			}
		}
		return num * marketPrice;
	}

	/// <summary>
	/// Each entry is a price threshold followed by the minimum and maximum extra multiplier.
	/// </summary>
	private static readonly ValueTuple<float, float, float>[] PriceTiers = new ValueTuple<float, float, float>[]
	{
		new ValueTuple<float, float, float>(10f, 0f, 0.03f),
		new ValueTuple<float, float, float>(20f, 0f, 0.04f),
		new ValueTuple<float, float, float>(100f, 0.01f, 0.05f),
		new ValueTuple<float, float, float>(300f, 0.01f, 0.06f),
		new ValueTuple<float, float, float>(500f, 0.01f, 0.08f),
		new ValueTuple<float, float, float>(1000f, 0.01f, 0.1f),
		new ValueTuple<float, float, float>(2000f, 0.02f, 0.11f),
		new ValueTuple<float, float, float>(5000f, 0.03f, 0.12f),
		new ValueTuple<float, float, float>(8000f, 0.03f, 0.12f)
	};
}
