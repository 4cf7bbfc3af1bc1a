/*
 * Takes every item of the given item types out of the game state. It searches shelves, combi
 * shelves, packaging boxes, workbenches, auto pack openers, play table sets, the player's hands,
 * pending restock deliveries and warehouse box records. The helpers that find live Item objects
 * gather them into removedItems. RemoveAssets prices all of them at market price before disabling
 * them. The restock queue and box records hold no Item objects, so they return their own values,
 * and the box records also return a count.
 */
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Uninstall;

internal class ItemRemovalStrategy : IAssetRemovalStrategy
{
	public ItemRemovalStrategy(HashSet<EItemType> items)
	{
		this.items = items;
		this.removedItems = new List<Item>();
	}

	public RemovalResult RemoveAssets()
	{
		// Each call starts with a fresh list, so items from an earlier run are not counted or
		// disabled again.
		this.removedItems = new List<Item>();
		RemoveFromShelves();
		RemoveFromPackagingBoxes();
		RemoveFromWorkbenches();
		RemoveFromAutoPackOpeners();
		RemoveFromPlayTables();
		RemoveFromHeldItems();
		float restockValue = RemoveFromRestockQueue();
		(int storedBoxRecordsRemoved, float storedRecordValue) = RemoveFromStoredBoxRecords();
		// Items are priced before DisableItem runs. Queue and record values are added separately
		// because those hold no Item objects.
		float totalValue = this.removedItems.Sum(i => RestockManager.GetItemMarketPrice(i.m_ItemType)) + restockValue + storedRecordValue;
		foreach (Item item in this.removedItems)
		{
			ItemSpawnManager.DisableItem(item);
		}
		// The count is live items plus removed box records. Restock queue entries add value but
		// never count.
		return RemovalResult.Success(this.removedItems.Count + storedBoxRecordsRemoved, totalValue);
	}

	private (int Removed, float Value) RemoveFromStoredBoxRecords()
	{
		int removed = 0;
		float value = 0f;
		foreach (ShelfCompartment compartment in RestockManager.GetWarehouseCompartmentList())
		{
			// Compartments with nothing to remove are skipped, so they are never popped and
			// rebuilt.
			if (!(compartment == null) && this.HasMatchingRecord(compartment))
			{
				List<StoredBoxRecord> keep = new List<StoredBoxRecord>();
				StoredBoxRecord record = default(StoredBoxRecord);
				// Records are popped from the end and survivors kept in reverse order, so
				// re-adding from last to first restores the order. With A, B, C and B removed, the
				// pops give C, B, A, keep holds [C, A], and A then C are re-added.
				while (compartment.TryPopLastStoredBoxRecord(ref record))
				{
					if (!this.items.Contains(record.itemType))
					{
						keep.Add(record);
					}
					else
					{
						removed++;
						// Value is price times the record's amount, but the count rises by one per
						// record.
						value += RestockManager.GetItemMarketPrice(record.itemType) * record.amount;
					}
				}
				for (int i = keep.Count - 1; i >= 0; i--)
				{
					compartment.AddStoredBoxRecord(keep[i]);
				}
				// A compartment left with no items also loses its label.
				if (compartment.m_ItemAmount == 0)
				{
					compartment.RemoveLabel(false);
				}
			}
		}
		return (removed, value);
	}

	private bool HasMatchingRecord(ShelfCompartment compartment)
	{
		int i = 0;
		while (i < compartment.GetStoredBoxRecordCount())
		{
			if (this.items.Contains(compartment.PeekStoredBoxRecord(i).itemType))
			{
				return true;
			}
			i++;
		}
		return false;
	}

	private void RemoveFromPackagingBoxes()
	{
		// The list is copied so that destroying boxes in the loop does not change the sequence
		// being walked.
		List<InteractablePackagingBox_Item> toRemove = RestockManager.GetItemPackagingBoxList().ToList();
		foreach (InteractablePackagingBox_Item packagingBox in toRemove)
		{
			// A box matches through its own item type or through the item type of the compartment
			// inside it.
			if (this.items.Contains(packagingBox.m_ItemType) || this.items.Contains(packagingBox.m_ItemCompartment.m_ItemType))
			{
				if (packagingBox.m_IsStored)
				{
					// A box stored in a warehouse compartment is detached from it first, and the
					// label is cleared if that leaves the compartment empty.
					packagingBox.m_BoxStoredCompartment.RemoveBox(packagingBox);
					if (packagingBox.m_BoxStoredCompartment.m_ItemAmount == 0)
					{
						packagingBox.m_BoxStoredCompartment.RemoveLabel(false);
					}
				}
				// The items are copied into removedItems before EmptyItemCompartment clears the
				// compartment's list.
				this.removedItems.AddRange(packagingBox.m_ItemCompartment.m_StoredItemList);
				EmptyItemCompartment(packagingBox.m_ItemCompartment);
				packagingBox.OnDestroyed();
			}
		}
	}

	private void RemoveFromShelves()
	{
		ShelfManager shelfManager = CSingleton<ShelfManager>.Instance;
		foreach (ShelfCompartment shelfCompartment in shelfManager.m_ShelfList.SelectMany(s => s.m_ItemCompartmentList).Concat(shelfManager.m_CardItemCombiShelfList.SelectMany(s => s.GetShelfItemCompartmentList())))
		{
			// Empty compartments with a matching type are skipped.
			if (this.items.Contains(shelfCompartment.m_ItemType) && shelfCompartment.m_ItemAmount != 0)
			{
				this.removedItems.AddRange(shelfCompartment.m_StoredItemList);
				EmptyItemCompartment(shelfCompartment);
			}
		}
	}

	private void RemoveFromWorkbenches()
	{
		ShelfManager shelfManager = CSingleton<ShelfManager>.Instance;
		foreach (InteractableWorkbench interactableWorkbench in shelfManager.m_WorkbenchList)
		{
			// The matching items are copied first, so the loop never walks the list that
			// RemoveItem works on.
			foreach (Item item in interactableWorkbench.m_StoredItemList.Where(i => this.items.Contains(i.m_ItemType)).ToList())
			{
				this.removedItems.Add(item);
				interactableWorkbench.RemoveItem(item);
			}
		}
	}

	private void RemoveFromAutoPackOpeners()
	{
		ShelfManager shelfManager = CSingleton<ShelfManager>.Instance;
		foreach (InteractableAutoPackOpener interactableAutoPackOpener in shelfManager.m_AutoPackOpenerList)
		{
			List<Item> toRemove = interactableAutoPackOpener.m_StoredItemList.Where(i => this.items.Contains(i.m_ItemType)).ToList();
			if (toRemove.Count != 0)
			{
				foreach (Item item in toRemove)
				{
					this.removedItems.Add(item);
					interactableAutoPackOpener.RemoveItem(item);
				}
				// This is Unity's null check; the pack counter is only redrawn when the opener has
				// a UI.
				if (interactableAutoPackOpener.m_AutoCardOpenerUI)
				{
					interactableAutoPackOpener.m_AutoCardOpenerUI.UpdatePackCountText(interactableAutoPackOpener.m_StoredItemList.Count, interactableAutoPackOpener.m_MaxPackCount);
				}
			}
		}
	}

	private void RemoveFromPlayTables()
	{
		ShelfManager shelfManager = CSingleton<ShelfManager>.Instance;
		foreach (InteractablePlayTable interactablePlayTable in shelfManager.m_PlayTableList)
		{
			for (int i = 0; i < interactablePlayTable.m_TableGameItemSetDataList.Count; i++)
			{
				TableGameItemSetData tableGameItemSetData = interactablePlayTable.m_TableGameItemSetDataList[i];
				if (tableGameItemSetData != null && (this.items.Contains(tableGameItemSetData.playMatType) || this.items.Contains(tableGameItemSetData.deckBoxType) || this.items.Contains(tableGameItemSetData.comicBookType)))
				{
					// The slot is set to null instead of removed, which keeps the other sets at
					// their indexes. These sets add no count and no value.
					interactablePlayTable.m_TableGameItemSetDataList[i] = null;
				}
			}
		}
	}

	private void RemoveFromHeldItems()
	{
		InteractionPlayerController controller = CSingleton<InteractionPlayerController>.Instance;
		// Unity's bool conversion is false for a missing or destroyed controller.
		if (!controller)
		{
			return;
		}
		List<Item> heldItems = controller.m_HoldItemList;
		bool removed = false;
		// The loop walks backwards, so RemoveAt never shifts an index it has yet to visit.
		for (int i = heldItems.Count - 1; i >= 0; i--)
		{
			if (this.items.Contains(heldItems[i].m_ItemType))
			{
				this.removedItems.Add(heldItems[i]);
				heldItems.RemoveAt(i);
				removed = true;
			}
		}
		if (!removed)
		{
			return;
		}
		// The saved list of held types is purged of every matching type.
		CPlayerData.m_HoldItemTypeList.RemoveAll(t => this.items.Contains(t));
		// When the player's hands are empty, the player goes back to free roam and leaves hold
		// mode.
		if (heldItems.Count == 0)
		{
			controller.SetCurrentGameState(EGameState.FreeRoam);
			controller.m_IsHoldItemMode = false;
			return;
		}
		// The remaining items slide to hold positions by their new index, which closes the gaps.
		for (int j = 0; j < heldItems.Count; j++)
		{
			heldItems[j].SmoothLerpToTransform(controller.m_HoldCardPackPosList[j], controller.m_HoldCardPackPosList[j], true);
		}
	}

	private float RemoveFromRestockQueue()
	{
		RestockManager restockManager = CSingleton<RestockManager>.Instance;
		float value = 0f;
		// The two CPlayerData lists run in parallel by index, so entries are removed from both
		// together, walking backwards. The manager's own list loses index i only when it is that
		// long.
		for (int i = CPlayerData.m_SpawnBoxRestockIndexWaitingList.Count - 1; i >= 0; i--)
		{
			RestockData restockData = InventoryBase.GetRestockData(CPlayerData.m_SpawnBoxRestockIndexWaitingList[i]);
			if (restockData != null && this.items.Contains(restockData.itemType))
			{
				int maxItemCountInBox = RestockManager.GetMaxItemCountInBox(restockData.itemType, restockData.isBigBox);
				// Each queued box counts at full capacity: price 2, capacity 8 and 3 waiting gives
				// 48.
				value += RestockManager.GetItemMarketPrice(restockData.itemType) * maxItemCountInBox * CPlayerData.m_SpawnBoxItemCountWaitingList[i];
				CPlayerData.m_SpawnBoxRestockIndexWaitingList.RemoveAt(i);
				CPlayerData.m_SpawnBoxItemCountWaitingList.RemoveAt(i);
				if (i < restockManager.m_SpawnBoxItemWaitingList.Count)
				{
					restockManager.m_SpawnBoxItemWaitingList.RemoveAt(i);
				}
			}
		}
		return value;
	}

	private static void EmptyItemCompartment(ShelfCompartment itemCompartment)
	{
		itemCompartment.m_StoredItemList.Clear();
		itemCompartment.m_ItemAmount = 0;
		// The compartment is reset to NONE, so it no longer shows as holding the removed type.
		itemCompartment.m_ItemType = EItemType.NONE;
		itemCompartment.RemoveLabel(false);
	}

	private HashSet<EItemType> items;

	private List<Item> removedItems;
}
