/*
 * Deactivates active customers who carry anything from the bundle, and counts and prices what they
 * carry. A customer matches on an item type in bag or hand, a card expansion in the bag, or a
 * bundle tournament prize. Each matching item adds its item market price and each matching card
 * adds its card market price. A customer matched only by a tournament prize is still deactivated
 * but adds nothing to the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Uninstall
{
    internal class CustomerRemovalStrategy : IAssetRemovalStrategy
    {
        private readonly HashSet<ECardExpansionType> cardExpansions;
        private readonly HashSet<EItemType> items;

        public CustomerRemovalStrategy(HashSet<ECardExpansionType> cardExpansions, HashSet<EItemType> items)
        {
            this.cardExpansions = cardExpansions;
            this.items = items;
        }

        public RemovalResult RemoveAssets()
        {
            int count = 0;
            float totalValue = 0f;

            // Inactive customers and customers with nothing from the bundle are left untouched.
            foreach (var customer in CSingleton<CustomerManager>.Instance.m_CustomerList)
            {
                if (!customer.IsActive() || !IsCarryingBundleContent(customer))
                    continue;

                // Bag and hand items are joined, so each matching item counts once wherever it is
                // held.
                foreach (var item in customer.m_ItemInBagList.Concat(customer.m_ItemInHandList)
                    .Where(i => items.Contains(i.m_ItemType)))
                {
                    count++;
                    totalValue += RestockManager.GetItemMarketPrice(item.m_ItemType);
                }

                foreach (CardData card in customer.m_CardInBagList.Select(c => c.m_Card3dUI.m_CardUI.m_CardData)
                    .Where(c => cardExpansions.Contains(c.expansionType)))
                {
                    count++;
                    totalValue += CPlayerData.GetCardMarketPrice(card);
                }

                // Despawn buyer
                customer.DeactivateCustomer();
            }

            return RemovalResult.Success(count, totalValue);
        }

        /// <summary>
        /// True when any bag or hand item, any bag card, or a tournament prize belongs to the
        /// bundle.
        /// </summary>
        private bool IsCarryingBundleContent(Customer customer)
        {
            return customer.m_ItemInBagList.Concat(customer.m_ItemInHandList).Any(i => items.Contains(i.m_ItemType)) ||
                customer.m_CardInBagList.Any(c => cardExpansions.Contains(c.m_Card3dUI.m_CardUI.m_CardData.expansionType)) ||
                HasBundleTournamentPrize(customer);
        }

        /// <summary>
        /// No tournament data means no prize to match; otherwise the target prize and each prize in
        /// the list are tested.
        /// </summary>
        private bool HasBundleTournamentPrize(Customer customer)
        {
            var tournamentData = customer.GetCustomerTournamentData();
            if (tournamentData == null) return false;

            return (tournamentData.m_TargetPrizeData != null && tournamentData.m_TargetPrizeData.IsBundleContent(cardExpansions, items)) ||
                tournamentData.m_PrizeDataList.Any(p => p.IsBundleContent(cardExpansions, items));
        }
    }
}
