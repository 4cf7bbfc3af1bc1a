using System.Collections.Generic;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// Keeps the player item data lists sized to the base game so the save round-trip respects vanilla limits
    /// </summary>
    [HarmonyPatch(typeof(CGameData))]
    class CGameDataPatches
    {
        /// <summary>
        /// Entries past this index are dropped after every load.
        /// </summary>
        private const int BaseGameItemListSize = 500;

        /// <summary>
        /// Trims the player item data lists back to the base game size once the load data has been propagated
        /// </summary>
        [HarmonyPatch("PropagateLoadData")]
        [HarmonyPostfix]
        static void PropagateLoadDataPostfix()
        {
            // Each list is trimmed on its own. The sum is only used for the log line.
            int trimmed =
                TrimToBaseGameSize(CPlayerData.m_CurrentTotalItemCountList) +
                TrimToBaseGameSize(CPlayerData.m_SetItemPriceList) +
                TrimToBaseGameSize(CPlayerData.m_AverageItemCostList) +
                TrimToBaseGameSize(CPlayerData.m_GeneratedCostPriceList) +
                TrimToBaseGameSize(CPlayerData.m_GeneratedMarketPriceList) +
                TrimToBaseGameSize(CPlayerData.m_ItemPricePercentChangeList) +
                TrimToBaseGameSize(CPlayerData.m_ItemPricePercentPastChangeList) +
                TrimToBaseGameSize(CPlayerData.m_StockSoldList);

            if (trimmed > 0)
            {
                ModLogger.Info($"Removed {trimmed} redundant pad entries from base game item lists");
            }
        }

        /// <summary>
        /// Drops padded trailing entries beyond the base game size, returning how many were dropped
        /// </summary>
        private static int TrimToBaseGameSize<T>(List<T> list)
        {
            // Null lists and lists of 500 entries or fewer are left untouched.
            if (list == null || list.Count <= BaseGameItemListSize)
            {
                return 0;
            }

            // Example: 620 entries removes 120 starting at index 500, keeping indices 0 to 499.
            int removed = list.Count - BaseGameItemListSize;
            list.RemoveRange(BaseGameItemListSize, removed);
            return removed;
        }
    }
}
