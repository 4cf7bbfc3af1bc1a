/*
 * Rewrites OnCardScanned and OnLanguageChanged so each monster lookup goes through
 * CardExpansionLibrary.GetMonsterData with the whole CardData, instead of
 * InventoryBase.GetMonsterData with only the card's monsterType field.
 */
using EnhancedPrefabLoader.Core.Assets;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(UI_CashCounterScreen))]
internal class UI_CashCounterScreenPatches
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(UI_CashCounterScreen), nameof(UI_CashCounterScreen.OnCardScanned));
        yield return AccessTools.Method(typeof(UI_CashCounterScreen), nameof(UI_CashCounterScreen.OnLanguageChanged));
    }

    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
    {
        var getMonsterDataMethod = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
        var monsterTypeField = AccessTools.Field(typeof(CardData), nameof(CardData.monsterType));

        var eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
        var cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(EplAssets), nameof(EplAssets.CardExpansionLibrary));
        var eplGetMonsterDataMethod = AccessTools.Method(typeof(CardExpansionLibrary), nameof(CardExpansionLibrary.GetMonsterData), [typeof(CardData)]);

        // Harmony runs the transpiler once for each target method, so each method gets its own
        // local for holding the card.
        var cardDataVar = il.DeclareLocal(typeof(CardData));

        return new CodeMatcher(instructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, monsterTypeField),
                new CodeMatch(OpCodes.Call, getMonsterDataMethod)
            )
            .Repeat(m => m.RemoveInstructions(2)
                          .InsertAndAdvance(
                              new CodeInstruction(OpCodes.Stloc_S, cardDataVar),
                              new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                              new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                              new CodeInstruction(OpCodes.Ldloc_S, cardDataVar),
                              new CodeInstruction(OpCodes.Callvirt, eplGetMonsterDataMethod)
                          ))
            .InstructionEnumeration();
    }
}
