/*
 * Adds mod-loaded furniture, items, deco objects and wall, floor and ceiling textures to the
 * game's shared inventory data so they appear for sale. It also collects item types routed to
 * custom shops. PopulateAllShopInventories runs three add steps, and each is guarded by a flag, so
 * later calls add nothing; a step with empty source data still sets its flag. The check-price-page
 * methods pair base-game list counts with the collected custom-shop lists.
 */
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.ExternalBridges;
using EnhancedPrefabLoader.Core.Models.Runtime;

using EnhancedPrefabLoader.Shared.Enums;

namespace EnhancedPrefabLoader.Core.Shops;

internal class ShopInventoryManager
{
    /// <summary>
    /// Filled only by AddItemsToInventory. An item with several flags lands in each matching list.
    /// </summary>
    internal List<EItemType> CustomShopTcgItems { get; } = [];

    internal List<EItemType> CustomShopAccessoryItems { get; } = [];

    internal List<EItemType> CustomShopFigurineItems { get; } = [];

    /// <summary>
    /// One-shot guards, set once the matching add step has run, even when it had nothing to add.
    /// </summary>
    private bool IsFurnitureLoaded { get; set; }

    private bool IsItemsLoaded { get; set; }

    private bool IsDecoLoaded { get; set; }

    internal void PopulateAllShopInventories()
    {
        AddFurnitureToInventory();
        AddItemsToInventory();
        AddDecoToInventory();
    }

    private void AddFurnitureToInventory()
    {
        if (IsFurnitureLoaded)
        {
            return;
        }

        // An empty library still marks the step done, so furniture registered afterwards is not
        // added by later calls.
        if (EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.Count == 0)
        {
            ModLogger.Debug("No furniture to add to shop");
            IsFurnitureLoaded = true;
            return;
        }

        foreach (ModFurniturePurchaseData customFurniture in EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.Values)
        {
            // Insert furniture by level requirement
            List<FurniturePurchaseData> furniturePurchaseList = CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_FurniturePurchaseDataList;
            var objectDataList = CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_ObjectDataList;

            var inserted = false;
            for (int i = 0; i < furniturePurchaseList.Count; i++)
            {
                if (furniturePurchaseList[i].levelRequirement > customFurniture.BaseFurniturePurchaseData.levelRequirement)
                {
                    furniturePurchaseList.Insert(i, customFurniture.BaseFurniturePurchaseData);
                    // The object data list gets the same index, keeping it aligned entry for entry
                    // with the purchase list.
                    objectDataList.Insert(i, customFurniture.BaseObjectData);
                    inserted = true;
                    break;
                }
            }

            // If the furniture has the highest level requirement, add it to the end of the list
            if (!inserted)
            {
                furniturePurchaseList.Add(customFurniture.BaseFurniturePurchaseData);
                objectDataList.Add(customFurniture.BaseObjectData);
            }
        }

        IsFurnitureLoaded = true;
    }

    internal void AddItemsToInventory()
    {
        if (IsItemsLoaded)
        {
            return;
        }

        if (EplRuntimeData.Assets.ItemLibrary.ItemData.Count == 0)
        {
            ModLogger.Debug("No items to add to shop");
            IsItemsLoaded = true;
            return;
        }

        foreach (var customItem in EplRuntimeData.Assets.ItemLibrary.RestockEntries)
        {
            var stockItemDataSo = CSingleton<InventoryBase>.Instance.m_StockItemData_SO;
            var itemType = customItem.RestockData.itemType;

            // Board-game items go on the base game's board-game list even when they are also
            // routed to a custom shop below.
            if (customItem.ItemFlags.HasFlag(ItemFlags.BoardGame))
            {
                stockItemDataSo.m_ShownBoardGameItemType.AddIfMissing(itemType);
            }

            // Check if this item belongs to a custom shop
            if (PhoneOverhaulBridge.Instance.IsLoaded
                && !string.IsNullOrWhiteSpace(customItem.PhoneAppId)
                && EplRuntimeData.Assets.ShopLibrary.CustomShops.ContainsKey(customItem.PhoneAppId))
            {
                if (customItem.ItemFlags.HasFlag(ItemFlags.Accessory))
                {
                    CustomShopAccessoryItems.AddIfMissing(itemType);
                }

                if (customItem.ItemFlags.HasFlag(ItemFlags.Figurine))
                {
                    CustomShopFigurineItems.AddIfMissing(itemType);
                }

                if (customItem.ItemFlags.HasFlag(ItemFlags.TCG))
                {
                    CustomShopTcgItems.AddIfMissing(itemType);
                }

                continue;
            }

            // An item flagged with more than one category is shown on each matching base-game
            // list.
            if (customItem.ItemFlags.HasFlag(ItemFlags.Accessory))
            {
                stockItemDataSo.m_ShownAccessoryItemType.AddIfMissing(itemType);
            }

            if (customItem.ItemFlags.HasFlag(ItemFlags.Figurine))
            {
                stockItemDataSo.m_ShownFigurineItemType.AddIfMissing(itemType);
            }

            if (customItem.ItemFlags.HasFlag(ItemFlags.TCG))
            {
                stockItemDataSo.m_ShownItemType.AddIfMissing(itemType);
            }
        }

        IsItemsLoaded = true;
    }

    private void AddDecoToInventory()
    {
        if (IsDecoLoaded)
        {
            return;
        }

        // --- Deco objects ---
        if (EplRuntimeData.Assets.DecoLibrary.DecoObjectData.Count == 0)
        {
            ModLogger.Debug("No deco objects to add to shop");
        }
        else
        {
            foreach ((EDecoObject decoObject, ModDecoData modDeco) in EplRuntimeData.Assets.DecoLibrary.DecoObjectData)
            {
                // Purchase and data entries are appended together, so both lists grow in step.
                CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_DecoPurchaseDataList.Add(modDeco.BasePurchaseData);
                CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_DecoDataList.Add(modDeco.BaseDecoData);

                var decoType = modDeco.BaseDecoData.decoType;
                // Types other than Wall and Poster go to the other-deco list, and posters go to
                // their own list. Wall deco is added only to the purchase and data lists.
                if (decoType != EDecoType.Wall && decoType != EDecoType.Poster)
                {
                    CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_OtherDecoList.Add(decoObject);
                }

                if (modDeco.BaseDecoData.decoType == EDecoType.Poster)
                {
                    CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_PosterDecoList.Add(decoObject);
                }
            }
        }

        // --- Wall textures ---
        if (EplRuntimeData.Assets.DecoLibrary.DecoWallTextureData.Count == 0)
        {
            ModLogger.Debug("No wall textures to add to shop");
        }
        else
        {
            foreach (ModShopDecoData wallTextureData in EplRuntimeData.Assets.DecoLibrary.DecoWallTextureData)
            {
                var library = EplRuntimeData.Assets.DecoLibrary;
                // Records the list length before the first mod texture is appended, which is that
                // entry's index. ??= keeps it from being overwritten later. For example, 20 base
                // wall textures record 20.
                library.firstInsertedWallTexture ??= CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_WallDecoDataList.Count;
                CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_WallDecoDataList.Add(wallTextureData.ShopDecoData);
            }
        }

        // --- Floor textures ---
        if (EplRuntimeData.Assets.DecoLibrary.DecoFloorTextureData.Count == 0)
        {
            ModLogger.Debug("No floor textures to add to shop");
        }
        else
        {
            foreach (ModShopDecoData floorTextureData in EplRuntimeData.Assets.DecoLibrary.DecoFloorTextureData)
            {
                var library = EplRuntimeData.Assets.DecoLibrary;
                library.firstInsertedFloorTexture ??= CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_FloorDecoDataList.Count;
                CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_FloorDecoDataList.Add(floorTextureData.ShopDecoData);
            }
        }

        // --- Ceiling textures ---
        if (EplRuntimeData.Assets.DecoLibrary.DecoCeilingTextureData.Count == 0)
        {
            ModLogger.Debug("No ceiling textures to add to shop");
        }
        else
        {
            foreach (ModShopDecoData ceilingTextureData in EplRuntimeData.Assets.DecoLibrary.DecoCeilingTextureData)
            {
                var library = EplRuntimeData.Assets.DecoLibrary;
                library.firstInsertedCeilingTexture ??= CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_CeilingDecoDataList.Count;
                CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_CeilingDecoDataList.Add(ceilingTextureData.ShopDecoData);
            }
        }

        // The flag is set once at the end, after deco objects and all three texture kinds, even if
        // every source was empty.
        IsDecoLoaded = true;
    }

    /// <summary>
    /// Builds the combined, type-ordered item list for a single CheckPricePage family of generic modules.
    /// </summary>
    internal List<EItemType> GetCustomShopItemsForCheckPricePage(int pageIndex)
    {
        // Pages 0 to 2 return the live lists, so changing the result changes this manager's state.
        // Page 3 builds a new list: TCG, then accessory, then figurine items. Any other index,
        // including 4, gets an empty list.
        return pageIndex switch
        {
            0 => CustomShopTcgItems,
            1 => CustomShopAccessoryItems,
            2 => CustomShopFigurineItems,
            3 =>
            [
                ..CustomShopTcgItems,
                ..CustomShopAccessoryItems,
                ..CustomShopFigurineItems
            ],
            _ => []
        };
    }

    /// <summary>
    /// Number of base-game (non-custom) entries that precede the appended custom types in the combined
    /// item list for a check price page: 0=TCG, 1=Accessories, 2=Figures, 3=All, 4=Board games.
    /// </summary>
    internal int GetBaseGameItemCountForCheckPricePage(int pageIndex)
    {
        var stockItemDataSo = CSingleton<InventoryBase>.Instance.m_StockItemData_SO;

        // Board-game counts skip EItemType.Nothing entries, while the other lists are counted in
        // full. For example, page 3 with 10 TCG, 4 accessory, 3 figurine and 2 real board-game
        // entries returns 19.
        return pageIndex switch
        {
            0 => stockItemDataSo.m_ShownItemType.Count,
            1 => stockItemDataSo.m_ShownAccessoryItemType.Count,
            2 => stockItemDataSo.m_ShownFigurineItemType.Count,
            3 => stockItemDataSo.m_ShownItemType.Count
                 + stockItemDataSo.m_ShownAccessoryItemType.Count
                 + stockItemDataSo.m_ShownFigurineItemType.Count
                 + stockItemDataSo.m_ShownBoardGameItemType.Count(t => t != EItemType.Nothing),
            4 => stockItemDataSo.m_ShownBoardGameItemType.Count(t => t != EItemType.Nothing),
            _ => 0
        };
    }
}
