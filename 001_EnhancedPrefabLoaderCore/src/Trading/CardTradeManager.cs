/*
 * Sets up a customer's trade screen, either by restoring a saved CustomerTradeData or by rolling a
 * fresh offer. SetCustomer flags the player as trading, then decides between trade mode and sell
 * mode and picks the customer's card. SetupTradeMode picks the player's card and drops back to
 * SetupSellMode when none comes back. SetupSellMode has the pricing service fill in the asking
 * price. The UI manager redraws the screen only after every field is set.
 */
using System;
using EnhancedPrefabLoader.Core.Services.Internal;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Trading;

internal class CardTradeManager
{
	public void SetCustomer(CustomerTradeCardScreen screen, Customer customer, CustomerTradeData customerTradeData)
	{
		CSingleton<CustomerManager>.Instance.m_IsPlayerTrading = true;
		screen.m_CurrentCustomer = customer;
		screen.m_HasAccepted = false;
		// With no saved data, the trade chance in percent is the shop level capped at 40.
		// Random.Range(0, 100) on ints returns 0 to 99, so at shop level 25 it is 25 in 100, and
		// at level 60 it is 40 in 100.
		screen.m_IsTrading = (customerTradeData != null) ? customerTradeData.m_IsTrading : (UnityEngine.Random.Range(0, 100) < Math.Min(40, CPlayerData.m_ShopLevel));
		screen.m_CardData_L = (customerTradeData != null) ? customerTradeData.m_CardData_L : this.cardSelectionService.SelectRandomCard();
		if (screen.m_IsTrading)
		{
			this.SetupTradeMode(screen, customerTradeData);
		}
		else
		{
			this.SetupSellMode(screen, customerTradeData);
		}
		this.cardTradeUIManager.UpdateUI(screen);
	}

	private void SetupTradeMode(CustomerTradeCardScreen screen, CustomerTradeData customerTradeData)
	{
		// In the fresh branch customerTradeData is null, so SelectPlayerCard always receives null
		// here.
		screen.m_CardData_R = (customerTradeData != null) ? customerTradeData.m_CardData_R : this.cardSelectionService.SelectPlayerCard(screen.m_CardData_L, customerTradeData);
		if (screen.m_CardData_R == null)
		{
			// The flag is cleared so the UI, drawn later in SetCustomer, shows the sell layout for
			// this fallback.
			screen.m_IsTrading = false;
			this.SetupSellMode(screen, customerTradeData);
		}
	}

	private void SetupSellMode(CustomerTradeCardScreen screen, CustomerTradeData customerTradeData)
	{
		this.cardTradePricingService.CalculateAskingPrice(screen, screen.m_CardData_L, customerTradeData);
		if (customerTradeData != null)
		{
			screen.m_PriceSet = customerTradeData.m_PriceSet;
			screen.m_LastPriceSet = customerTradeData.m_LastPriceSet;
			return;
		}
		// A fresh sell offer starts with the player's price input at "0".
		screen.OnInputTextUpdated("0");
	}

	private readonly CardSelectionService cardSelectionService = new CardSelectionService();

	private readonly CardTradePricingService cardTradePricingService = new CardTradePricingService();

	private readonly CardTradeUIManager cardTradeUIManager = new CardTradeUIManager();
}
