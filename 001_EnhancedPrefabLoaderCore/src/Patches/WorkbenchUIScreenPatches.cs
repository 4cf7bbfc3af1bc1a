/*
 * Adjusts the workbench screen: widens both price sliders when it opens, routes bulk bundling's
 * monster lookup through CardExpansionLibrary by expansion and monster type, opens the rarity
 * select service after the rarity button, and refreshes the rarity limit when the expansion
 * changes.
 */
using EnhancedPrefabLoader.Core.Assets;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(WorkbenchUIScreen))]
internal class WorkbenchUIScreenPatches
{
    [HarmonyPatch(nameof(WorkbenchUIScreen.OpenScreen))]
    [HarmonyPostfix]
    private static void OpenScreenPostfix(InteractableWorkbench interactableWorkbench)
    {
        var instance = CSingleton<WorkbenchUIScreen>.Instance;

        // Raises both slider maxima, and the max labels are formatted from 9999.99 with the "F2"
        // format.
        instance.m_SliderPriceLimit.maxValue = 999999f;
        instance.m_SliderPriceMinimum.maxValue = 999999f;

        instance.m_PriceLimitMaxText.text = GameInstance.GetPriceString(9999.99f, false, true, false, "F2");
        instance.m_PriceMinimumMaxText.text = GameInstance.GetPriceString(9999.99f, false, true, false, "F2");
    }


    [HarmonyPatch(nameof(WorkbenchUIScreen.RunBundleCardBulkFunction))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> RunBundleCardBulkFunctionTranspiler(
        IEnumerable<CodeInstruction> instructions, 
        ILGenerator il)
    {
        var getMonsterDataMethod = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));

        var eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
        var cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(EplAssets), nameof(EplAssets.CardExpansionLibrary));
        var eplGetMonsterDataMethod = AccessTools.Method(typeof(CardExpansionLibrary), nameof(CardExpansionLibrary.GetMonsterData), [typeof(ECardExpansionType), typeof(EMonsterType)]);

        var monsterTypeVar = il.DeclareLocal(typeof(EMonsterType));

        // Only the first GetMonsterData call is rewritten, and If leaves the IL unchanged when
        // none is found. The monster type on the stack is stored so the library can be pushed
        // first, then local 1, which must hold the ECardExpansionType the overload expects, then
        // the monster type again.
        return new CodeMatcher(instructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Call, getMonsterDataMethod)
            )
            .If(c => c.IsValid, c => c.RemoveInstruction()
                        .InsertAndAdvance(
                               new CodeInstruction(OpCodes.Stloc_S, monsterTypeVar),
                               new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                               new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                               new CodeInstruction(OpCodes.Ldloc_1),
                               new CodeInstruction(OpCodes.Ldloc_S, monsterTypeVar),
                               new CodeInstruction(OpCodes.Callvirt, eplGetMonsterDataMethod)
                           ))
            .InstructionEnumeration();
    }

    [HarmonyPatch(nameof(WorkbenchUIScreen.OnPressChangeRarityButton))]
    [HarmonyPostfix]
    private static void OnPressChangeRarityButtonPostfix(WorkbenchUIScreen __instance)
    {
        EplRuntimeData.Services.CardRaritySelectService.OpenScreen(__instance.m_CurrentCardExpansionType);
    }

    [HarmonyPatch(nameof(WorkbenchUIScreen.OnCardExpansionUpdated))]
    [HarmonyPostfix]
    private static void OnCardExpansionUpdatedPostfix(WorkbenchUIScreen __instance, 
        CEventPlayer_OnCardExpansionSelectScreenUpdated evt)
    {
        // After the expansion changes, refreshes the rarity limit through OnRarityLimitUpdated
        // with an event built from -1.
        __instance.OnRarityLimitUpdated(new CEventPlayer_OnCardRaritySelectScreenUpdated(-1));
    }
}
