/*
 * Resets save data for a bundle's decorations and sums how many were reset and what they cost.
 * Object decorations are looked up directly by EDecoObject type. Ceiling, floor and wall textures
 * are scanned from the first index the loader inserted into each list to the end of that list, and
 * only entries the asset tracker assigns to this bundle are kept. Both totals are threaded through
 * the texture helper by ref.
 */
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Models.SaveData;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Uninstall
{
    internal class DecoRemovalStrategy : IAssetRemovalStrategy
    {
        /// <summary>
        /// Object decoration types owned by the bundle, each with its own save data entry.
        /// </summary>
        private readonly HashSet<EDecoObject> decoTypes;
        /// <summary>
        /// Identifies the bundle; texture entries are matched against it through the asset tracker.
        /// </summary>
        private readonly string bundleId;

        public DecoRemovalStrategy(HashSet<EDecoObject> decoTypes, string bundleId)
        {
            this.decoTypes = decoTypes;
            this.bundleId = bundleId;
        }

        public RemovalResult RemoveAssets()
        {
            float totalValue = 0f;
            int totalDecoCount = 0;

            // Remove regular save data
            foreach (var decoType in decoTypes)
            {
                // Types with no save data are skipped and add nothing.
                if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData(decoType, out DecoSaveData saveData))
                {
                    totalDecoCount += saveData.ItemCount;
                    // Count and value are read before Reset; e.g. a price of 20 with ItemCount 3
                    // adds 3 and 60.
                    totalValue += InventoryBase.GetItemDecoPurchaseData(decoType).price * saveData.ItemCount;
                    saveData.Reset();
                }
            }

            // Remove texture save data from the first inserted texture
            ResetTextureSaveData(DecoFlags.Ceiling, EplRuntimeData.Assets.DecoLibrary.firstInsertedCeilingTexture, CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_CeilingDecoDataList, ref totalDecoCount, ref totalValue);
            ResetTextureSaveData(DecoFlags.Floor, EplRuntimeData.Assets.DecoLibrary.firstInsertedFloorTexture, CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_FloorDecoDataList, ref totalDecoCount, ref totalValue);
            ResetTextureSaveData(DecoFlags.Wall, EplRuntimeData.Assets.DecoLibrary.firstInsertedWallTexture, CSingleton<InventoryBase>.Instance.m_ObjectData_SO.m_WallDecoDataList, ref totalDecoCount, ref totalValue);

            return RemovalResult.Success(totalDecoCount, totalValue);
        }

        private void ResetTextureSaveData(DecoFlags category, int? firstInsertedIndex, List<ShopDecoData> decoDataList, ref int totalDecoCount, ref float totalValue)
        {
            // With no first index recorded for a category, none of its textures are scanned.
            if (!firstInsertedIndex.HasValue) return;

            // The category name is the subkey for both the tracker lookup and the save data
            // lookup.
            string subkey = category.ToString();
            for (int i = firstInsertedIndex.Value; i < decoDataList.Count; i++)
            {
                string name = decoDataList[i].name;

                // Skip if the decoration does not belong to this bundle
                if (EplRuntimeData.BundleAssetTracker.GetBundleIdFor(subkey, name) != bundleId) continue;

                // The price comes from the deco list entry itself, and is multiplied by the saved
                // count before the entry is reset.
                if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData(subkey, name, out DecoSaveData saveData))
                {
                    totalDecoCount += saveData.ItemCount;
                    totalValue += decoDataList[i].price * saveData.ItemCount;
                    saveData.Reset();
                }
            }
        }
    }
}
