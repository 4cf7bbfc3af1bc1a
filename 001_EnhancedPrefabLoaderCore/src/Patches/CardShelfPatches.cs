/*
 * Adds a per-card test to LoadCardCompartment, wired in by the transpiler as a conditional branch,
 * with ShouldProcessCard deciding which path each card takes.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// CardShelf patches
    /// </summary>
    [HarmonyPatch(typeof(CardShelf))]
    class CardShelfPatches
    {
        /// <summary>
        /// Only the first Card3dUISpawner.Instance call becomes the jump target, and only the first
        /// read of argument 1 indexed by local 1 gets the test in front of it.
        /// </summary>
        [HarmonyPatch("LoadCardCompartment")]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> LoadCardCompartmentTranspiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            System.Reflection.MethodInfo listItemGetter = AccessTools.PropertyGetter(typeof(List<CardData>), "Item");
            System.Reflection.MethodInfo shouldProcessCard = AccessTools.Method(
                typeof(CardShelfPatches),
                nameof(ShouldProcessCard));
            System.Reflection.MethodInfo spawnerGetter = AccessTools.PropertyGetter(
                typeof(CSingleton<Card3dUISpawner>),
                nameof(CSingleton<Card3dUISpawner>.Instance));

            //Inserts a branch that jumps straight to the Card3dUISpawner call for cards of EPL
            //expansions, skipping the vanilla code in between
            CodeMatcher matcher = new CodeMatcher(instructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Call, spawnerGetter));

            if (matcher.IsValid)
            {
                // The label is attached to the spawner call itself, so a taken branch lands there
                // with the stack as it was before the inserted test.
                Label skipInstantiate = il.DefineLabel();

                // The inserted instructions load the same card the original code is about to read,
                // so the test sees the current card. They push three values and pop them all by
                // the brtrue, leaving the stack balanced for the original read that now follows.
                matcher.AddLabels(new[] { skipInstantiate })
                       .Start()
                       .MatchForward(false,
                           new CodeMatch(OpCodes.Ldarg_1),
                           new CodeMatch(OpCodes.Ldloc_1),
                           new CodeMatch(OpCodes.Callvirt, listItemGetter))
                       .InsertAndAdvance(
                           new CodeInstruction(OpCodes.Ldarg_1),
                           new CodeInstruction(OpCodes.Ldloc_1),
                           new CodeInstruction(OpCodes.Callvirt, listItemGetter),
                           new CodeInstruction(OpCodes.Call, shouldProcessCard),
                           new CodeInstruction(OpCodes.Brtrue, skipInstantiate));
            }

            return matcher.InstructionEnumeration();
        }

        /// <summary>
        /// True for cards from EPL expansions
        /// </summary>
        private static bool ShouldProcessCard(CardData cardData)
        {
            // A null card counts as vanilla and runs the original code.
            return cardData != null && EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType);
        }
    }
}
