/*
 * Removes cards of the given expansions from the places the helpers visit in the game's live state
 * and reports how many were taken and what they were worth. RemoveAssets clears the shared
 * removedCards tally and then runs the helpers in a fixed order: card shelves, the graded and
 * ungraded collection, bulk donation boxes, storage shelves, packaging boxes, grading submissions,
 * decks, auto pack openers and the cards in the player's hands. Most helpers add to that tally as
 * they remove. Decks and the current grading submit set are changed without being counted. The
 * result carries the summed count and the summed market price of each card times its count.
 */
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Uninstall
{
    internal class CardRemovalStrategy : IAssetRemovalStrategy
    {
        /// <summary>
        /// Expansions whose cards are taken out; every helper tests a card's expansionType against
        /// this set.
        /// </summary>
        private readonly HashSet<ECardExpansionType> cardExpansions;
        /// <summary>
        /// Tally shared by all helpers, keyed by card, holding how many copies were removed;
        /// RemoveAssets totals it at the end.
        /// </summary>
        private Dictionary<CardData, int> removedCards;

        public CardRemovalStrategy(HashSet<ECardExpansionType> cardExpansions)
        {
            this.cardExpansions = cardExpansions;
            removedCards = new Dictionary<CardData, int>();
        }

        public RemovalResult RemoveAssets()
        {
            // Reset here so a second call starts from zero instead of adding to the counts of an
            // earlier run.
            removedCards = new Dictionary<CardData, int>();

            RemoveFromCardShelves();
            RemoveFromBinder();
            RemoveFromBulkDonationBoxes();     // Bulk donation box
            RemoveFromCardStorageShelves();    // Card storage shelf
            RemoveFromCardPackageBoxes();      // Card packaging box
            RemoveFromCardGrading();           // GradeCardInProgressList + CurrentGradeCardSubmitSet
            RemoveFromDecks();
            RemoveFromAutoPackOpeners();       // AutoPackOpener
            RemoveFromHeldCards();             // Holding cards

            // Example: three copies of a card priced 2.5 and one copy of a card priced 4 give a
            // count of 4 and a value of 3 × 2.5 + 1 × 4 = 11.5.
            int totalCount = removedCards.Values.Sum();
            float totalValue = removedCards.Sum(kvp => CPlayerData.GetCardMarketPrice(kvp.Key) * kvp.Value);

            return RemovalResult.Success(totalCount, totalValue);
        }

        private void RemoveFromCardShelves()
        {
            // Plain card shelves and combined card/item shelves are both scanned through the same
            // compartment logic.
            RemoveFromShelfCardCompartments(CSingleton<ShelfManager>.Instance.m_CardShelfList);
            RemoveFromShelfCardCompartments(CSingleton<ShelfManager>.Instance.m_CardItemCombiShelfList);
        }

        private void RemoveFromShelfCardCompartments(IEnumerable<CardShelf> cardShelves)
        {
            var compartments = cardShelves
                .SelectMany(cs => cs.m_CardCompartmentList);

            foreach (var compartment in compartments)
            {
                // Only the first stored card is looked at, so a compartment is judged by that card
                // and at most one card leaves it per pass.
                if (compartment.m_StoredCardList.Count == 0) continue;

                CardData cardData = compartment.m_StoredCardList[0].m_Card3dUI.m_CardUI.m_CardData;
                if (!cardExpansions.Contains(cardData.expansionType)) continue;

                // Reset price tags
                foreach (var priceTag in compartment.m_InteractablePriceTagList)
                {
                    // Clears the price-checked state on each price tag of a compartment that is
                    // being emptied.
                    priceTag.SetPriceChecked(false);
                }

                // Remove card object from shelf
                var storedCard = compartment.m_StoredCardList[0];
                // The card's display state and rotation are reset before it is dropped from the
                // compartment's list.
                storedCard.SetIsDisplayedOnShelf(false);
                storedCard.SetTargetRotation(UnityEngine.Quaternion.identity);
                compartment.m_StoredCardList.RemoveAt(0);

                // Hide electronic card UI
                compartment.SetPriceTagCardData(null);
                compartment.SetPriceTagVisibility(false);
                // Null-conditional because the compartment may have no shelf, or the shelf no
                // electronic listener.
                if (compartment.m_CardShelf?.m_ElectronicCardListener != null)
                {
                    compartment.m_CardShelf.m_ElectronicCardListener.UpdateCardUI(null);
                }

                // GetValueOrDefault yields 0 for a card not yet seen, so the first removal stores
                // 1.
                removedCards[cardData] = removedCards.GetValueOrDefault(cardData) + 1;
            }
        }

        private void RemoveFromBinder()
        {
            // The query is materialised before any RemoveGradedCard call, so filtering has
            // finished reading m_GradedCardInventoryList before removals begin.
            var stuffToSell = CPlayerData.m_GradedCardInventoryList
            .Where(c => cardExpansions.Contains(c.expansionType))
            .Select(CPlayerData.GetGradedCardData)
            .ToList();

            foreach (var card in stuffToSell)
            {
                CPlayerData.RemoveGradedCard(card, false);
                removedCards[card] = removedCards.GetValueOrDefault(card) + 1;
            }

            // Ungraded cards are found by walking every card the mod library defines for each
            // expansion and asking how many the player owns; expansions absent from the library
            // are skipped.
            var library = EplRuntimeData.Assets.CardExpansionLibrary;
            foreach (var expansionType in cardExpansions)
            {
                if (library.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData data))
                {
                    foreach (var (_, cardData) in data.Cards)
                    {
                        CardData card = cardData.ToCardData();
                        int cardAmount = CPlayerData.GetCardAmount(card);
                        if (cardAmount > 0)
                        {
                            // The whole owned amount is reduced at once and tallied as that
                            // amount, e.g. 5 owned copies add 5.
                            CPlayerData.ReduceCard(card, cardAmount);
                            removedCards[card] = removedCards.GetValueOrDefault(card) + cardAmount;
                        }
                    }
                }
            }
        }

        private void RemoveFromBulkDonationBoxes()
        {
            // Boxes hold compact entries with amounts, so each entry adds card.amount, and the
            // CardData is rebuilt from save index, expansion and destiny flag.
            var boxes = CSingleton<ShelfManager>.Instance.m_BulkDonationBoxList
                .Select(b => b.m_CompactCardDataAmountList);

            foreach (var cardDataAmountList in boxes)
            {
                var toSell = cardDataAmountList.Where(c => cardExpansions.Contains(c.expansionType));
                foreach (var card in toSell)
                {
                    CardData cardData = CPlayerData.GetCardData(card.cardSaveIndex, card.expansionType, card.isDestiny);
                    removedCards[cardData] = removedCards.GetValueOrDefault(cardData) + card.amount;
                }
                // Runs only after the tally loop, because toSell is a lazy filter over this same
                // list and must finish enumerating before entries are removed.
                cardDataAmountList.RemoveAll(c => cardExpansions.Contains(c.expansionType));
            }
        }

        private void RemoveFromCardStorageShelves()
        {
            // Same pattern as the bulk donation boxes: tally compact entries by amount, then drop
            // them.
            var boxes = CSingleton<ShelfManager>.Instance.m_CardStorageShelfList
                .Select(b => b.m_CompactCardDataAmountList);

            foreach (var cardDataAmountList in boxes)
            {
                var toSell = cardDataAmountList.Where(c => cardExpansions.Contains(c.expansionType));
                foreach (var card in toSell)
                {
                    CardData cardData = CPlayerData.GetCardData(card.cardSaveIndex, card.expansionType, card.isDestiny);
                    removedCards[cardData] = removedCards.GetValueOrDefault(cardData) + card.amount;
                }
                cardDataAmountList.RemoveAll(c => cardExpansions.Contains(c.expansionType));
            }
        }

        private void RemoveFromCardPackageBoxes()
        {
            // Iterates a copy, so removing emptied boxes from ShelfManager's spawned list inside
            // the loop does not change the collection being enumerated.
            foreach (var packageBox in RestockManager.GetCardPackagingBoxList().ToList())
            {
                // The predicate also does the work: it counts the card, removes its data from the
                // box's parallel data list, destroys the card object and returns true so the entry
                // is dropped.
                packageBox.m_StoredCardList.RemoveAll(i =>
                {
                    var data = i.m_Card3dUI.m_CardUI.m_CardData;
                    if (cardExpansions.Contains(data.expansionType))
                    {
                        removedCards[data] = removedCards.GetValueOrDefault(data) + 1;
                        packageBox.m_StoredCardDataList.Remove(data);
                        i.OnDestroyed();
                        return true;
                    }
                    return false;
                });
                // A box with no cards left, including one that was already empty, is unregistered
                // and destroyed.
                if (packageBox.m_StoredCardList.Count == 0)
                {
                    CSingleton<ShelfManager>.Instance.m_SpawnedPackageBoxCardList.Remove(packageBox);
                    packageBox.OnDestroyed();
                }
            }
        }

        private void RemoveFromCardGrading()
        {
            // Copied because sets that become empty are removed from m_GradeCardInProgressList
            // inside this loop.
            foreach (var gradeCardSubmitSet in CPlayerData.m_GradeCardInProgressList.ToList())
            {
                gradeCardSubmitSet.m_CardDataList.RemoveAll(cardData =>
                {
                    if (cardExpansions.Contains(cardData.expansionType))
                    {
                        removedCards[cardData] = removedCards.GetValueOrDefault(cardData) + 1;
                        return true;
                    }
                    return false;
                });

                // Sets that still hold cards of other expansions are kept with only their matching
                // cards removed.
                if (gradeCardSubmitSet.m_CardDataList.Count == 0)
                {
                    CPlayerData.m_GradeCardInProgressList.Remove(gradeCardSubmitSet);
                }
            }

            var currentGradeCardSubmitSet = CPlayerData.m_CurrentGradeCardSubmitSet;
            if (currentGradeCardSubmitSet?.m_CardDataList != null)
            {
                // Matching slots in the current submit set are overwritten with a new CardData
                // instead of removed, keeping list length and positions; these are not tallied.
                for (int i = 0; i < currentGradeCardSubmitSet.m_CardDataList.Count; i++)
                {
                    if (cardExpansions.Contains(currentGradeCardSubmitSet.m_CardDataList[i].expansionType))
                    {
                        currentGradeCardSubmitSet.m_CardDataList[i] = new CardData();
                    }
                }
            }
        }

        private void RemoveFromDecks()
        {
            foreach (var deck in CPlayerData.m_DeckCompactCardDataList)
            {
                // Deck entries are dropped without being counted in the tally.
                deck.compactCardDataAmountList.RemoveAll(c => cardExpansions.Contains(c.expansionType));
            }
        }

        private void RemoveFromAutoPackOpeners()
        {
            // Same pattern as the bulk donation boxes, applied to each auto pack opener's stored
            // entries.
            var boxes = CSingleton<ShelfManager>.Instance.m_AutoPackOpenerList
                .Select(b => b.m_CompactCardDataAmountList);

            foreach (var cardDataAmountList in boxes)
            {
                var toSell = cardDataAmountList.Where(c => cardExpansions.Contains(c.expansionType));
                foreach (var card in toSell)
                {
                    CardData cardData = CPlayerData.GetCardData(card.cardSaveIndex, card.expansionType, card.isDestiny);
                    removedCards[cardData] = removedCards.GetValueOrDefault(cardData) + card.amount;
                }
                cardDataAmountList.RemoveAll(c => cardExpansions.Contains(c.expansionType));
            }
        }

        private void RemoveFromHeldCards()
        {
            var controller = CSingleton<InteractionPlayerController>.Instance;
            // Unity object truth test; with no controller present there are no held cards to
            // check.
            if (!controller) return;

            var heldCards = controller.m_CurrentHoldingCard3dList;
            bool removed = false;
            // Walks backwards so RemoveAt does not shift indices not yet visited, bounded by the
            // shorter list since card objects and card data are paired by index; e.g. 3 objects
            // and 2 data entries start at i = 1.
            for (int i = Math.Min(heldCards.Count, CPlayerData.m_HoldCardDataList.Count) - 1; i >= 0; i--)
            {
                var cardData = CPlayerData.m_HoldCardDataList[i];
                if (cardExpansions.Contains(cardData.expansionType))
                {
                    removedCards[cardData] = removedCards.GetValueOrDefault(cardData) + 1;
                    heldCards[i].OnDestroyed();
                    heldCards.RemoveAt(i);
                    CPlayerData.m_HoldCardDataList.RemoveAt(i);
                    removed = true;
                }
            }
            // Nothing was removed, so hold mode and card positions are left as they are.
            if (!removed) return;

            if (heldCards.Count == 0)
            {
                // With every held card gone the player leaves hold-card mode.
                controller.ExitHoldCardMode();
            }
            else
            {
                // Remaining cards are moved to the hold positions matching their new, compacted
                // indices.
                for (int i = 0; i < heldCards.Count; i++)
                {
                    heldCards[i].LerpToTransform(controller.m_HoldCardPosList[i], controller.m_HoldCardPosList[i], 3f);
                }
            }
        }
    }
}
