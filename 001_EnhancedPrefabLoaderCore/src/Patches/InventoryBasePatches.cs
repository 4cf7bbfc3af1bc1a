using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    // Patches for InventoryBase class used to look up item, monster, and expansion data
    [HarmonyPatch(typeof(InventoryBase))]
    internal class InventoryBasePatches
    {
        // The map of list instances handled by GetMonsterDataPrefix, currently missing monsters bypass the
        // optimized lookup
        private class MonsterDataLookup
        {
            /// <summary>
            /// Starts at -1 so the first lookup always builds the dictionary, since a list count is
            /// never negative.
            /// </summary>
            public Dictionary<EMonsterType, MonsterData> ByType = new();
            public int SourceCount = -1;
        }

        /// <summary>
        /// Keyed by the list instance, so a replaced list gets a fresh lookup and an entry does not
        /// keep its list alive.
        /// </summary>
        private static readonly ConditionalWeakTable<List<MonsterData>, MonsterDataLookup> monsterDataLookups
            = new();

        // The index lists our patch can reach, we must invalidate if a container gets modified
        private static readonly Dictionary<EItemType, List<int>> restockIndexLookup = new();
        /// <summary>
        /// The -1 values force a build on first use. Only a change in either count triggers a
        /// rebuild, so a same-count edit needs InvalidateRestockDataLookup.
        /// </summary>
        private static int restockBaseCount = -1;
        private static int restockModCount = -1;

        // Invalidates the restock data lookup cache so it is rebuilt on next access
        internal static void InvalidateRestockDataLookup()
        {
            // Both are reset so the next GetRestockIndexLookup call always sees a count mismatch.
            restockBaseCount = -1;
            restockModCount = -1;
        }

        // Notify listeners once the inventory base has awoken
        [HarmonyPatch(nameof(InventoryBase.Awake))]
        [HarmonyPostfix]
        private static void AwakePostfix() => EplRuntimeData.Events.FireOnInventoryBaseAwake();

        // Return item data for our custom item types
        [HarmonyPatch(nameof(InventoryBase.GetItemData))]
        [HarmonyPrefix]
        private static bool GetItemDataPrefix(EItemType itemType, ref ItemData __result)
        {
            // If the item type doesn't belong to our item library continue with the original method
            if (!EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(itemType, out ModItemData itemData))
                return true;

            // Skip the original method and return our item data
            __result = itemData.BaseItemData;
            // Returning false skips the original, and the caller receives __result.
            return false;
        }

        // Return item mesh data for our custom item types
        [HarmonyPatch(nameof(InventoryBase.GetItemMeshData))]
        [HarmonyPrefix]
        private static bool GetItemMeshDataPrefix(EItemType itemType, ref ItemMeshData __result)
        {
            // If the item type doesn't belong to our item library continue with the original method
            if (!EplRuntimeData.Assets.ItemLibrary.ItemMeshData.TryGetValue(itemType, out ItemMeshData itemMeshData))
                return true;

            // Skip the original method and return our item mesh data
            __result = itemMeshData;
            return false;
        }

        // Return card UI settings for our card expansion types
        [HarmonyPatch(nameof(InventoryBase.GetCardUISetting))]
        [HarmonyPrefix]
        private static bool GetCardUISettingsPrefix(ECardExpansionType expansionType, ref CardUISetting __result)
        {
            // If the expansion type doesn't belong to our card expansion library continue with the original method
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(expansionType))
                return true;

            // Skip the original method and return the first card UI setting
            __result = CSingleton<InventoryBase>.Instance.m_MonsterData_SO.m_CardUISettingList[0];
            // Every mod expansion shares entry 0, so m_CardUISettingList must hold at least one
            // setting or this throws.
            return false;
        }

        // Return card UI settings with border for our card expansion types
        [HarmonyPatch(nameof(InventoryBase.GetCardUISettingWithBorder))]
        [HarmonyPrefix]
        private static bool GetCardUISettingsWithBorderPrefix(ECardExpansionType expansionType, ref CardUISetting __result)
        {
            // If the expansion type doesn't belong to our card expansion library continue with the original method
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(expansionType))
                return true;

            // Skip the original method and return the first card UI setting
            __result = CSingleton<InventoryBase>.Instance.m_MonsterData_SO.m_CardUISettingList[0];
            // Same shared entry 0 as the non-border setting.
            return false;
        }

        // Return the card expansion type for our collection pack types
        [HarmonyPatch(nameof(InventoryBase.GetCardExpansionType))]
        [HarmonyPrefix]
        private static bool GetCardExpansionTypePrefix(ECollectionPackType collectionPackType, ref ECardExpansionType __result)
        {
            // If the collection pack type doesn't belong to our expansion lookup continue with the original method
            if (!EplRuntimeData.Assets.LookupLibrary.ExpansionLookup.TryGetValue(collectionPackType, out ECardExpansionType expansionType))
                return true;

            // Skip the original method and return our expansion type
            __result = expansionType;
            return false;
        }

        // Return the pack type for our item types
        [HarmonyPatch(nameof(InventoryBase.ItemTypeToCollectionPackType))]
        [HarmonyPrefix]
        private static bool ItemTypeToCollectionPackTypePrefix(EItemType itemType, ref ECollectionPackType __result)
        {
            // If the item type doesn't belong to our generation data lookup then continue with the original method
            if (!EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.TryGetValue(itemType, out CardGenerationData generationData))
                return true;

            // Skip the original method and return our pack type
            __result = generationData.PackType;
            return false;
        }

        // Patch the get random item type from category method to include item types from our library
        [HarmonyPatch(nameof(InventoryBase.GetRandomItemTypeFromCategory))]
        [HarmonyPrefix]
        private static bool GetRandomItemTypeFromCategoryPrefix(EItemCategory category, bool unlockedOnly, ref EItemType __result)
        {
            // This prefix always replaces the original, even when no mod item matches the
            // category.
            List<EItemType> baseCandidates = new();
            List<EItemType> eplCandidates = new();
            List<ItemData> baseItemDataList = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_ItemDataList;

            // Enumerate all non-EPL items that match the category, filtering unlocked-only when requested
            for (int i = 0; i < baseItemDataList.Count; i++)
            {
                if (baseItemDataList[i].category != category)
                    continue;

                // Casting the index assumes a base item's type equals its position in
                // m_ItemDataList.
                AddIfEligible(baseCandidates, (EItemType)i, unlockedOnly);
            }

            // Do the same for EPL's added item types
            foreach ((EItemType itemType, ModItemData itemData) in EplRuntimeData.Assets.ItemLibrary.ItemData)
            {
                if (itemData.BaseItemData.category != category)
                    continue;

                AddIfEligible(eplCandidates, itemType, unlockedOnly);
            }

            // Pick from the combined pool, biased toward EPL items based on the config chance
            __result = PickCandidate(baseCandidates, eplCandidates);
            // Yields (EItemType)(-1) when neither pool has a candidate.
            return false;
        }

        // Patch the get shown monster list list method to return the monsters for our card expansions
        [HarmonyPatch(nameof(InventoryBase.GetShownMonsterList))]
        [HarmonyPrefix]
        private static bool GetShownMonsterListPrefix(ECardExpansionType expansionType, ref List<EMonsterType> __result)
        {
            // If the expansion type doesn't belong to our card expansion library then continue with the original method
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out ModCardExpansionData expansionData))
                return true;

            // Skip the original method and return our card expansion monster list
            __result = expansionData.SortedMonsterTypes;
            // This hands out the expansion's own list, so changes a caller makes to it affect the
            // expansion data.
            return false;
        }

        // Return the card expansion name for our card expansion types
        [HarmonyPatch(nameof(InventoryBase.GetCardExpansionName))]
        [HarmonyPrefix]
        private static bool GetCardExpansionNamePrefix(ECardExpansionType cardExpansion, ref string __result)
        {
            // If the expansion type doesn't belong to our card expansion library then continue with the original method
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardExpansion, out ModCardExpansionData expansionData))
                return true;

            __result = expansionData.Name;
            return false;
        }

        // Patch the get monster data method to look up monsters through cached dictionaries of their source lists
        [HarmonyPatch(nameof(InventoryBase.GetMonsterData), new[] { typeof(EMonsterType) })]
        [HarmonyPrefix]
        private static bool GetMonsterDataPrefix(EMonsterType monsterType, ref MonsterData __result)
        {
            // With the option off, the original lookup runs unchanged.
            if (!EplRuntimeData.Config.OptimizeMonsterDataLookups) return true;

            // Type 0 and types 122 to 999 resolve to null without running the original.
            if ((int)monsterType == 0 || ((int)monsterType >= 122 && (int)monsterType < 1000))
            {
                __result = null;
                return false;
            }

            MonsterData_ScriptableObject so = CSingleton<InventoryBase>.Instance.m_MonsterData_SO;
            List<MonsterData> sourceList = null;
            // Below 122 maps to m_DataList, 123-1112 to Megabot, 1114-2049 to FantasyRPG and
            // 2051-3039 to CatJob. 1113, 2050 and anything from 3040 up have no list and fall
            // through to the original.
            if ((int)monsterType < 122) sourceList = so.m_DataList;
            else if ((int)monsterType > 122 && (int)monsterType < 1113) sourceList = so.m_MegabotDataList;
            else if ((int)monsterType > 1113 && (int)monsterType < 2050) sourceList = so.m_FantasyRPGDataList;
            else if ((int)monsterType > 2050 && (int)monsterType < 3040) sourceList = so.m_CatJobDataList;
            if (sourceList != null && TryResolveMonsterData(sourceList, monsterType, out MonsterData resolvedData))
            {
                __result = resolvedData;
                return false;
            }

            // A type missing from its source list also falls back to the original method.
            return true;
        }

        // Patch the get restock data using item type method to find restock data lists that include our item types
        [HarmonyPatch(nameof(InventoryBase.GetRestockDataUsingItemType))]
        [HarmonyPrefix]
        private static bool GetRestockDataUsingItemTypePrefix(EItemType itemType, ref List<RestockData> __result)
        {
            if (!EplRuntimeData.Config.OptimizeRestockDataLookups) return true;

            // Combined indices cover base entries first, then mod entries. With 50 base entries,
            // RestockEntries[2] has index 52.
            List<RestockData> baseList = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList;
            Dictionary<EItemType, List<int>> lookup = GetRestockIndexLookup(baseList);

            // A new list is returned on every call, and it is empty when the type has no restock
            // entry.
            __result = new List<RestockData>();
            if (lookup.TryGetValue(itemType, out List<int> indices))
            {
                foreach (int index in indices)
                {
                    RestockData restockData = GetRestockDataAt(baseList, index);
                    // The combined index is written back so mod entries carry baseList.Count + i
                    // rather than their position in RestockEntries.
                    restockData.index = index;
                    __result.Add(restockData);
                }
            }

            return false;
        }

        // Patch the get restock data index method to find restock data indexes for our item types
        [HarmonyPatch(nameof(InventoryBase.GetRestockDataIndex))]
        [HarmonyPrefix]
        private static bool GetRestockDataIndexPrefix(EItemType itemType, ref int __result)
        {
            if (!EplRuntimeData.Config.OptimizeRestockDataLookups) return true;

            Dictionary<EItemType, List<int>> lookup = GetRestockIndexLookup(CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList);
            // Only the lowest index is returned, or -1 when none exists.
            __result = lookup.TryGetValue(itemType, out List<int> indices) ? indices[0] : -1;
            return false;
        }

        // Patch the get restock data index list method to find all restock data indexes for our item types
        [HarmonyPatch(nameof(InventoryBase.GetRestockDataIndexList))]
        [HarmonyPrefix]
        private static bool GetRestockDataIndexListPrefix(EItemType itemType, ref List<int> __result)
        {
            if (!EplRuntimeData.Config.OptimizeRestockDataLookups) return true;

            Dictionary<EItemType, List<int>> lookup = GetRestockIndexLookup(CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList);
            // The cached list is copied so callers cannot alter the lookup.
            __result = lookup.TryGetValue(itemType, out List<int> indices) ? indices.ToList() : new List<int>();
            return false;
        }

        // Patch the get unlock item level required method to find restock data with our item types
        [HarmonyPatch(nameof(InventoryBase.GetUnlockItemLevelRequired))]
        [HarmonyPrefix]
        private static bool GetUnlockItemLevelRequiredPrefix(EItemType itemType, ref int __result)
        {
            if (!EplRuntimeData.Config.OptimizeRestockDataLookups) return true;

            List<RestockData> baseList = CSingleton<InventoryBase>.Instance.m_StockItemData_SO.m_RestockDataList;
            Dictionary<EItemType, List<int>> lookup = GetRestockIndexLookup(baseList);
            // The level comes from the lowest-indexed entry, or 0 when the type has no restock
            // entry.
            __result = lookup.TryGetValue(itemType, out List<int> indices) ? GetRestockDataAt(baseList, indices[0]).licenseShopLevelRequired : 0;
            return false;
        }

        // Chooses between EPL and base game candidates using either the configured EPL bias or an evenly weighted pick
        private static EItemType PickCandidate(List<EItemType> baseCandidates, List<EItemType> eplCandidates)
        {
            // Range(0, 100) gives 0-99, so a chance of 30 picks EPL directly 30% of the time. A
            // failed roll still uses a pool that includes EPL items. For example, chance 50 with 2
            // base and 2 EPL candidates gives EPL 0.5 + 0.5 * 0.5 = 75%.
            if (eplCandidates.Count > 0 && UnityEngine.Random.Range(0, 100) < EplRuntimeData.Config.PreferEplTableItemsChance)
                return eplCandidates[UnityEngine.Random.Range(0, eplCandidates.Count)];

            int total = baseCandidates.Count + eplCandidates.Count;
            if (total == 0) return (EItemType)(-1);

            int roll = UnityEngine.Random.Range(0, total);
            // The roll indexes into the base list followed by the EPL list.
            return (roll < baseCandidates.Count) ? baseCandidates[roll] : eplCandidates[roll - baseCandidates.Count];
        }

        // Adds the item to the candidate list, optionally restricting to licensed restock entries
        private static void AddIfEligible(List<EItemType> candidates, EItemType itemType, bool unlockedOnly)
        {
            if (!unlockedOnly)
            {
                candidates.Add(itemType);
                return;
            }

            // Unlocked-only items need either a primary or secondary license already unlocked
            List<int> restockIndexes = InventoryBase.GetRestockDataIndexList(itemType);
            if (restockIndexes.Count > 0 && (CPlayerData.GetIsItemLicenseUnlocked(restockIndexes[0]) || (restockIndexes.Count > 1 && CPlayerData.GetIsItemLicenseUnlocked(restockIndexes[1]))))
                candidates.Add(itemType);
        }

        // Gets the item type to restock index groupings, rebuilding it when the underlying source lists change
        private static Dictionary<EItemType, List<int>> GetRestockIndexLookup(List<RestockData> baseList)
        {
            List<ModRestockData> modifications = EplRuntimeData.Assets.ItemLibrary.RestockEntries;
            if (restockBaseCount != baseList.Count || restockModCount != modifications.Count)
            {
                // The map is cleared first so entries that are gone do not survive the rebuild.
                restockIndexLookup.Clear();
                for (int i = 0; i < baseList.Count; i++) AddRestockIndex(baseList[i].itemType, i);

                // Mod entries are numbered after the base list, which is the numbering
                // GetRestockDataAt expects.
                for (int i = 0; i < modifications.Count; i++) AddRestockIndex(modifications[i].RestockData.itemType, baseList.Count + i);

                restockBaseCount = baseList.Count;
                restockModCount = modifications.Count;
            }

            return restockIndexLookup;
        }

        // Adds a restock index under an item type, creating the backing list if needed
        private static void AddRestockIndex(EItemType itemType, int index)
        {
            if (!restockIndexLookup.TryGetValue(itemType, out List<int> indices))
            {
                indices = new List<int>();
                restockIndexLookup[itemType] = indices;
            }

            // Indices are appended in ascending order, so indices[0] is always the lowest, with
            // base entries ahead of mod entries.
            indices.Add(index);
        }

        // Resolves a combined (base + modifications) restock index to its restock data
        private static RestockData GetRestockDataAt(List<RestockData> baseList, int index)
        {
            // An index past the base list maps to RestockEntries[index - baseList.Count].
            return (index >= baseList.Count) ? EplRuntimeData.Assets.ItemLibrary.RestockEntries[index - baseList.Count].RestockData : baseList[index];
        }

        // Looks up a monster type in its source list, rebuilding the dictionary when the list changes
        private static bool TryResolveMonsterData(List<MonsterData> sourceList, EMonsterType monsterType, out MonsterData result)
        {
            // A new lookup starts with SourceCount -1, which forces a build below.
            MonsterDataLookup lookup = monsterDataLookups.GetOrCreateValue(sourceList);
            // Staleness is judged by count only.
            if (lookup.SourceCount != sourceList.Count)
            {
                lookup.ByType.Clear();

                // TryAdd keeps the first entry when a MonsterType appears twice.
                for (int i = 0; i < sourceList.Count; i++)
                    _ = lookup.ByType.TryAdd(sourceList[i].MonsterType, sourceList[i]);

                lookup.SourceCount = sourceList.Count;
            }

            return lookup.ByType.TryGetValue(monsterType, out result);
        }
    }
}
