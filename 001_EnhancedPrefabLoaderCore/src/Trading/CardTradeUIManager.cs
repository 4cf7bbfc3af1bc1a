/*
 * Refreshes a customer card trade or sell screen from the state already stored on it. UpdateUI
 * runs five steps in a fixed order: it picks a localized customer line, switches between the trade
 * and sell groups, writes the price texts, fills the card and album displays, then resets the
 * buttons. m_IsTrading decides the trade or sell branch in every step. The right-hand card is
 * filled only when trading and m_CardData_R is set.
 */
using UnityEngine;
using I2.Loc;

namespace EnhancedPrefabLoader.Core.Trading
{
    internal class CardTradeUIManager
    {
        public void UpdateUI(CustomerTradeCardScreen screen)
        {
            SetTradingScreenText(screen);
            UpdateScreenGrpVisibility(screen);
            SetPriceTexts(screen);
            UpdateCardDisplays(screen);
            UpdateButtonVisibility(screen);
        }

        private void SetTradingScreenText(CustomerTradeCardScreen screen)
        {
            var textList = screen.m_IsTrading 
                ? screen.m_CustomerTradeCardTextList 
                : screen.m_CustomerSellCardTextList;

            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to Count - 1; an empty text list would make the indexer throw.
            screen.m_CustomerTopText.text = LocalizationManager.GetTranslation(
                "CustomerTrade/" + textList[Random.Range(0, textList.Count)], 
                true, 
                0, 
                true, 
                false, 
                null, 
                null, 
                true);

            // Rewinding before Play restarts the text animation from its start on each refresh,
            // even if it was already playing.
            screen.m_CustomerTopTextAnim.Rewind();
            screen.m_CustomerTopTextAnim.Play();
        }

        private void UpdateScreenGrpVisibility(CustomerTradeCardScreen screen)
        {
            screen.m_CustomerTradingText.SetActive(screen.m_IsTrading);
            screen.m_CustomerSellingText.SetActive(!screen.m_IsTrading);
            screen.m_TradeGrp_R.SetActive(screen.m_IsTrading);
            screen.m_SellGrp_R.SetActive(!screen.m_IsTrading);
        }
        

        private void SetPriceTexts(CustomerTradeCardScreen screen)
        {
            string marketPriceText = LocalizationManager.GetTranslation("Market Price", true, 0, true, false, null, null, true);
            string cardPrice = GameInstance.GetPriceString(CPlayerData.GetCardMarketPrice(screen.m_CardData_L), false, true, false, "F2");
    
            string askText = LocalizationManager.GetTranslation("Ask Price", true, 0, true, false, null, null, true);
            string askPrice = GameInstance.GetPriceString(screen.m_SellCardAskPrice, false, true, false, "F2");
            
            // Trading shows only the market price; selling puts the ask price on a line above it
            // and also sets the buying card UI.
            if (screen.m_IsTrading)
            {
                screen.m_MarketPrice_L.text = marketPriceText + " : " + cardPrice;
            }
            else
            {
                screen.m_MarketPrice_L.text =  askText + " : " + askPrice + "\n" + marketPriceText + " : " + cardPrice;
                screen.m_CardUI_Buying.SetCardUI(screen.m_CardData_L);
            }
            
        }

        private void UpdateButtonVisibility(CustomerTradeCardScreen screen)
        {
            screen.m_AcceptBtn.SetActive(true);
            screen.m_CancelBtn.SetActive(true);
            screen.m_LetMeThinkBtn.SetActive(true);
            // Each refresh shows accept, cancel and think and hides done.
            screen.m_DoneBtn.SetActive(false);
        }

        private void UpdateCardDisplays(CustomerTradeCardScreen screen)
        {
            // The new marker shows only when the player owns zero copies of the left card.
            screen.m_IsNewUI.SetActive(CPlayerData.GetCardAmount(screen.m_CardData_L) == 0);
            screen.m_CardUI_L.SetCardUI(screen.m_CardData_L);
            screen.m_CardUI_Album_L.SetCardUI(screen.m_CardData_L);
            screen.m_AlbumCardCount_L.text = GetCardCountText(screen.m_CardData_L);

            // When selling or with no right card, the right-hand displays are not touched, so they
            // keep whatever they showed before.
            if (!screen.m_IsTrading || screen.m_CardData_R == null)
                return;
            
            screen.m_CardUI_R.SetCardUI(screen.m_CardData_R);
            screen.m_CardUI_Album.SetCardUI(screen.m_CardData_R);
            screen.m_AlbumCardCount.text = GetCardCountText(screen.m_CardData_R);

            float cardPrice = CPlayerData.GetCardMarketPrice(screen.m_CardData_R);
            
            string marketPriceText = LocalizationManager.GetTranslation("Market Price", true, 0, true, false, null, null, true);
            screen.m_MarketPrice_R.text = marketPriceText + " : " + GameInstance.GetPriceString(cardPrice, false, true, false, "F2");
        }

        private string GetCardCountText(CardData card)
        {
            // Ungraded cards (grade 0 or below) show the owned count, so 3 copies gives "X3";
            // graded cards show only "X1" or "X0" by album presence.
            if (card.cardGrade <= 0)
                return "X" + CPlayerData.GetCardAmount(card);
            
            return CPlayerData.HasGradedCardInAlbum(card) ? "X1" : "X0";
        }
    }
}
