/*
 * Replaces the game's experience calculation for an obtained card with ProcessCardExp. The
 * transpiler finds the GetCardBorderType call and the start of the code that adds to
 * m_TotalExpGained, and deletes everything between them. In that gap it inserts a call that takes
 * the card left on the stack and stores the result in the first local the removed code wrote. A
 * missing anchor or local logs an error and leaves the method untouched.
 */
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards.ExpGenerators;
using EnhancedPrefabLoader.Core.Extensions;
using EnhancedPrefabLoader.Core.Models.Runtime;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(ShowCardObtainedPage))]
    class ShowCardObtainedPagePatches
    {
        [HarmonyPatch(nameof(ShowCardObtainedPage.ShowCardObtained))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> ShowCardObtainedTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> instructionList = instructions.ToList();
            MethodInfo getCardBorderTypeInfo = AccessTools.Method(typeof(CardData), nameof(CardData.GetCardBorderType));
            FieldInfo totalExpGainedInfo = AccessTools.Field(typeof(ShowCardObtainedPage), nameof(ShowCardObtainedPage.m_TotalExpGained));
            MethodInfo processCardExpInfo = AccessTools.Method(typeof(ShowCardObtainedPagePatches), nameof(ProcessCardExp));

            // MatchForward(true) leaves the position on the last matched instruction, the
            // GetCardBorderType call, so that call is the first instruction removed and the
            // preceding card load stays.
            var matcher = new CodeMatcher(instructionList)
                .MatchForward(true,
                    new CodeMatch(OpCodes.Ldloc_S),
                    new CodeMatch(OpCodes.Callvirt, getCardBorderTypeInfo));

            if (!matcher.IsValid)
            {
                ModLogger.Error($"[{nameof(ShowCardObtainedPagePatches)}.{nameof(ShowCardObtainedTranspiler)}]: Failed to find {nameof(CardData.GetCardBorderType)} anchor, leaving {nameof(ShowCardObtainedPage.ShowCardObtained)} unpatched");
                return instructionList;
            }

            int cardTypeLocalOpcodeEnd = matcher.Pos;

            // The search continues forward from the first anchor, so the second anchor is always
            // later in the method.
            matcher.MatchForward(false,
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, totalExpGainedInfo));

            if (!matcher.IsValid)
            {
                ModLogger.Error($"[{nameof(ShowCardObtainedPagePatches)}.{nameof(ShowCardObtainedTranspiler)}]: Failed to find {nameof(ShowCardObtainedPage.m_TotalExpGained)} anchor, leaving {nameof(ShowCardObtainedPage.ShowCardObtained)} unpatched");
                return instructionList;
            }

            int totalExpGainedTargetOpcodeStart = matcher.Pos;

            // The index positions taken from both anchors refer to this same instruction list.
            List<CodeInstruction> matchedInstructionList = matcher.Instructions();

            CodeInstruction expLocalStore = null;
            // Only the span about to be removed is scanned. Its first Stloc_S is taken as the
            // experience local, so later code that reads that local sees the new value; Stloc_0 to
            // Stloc_3 forms are not recognised.
            for (int i = cardTypeLocalOpcodeEnd; i < totalExpGainedTargetOpcodeStart; i++)
            {
                if (matchedInstructionList[i].opcode != OpCodes.Stloc_S)
                {
                    continue;
                }

                expLocalStore = new CodeInstruction(OpCodes.Stloc_S, matchedInstructionList[i].operand);
                break;
            }

            if (expLocalStore == null)
            {
                ModLogger.Error($"[{nameof(ShowCardObtainedPagePatches)}.{nameof(ShowCardObtainedTranspiler)}]: Failed to find exp local between anchors, leaving {nameof(ShowCardObtainedPage.ShowCardObtained)} unpatched");
                return instructionList;
            }

            // Example: with the first anchor at 40 and the second at 55, fifteen instructions are
            // removed and the call plus the store take their place.
            matcher.Start()
                .Advance(cardTypeLocalOpcodeEnd)
                .RemoveInstructions(totalExpGainedTargetOpcodeStart - cardTypeLocalOpcodeEnd)
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Call, processCardExpInfo),
                    expLocalStore
                );

            return matcher.InstructionEnumeration();
        }

        private static int ProcessCardExp(CardData cardData)
        {
            // Cards from a registered expansion get their experience from the expansion service,
            // truncated to int.
            if (EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType))
            {
                return (int)EplRuntimeData.Services.CardExpansionService.GenerateCardExp(cardData);
            }

            // Base cards use the custom generator only when the config asks for it.
            if (EplRuntimeData.Config.UseCustomExpForBase)
            {
                return (int)new CardExpGenerator().CalculateExp(cardData);
            }

            // Default formula: (GetCardBorderType + 1) × ceil((borderType + 1) / 2), times 8 for
            // foil; for example, 2 and 3 give 3 × 2 = 6, or 48 if foil.
            return ((int)cardData.GetCardBorderType() + 1) * Mathf.CeilToInt(((int)cardData.borderType + 1) / 2f) * (cardData.isFoil ? 8 : 1);
        }
    }
}
