/*
 * Takes placed furniture and decorations out of the shop when their object type or deco type is in
 * the given sets, and reports how many were removed and their summed purchase price. RemoveAssets
 * snapshots the matching children of the shelf parent group and sends each one to the empty helper
 * for its concrete type. Card helpers put stored cards back into the player's collection, and item
 * helpers add stored item counts to itemsToRestock. Each object is then destroyed, through its
 * packaging box if it is boxed up. Once all objects are done, RestockItems turns the combined item
 * counts into spawned delivery boxes.
 */
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Models.Runtime;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Uninstall;

internal class InteractableObjectRemovalStrategy : IAssetRemovalStrategy
{
	public InteractableObjectRemovalStrategy(HashSet<EObjectType> furnitures, HashSet<EDecoObject> decos)
	{
		this.furnitures = furnitures;
		this.decos = decos;
		// Created once and reused; RemoveAssets clears it at the start of every call.
		this.itemsToRestock = new Dictionary<EItemType, int>();
	}

	public RemovalResult RemoveAssets()
	{
		// Without this, counts left from an earlier call would be spawned a second time.
		this.itemsToRestock.Clear();
		int assetsRemoved = 0;
		float totalValue = 0f;
		// The query is materialized into a list before any object is destroyed, so the loop never
		// walks the hierarchy it changes. Matching either set is enough.
		List<InteractableObject> objectsToRemove = CSingleton<ShelfManager>.Instance.m_ShelfParentGrp.Cast<Transform>().Select(t => t.GetComponent<InteractableObject>()).Where(i => i != null && (this.furnitures.Contains(i.m_ObjectType) || this.decos.Contains(i.m_DecoObjectType))).ToList();
		FurnitureLibrary furnitureLibrary = EplRuntimeData.Assets.FurnitureLibrary;
		foreach (InteractableObject interactableObject in objectsToRemove)
		{
			// The type tests run from the most specific type down. CardItemCombiShelf is passed to
			// EmptyCardShelf, so it is a CardShelf and must be tested first; otherwise its item
			// compartments would never be restocked.
			InteractableDecoration? interactableDecoration = interactableObject as InteractableDecoration;
			if (interactableDecoration == null)
			{
				InteractableBulkDonationBox? interactableBulkDonationBox = interactableObject as InteractableBulkDonationBox;
				if (interactableBulkDonationBox == null)
				{
					InteractableCardStorageShelf? interactableCardStorageShelf = interactableObject as InteractableCardStorageShelf;
					if (interactableCardStorageShelf == null)
					{
						CardItemCombiShelf? cardItemCombiShelf = interactableObject as CardItemCombiShelf;
						if (cardItemCombiShelf == null)
						{
							CardShelf? cardShelf = interactableObject as CardShelf;
							if (cardShelf == null)
							{
								InteractableWorkbench? interactableWorkbench = interactableObject as InteractableWorkbench;
								if (interactableWorkbench == null)
								{
									Shelf? shelf = interactableObject as Shelf;
									if (shelf == null)
									{
										WarehouseShelf? warehouseShelf = interactableObject as WarehouseShelf;
										if (warehouseShelf == null)
										{
											// Objects with no special handling are priced from the
											// furniture library first and from deco data second.
											// An object found in neither adds no value but is
											// still destroyed.
											if (furnitureLibrary.FurnitureData.TryGetValue(interactableObject.m_ObjectType, out ModFurniturePurchaseData modFurniturePurchaseData))
											{
												totalValue += modFurniturePurchaseData.BaseFurniturePurchaseData.price;
											}
											else if (this.decos.Contains(interactableObject.m_DecoObjectType))
											{
												totalValue += InventoryBase.GetItemDecoPurchaseData(interactableObject.m_DecoObjectType).price;
											}
										}
										else
										{
											this.EmptyWarehouseShelf(warehouseShelf);
											// Unlike the TryGetValue above, this indexer requires
											// the shelf's object type to be registered in the
											// furniture library.
											totalValue += furnitureLibrary.FurnitureData[warehouseShelf.m_ObjectType].BaseFurniturePurchaseData.price;
										}
									}
									else
									{
										this.EmptyShelf(shelf);
										totalValue += furnitureLibrary.FurnitureData[shelf.m_ObjectType].BaseFurniturePurchaseData.price;
									}
								}
								else
								{
									this.EmptyWorkbench(interactableWorkbench);
									totalValue += furnitureLibrary.FurnitureData[interactableWorkbench.m_ObjectType].BaseFurniturePurchaseData.price;
								}
							}
							else
							{
								EmptyCardShelf(cardShelf);
								totalValue += furnitureLibrary.FurnitureData[cardShelf.m_ObjectType].BaseFurniturePurchaseData.price;
							}
						}
						else
						{
							this.EmptyCombiShelf(cardItemCombiShelf);
							totalValue += furnitureLibrary.FurnitureData[cardItemCombiShelf.m_ObjectType].BaseFurniturePurchaseData.price;
						}
					}
					else
					{
						EmptyCardStorageShelf(interactableCardStorageShelf);
						totalValue += furnitureLibrary.FurnitureData[interactableCardStorageShelf.m_ObjectType].BaseFurniturePurchaseData.price;
					}
				}
				else
				{
					EmptyBulkDonationBox(interactableBulkDonationBox);
					totalValue += furnitureLibrary.FurnitureData[interactableBulkDonationBox.m_ObjectType].BaseFurniturePurchaseData.price;
				}
			}
			else
			{
				// Decorations are always priced from deco purchase data and never looked up in the
				// furniture library.
				totalValue += InventoryBase.GetItemDecoPurchaseData(interactableDecoration.m_DecoObjectType).price;
			}
			// A boxed-up object is destroyed through its shelf packaging box instead of directly.
			if (interactableObject.m_IsBoxedUp)
			{
				interactableObject.m_InteractablePackagingBox_Shelf.OnDestroyed();
			}
			else
			{
				interactableObject.OnDestroyed();
			}
			assetsRemoved++;
		}
		// Restocking waits until the loop ends, so equal item types from different objects are
		// packed into the fewest boxes.
		this.RestockItems();
		return RemovalResult.Success(assetsRemoved, totalValue);
	}

	/// <summary>
	/// Counts two sources: loose items inside packaging boxes stored on the shelf, and stored box
	/// records, which add their recorded amount. The shelf itself is not cleared here, because the
	/// caller destroys it.
	/// </summary>
	private void EmptyWarehouseShelf(WarehouseShelf warehouseShelf)
	{
		foreach (ShelfCompartment itemCompartment in warehouseShelf.m_StorageCompartmentList.SelectMany(s => s.m_ShelfCompartment.m_InteractablePackagingBoxList).Select(p => p.m_ItemCompartment))
		{
			this.itemsToRestock[itemCompartment.m_ItemType] = this.itemsToRestock.GetValueOrDefault(itemCompartment.m_ItemType, 0) + itemCompartment.m_StoredItemList.Count;
		}
		foreach (ShelfCompartment shelfCompartment in warehouseShelf.m_StorageCompartmentList.Select(s => s.m_ShelfCompartment))
		{
			for (int i = 0; i < shelfCompartment.GetStoredBoxRecordCount(); i++)
			{
				StoredBoxRecord storedBoxRecord = shelfCompartment.PeekStoredBoxRecord(i);
				this.itemsToRestock[storedBoxRecord.itemType] = this.itemsToRestock.GetValueOrDefault(storedBoxRecord.itemType, 0) + storedBoxRecord.amount;
			}
		}
	}

	private void EmptyCombiShelf(CardItemCombiShelf combiShelf)
	{
		// The card half is emptied exactly like a plain card shelf, and then the item compartments
		// are tallied.
		EmptyCardShelf(combiShelf);
		foreach (ShelfCompartment shelfCompartment in combiShelf.GetShelfItemCompartmentList())
		{
			this.itemsToRestock[shelfCompartment.m_ItemType] = this.itemsToRestock.GetValueOrDefault(shelfCompartment.m_ItemType, 0) + shelfCompartment.m_StoredItemList.Count;
		}
	}

	private void EmptyShelf(Shelf shelf)
	{
		foreach (ShelfCompartment shelfCompartment in shelf.m_ItemCompartmentList)
		{
			// A compartment adds its type even when it is empty. That entry's count is 0, so
			// RestockItems spawns no box for it.
			this.itemsToRestock[shelfCompartment.m_ItemType] = this.itemsToRestock.GetValueOrDefault(shelfCompartment.m_ItemType, 0) + shelfCompartment.m_StoredItemList.Count;
		}
	}

	private void EmptyWorkbench(InteractableWorkbench interactableWorkbench)
	{
		foreach (Item item in interactableWorkbench.m_StoredItemList)
		{
			// Each stored item adds one to its type's count.
			this.itemsToRestock[item.m_ItemType] = this.itemsToRestock.GetValueOrDefault(item.m_ItemType, 0) + 1;
		}
	}

	/// <summary>
	/// Only compartments holding cards are visited, and only the card at index 0 of each is taken
	/// back, returning one copy to the collection. Its price tags are unchecked and hidden.
	/// </summary>
	private static void EmptyCardShelf(CardShelf cardShelf)
	{
		foreach (InteractableCardCompartment interactableCardCompartment in cardShelf.m_CardCompartmentList.Where(c => c.m_StoredCardList.Count > 0))
		{
			foreach (InteractableCardPriceTag interactableCardPriceTag in interactableCardCompartment.m_InteractablePriceTagList)
			{
				interactableCardPriceTag.SetPriceChecked(false);
			}
			// The card data is read before RemoveAt, because the Card object leaves the list
			// afterwards.
			CardData cardData = interactableCardCompartment.m_StoredCardList[0].m_Card3dUI.m_CardUI.m_CardData;
			interactableCardCompartment.m_StoredCardList[0].SetIsDisplayedOnShelf(false);
			interactableCardCompartment.m_StoredCardList[0].SetTargetRotation(Quaternion.identity);
			interactableCardCompartment.m_StoredCardList.RemoveAt(0);
			interactableCardCompartment.SetPriceTagCardData(null);
			interactableCardCompartment.SetPriceTagVisibility(false);
			// If the compartment has no owning card shelf, or that shelf has no electronic
			// listener, the display update is skipped.
			if (interactableCardCompartment.m_CardShelf?.m_ElectronicCardListener != null)
			{
				interactableCardCompartment.m_CardShelf.m_ElectronicCardListener.UpdateCardUI(null);
			}
			CPlayerData.AddCard(cardData, 1);
		}
	}

	/// <summary>
	/// Each compact entry is turned back into CardData and added to the collection with its full
	/// amount. The list is cleared so no entry stays on the shelf afterwards.
	/// </summary>
	private static void EmptyCardStorageShelf(InteractableCardStorageShelf interactableCardStorageShelf)
	{
		foreach (CompactCardDataAmount compactCardDataAmount in interactableCardStorageShelf.m_CompactCardDataAmountList)
		{
			CPlayerData.AddCard(CPlayerData.GetCardData(compactCardDataAmount.cardSaveIndex, compactCardDataAmount.expansionType, compactCardDataAmount.isDestiny), compactCardDataAmount.amount);
		}
		interactableCardStorageShelf.m_CompactCardDataAmountList.Clear();
	}

	private static void EmptyBulkDonationBox(InteractableBulkDonationBox interactableBulkDonationBox)
	{
		foreach (CompactCardDataAmount compactCardDataAmount in interactableBulkDonationBox.m_CompactCardDataAmountList)
		{
			CPlayerData.AddCard(CPlayerData.GetCardData(compactCardDataAmount.cardSaveIndex, compactCardDataAmount.expansionType, compactCardDataAmount.isDestiny), compactCardDataAmount.amount);
		}
		interactableBulkDonationBox.m_CompactCardDataAmountList.Clear();
	}

	/// <summary>
	/// Splits each type's count into boxes of the per-box maximum. With count 25 and a maximum of
	/// 8, CeilToInt(3.125) = 4 boxes are spawned holding 8, 8, 8 and 1.
	/// </summary>
	private void RestockItems()
	{
		foreach (var (itemType, count) in this.itemsToRestock)
		{
			int remaining = count;
			int maxItemCountInBox = RestockManager.GetMaxItemCountInBox(itemType, true);
			int boxCount = Mathf.CeilToInt((float)count / maxItemCountInBox);
			for (int i = 0; i < boxCount; i++)
			{
				int boxAmount = remaining >= maxItemCountInBox ? maxItemCountInBox : remaining;
				RestockManager.SpawnPackageBoxItem(itemType, boxAmount, true);
				remaining -= boxAmount;
			}
		}
	}

	private bool FilterPredicate(InteractableObject i)
	{
		// Applies the same test as the query in RemoveAssets: an object matches through either
		// set.
		return i != null && (this.furnitures.Contains(i.m_ObjectType) || this.decos.Contains(i.m_DecoObjectType));
	}

	/// <summary>
	/// The sets are stored by reference as passed in.
	/// </summary>
	private HashSet<EObjectType> furnitures;

	private HashSet<EDecoObject> decos;

	private readonly Dictionary<EItemType, int> itemsToRestock;
}
