/*
 * Starts the plugin once in a new temporary folder and checks by reflection that Harmony has
 * applied, under the plugin's id, every prefix, postfix, transpiler and finalizer the plugin
 * assembly declares. The applied set comes from Harmony's global patch info, and the expected set
 * comes from the assembly's types. Any method left out is reported by its full name.
 */
using System.Reflection;
using BepInEx;
using EnhancedPrefabLoader.API;
using EnhancedPrefabLoader.Core;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Tests.Core;

public class PluginStartTests
{
    /// <summary>
    /// The plugin's Awake patches the stand-in game as the start does. Every patch method of every
    /// patch class must end up applied, except the compatibility classes whose mod is absent.
    /// </summary>
    [Fact]
    public void AwakeAppliesEveryPatchClass()
    {
        // Points BepInEx's paths at a new temporary directory, so each run begins without files
        // from an earlier one.
        Paths.SetPaths(Directory.CreateTempSubdirectory("epl-start").FullName);

        // Unity runs Awake as the component is added, so the whole start has finished when this
        // line returns.
        new GameObject("Plugin").AddComponent<Plugin>();

        Assert.NotNull(Epl.Api);
        var applied = Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
            .Where(patch => patch.owner == Plugin.PluginGuid)
            .Select(patch => patch.PatchMethod)
            .ToHashSet();

        var patchClasses = typeof(Plugin).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes<HarmonyPatch>().Any() || t.GetMethods(AccessTools.all).Any(m => m.GetCustomAttributes<HarmonyPatch>().Any()))
            .Where(t => !t.FullName!.Contains("Compatibility"));
        // Only methods declared on the class itself are checked, so inherited methods never count
        // as missing.
        var missing = patchClasses
            .SelectMany(t => t.GetMethods(AccessTools.all).Where(m => m.DeclaringType == t && IsPatchMethod(m)))
            .Where(m => !applied.Contains(m))
            .Select(m => $"{m.DeclaringType!.FullName}.{m.Name}")
            .ToList();

        Assert.Empty(missing);
        // Keeps the check from passing when hardly anything was patched at all.
        Assert.True(applied.Count > 100);
    }

    /// <summary>
    /// Harmony also applies unattributed methods by these names, so both ways are counted.
    /// </summary>
    private static bool IsPatchMethod(MethodInfo method) =>
        method.GetCustomAttributes().Any(a => a is HarmonyPrefix or HarmonyPostfix or HarmonyTranspiler or HarmonyFinalizer)
        || method.Name is "Prefix" or "Postfix" or "Transpiler" or "Finalizer";
}
