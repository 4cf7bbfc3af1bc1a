/*
 * Harmony patches that let CollectionBinderFlipAnimCtrl handle custom card expansions. For
 * expansions found in CardExpansionLibrary, a prefix replaces UpdateBinderAllCardUI entirely,
 * mapping sorted card indices to the library's monster data. Two transpilers rewrite calls to
 * InventoryBase.GetMonsterData so that they go to CardExpansionLibrary instead: in
 * EnterViewUpCloseState the whole CardData is passed, and in SortByCardRarity the binder's
 * expansion type is passed with the monster type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches;

[HarmonyPatch(typeof(CollectionBinderFlipAnimCtrl))]
internal class CollectionBinderFlipAnimCtrlPatches {
    [HarmonyPatch(nameof(CollectionBinderFlipAnimCtrl.UpdateBinderAllCardUI))]
    [HarmonyPrefix]
    private static bool UpdateBinderAllCardUIPrefix(CollectionBinderFlipAnimCtrl __instance, int binderIndex, int pageIndex) {
        // Expansions the library does not know about fall through to the original method.
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(__instance.m_ExpansionType, out var data)) {
            return true;
        }

        // An out-of-range page changes nothing and still skips the original.
        if (pageIndex <= 0 || pageIndex > __instance.m_MaxIndex) {
            return false;
        }

        for (var i = 0; i < __instance.m_BinderPageGrpList[binderIndex].m_CardList.Count; i++) {
            // Each slot is cleared first, so slots past the end of the sorted list stay empty when
            // the loop continues.
            __instance.m_BinderPageGrpList[binderIndex].SetSingleCard(i, null, 0, __instance.m_SortingType);

            // A page shows 12 cards, e.g. page 2, slot 3 reads sorted index 15.
            var sortedListIndex = (pageIndex - 1) * 12 + i;
            if (sortedListIndex >= __instance.m_SortedIndexList.Count) continue;
            var cardIndex = __instance.m_SortedIndexList[sortedListIndex];
            // With random foils each monster has two consecutive indices, even for normal and odd
            // for foil, e.g. cardIndex 7 gives monster 3 as a foil.
            var monsterType = data.SortedMonsterTypes[data.HasRandomFoils ? cardIndex >> 1 : cardIndex];
            var card = data.Cards[monsterType].ToCardData();

            if (data.HasRandomFoils) {
                card.isFoil = (cardIndex & 0b1) == 0b1;
            }

            // The owned amount is looked up by the raw cardIndex, so foil and normal copies are
            // counted separately.
            var amount = CPlayerData.GetCardAmountByIndex(cardIndex, card.expansionType);
            __instance.m_BinderPageGrpList[binderIndex].SetSingleCard(i, card, amount, __instance.m_SortingType);
        }

        return false;
    }

    [HarmonyPatch(nameof(CollectionBinderFlipAnimCtrl.EnterViewUpCloseState))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> EnterViewUpCloseStateTranspiler(IEnumerable<CodeInstruction> instructions, ILGenerator il) {
        var getMonsterDataMethod = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
        var monsterTypeField = AccessTools.Field(typeof(CardData), nameof(CardData.monsterType));
        var eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
        var cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(Core.Assets.EplAssets), nameof(Core.Assets.EplAssets.CardExpansionLibrary));
        var getMonsterDataMethod_wrapper = AccessTools.Method(typeof(Core.Assets.CardExpansionLibrary), nameof(Core.Assets.CardExpansionLibrary.GetMonsterData), [typeof(CardData)]);

        var localCardData = il.DeclareLocal(typeof(CardData));
        // Matches the sequence that loads local 0 (a CardData), reads its monsterType and calls
        // InventoryBase.GetMonsterData. Only the first occurrence is rewritten, and if there is
        // none the IL is returned unchanged.
        var matcher = new CodeMatcher(instructions)
            .MatchForward(false,
                new CodeMatch(i => i.opcode == OpCodes.Ldloc_0),
                new CodeMatch(i => i.opcode == OpCodes.Ldfld && (FieldInfo?)i.operand == monsterTypeField),
                new CodeMatch(i => i.opcode == OpCodes.Call && (MethodInfo?)i.operand == getMonsterDataMethod)
            );

        if (matcher.IsValid) {
            // After stepping past ldloc.0, the monsterType load is removed so the CardData itself
            // stays on the stack. It is parked in a local so the library instance can be pushed
            // beneath it as the call target, then reloaded for the CardData overload. The final
            // RemoveInstruction drops the original GetMonsterData call.
            matcher.Advance(1).RemoveInstruction().InsertAndAdvance(
                new CodeInstruction(OpCodes.Stloc_S, localCardData),
                new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                new CodeInstruction(OpCodes.Ldloc_S, localCardData),
                new CodeInstruction(OpCodes.Callvirt, getMonsterDataMethod_wrapper)
            ).RemoveInstruction();
        }

        return matcher.InstructionEnumeration();
    }

    [HarmonyPatch(nameof(CollectionBinderFlipAnimCtrl.SortByCardRarity))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> SortByCardRarityTranspiler(IEnumerable<CodeInstruction> instructions, ILGenerator il) {
        var getMonsterDataMethod = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
        var expansionTypeField = AccessTools.Field(typeof(CollectionBinderFlipAnimCtrl), "m_ExpansionType");
        var eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
        var cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(Core.Assets.EplAssets), nameof(Core.Assets.EplAssets.CardExpansionLibrary));
        var getMonsterDataMethod_expansion = AccessTools.Method(typeof(Core.Assets.CardExpansionLibrary), nameof(Core.Assets.CardExpansionLibrary.GetMonsterData), [typeof(ECardExpansionType), typeof(EMonsterType)]);

        // Holds the monster type argument already on the stack while the library instance and
        // expansion type are pushed ahead of it.
        var localMonsterType = il.DeclareLocal(typeof(EMonsterType));
        var matcher = new CodeMatcher(instructions)
                     .MatchForward(false, new CodeMatch(i => i.opcode == OpCodes.Call && (MethodInfo?)i.operand == getMonsterDataMethod));

        // Every call to InventoryBase.GetMonsterData is replaced by
        // CardExpansionLibrary.GetMonsterData(this.m_ExpansionType, monsterType), and the original
        // call is removed. Repeat searches again after each rewrite, and the null argument means
        // nothing happens when no match is found.
        return matcher.Repeat(matcher => matcher.InsertAndAdvance(
                new CodeInstruction(OpCodes.Stloc_S, localMonsterType),
                new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Ldfld, expansionTypeField),
                new CodeInstruction(OpCodes.Ldloc_S, localMonsterType),
                new CodeInstruction(OpCodes.Callvirt, getMonsterDataMethod_expansion)
            ).RemoveInstruction(), null)
            .InstructionEnumeration();
    }
}
