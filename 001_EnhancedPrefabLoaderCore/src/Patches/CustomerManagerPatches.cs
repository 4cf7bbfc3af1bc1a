/*
 * Keeps the game's maximum-customer calculation from seeing loader-registered furniture, then adds
 * that furniture's share back. Before EvaluateMaxCustomerCount runs, the prefix moves deco
 * objects, interactables, shelves and play tables whose type value is at or above ModEnumBase out
 * of ShelfManager's lists. It keeps them in a HiddenItemsState passed through Harmony's __state.
 * The postfix adds a bonus for the hidden items, and the finalizer, which runs even if the method
 * throws, appends them back.
 */
using EnhancedPrefabLoader.Core.Utils;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CustomerManager))]
class CustomerManagerPatches
{
    internal class HiddenItemsState
    {
        /// <summary>
        /// HasData is false when nothing was hidden; then the postfix and the finalizer do nothing.
        /// </summary>
        public bool HasData => DecoObjects.Count > 0 || Interactables.Count > 0 || Shelves.Count > 0 || PlayTables.Count > 0;
        public List<InteractableObject> DecoObjects = [];
        public List<InteractableObject> Interactables = [];
        public List<Shelf> Shelves = [];
        public List<InteractablePlayTable> PlayTables = [];
    }

    /// <summary>
    /// Object type values at or above this are treated as loader-registered and hidden from the
    /// calculation.
    /// </summary>
    private const int CustomEnumStartValue = RegisteredEnumOrder<EObjectType>.ModEnumBase;

    [HarmonyPatch("EvaluateMaxCustomerCount")]
    [HarmonyPrefix]
    private static void EvaluateMaxCustomerCountPrefix(ref HiddenItemsState __state)
    {
        HiddenItemsState state = new();
        __state = state;
        ShelfManager shelfManager = ShelfManager.Instance;

        shelfManager.m_DecoObjectList.RemoveAll(x =>
        {
            if ((int)x.m_DecoObjectType >= CustomEnumStartValue)
            {
                state.DecoObjects.Add(x);
                return true;
            }
            return false;
        });

        shelfManager.m_InteractableObjectList.RemoveAll(x =>
        {
            if ((int)x.m_ObjectType >= CustomEnumStartValue)
            {
                state.Interactables.Add(x);
                return true;
            }
            return false;
        });

        shelfManager.m_ShelfList.RemoveAll(x =>
        {
            if ((int)x.m_ObjectType >= CustomEnumStartValue)
            {
                state.Shelves.Add(x);
                return true;
            }
            return false;
        });

        shelfManager.m_PlayTableList.RemoveAll(x =>
        {
            if ((int)x.m_ObjectType >= CustomEnumStartValue)
            {
                state.PlayTables.Add(x);
                return true;
            }
            return false;
        });
    }

    [HarmonyPatch("EvaluateMaxCustomerCount")]
    [HarmonyPostfix]
    private static void EvaluateMaxCustomerCountPostfix(CustomerManager __instance, HiddenItemsState __state)
    {
        if (!__state.HasData) return;

        // The bonus applies only when the game's result is below 20. Deco objects add price /
        // 20000 and the others their decoBonus. Mathf.RoundToInt rounds halves to even, so one
        // 10000 deco (0.5) adds 0 and two add 1. The result is clamped to 0..25.
        if (__instance.m_CustomerCountMax < 20)
        {
            float extraBonus = 0f;

            foreach (InteractableObject decoObject in __state.DecoObjects)
            {
                DecoPurchaseData itemDecoPurchaseData = InventoryBase.GetItemDecoPurchaseData(decoObject.m_DecoObjectType);
                if (itemDecoPurchaseData != null)
                    extraBonus += itemDecoPurchaseData.price / 20000f;
            }
            AddDecoBonus(__state.Interactables, ref extraBonus);
            AddDecoBonus(__state.Shelves, ref extraBonus);
            AddDecoBonus(__state.PlayTables, ref extraBonus);

            __instance.m_CustomerCountMax = Mathf.Clamp(__instance.m_CustomerCountMax + Mathf.RoundToInt(extraBonus), 0, 25);
        }
    }

    private static void AddDecoBonus<T>(List<T> items, ref float extraBonus) where T : InteractableObject
    {
        foreach (T item in items)
        {
            ObjectData objectData = InventoryBase.GetObjectData(item.m_ObjectType);
            if (objectData != null)
                extraBonus += objectData.decoBonus;
        }
    }

    [HarmonyPatch("EvaluateMaxCustomerCount")]
    [HarmonyFinalizer]
    private static void EvaluateMaxCustomerCountFinalizer(HiddenItemsState __state)
    {
        // Restored items go to the end of each list, so their order relative to other items can
        // change.
        if (__state == null || !__state.HasData) return;
        ShelfManager shelfManager = ShelfManager.Instance;

        if (__state.DecoObjects.Count > 0)
            shelfManager.m_DecoObjectList.AddRange(__state.DecoObjects);
        if (__state.Interactables.Count > 0)
            shelfManager.m_InteractableObjectList.AddRange(__state.Interactables);
        if (__state.Shelves.Count > 0)
            shelfManager.m_ShelfList.AddRange(__state.Shelves);
        if (__state.PlayTables.Count > 0)
            shelfManager.m_PlayTableList.AddRange(__state.PlayTables);
    }
}
