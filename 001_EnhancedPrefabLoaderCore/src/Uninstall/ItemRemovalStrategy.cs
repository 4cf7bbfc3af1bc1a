using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Uninstall;

/// <summary>
/// Removes items of the given types from shelves, boxes, workbenches, pack openers, play tables,
/// the player's hands, the restock queue and warehouse box records. The total value is at market
/// price.
/// </summary>
internal class ItemRemovalStrategy : IAssetRemovalStrategy
{
	public ItemRemovalStrategy(HashSet<EItemType> items)
	{
		this.items = items;
		this.removedItems = new List<Item>();
	}

	public RemovalResult RemoveAssets()
	{
		// A fresh list per call, so earlier results are not counted again.
		this.removedItems = new List<Item>();
		RemoveFromShelves();
		RemoveFromPackagingBoxes();
		RemoveFromWorkbenches();
		RemoveFromAutoPackOpeners();
		RemoveFromPlayTables();
		RemoveFromHeldItems();
		float restockValue = RemoveFromRestockQueue();
		ValueTuple<int, float> valueTuple = RemoveFromStoredBoxRecords();
		int storedBoxRecordsRemoved = valueTuple.Item1;
		float storedRecordValue = valueTuple.Item2;
		// Items are valued before they are disabled.
		float totalValue = this.removedItems.Sum((Item i) => RestockManager.GetItemMarketPrice(i.m_ItemType)) + restockValue + storedRecordValue;
		foreach (Item item in this.removedItems)
		{
			ItemSpawnManager.DisableItem(item);
		}
		// A stored box record counts as one asset, whatever amount it holds.
		return RemovalResult.Success(this.removedItems.Count + storedBoxRecordsRemoved, totalValue);
	}

	private ValueTuple<int, float> RemoveFromStoredBoxRecords()
	{
		int removed = 0;
		float value = 0f;
		foreach (ShelfCompartment compartment in RestockManager.GetWarehouseCompartmentList())
		{
			if (!(compartment == null) && this.HasMatchingRecord(compartment))
			{
				List<StoredBoxRecord> keep = new List<StoredBoxRecord>();
				StoredBoxRecord record = default(StoredBoxRecord);
				// All records are popped, and non-matching ones are pushed back in reverse to keep
				// their order. Example: A,B,C with B removed pops C,B,A, keeps [C,A], then re-adds
				// A and then C.
				while (compartment.TryPopLastStoredBoxRecord(ref record))
				{
					if (!this.items.Contains(record.itemType))
					{
						keep.Add(record);
					}
					else
					{
						removed++;
						value += RestockManager.GetItemMarketPrice(record.itemType) * (float)record.amount;
					}
				}
				for (int i = keep.Count - 1; i >= 0; i--)
				{
					compartment.AddStoredBoxRecord(keep[i]);
				}
				if (compartment.m_ItemAmount == 0)
				{
					compartment.RemoveLabel(false);
				}
			}
		}
		return new ValueTuple<int, float>(removed, value);
	}

	/// <summary>
	/// Lets compartments with no match skip the pop-and-restore pass.
	/// </summary>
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
		// Works on a copy, because boxes are destroyed while it walks.
		List<InteractablePackagingBox_Item> toRemove = RestockManager.GetItemPackagingBoxList().ToList<InteractablePackagingBox_Item>();
		foreach (InteractablePackagingBox_Item interactablePackagingBox_Item in toRemove)
		{
			// A box matches by its own item type or by the type of its contents.
			if (this.items.Contains(interactablePackagingBox_Item.m_ItemType) || this.items.Contains(interactablePackagingBox_Item.m_ItemCompartment.m_ItemType))
			{
				if (interactablePackagingBox_Item.m_IsStored)
				{
					interactablePackagingBox_Item.m_BoxStoredCompartment.RemoveBox(interactablePackagingBox_Item);
					if (interactablePackagingBox_Item.m_BoxStoredCompartment.m_ItemAmount == 0)
					{
						interactablePackagingBox_Item.m_BoxStoredCompartment.RemoveLabel(false);
					}
				}
				// The items are collected before EmptyItemCompartment clears the list.
				this.removedItems.AddRange(interactablePackagingBox_Item.m_ItemCompartment.m_StoredItemList);
				EmptyItemCompartment(interactablePackagingBox_Item.m_ItemCompartment);
				interactablePackagingBox_Item.OnDestroyed();
			}
		}
	}

	private void RemoveFromShelves()
	{
		ShelfManager instance = CSingleton<ShelfManager>.Instance;
		foreach (ShelfCompartment shelfCompartment in instance.m_ShelfList.SelectMany((Shelf s) => s.m_ItemCompartmentList).Concat(instance.m_CardItemCombiShelfList.SelectMany((CardItemCombiShelf s) => s.GetShelfItemCompartmentList())))
		{
			if (this.items.Contains(shelfCompartment.m_ItemType) && shelfCompartment.m_ItemAmount != 0)
			{
				this.removedItems.AddRange(shelfCompartment.m_StoredItemList);
				EmptyItemCompartment(shelfCompartment);
			}
		}
	}

	private void RemoveFromWorkbenches()
	{
		ShelfManager instance = CSingleton<ShelfManager>.Instance;
		foreach (InteractableWorkbench interactableWorkbench in instance.m_WorkbenchList)
		{
			// Works on a copy, because RemoveItem changes the list being walked.
			foreach (Item item in interactableWorkbench.m_StoredItemList.Where((Item i) => this.items.Contains(i.m_ItemType)).ToList<Item>())
			{
				this.removedItems.Add(item);
				interactableWorkbench.RemoveItem(item);
			}
		}
	}

	private void RemoveFromAutoPackOpeners()
	{
		ShelfManager instance = CSingleton<ShelfManager>.Instance;
		foreach (InteractableAutoPackOpener interactableAutoPackOpener in instance.m_AutoPackOpenerList)
		{
			List<Item> list = interactableAutoPackOpener.m_StoredItemList.Where((Item i) => this.items.Contains(i.m_ItemType)).ToList<Item>();
			if (list.Count != 0)
			{
				foreach (Item item in list)
				{
					this.removedItems.Add(item);
					interactableAutoPackOpener.RemoveItem(item);
				}
				if (interactableAutoPackOpener.m_AutoCardOpenerUI)
				{
					interactableAutoPackOpener.m_AutoCardOpenerUI.UpdatePackCountText(interactableAutoPackOpener.m_StoredItemList.Count, interactableAutoPackOpener.m_MaxPackCount);
				}
			}
		}
	}

	private void RemoveFromPlayTables()
	{
		ShelfManager instance = CSingleton<ShelfManager>.Instance;
		foreach (InteractablePlayTable interactablePlayTable in instance.m_PlayTableList)
		{
			for (int i = 0; i < interactablePlayTable.m_TableGameItemSetDataList.Count; i++)
			{
				TableGameItemSetData tableGameItemSetData = interactablePlayTable.m_TableGameItemSetDataList[i];
				if (tableGameItemSetData != null && (this.items.Contains(tableGameItemSetData.playMatType) || this.items.Contains(tableGameItemSetData.deckBoxType) || this.items.Contains(tableGameItemSetData.comicBookType)))
				{
					// The slot is nulled, not removed, so the other sets keep their index
					// positions.
					interactablePlayTable.m_TableGameItemSetDataList[i] = null;
				}
			}
		}
	}

	private void RemoveFromHeldItems()
	{
		InteractionPlayerController instance = CSingleton<InteractionPlayerController>.Instance;
		if (!instance)
		{
			return;
		}
		List<Item> heldItems = instance.m_HoldItemList;
		bool removed = false;
		// Walks backwards so RemoveAt does not shift entries that are still unchecked.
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
		CPlayerData.m_HoldItemTypeList.RemoveAll((EItemType t) => this.items.Contains(t));
		// With empty hands the player returns to free roam. Otherwise the remaining items are
		// moved into the first hold positions.
		if (heldItems.Count == 0)
		{
			instance.SetCurrentGameState(EGameState.FreeRoam);
			instance.m_IsHoldItemMode = false;
			return;
		}
		for (int j = 0; j < heldItems.Count; j++)
		{
			heldItems[j].SmoothLerpToTransform(instance.m_HoldCardPackPosList[j], instance.m_HoldCardPackPosList[j], true);
		}
	}

	private float RemoveFromRestockQueue()
	{
		RestockManager instance = CSingleton<RestockManager>.Instance;
		float value = 0f;
		// Walks backwards. The two CPlayerData lists are parallel, so both lose the same index.
		for (int i = CPlayerData.m_SpawnBoxRestockIndexWaitingList.Count - 1; i >= 0; i--)
		{
			RestockData restockData = InventoryBase.GetRestockData(CPlayerData.m_SpawnBoxRestockIndexWaitingList[i]);
			if (restockData != null && this.items.Contains(restockData.itemType))
			{
				int maxItemCountInBox = RestockManager.GetMaxItemCountInBox(restockData.itemType, restockData.isBigBox);
				// Example: a price of 2, 16 per box and a count of 3 give 96.
				value += RestockManager.GetItemMarketPrice(restockData.itemType) * (float)maxItemCountInBox * (float)CPlayerData.m_SpawnBoxItemCountWaitingList[i];
				CPlayerData.m_SpawnBoxRestockIndexWaitingList.RemoveAt(i);
				CPlayerData.m_SpawnBoxItemCountWaitingList.RemoveAt(i);
				if (i < instance.m_SpawnBoxItemWaitingList.Count)
				{
					instance.m_SpawnBoxItemWaitingList.RemoveAt(i);
				}
			}
		}
		return value;
	}

	private static void EmptyItemCompartment(ShelfCompartment itemCompartment)
	{
		itemCompartment.m_StoredItemList.Clear();
		itemCompartment.m_ItemAmount = 0;
		// The compartment's type is reset so it no longer reports the removed item.
		itemCompartment.m_ItemType = EItemType.NONE;
		itemCompartment.RemoveLabel(false);
	}

	private HashSet<EItemType> items;

	private List<Item> removedItems;
}
