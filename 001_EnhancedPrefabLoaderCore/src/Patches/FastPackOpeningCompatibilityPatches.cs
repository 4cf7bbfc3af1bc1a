/*
 * Rewrites the IL of another plugin's Harmony patch methods, found by name in
 * "FastPackOpening.Patches", but only when a plugin keyed "FastPackOpening" is loaded through
 * BepInEx. Harmony calls each nested class's Prepare before its target lookup, so Prepare resolves
 * the targets and returns false, logging an error where useful, to skip that class when the plugin
 * or its methods are missing. SetMeshMaterialListPatch feeds the mesh's materialList into a
 * SetMesh call in two methods. UpdateExpPatch makes the per-card exp total come from
 * ProcessCardExp instead of the loop index.
 */
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches;

/// <summary>
/// Compatibility fixes applied to the FastPackOpening patches when it's loaded alongside EPL.
/// </summary>
internal static class FastPackOpeningCompatibilityPatches
{
    /// <summary>
    /// Each Prepare checks this first, so no FastPackOpening method is patched when that plugin is
    /// absent.
    /// </summary>
    private static bool IsFastPackOpeningLoaded() =>
        BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("FastPackOpening");

    [HarmonyPatch]
    internal class SetMeshMaterialListPatch
    {
        /// <summary>
        /// Prepare fills this list and TargetMethods hands it to Harmony, so Prepare must run
        /// first.
        /// </summary>
        private static readonly List<MethodBase> targetMethods = [];

        private static bool Prepare()
        {
            if (!IsFastPackOpeningLoaded())
                return false;

            // Clearing keeps a repeated Prepare call from listing the same target twice.
            targetMethods.Clear();

            System.Type patchesType = AccessTools.TypeByName("FastPackOpening.Patches");

            foreach (string methodName in new[]
            {
                "InteractionPlayerController_EvaluateOpenCardPack_Prefix",
                "InteractionPlayerController_OnGameDataFinishLoaded_Postfix"
            })
            {
                MethodInfo target = AccessTools.Method(patchesType, methodName);

                // A method that can't be resolved is skipped on its own; the other can still be
                // patched.
                if (target is null)
                {
                    ModLogger.Error($"[FastPackOpeningCompatibilityPatches]: Could not resolve FastPackOpening.Patches.{methodName}, skipping it");
                    continue;
                }

                targetMethods.Add(target);
            }

            // For example, if only one of the two names resolves, the count is 1 and that one
            // method is still patched.
            return targetMethods.Count > 0;
        }

        private static IEnumerable<MethodBase> TargetMethods() => targetMethods;

        /// <summary>
        /// Replaces FastPackOpening's hardcoded <c>ItemMeshData.materialSecondary</c> argument in their
        /// <c>SetMesh</c> call with the mesh's <c>materialList</c>.
        /// Patches EPL's pack opening visuals to keep included materials random.
        /// </summary>
        /// <param name="instructions">The original IL instruction sequence.</param>
        /// <param name="original">The currently patched method.</param>
        /// <returns>The transpiled IL instruction sequence.</returns>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            MethodInfo setMeshMethod = AccessTools.Method(typeof(Item), nameof(Item.SetMesh));
            FieldInfo materialListField = AccessTools.Field(typeof(ItemMeshData), nameof(ItemMeshData.materialList));

            FieldInfo materialSecondaryField = AccessTools.Field(typeof(ItemMeshData), nameof(ItemMeshData.materialSecondary));

            // MatchForward(false) leaves the position on the first matched instruction, the
            // Ldloc_S, and only the first such SetMesh call is matched.
            var matcher = new CodeMatcher(instructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Ldloc_S),
                    new CodeMatch(OpCodes.Ldfld, materialSecondaryField),
                    new CodeMatch(OpCodes.Ldnull),
                    new CodeMatch(OpCodes.Callvirt, setMeshMethod));

            if (matcher.IsValid)
            {
                // The Ldloc_S operand is the local holding the ItemMeshData, so the inserted load
                // reads the same object.
                object meshDataLocal = matcher.Instruction.operand; // keeps the original local operand

                // From position p, Advance(2) lands on the Ldnull. The two inserted loads go
                // before it, and RemoveInstructions(1) then drops the Ldnull, so the null argument
                // becomes meshData.materialList while materialSecondary is still passed.
                matcher.Advance(2) // Move past the Ldloc_S and Ldfld (materialSecondary)
                    .InsertAndAdvance(
                        new CodeInstruction(OpCodes.Ldloc_S, meshDataLocal),
                        new CodeInstruction(OpCodes.Ldfld, materialListField))
                    .RemoveInstructions(1);
            }
            else
            {
                ModLogger.Error($"[FastPackOpeningCompatibilityPatches]: Failed to find the SetMesh call in {original.Name}, EPL items spawned by FastPackOpening will not get random materials");
            }

            // When nothing matched, the instructions come back unchanged.
            return matcher.InstructionEnumeration();
        }
    }

    [HarmonyPatch]
    internal class UpdateExpPatch
    {
        private static bool Prepare()
        {
            if (!IsFastPackOpeningLoaded())
                return false;

            // Checking here lets the class skip patching with a log message instead of handing
            // Harmony a null target.
            if (ResolveTarget() is null)
            {
                ModLogger.Error("[FastPackOpeningCompatibilityPatches]: Could not resolve FastPackOpening.Patches.CardOpeningSequence_Update_Prefix, card exp will use FastPackOpening's vanilla formula");
                return false;
            }

            return true;
        }

        private static MethodBase TargetMethod() => ResolveTarget();

        /// <summary>
        /// Replaces FastPackOpening's slot-based exp accumulation (<c>itemCount + i</c>, which assumes
        /// one revealed card per pack slot) with the exp processed for each revealed card.
        /// </summary>
        /// <param name="instructions">The original IL instruction sequence.</param>
        /// <returns>The transpiled IL instruction sequence.</returns>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var codes = instructions.ToList();

            FieldInfo totalExpGainedField = AccessTools.Field(typeof(CardOpeningSequence), nameof(CardOpeningSequence.m_TotalExpGained));
            FieldInfo manualOpenCardDataListField = AccessTools.Field(typeof(CardOpeningSequence), nameof(CardOpeningSequence.m_ManualOpenCardDataList));

            MethodInfo getItemMethod = AccessTools.Method(typeof(List<CardData>), "get_Item");
            MethodInfo processCardExpMethod = AccessTools.Method(typeof(CardOpeningSequencePatches), nameof(CardOpeningSequencePatches.ProcessCardExp));

            // Find the exp gain accumulation: m_TotalExpGained = m_TotalExpGained + <indexVariable>
            var expMatcher = new CodeMatcher(codes).MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, totalExpGainedField),
                new CodeMatch(OpCodes.Ldloc_S),
                new CodeMatch(OpCodes.Add),
                new CodeMatch(OpCodes.Stfld, totalExpGainedField));

            // The unmodified list is returned, so FastPackOpening's own addition stays in place.
            if (!expMatcher.IsValid)
            {
                ModLogger.Error("[FastPackOpeningCompatibilityPatches.UpdateExpPatch]: Failed to find the exp accumulation, card exp will use FastPackOpening's vanilla formula");
                return codes;
            }

            // MatchBack below moves this same matcher, since CodeMatcher calls return the matcher
            // itself. The position of the m_TotalExpGained load must be saved first so the index
            // local at expAddPos + 1 can be found again.
            int expAddPos = expMatcher.Pos;

            // The last preceding load of m_ManualOpenCardDataList is the list the index variable indexes into.
            var listMatcher = expMatcher.MatchBack(false,
                new CodeMatch(OpCodes.Ldfld, manualOpenCardDataListField),
                new CodeMatch(OpCodes.Ldloc_S),
                new CodeMatch(OpCodes.Callvirt, getItemMethod));

            if (!listMatcher.IsValid)
            {
                ModLogger.Error("[FastPackOpeningCompatibilityPatches.UpdateExpPatch]: Failed to find the card list access, card exp will use FastPackOpening's vanilla formula");
                return codes;
            }

            // One step past the list field load is the Ldloc_S of the index local. The rewrite
            // then goes back to expAddPos + 1, removes the plain `i` load, and pushes list[i] and
            // the ProcessCardExp call in its place. Argument 0 is loaded with Ldind_Ref, so it is
            // dereferenced before the field read.
            object indexLocal = listMatcher.Advance(1).Instruction.operand; // keeps the original local operand

            // Replace `m_TotalExpGained + i` with `m_TotalExpGained + ProcessCardExp(list[i])`
            expMatcher.Start().Advance(expAddPos + 1)
                .RemoveInstruction()
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldarg_0),
                    new CodeInstruction(OpCodes.Ldind_Ref),
                    new CodeInstruction(OpCodes.Ldfld, manualOpenCardDataListField),
                    new CodeInstruction(OpCodes.Ldloc_S, indexLocal),
                    new CodeInstruction(OpCodes.Callvirt, getItemMethod),
                    new CodeInstruction(OpCodes.Call, processCardExpMethod));

            return expMatcher.InstructionEnumeration();
        }

        /// <summary>
        /// Shared by Prepare and TargetMethod, so both look up the same method by type name and
        /// method name.
        /// </summary>
        private static MethodBase ResolveTarget() =>
            AccessTools.Method(AccessTools.TypeByName("FastPackOpening.Patches"), "CardOpeningSequence_Update_Prefix");
    }
}
