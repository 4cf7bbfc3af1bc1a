/*
 * Finds scripts from outside the game, loader, API and Unity/System assemblies whose methods match
 * a hook name and its exact parameter types, and adds a ScriptHookTracker to any scanned prefab
 * that has one. When a tracker calls Register, one Registration is created per component and
 * matched hook, and Unregister removes them by owning tracker. Lights, shop-open state and time of
 * day are pushed by PollStateHooks when they differ from the last seen value; the other hooks come
 * from game events after SubscribeGameEvents. New registrations are replayed the current state
 * right away. Matched methods are cached per type, and Reset clears registrations and remembered
 * state but not that cache.
 */
using EnhancedPrefabLoader.Core.Components;
using EnhancedPrefabLoader.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Services.Internal;

/// <summary>
/// Detects user scripts that declare <c>OnXxx</c> game-event callbacks on prefabs
/// loaded into a scene, and drives those callbacks from the matching game events.
/// Scripts opt in purely by declaring the methods — no attribute or base class.
/// </summary>
internal class ScriptHookService
{
    // The callbacks a script may declare.
    private enum Hook
    {
        LightsChanged,
        ShopOpenChanged,
        TimeOfDayChanged,
        DayStarted,
        DayEnded,
        ShopLevelChanged,
        RoomUnlocked,
        MoneyChanged
    }

    // Name and expected signature of each hook.
    private class HookDefinition
    {
        internal Hook Hook { get; }
        internal string MethodName { get; }
        internal Type[] ParameterTypes { get; }
        /// <summary>
        /// Only used as text in the wrong-signature warning; matching itself compares
        /// ParameterTypes.
        /// </summary>
        internal string ExpectedSignature { get; }

        public HookDefinition(Hook hook, string methodName, Type[] parameterTypes, string expectedSignature)
        {
            Hook = hook;
            MethodName = methodName;
            ParameterTypes = parameterTypes;
            ExpectedSignature = expectedSignature;
        }
    }

    /// <summary>
    /// Matching needs the exact parameter type sequence, so OnMoneyChanged(float) does not match
    /// the double entry and produces a warning instead.
    /// </summary>
    private static readonly HookDefinition[] hookDefinitions =
    [
        new HookDefinition(Hook.LightsChanged, "OnLightsChanged", [typeof(bool)], "bool lightsOn"),
        new HookDefinition(Hook.ShopOpenChanged, "OnShopOpenChanged", [typeof(bool)], "bool isOpen"),
        new HookDefinition(Hook.TimeOfDayChanged, "OnTimeOfDayChanged", [typeof(int)], "int timeOfDayIndex"),
        new HookDefinition(Hook.DayStarted, "OnDayStarted", [typeof(int)], "int day"),
        new HookDefinition(Hook.DayEnded, "OnDayEnded", [typeof(int)], "int day"),
        new HookDefinition(Hook.ShopLevelChanged, "OnShopLevelChanged", [typeof(int)], "int shopLevel"),
        new HookDefinition(Hook.RoomUnlocked, "OnRoomUnlocked", [typeof(int), typeof(int)], "int roomCount, int warehouseRoomCount"),
        new HookDefinition(Hook.MoneyChanged, "OnMoneyChanged", [typeof(double)], "double amount")
    ];

    // Types from the game, this loader and its API are never treated as user scripts.
    private static readonly Assembly gameAssembly = typeof(InteractableObject).Assembly;
    private static readonly Assembly ownAssembly = typeof(ScriptHookService).Assembly;
    private static readonly Assembly apiAssembly = typeof(API.Epl).Assembly;

    /// <summary>
    /// Last instance passed to PollStateHooks, read by the replay before anything has been polled;
    /// null until the first poll and after Reset.
    /// </summary>
    private LightManager? lightManager;
    /// <summary>
    /// Null means not yet polled, so the first poll always dispatches, since null differs from any
    /// value.
    /// </summary>
    private bool? lastLightsOn;
    private bool? lastShopOpen;
    private int? lastTimeOfDayIndex;

    /// <summary>
    /// Filled per type on first lookup and never cleared, so a type's warnings are raised only
    /// once, with the prefab name and bundle of that first lookup.
    /// </summary>
    private readonly Dictionary<Type, Dictionary<Hook, MethodInfo>> hookCache = new();

    /// <summary>
    /// Holds a list for every Hook value up front so Register and Dispatch can index without
    /// checking for a missing key.
    /// </summary>
    private readonly Dictionary<Hook, List<Registration>> registrations = Enum.GetValues(typeof(Hook))
        .Cast<Hook>()
        .ToDictionary(hook => hook, _ => new List<Registration>());

    // ---- Prefab scan -----------------------------------------------------------------

    internal void ScanPrefab(GameObject prefab, BundleInfo bundleInfo)
    {
        // Add the tracker only if a script actually declares a hook.
        bool hasHooks = false;
        // Includes inactive children; entries for components whose script cannot be loaded may
        // come back null and are skipped.
        foreach (var component in prefab.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (component == null) continue;
            var type = component.GetType();
            if (!IsCustomScriptType(type)) continue;
            // Keeps scanning after a hook is found so every script's signature warnings reach
            // bundleInfo, and the cache is filled here for Register.
            hasHooks |= GetHooksFor(type, bundleInfo, prefab.name).Count > 0;
        }

        // Uses Unity's object truth test, so a prefab that already has a tracker does not get a
        // second one.
        if (hasHooks && !prefab.GetComponent<ScriptHookTracker>())
        {
            prefab.AddComponent<ScriptHookTracker>();
        }
    }

    // ---- Runtime registration --------------------------------------------------------

    internal void Register(ScriptHookTracker tracker)
    {
        // Only this call's registrations, so the replay reaches the new scripts and not ones
        // already registered.
        var added = new List<(Hook, Registration)>();

        foreach (var component in tracker.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (component == null) continue;
            var type = component.GetType();
            if (!IsCustomScriptType(type)) continue;

            // No bundleInfo here: a type already scanned returns its cached result, otherwise
            // warnings only go to the log.
            foreach (var (hook, method) in GetHooksFor(type, null, tracker.gameObject.name))
            {
                var registration = new Registration(component, method, tracker);
                registrations[hook].Add(registration);
                added.Add((hook, registration));
            }
        }

        ReplayStateHooks(added);
    }

    /// <summary>
    /// Matches on the owning tracker, removing its registrations from every hook list, including
    /// those of its child components.
    /// </summary>
    internal void Unregister(ScriptHookTracker tracker)
    {
        foreach (var list in registrations.Values)
        {
            list.RemoveAll(registration => registration.Owner == tracker);
        }
    }

    /// <summary>
    /// Dispatches state hooks when the lights, the shop-open state or the time of day change.
    /// </summary>
    internal void PollStateHooks(LightManager instance)
    {
        lightManager = instance;

        // Each of the three states is compared on its own, so one poll can dispatch none, some or
        // all three hooks.
        bool lightsOn = instance.m_ShoplightGrp.activeSelf;
        if (lastLightsOn != lightsOn)
        {
            lastLightsOn = lightsOn;
            Dispatch(Hook.LightsChanged, lightsOn);
        }

        bool shopOpen = CPlayerData.m_IsShopOpen;
        if (lastShopOpen != shopOpen)
        {
            lastShopOpen = shopOpen;
            Dispatch(Hook.ShopOpenChanged, shopOpen);
        }

        int timeOfDayIndex = instance.m_TImeOfDayIndex;
        if (lastTimeOfDayIndex != timeOfDayIndex)
        {
            lastTimeOfDayIndex = timeOfDayIndex;
            Dispatch(Hook.TimeOfDayChanged, timeOfDayIndex);
        }
    }

    // ---- Game events -----------------------------------------------------------------

    internal void SubscribeGameEvents()
    {
        // The three coin events share one handler, which reads the amount from CPlayerData rather
        // than from the event.
        CEventManager.AddListener<CEventPlayer_OnDayStarted>(OnGameDayStarted);
        CEventManager.AddListener<CEventPlayer_OnDayEnded>(OnGameDayEnded);
        CEventManager.AddListener<CEventPlayer_ShopLeveledUp>(OnGameShopLeveledUp);
        CEventManager.AddListener<CEventPlayer_NewRoomUnlocked>(OnGameRoomUnlocked);
        CEventManager.AddListener<CEventPlayer_AddCoin>(OnGameCoinChanged);
        CEventManager.AddListener<CEventPlayer_ReduceCoin>(OnGameCoinChanged);
        CEventManager.AddListener<CEventPlayer_SetCoin>(OnGameCoinChanged);
    }

    internal void Reset()
    {
        foreach (var list in registrations.Values)
        {
            list.Clear();
        }

        lightManager = null;
        lastLightsOn = null;
        lastShopOpen = null;
        lastTimeOfDayIndex = null;
    }

    /// <summary>
    /// Day hooks pass the current day from CPlayerData; the shop level comes from the event itself.
    /// </summary>
    private void OnGameDayStarted(CEventPlayer_OnDayStarted _) => Dispatch(Hook.DayStarted, CPlayerData.m_CurrentDay);
    private void OnGameDayEnded(CEventPlayer_OnDayEnded _) => Dispatch(Hook.DayEnded, CPlayerData.m_CurrentDay);
    private void OnGameShopLeveledUp(CEventPlayer_ShopLeveledUp evt) => Dispatch(Hook.ShopLevelChanged, evt.m_ShopLevel);
    private void OnGameRoomUnlocked(CEventPlayer_NewRoomUnlocked _) => Dispatch(Hook.RoomUnlocked, CPlayerData.m_UnlockRoomCount, CPlayerData.m_UnlockWarehouseRoomCount);
    private void OnGameCoinChanged(CEvent _) => Dispatch(Hook.MoneyChanged, CPlayerData.m_CoinAmountDouble);

    // ---- Dispatch --------------------------------------------------------------------

    private void ReplayStateHooks(List<(Hook Hook, Registration Registration)> added)
    {
        if (added.Count == 0) return;

        // Bring a freshly registered script up to the current state so it does not wait for
        // the next change of state.
        var lightManager = this.lightManager;
        // Without a polled value or a live LightManager, lights and time of day stay null and are
        // not replayed; shop-open always has a value from CPlayerData.
        bool? lightsOn = lastLightsOn ?? (lightManager ? lightManager.m_ShoplightGrp.activeSelf : null);
        bool shopOpen = lastShopOpen ?? CPlayerData.m_IsShopOpen;
        int? timeOfDayIndex = lastTimeOfDayIndex ?? (lightManager ? lightManager.m_TImeOfDayIndex : null);

        foreach (var (hook, registration) in added)
        {
            // DayStarted, DayEnded and RoomUnlocked have no case, so they are never replayed and
            // only arrive with the next game event.
            switch (hook)
            {
                case Hook.LightsChanged:
                    if (lightsOn.HasValue) Invoke(registration, lightsOn.Value);
                    break;
                case Hook.ShopOpenChanged:
                    Invoke(registration, shopOpen);
                    break;
                case Hook.TimeOfDayChanged:
                    if (timeOfDayIndex.HasValue) Invoke(registration, timeOfDayIndex.Value);
                    break;
                case Hook.ShopLevelChanged:
                    Invoke(registration, CPlayerData.m_ShopLevel);
                    break;
                case Hook.MoneyChanged:
                    Invoke(registration, CPlayerData.m_CoinAmountDouble);
                    break;
            }
        }
    }

    private void Dispatch(Hook hook, params object[] arguments)
    {
        var list = registrations[hook];
        if (list.Count == 0) return;

        // Iterates a copy so a hook that causes a Register or Unregister does not modify the list
        // mid-loop.
        foreach (var registration in list.ToArray())
        {
            Invoke(registration, arguments);
        }
    }

    // ---- Reflection ------------------------------------------------------------------

    private Dictionary<Hook, MethodInfo> GetHooksFor(Type type, BundleInfo? bundleInfo = null, string? prefabName = null)
    {
        // Also returns cached empty results, so types without hooks are not reflected over again.
        if (hookCache.TryGetValue(type, out var cached)) return cached;

        var result = new Dictionary<Hook, MethodInfo>();

        foreach (var definition in hookDefinitions)
        {
            var methods = GetCandidateMethods(type, definition.MethodName);
            // Candidates run from the concrete type up to its bases, so a derived class's matching
            // method wins over a base one; a correct overload beside a wrong one gives no warning.
            var matching = methods.FirstOrDefault(candidate => candidate.GetParameters().Select(parameter => parameter.ParameterType).SequenceEqual(definition.ParameterTypes));

            if (matching is not null)
            {
                result[definition.Hook] = matching;
            }
            else if (methods.Count > 0)
            {
                // Right name, wrong signature: surface the near-miss so it does not fail silently.
                string warning = $"Script {type.Name} on prefab '{prefabName}' declares {definition.MethodName} with an unexpected signature — expected {definition.MethodName}({definition.ExpectedSignature}), the hook will not be called";
                bundleInfo?.warnings.Add(warning);
                ModLogger.Warning(warning, nameof(GetHooksFor));
            }
        }

        hookCache[type] = result;
        return result;
    }

    private static void Invoke(Registration registration, params object[] arguments)
    {
        // Destroyed components fail Unity's truth test and are skipped; their registrations stay
        // until the owner unregisters.
        if (!registration.Component) return;

        try
        {
            registration.Method.Invoke(registration.Component, arguments);
        }
        catch (Exception ex)
        {
            // Exceptions thrown inside the script arrive wrapped in TargetInvocationException and
            // are unwrapped for the log; catching here keeps one failing script from stopping
            // dispatch to the rest.
            var inner = ex is TargetInvocationException tie && ex.InnerException != null ? tie.InnerException : ex;
            ModLogger.Error($"Script hook {registration.Method.Name} on {registration.Component.GetType().Name} threw: {inner}", nameof(Invoke));
        }
    }

    // Gathers the method through the whole script hierarchy (not just the concrete type) so
    // a base-class hook is found too, stopping at MonoBehaviour. DeclaredOnly avoids
    // double-counting methods an intermediate base also declares.
    private static List<MethodInfo> GetCandidateMethods(Type type, string methodName)
    {
        var candidates = new List<MethodInfo>();

        for (var current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
        {
            candidates.AddRange(current
                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(method => method.Name == methodName));
        }

        return candidates;
    }

    /// <summary>
    /// Besides the three listed assemblies, any assembly whose name starts with "Unity" or
    /// "System", or is mscorlib or netstandard, is excluded; a user assembly named "UnityTools"
    /// would be excluded too.
    /// </summary>
    private static bool IsCustomScriptType(Type type)
    {
        var assembly = type.Assembly;
        if (assembly == gameAssembly || assembly == ownAssembly || assembly == apiAssembly) return false;

        string name = assembly.GetName().Name;
        return !name.StartsWith("Unity") && !name.StartsWith("System") && name != "mscorlib" && name != "netstandard";
    }

    /// <summary>
    /// Owner is the tracker whose Register call created it, which may sit above Component in the
    /// hierarchy; Unregister matches on it.
    /// </summary>
    private class Registration
    {
        internal MonoBehaviour Component { get; }
        internal MethodInfo Method { get; }
        internal ScriptHookTracker Owner { get; }

        public Registration(MonoBehaviour component, MethodInfo method, ScriptHookTracker owner)
        {
            Component = component;
            Method = method;
            Owner = owner;
        }
    }
}
