using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.SaveData;
using EnhancedPrefabLoader.Core.Uninstall;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Services.Internal
{
    /// <summary>
    /// Provides bundle bookkeeping: per-session uninstall blocking for purchase flows,
    /// per-bundle price resets with a restock refresh, and uninstall orchestration
    /// that combines removal strategies with save data purge and session tracking.
    /// </summary>
    internal class BundleMaintenanceService : IBundleMaintenanceService
    {
        private const string UninstalledToastText = "Uninstalled - restart the game to remove it from the shop";
        private const float ToastCooldownSeconds = 2f;

        /// <summary>
        /// Held in memory for the session only. Matching the toast text, blocking lasts until the
        /// game restarts.
        /// </summary>
        private readonly HashSet<string> uninstalledBundleIds = new();
        /// <summary>
        /// Negative infinity lets the first toast of the session always show.
        /// </summary>
        private float lastToastTime = float.NegativeInfinity;

        /// <summary>
        /// Determines whether a bundle has been uninstalled in the current game session.
        /// </summary>
        /// <param name="bundleId">The bundle ID to check.</param>
        /// <returns><see langword="true"/> if the bundle has been uninstalled; otherwise, <see langword="false"/>.</returns>
        public bool IsUninstalled(string bundleId)
        {
            return uninstalledBundleIds.Contains(bundleId);
        }

        /// <summary>
        /// Attempts to block an item purchase for an uninstalled bundle.
        /// </summary>
        /// <param name="itemType">The item type being purchased.</param>
        /// <returns><see langword="true"/> if the purchase was blocked; otherwise, <see langword="false"/>.</returns>
        internal bool TryBlockPurchase(EItemType itemType)
        {
            // Assets that belong to no bundle resolve to null and are never blocked.
            return TryBlockPurchaseFor(EplRuntimeData.BundleAssetTracker.GetBundleIdFor(itemType));
        }

        /// <summary>
        /// Attempts to block an object purchase for an uninstalled bundle.
        /// </summary>
        /// <param name="objectType">The object type being purchased.</param>
        /// <returns><see langword="true"/> if the purchase was blocked; otherwise, <see langword="false"/>.</returns>
        internal bool TryBlockPurchase(EObjectType objectType)
        {
            return TryBlockPurchaseFor(EplRuntimeData.BundleAssetTracker.GetBundleIdFor(objectType));
        }

        /// <summary>
        /// Attempts to block a deco purchase for an uninstalled bundle.
        /// </summary>
        /// <param name="decoObject">The deco object being purchased.</param>
        /// <returns><see langword="true"/> if the purchase was blocked; otherwise, <see langword="false"/>.</returns>
        internal bool TryBlockPurchase(EDecoObject decoObject)
        {
            return TryBlockPurchaseFor(EplRuntimeData.BundleAssetTracker.GetBundleIdFor(decoObject));
        }

        /// <summary>
        /// Attempts to block a deco purchase by category and asset name combo.
        /// </summary>
        /// <param name="category">The cosmetic category.</param>
        /// <param name="assetName">The asset name to look up in the tracker.</param>
        /// <returns><see langword="true"/> if the purchase was blocked; otherwise, <see langword="false"/>.</returns>
        internal bool TryBlockPurchase(string category, string assetName)
        {
            return TryBlockPurchaseFor(EplRuntimeData.BundleAssetTracker.GetBundleIdFor(category, assetName));
        }

        /// <summary>
        /// Attempts to block a texture purchase by category index and shop deco index,
        /// resolving the deco category and bundle ID automatically.
        /// </summary>
        /// <param name="categoryIndex">0=Wall, 1=Floor, 2=Ceiling.</param>
        /// <param name="shopDecoIndex">The index into the shop deco data list.</param>
        /// <returns>True if the purchase was blocked.</returns>
        internal bool TryBlockTexturePurchase(int categoryIndex, int shopDecoIndex)
        {
            var lookup = EplRuntimeData.Assets.DecoLibrary;
            var objData = InventoryBase.Instance.m_ObjectData_SO;

            int? insertedIndex;
            List<ShopDecoData> dataList;
            DecoFlags category;

            // Anything outside 0 to 2 is never blocked.
            switch (categoryIndex)
            {
                case 0:
                    insertedIndex = lookup.firstInsertedWallTexture;
                    dataList = objData.m_WallDecoDataList;
                    category = DecoFlags.Wall;
                    break;
                case 1:
                    insertedIndex = lookup.firstInsertedFloorTexture;
                    dataList = objData.m_FloorDecoDataList;
                    category = DecoFlags.Floor;
                    break;
                case 2:
                    insertedIndex = lookup.firstInsertedCeilingTexture;
                    dataList = objData.m_CeilingDecoDataList;
                    category = DecoFlags.Ceiling;
                    break;
                default:
                    return false;
            }

            // No inserted textures means nothing in this category can come from a bundle. Indices
            // below the first inserted one are base-game textures and are never blocked.
            if (!insertedIndex.HasValue || shopDecoIndex < insertedIndex || shopDecoIndex >= dataList.Count)
            {
                return false;
            }

            // The tracker keys deco assets by the category flag's name plus the asset name.
            return TryBlockPurchase(category.ToString(), dataList[shopDecoIndex].name);
        }

        /// <summary>
        /// Resets the prices of all assets from a specific bundle and refreshes the restock manager.
        /// </summary>
        /// <param name="bundleId">The bundle ID whose assets should have their prices reset.</param>
        /// <returns>True if any prices were reset.</returns>
        public bool ResetPrices(string bundleId)
        {
            var tracker = EplRuntimeData.BundleAssetTracker;
            var saveDataManager = EplRuntimeData.Services.SaveDataManager;
            int resetCount = 0;

            foreach (var itemType in tracker.GetEnumValuesForBundle<EItemType>(bundleId))
            {
                // Only save data that implements IPriceResettable is reset and counted.
                if (saveDataManager.TryGetSaveData<EItemType, ItemSaveData>(itemType, out var save)
                    && save is IPriceResettable resettable)
                {
                    resettable.ResetPrices();
                    resetCount++;
                }
            }

            foreach (var expansion in tracker.GetEnumValuesForBundle<ECardExpansionType>(bundleId))
            {
                if (saveDataManager.TryGetSaveData<ECardExpansionType, CardExpansionSaveData>(expansion, out var save)
                    && save is IPriceResettable resettable)
                {
                    resettable.ResetPrices();
                    resetCount++;
                }
            }

            // The restock manager is re-initialised only when something was actually reset, so
            // that new prices are generated.
            if (resetCount > 0)
            {
                var restockManager = RestockManager.Instance;
                if (restockManager)
                {
                    restockManager.Init();
                    ModLogger.Info($"Reset prices for {resetCount} assets in bundle '{bundleId}'");
                }
                else
                {
                    ModLogger.Info($"Reset prices for {resetCount} assets in bundle '{bundleId}' — new prices will generate on next game load");
                }
            }

            return resetCount > 0;
        }

        /// <summary>
        /// Uninstalls all assets belonging to a bundle and refunds 50% of removed item values.
        /// </summary>
        /// <param name="bundleId">The bundle ID whose assets should be removed.</param>
        /// <returns>Result of the uninstall operation with statistics.</returns>
        internal RemovalResult UninstallBundle(string bundleId)
        {
            // Checked before anything is touched, so a refused uninstall changes no state.
            if (!CanCurrentlyUninstall())
            {
                return RemovalResult.Failure("Cannot uninstall until end of day or while pack openers are running.");
            }

            var tracker = EplRuntimeData.BundleAssetTracker;
            var expansions = tracker.GetEnumValuesForBundle<ECardExpansionType>(bundleId);
            var itemTypes = tracker.GetEnumValuesForBundle<EItemType>(bundleId);
            var objectTypes = tracker.GetEnumValuesForBundle<EObjectType>(bundleId);
            var decoObjects = tracker.GetEnumValuesForBundle<EDecoObject>(bundleId);

            // Every strategy runs even if an earlier one fails. An exception becomes a failure in
            // the merged result, so one strategy cannot stop the rest.
            var strategies = new List<IAssetRemovalStrategy>(6)
            {
                new CardRemovalStrategy(expansions),
                new ItemRemovalStrategy(itemTypes),
                new TournamentRemovalStrategy(expansions, itemTypes),
                new CustomerRemovalStrategy(expansions, itemTypes),
                new DecoRemovalStrategy(decoObjects, bundleId),
                new InteractableObjectRemovalStrategy(objectTypes, decoObjects)
            };

            var result = RemovalResult.Empty();
            foreach (var strategy in strategies)
            {
                try
                {
                    result.Merge(strategy.RemoveAssets());
                }
                catch (Exception ex)
                {
                    ModLogger.Error($"Error during uninstall strategy {strategy.GetType().Name}: {ex.Message}");
                    result.Merge(RemovalResult.Failure(ex.Message));
                }
            }

            // These run whether or not the strategies succeeded, so package boxes and selections
            // are cleared even on a partial failure.
            CleanupPackageBoxSaveData(itemTypes);
            ResetExpansionSelections(expansions);

            if (result.IsSuccess)
            {
                // Save data purge, purchase blocking, refund and the uninstalled event happen only
                // when every strategy succeeded.
                EplRuntimeData.Services.SaveDataManager.PurgeBundleSaveData(bundleId);
                uninstalledBundleIds.Add(bundleId);

                // Half of the removed value is refunded: a TotalValue of 250 gives 125 coins.
                float refundAmount = result.TotalValue / 2f;
                CEventManager.QueueEvent(new CEventPlayer_AddCoin(refundAmount, false));

                ModLogger.Info($"Uninstalled bundle '{bundleId}': removed {result.AssetsRemoved} assets, refunded {refundAmount:F2} coins");
                EplRuntimeData.Events.BundleEvents.FireBundleUninstalled(bundleId);
            }

            return result;
        }

        // Fires the toast popup if the uninstalled session flag is set.
        private bool TryBlockPurchaseFor(string? bundleId)
        {
            if (bundleId == null || !uninstalledBundleIds.Contains(bundleId))
            {
                return false;
            }

            ShowUninstalledToast();
            return true;
        }

        // Builds a contextual "Uninstalled" toast on the existing popup.
        // No-ops if called again inside the cooldown window or the popup does not exist.
        private void ShowUninstalledToast()
        {
            var popup = NotEnoughResourceTextPopup.Instance;
            // Repeated purchase attempts within two seconds show no extra toast but are still
            // blocked.
            if (!popup || UnityEngine.Time.time - lastToastTime < ToastCooldownSeconds)
            {
                return;
            }

            lastToastTime = UnityEngine.Time.time;
            popup.ShowRawText(UninstalledToastText);
        }

        private static void CleanupPackageBoxSaveData(HashSet<EItemType> itemTypes)
        {
            CPlayerData.m_PackageBoxItemSaveDataList.RemoveAll(box => itemTypes.Contains(box.itemTypeAmount.itemType));
        }

        private static void ResetExpansionSelections(HashSet<ECardExpansionType> expansions)
        {
            // Each selection pointing at a removed expansion is reset to the enum's default value.
            // Selections of other expansions are kept.
            if (expansions.Contains(CPlayerData.m_QuickFillCardExpansionType))
            {
                CPlayerData.m_QuickFillCardExpansionType = default;
            }

            if (expansions.Contains(CPlayerData.m_DonationQuickFillCardExpansionType))
            {
                CPlayerData.m_DonationQuickFillCardExpansionType = default;
            }

            if (expansions.Contains(CPlayerData.m_WorkbenchCardExpansionType))
            {
                CPlayerData.m_WorkbenchCardExpansionType = default;
            }
        }

        private bool CanCurrentlyUninstall()
        {
            // Uninstall needs both an hour of 21 or later and no auto pack opener still
            // processing.
            var isOpenerRunning = ShelfManager.Instance.m_AutoPackOpenerList.Any(p => p.m_IsProcessing);
            var isEndOfDay = LightManager.Instance.m_TimeHour >= 21;
            return !isOpenerRunning && isEndOfDay;
        }
    }
}
